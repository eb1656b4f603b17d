/*
 * Holds the app's settings: map options, overlay options, the language code and the poll interval
 * in milliseconds.
 */
namespace Brirebex.App.Models;

public sealed class AppSettings
{
    public MapSettings Map { get; set; } = new();
    public OverlaySettings Overlay { get; set; } = new();
    public string Language { get; set; } = "en-US";
    public int PollIntervalMs { get; set; } = 500;
}
