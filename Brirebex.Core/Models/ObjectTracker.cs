/*
 * Keeps the last position for each object id and turns each new position into smoothed speed
 * estimates. Callers must reuse an id across polls for motion to appear.
 */
namespace Brirebex.Core.Models;

public sealed class ObjectTracker
{
    private readonly Dictionary<string, TrackPoint> _last = new(StringComparer.Ordinal);

    public MotionEstimate Update(string id, double? x, double? y)
    {
        // A missing coordinate leaves the stored point untouched.
        if (x is null || y is null) return MotionEstimate.Empty;
        var now = DateTimeOffset.UtcNow;
        // A first sighting only records a baseline, since speed needs two points.
        if (!_last.TryGetValue(id, out var previous))
        {
            _last[id] = new TrackPoint(x.Value, y.Value, now, null, null);
            return MotionEstimate.Empty;
        }

        // A one-millisecond floor avoids dividing by zero when two updates share a timestamp.
        var seconds = Math.Max(0.001, (now - previous.UpdatedAt).TotalSeconds);
        var dx = x.Value - previous.X;
        var dy = y.Value - previous.Y;
        var speedMetersPerSecond = Math.Sqrt(dx * dx + dy * dy) * 100000d / seconds;
        // Speed is divided by 343 and capped at 5, e.g. 686 gives 2.
        var mach = Math.Clamp(speedMetersPerSecond / 343d, 0d, 5d);
        // Exponential smoothing keeps 0.72 of history and 0.28 of the new sample; closure speed
        // uses 0.65 and 0.35.
        var mergedMach = previous.Mach is null ? mach : previous.Mach.Value * 0.72 + mach * 0.28;
        var mergedClosure = previous.ClosureSpeed is null ? speedMetersPerSecond : previous.ClosureSpeed.Value * 0.65 + speedMetersPerSecond * 0.35;
        _last[id] = new TrackPoint(x.Value, y.Value, now, mergedMach, mergedClosure);
        return new MotionEstimate(mergedMach, mergedClosure);
    }

    private sealed record TrackPoint(double X, double Y, DateTimeOffset UpdatedAt, double? Mach, double? ClosureSpeed);
}

public readonly record struct MotionEstimate(double? Mach, double? ClosureSpeed)
{
    public static MotionEstimate Empty { get; } = new(null, null);
}
