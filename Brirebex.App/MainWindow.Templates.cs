/*
 * Code-built data templates for the main window: one shows an item's DisplayName, and two show the
 * bound item itself as wrapped, tinted entry text, with the compact one smaller and more tightly
 * spaced.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Media;
using Avalonia.Media.Immutable;

namespace Brirebex.App;

public partial class MainWindow : Window
{
    /// <summary>
    /// One immutable brush is shared by both entry templates; the value is a fully opaque ARGB
    /// color.
    /// </summary>
    private static readonly IBrush EntryForeground = new ImmutableSolidColorBrush(0xFFC9D3DD);

    internal static readonly IDataTemplate LanguageOptionTemplate = new FuncDataTemplate<object>((_, _) =>
    {
        var text = new TextBlock();
        text.Bind(TextBlock.TextProperty, new Binding("DisplayName"));
        return text;
    });

    internal static readonly IDataTemplate CompactEntryTemplate = new FuncDataTemplate<object>((_, _) =>
    {
        var text = new TextBlock();
        // An empty Binding binds to the DataContext itself, so each list item, such as a log
        // string, is shown as it is.
        text.Bind(TextBlock.TextProperty, new Binding());
        text.TextWrapping = TextWrapping.Wrap;
        text.Foreground = EntryForeground;
        text.FontSize = 12;
        text.Margin = new Thickness(0, 0, 0, 6);
        return text;
    });

    internal static readonly IDataTemplate EntryTemplate = new FuncDataTemplate<object>((_, _) =>
    {
        var text = new TextBlock();
        text.Bind(TextBlock.TextProperty, new Binding());
        text.TextWrapping = TextWrapping.Wrap;
        text.Foreground = EntryForeground;
        text.Margin = new Thickness(0, 0, 0, 8);
        return text;
    });
}
