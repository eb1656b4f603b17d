/*
 * Captures real rendered frames of the map canvas and the overlay, then checks marker colours at
 * projected pixels, that setting changes redraw, and that the spot radar draws only enemies in
 * range.
 */
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Media;
using Brirebex.App;
using Brirebex.App.Models;
using Brirebex.App.Rendering;
using Brirebex.Core.Models;

namespace Brirebex.Tests;

public sealed class RenderTests
{
    /// <summary>
    /// Bounds 0..1, no flight state, messages or image, game running; it passes one argument fewer
    /// than the poll does, so the health list takes the constructor's default.
    /// </summary>
    private static LiveSnapshot Snapshot(string objectsJson) => new(
        MapInfo.FromJson("""{"bounds":[[0,0],[1,1]]}"""),
        MapObject.FromJson(objectsJson, new ObjectTracker()),
        FlightState.Empty,
        [],
        null,
        DateTimeOffset.Now,
        true,
        "Connected");

    private static void AssertColor(Color expected, Color actual) =>
        Assert.Equal((expected.R, expected.G, expected.B), (actual.R, actual.G, actual.B));

    [AvaloniaFact]
    public void MapCanvas_DrawsMarkersAtTheirProjectedPoints_AndRedrawsOnSettingChanges()
    {
        var settings = new MapSettings { FollowPlayer = false };
        var canvas = new MapCanvas
        {
            MapSettings = settings,
            Snapshot = Snapshot("""
                [{"icon":"Player","type":"aircraft","name":"Me","x":0.5,"y":0.5},
                 {"icon":"Fighter","team":"ally","type":"aircraft","name":"Wing","x":0.25,"y":0.5},
                 {"icon":"Fighter","team":"enemy","type":"aircraft","name":"Bandit","x":0.5,"y":0.75}]
                """)
        };
        var window = new Window { Width = 400, Height = 400, Content = canvas };
        window.Show();

        var frame = window.CaptureRenderedFrame()!;
        // Bounds 0..1 fill the 400 px canvas: the player at 0.5 lands on 200, 200, the ally at x
        // 0.25 on x 100, and the enemy at y 0.75 on y 300.
        AssertColor(Color.Parse("#F6C85F"), TestApp.PixelAt(frame, 200, 200));
        AssertColor(Color.Parse("#4CC9A7"), TestApp.PixelAt(frame, 100, 200));
        AssertColor(Color.Parse("#FF5252"), TestApp.PixelAt(frame, 200, 300));
        var withAll = TestApp.Bytes(frame);

        // Only the setting changes, with no explicit redraw, yet the next capture differs.
        settings.ShowRangeRings = false;
        var withoutRings = TestApp.Bytes(window.CaptureRenderedFrame()!);
        Assert.NotEqual(withAll, withoutRings);

        settings.ShowLabels = false;
        Assert.NotEqual(withoutRings, TestApp.Bytes(window.CaptureRenderedFrame()!));
    }

    [AvaloniaFact]
    public void Overlay_IsTransparentWithBothPartsOff_AndTheSpotRadarShowsOnlyEnemiesInRange()
    {
        var settings = new AppSettings();
        settings.Overlay.ShowMiniMap = false;
        settings.Overlay.ShowSpotRadar = false;
        settings.Overlay.SpotDetectDistanceKm = 20;
        var overlay = new OverlayWindow(settings.Overlay)
        {
            DataContext = new OverlayContext(
                Snapshot("""
                    [{"icon":"Player","type":"aircraft","x":0.5,"y":0.5},
                     {"icon":"Fighter","team":"enemy","type":"aircraft","x":0.55,"y":0.5},
                     {"icon":"Fighter","team":"enemy","type":"aircraft","x":0.5,"y":0.9}]
                    """),
                settings,
                UiText.For("en-US"))
        };
        overlay.Show();

        var empty = TestApp.Bytes(overlay.CaptureRenderedFrame()!);
        // With both parts off, every pixel's alpha, the fourth byte of each pixel, is zero.
        Assert.All(empty.Where((_, index) => index % 4 == 3), alpha => Assert.Equal(0, alpha));

        settings.Overlay.ShowSpotRadar = true;
        var frame = overlay.CaptureRenderedFrame()!;
        // Looks for a strongly red, opaque pixel anywhere in a 13 × 13 box around the point.
        bool ArrowNear(int x, int y) =>
            Enumerable.Range(-6, 13).Any(dx => Enumerable.Range(-6, 13).Any(dy =>
                TestApp.PixelAt(frame, x + dx, y + dy) is { R: > 200, G: < 80, B: < 80, A: > 200 }));

        // Size 560: radar radius 0.42 * 560; 5 km of a 20 km range lands a quarter of it out.
        var radius = 0.42 * 560;
        Assert.True(ArrowNear(280 + (int)(radius / 4), 280));
        // The enemy at y 0.9 is 0.4 units, or 40 km, beyond the 20 km range, so nothing is drawn
        // at the radar edge below centre.
        Assert.False(ArrowNear(280, 280 + (int)radius));
    }

    /// <summary>
    /// Data context for the overlay's bindings, carrying the snapshot, the settings and the text
    /// set.
    /// </summary>
    public sealed record OverlayContext(LiveSnapshot Snapshot, AppSettings Settings, UiText Ui);
}
