/*
 * Draws the in-game overlay on top of MapCanvas. It uses the current Snapshot and the
 * OverlaySettings. Render draws the mini map first and the spot radar second, each behind its own
 * setting, so radar marks sit above the mini map. The mini map projects every object onto the
 * whole bounds. The radar centres on the player and places nearby aircraft by direction and km
 * distance, adding stacked text labels beside each mark.
 */
using Avalonia;
using Avalonia.Media;
using Brirebex.App.Models;
using Brirebex.Core.Models;

namespace Brirebex.App.Rendering;

public sealed class OverlayCanvas : MapCanvas
{
    public override void Render(DrawingContext context)
    {
        var bounds = new Rect(0, 0, Bounds.Width, Bounds.Height);
        var settings = OverlaySettings;

        if (!settings.ShowMiniMap && !settings.ShowSpotRadar)
        {
            return;
        }

        if (settings.ShowMiniMap)
        {
            DrawMiniMap(context, bounds);
        }

        if (settings.ShowSpotRadar)
        {
            DrawSpotRadar(context, bounds);
        }
    }

    private void DrawMiniMap(DrawingContext context, Rect bounds)
    {
        // Alpha for object dots tops out at 220, so dots never become fully opaque. For example,
        // SpotOpacity 50 gives 0.5 × 220 = 110.
        var alpha = (byte)Math.Clamp(OverlaySettings.SpotOpacity / 100.0 * 220, 0, 220);
        context.DrawRectangle(
            new SolidColorBrush(Color.FromArgb(120, 0, 0, 0)),
            null,
            bounds,
            8,
            8);

        // The map image is stretched over the whole bounds at 0.82 opacity, above the dark rounded
        // backing.
        if (Snapshot.MapImage is not null)
        {
            using (context.PushOpacity(0.82))
            {
                context.DrawImage(Snapshot.MapImage, new Rect(Snapshot.MapImage.Size), bounds);
            }
        }

        foreach (var obj in Snapshot.Objects)
        {
            // Objects with no projected point are skipped.
            var point = ProjectPointRaw(obj, Snapshot, bounds);
            if (!point.HasValue)
            {
                continue;
            }

            // An aircraft with no Mach value counts as Mach 0. Any minimum above 0 hides it.
            // Non-aircraft objects ignore this filter.
            if (obj.IsAircraft && (obj.Mach ?? 0) < OverlaySettings.MiniMapMinimumMach)
            {
                continue;
            }

            var baseColor = obj.IsPlayer
                ? Color.FromRgb(0x4C, 0xC9, 0xA7)
                : obj.IsAircraft
                    ? Color.FromRgb(0xFF, 0x1E, 0x1E)
                    : Color.FromRgb(0xF0, 0xDC, 0x96);
            var color = Color.FromArgb(alpha, baseColor.R, baseColor.G, baseColor.B);
            var brush = new SolidColorBrush(color);
            var scale = OverlaySettings.MiniMapAircraftScale / 100.0;
            // Base radius is 8 for the player, 5 for other aircraft and 3 for everything else,
            // times the scale percentage. For example, an aircraft at scale 150 is drawn with
            // radius 7.5.
            var size = (obj.IsPlayer ? 8.0 : obj.IsAircraft ? 5.0 : 3.0) * scale;
            context.DrawEllipse(brush, new Pen(Brushes.Black, 1), point.Value, size, size);

            if (OverlaySettings.ShowMach && obj.Mach.HasValue)
            {
                var textColor = ParseColor(OverlaySettings.SpotTextColor, Colors.White);
                // Mach is shown to one decimal, offset 8 px right and 10 px up from the dot.
                DrawOutlinedText(context, obj.Mach.Value.ToString("0.0"), new Point(point.Value.X + 8, point.Value.Y - 10), 13, textColor, 1, OverlaySettings.SpotFontOpacity);
            }
        }
    }

