/*
 * Pairs a language code with the name shown for it when picking a language.
 */
namespace Brirebex.App.Models;

public sealed record LanguageOption(string Code, string DisplayName);
