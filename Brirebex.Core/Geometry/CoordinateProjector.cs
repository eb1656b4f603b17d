/*
 * Projects a map object's raw X/Y into a viewport rectangle, normalizing each axis against the
 * map's bounds when both are known, and gives a rough straight-line distance between two objects.
 * Objects missing a coordinate, or a viewport with no area, produce null or NaN instead of a
 * point.
 */
using Brirebex.Core.Models;

namespace Brirebex.Core.Geometry;

public static class CoordinateProjector
{
    public static ProjectedPoint? Project(MapObject obj, MapInfo mapInfo, MapViewport viewport)
    {
        if (obj.X is null || obj.Y is null || viewport.Width <= 0 || viewport.Height <= 0)
        {
            return null;
        }

        // Each axis is normalized separately, so a viewport that is not square stretches the map
        // instead of letterboxing it.
        var nx = Normalize(obj.X.Value, mapInfo.MinX, mapInfo.MaxX);
        var ny = Normalize(obj.Y.Value, mapInfo.MinY, mapInfo.MaxY);
        return new ProjectedPoint(viewport.Left + nx * viewport.Width, viewport.Top + ny * viewport.Height);
    }

    public static double ApproximateDistanceKm(MapObject a, MapObject b)
    {
        if (a.X is null || a.Y is null || b.X is null || b.Y is null)
        {
            return double.NaN;
        }

        var dx = a.X.Value - b.X.Value;
        var dy = a.Y.Value - b.Y.Value;
        // The coordinate distance is scaled by 100, e.g. dx 0.03 and dy 0.04 give 0.05 * 100 = 5.
        return Math.Sqrt(dx * dx + dy * dy) * 100d;
    }

    private static double Normalize(double value, double? min, double? max)
    {
        // Bounds are used only when both exist and differ; values beyond them clamp, e.g. min 0,
        // max 200, value 250 gives 1.
        if (min is not null && max is not null && Math.Abs(max.Value - min.Value) > double.Epsilon)
        {
            return Math.Clamp((value - min.Value) / (max.Value - min.Value), 0d, 1d);
        }

        if (value is >= 0d and <= 1d)
        {
            return value;
        }

        // Without usable bounds, values outside 0..1 are read as a -1..1 range, e.g. -0.5 becomes
        // 0.25.
        return Math.Clamp((value + 1d) / 2d, 0d, 1d);
    }
}

public readonly record struct MapViewport(double Left, double Top, double Width, double Height)
{
    public double Right => Left + Width;
    public double Bottom => Top + Height;
}

public readonly record struct ProjectedPoint(double X, double Y);
