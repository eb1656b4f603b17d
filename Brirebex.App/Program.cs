/*
 * Starts the Avalonia desktop app with platform detection, the Inter font and trace logging.
 */
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;

namespace Brirebex.App;

internal static class Program
{
    [STAThread]
    public static void Main(string[] args) => BuildAvaloniaApp()
        .StartWithClassicDesktopLifetime(args);

    public static AppBuilder BuildAvaloniaApp()
        => AppBuilder.Configure<App>()
            .UsePlatformDetect()
            .WithInterFont()
            .LogToTrace();
}