    private void DrawSpotRadar(DrawingContext context, Rect bounds)
    {
        // The radar needs a reference object, so it draws nothing, not even its grid, when Player
        // is null.
        if (Snapshot.Player is null)
        {
            return;
        }

        var min = Math.Min(bounds.Width, bounds.Height);
        // The vertical offset is scaled by the smaller side over 2240. For example, offset 224
        // with min 1000 moves the centre 100 px down.
        var center = new Point(bounds.Width / 2, bounds.Height / 2 + OverlaySettings.SpotVerticalOffset * min / 2240);
        // SpotDistance 529 gives 0.42 × min. The clamp keeps the ring between 0.08 × min and 0.48
        // × min, so with min 1000 the radius stays within 80 to 480.
        var radius = min * 0.42 * (OverlaySettings.SpotDistance / 529.0);
        radius = Math.Clamp(radius, min * 0.08, min * 0.48);
        var gridPen = new Pen(new SolidColorBrush(Color.FromArgb(90, 255, 255, 255)), 1);
        context.DrawEllipse(null, gridPen, center, radius, radius);
        context.DrawLine(gridPen, new Point(center.X, center.Y - radius), new Point(center.X, center.Y + radius));
        context.DrawLine(gridPen, new Point(center.X - radius, center.Y), new Point(center.X + radius, center.Y));

        // If Player is a fallback aircraft not flagged IsPlayer, it passes this filter. Its dx and
        // dy are then zero, and the dist check below skips it.
        foreach (var target in Snapshot.Objects.Where(o => o.IsAircraft && !o.IsPlayer))
        {
            var distance = Core.Geometry.CoordinateProjector.ApproximateDistanceKm(Snapshot.Player, target);
            // Targets are dropped when the km distance is not finite, is zero or less, or is
            // beyond the detection distance.
            if (!double.IsFinite(distance) || distance <= 0 || distance > OverlaySettings.SpotDetectDistanceKm)
            {
                continue;
            }

            if ((target.Mach ?? 0) < OverlaySettings.SpotMinimumMach)
            {
                continue;
            }

            var dx = target.X!.Value - Snapshot.Player.X!.Value;
            var dy = target.Y!.Value - Snapshot.Player.Y!.Value;
            // dx, dy and dist are in the objects' own X/Y units. They set only the direction. The
            // radial length comes from the km distance below.
            var dist = Math.Sqrt(dx * dx + dy * dy);
            if (dist <= double.Epsilon)
            {
                continue;
            }

            // The fraction of detection range, clamped to 0 to 1. The divisor is at least 1, so a
            // setting below 1 km cannot inflate it. For example, 5 km out of 10 places the mark
            // halfway to the ring.
            var normalized = Math.Clamp(distance / Math.Max(1.0, OverlaySettings.SpotDetectDistanceKm), 0.0, 1.0);
            var point = new Point(
                center.X + dx / dist * normalized * radius,
                center.Y + dy / dist * normalized * radius * (OverlaySettings.SpotVerticalScale / 100.0));

            // Unlike the mini map, the radar alpha can reach 255.
            var alpha = (byte)Math.Clamp(OverlaySettings.SpotOpacity / 100.0 * 255, 0, 255);
            var arrowColor = ParseColor(OverlaySettings.SpotArrowColor, Color.FromRgb(0xFF, 0x1E, 0x1E));
            var brush = new SolidColorBrush(Color.FromArgb(alpha, arrowColor.R, arrowColor.G, arrowColor.B));
            // The triangle size is 12 times the arrow scale percentage, so scale 100 gives 12.
            DrawTriangle(context, point, 12 * OverlaySettings.SpotArrowScale / 100.0, brush, OverlaySettings.SpotOutlineWidth);

            // Labels start 13 px above the mark. Each label shown pushes the next one down by its
            // font size plus 2, so hidden labels leave no gaps.
            var labelY = point.Y - 13;
            if (OverlaySettings.SpotShowDistance)
            {
                DrawOutlinedText(context, $"{distance:0.0} km", new Point(point.X + 14, labelY), OverlaySettings.DistanceFontSize, ParseColor(OverlaySettings.DistanceTextColor, Color.FromRgb(0xFF, 0x1E, 0x1E)), OverlaySettings.DistanceOutlineWidth, OverlaySettings.SpotFontOpacity);
                labelY += OverlaySettings.DistanceFontSize + 2;
            }

            if (OverlaySettings.SpotShowMach && target.Mach.HasValue)
            {
                DrawOutlinedText(context, $"M {target.Mach.Value:0.0}", new Point(point.X + 14, labelY), OverlaySettings.MachFontSize, ParseColor(OverlaySettings.MachTextColor, Color.FromRgb(0x57, 0xC7, 0xF2)), OverlaySettings.MachOutlineWidth, OverlaySettings.SpotFontOpacity);
                labelY += OverlaySettings.MachFontSize + 2;
            }

            if (OverlaySettings.SpotShowRelativeSpeed && target.ClosureSpeed.HasValue)
            {
                // The format +0;-0;0 rounds to whole m/s and always shows a sign for nonzero
                // values. For example, 12.6 prints +13 and -4.2 prints -4.
                DrawOutlinedText(context, $"{target.ClosureSpeed.Value:+0;-0;0} m/s", new Point(point.X + 14, labelY), OverlaySettings.RelativeFontSize, ParseColor(OverlaySettings.RelativeTextColor, Color.FromRgb(0x19, 0xF2, 0x4F)), OverlaySettings.RelativeOutlineWidth, OverlaySettings.SpotFontOpacity);
            }
        }
    }

    /// <summary>
    /// Draws an upward-pointing filled triangle around center. With size 12, the apex is 12 px up
    /// and the base corners are 9.6 px to each side and 8.4 px down.
    /// </summary>
    private static void DrawTriangle(DrawingContext context, Point center, double size, IBrush brush, double outlineWidth)
    {
        var geometry = new StreamGeometry();
        using (var ctx = geometry.Open())
        {
            ctx.BeginFigure(new Point(center.X, center.Y - size), true);
            ctx.LineTo(new Point(center.X + size * 0.8, center.Y + size * 0.7));
            ctx.LineTo(new Point(center.X - size * 0.8, center.Y + size * 0.7));
            ctx.EndFigure(true);
        }

        // An outline width of zero or less means no pen, so only the fill is drawn.
        var pen = outlineWidth > 0 ? new Pen(Brushes.Black, outlineWidth) : null;
        context.DrawGeometry(brush, pen, geometry);
    }
}
