/*
 * Sizes a square overlay window and pins it to the top-right of the primary screen's working area,
 * offset by the settings. When the window opens, it is made click-through if a platform handle
 * exists.
 */
using Avalonia.Controls;
using Brirebex.App.Infrastructure;
using Brirebex.App.Models;

namespace Brirebex.App;

public partial class OverlayWindow : Window
{
    private readonly OverlaySettings _settings;

    public OverlayWindow()
        : this(new OverlaySettings())
    {
    }

    public OverlayWindow(OverlaySettings settings)
    {
        _settings = settings;
        InitializeComponent();
        Opened += OnOpened;
    }

    public void ApplyBounds()
    {
        // Size never drops below 160, so a setting of 100 gives 160.
        var size = Math.Max(160, _settings.Size);
        Width = size;
        Height = size;
        var screen = Screens.Primary?.WorkingArea ?? new Avalonia.PixelRect(0, 0, 1920, 1080);
        // With a 1920-wide area at X 0, size 200 and Right 10, the left edge lands at 1710.
        Position = new Avalonia.PixelPoint(
            screen.X + screen.Width - (int)Math.Round(size) - (int)Math.Round(_settings.Right),
            screen.Y + (int)Math.Round(_settings.Top));
    }

    private void OnOpened(object? sender, EventArgs e)
    {
        var handle = TryGetPlatformHandle()?.Handle;
        if (handle is not null)
        {
            Win32.MakeOverlayClickThrough(handle.Value);
        }

        ApplyBounds();
    }
}
