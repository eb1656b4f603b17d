/*
 * Flattens a JSON telemetry document into a map from dotted key paths to text, keeping the
 * original text. Each reading then looks up its aliases through GetNumber on every access, so
 * nothing is cached. Mach and climb angle are derived from those readings, and missing or
 * unparsable input gives null rather than an error.
 */
using System.Text.Json;

namespace Brirebex.Core.Models;

/// <summary>
/// Flattened flight/control data. It accepts flat and nested key spellings so that nearly
/// identical readings exposed with different shapes can be read the same way.
/// </summary>
public sealed class FlightState
{
    /// <summary>
    /// Returned for blank or malformed input; it holds no values, so every reading on it is null.
    /// </summary>
    public static FlightState Empty { get; } = new(new Dictionary<string, string>(StringComparer.Ordinal), "{}");

    public FlightState(IReadOnlyDictionary<string, string> values, string rawJson)
    {
        Values = values;
        RawJson = rawJson;
    }

    public IReadOnlyDictionary<string, string> Values { get; }
    public string RawJson { get; }

    public double? TrueAirspeedKmh => GetNumber("TAS, km/h", "TAS", "true_air_speed");
    public double? IndicatedAirspeedKmh => GetNumber("IAS, km/h", "IAS", "indicated_air_speed");
    public double? VerticalSpeedMetersPerSecond => GetNumber("Vy, m/s", "Vy", "vertical_speed");
    public double? AltitudeMeters => GetNumber("H, m", "H", "altitude");
    public double? Mach => CalculateMach();
    public double? ClimbAngleDegrees => CalculateClimbAngle();

    /// <summary>
    /// Blank text and text that fails to parse both give Empty instead of throwing.
    /// </summary>
    public static FlightState FromJson(string json)
    {
        if (string.IsNullOrWhiteSpace(json))
        {
            return Empty;
        }

        try
        {
            using var document = JsonDocument.Parse(json);
            var values = new Dictionary<string, string>(StringComparer.Ordinal);
            Flatten(document.RootElement, values, null);
            return new FlightState(values, json);
        }
        catch (JsonException)
        {
            return Empty;
        }
    }

    /// <summary>
    /// Tries the names in order and returns the first one that is present and parses; a present but
    /// unparsable value falls through to the next alias. Keys match ordinally, so case must agree,
    /// and "12,5" is accepted on the second try as 12.5.
    /// </summary>
    public double? GetNumber(params string[] names)
    {
        foreach (var name in names)
        {
            if (!Values.TryGetValue(name, out var raw))
            {
                continue;
            }

            if (double.TryParse(raw, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var value))
            {
                return value;
            }

            if (double.TryParse(raw.Replace(',', '.'), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value))
            {
                return value;
            }
        }

        return null;
    }

    private double? CalculateMach()
    {
        // Speed is converted to m/s and divided by a fixed 343 m/s: 1234.8 km/h is 343 m/s, giving
        // Mach 1.0. Results are clamped to 0..5.
        var speedKmh = TrueAirspeedKmh ?? IndicatedAirspeedKmh ?? GetNumber("M, km/h");
        if (speedKmh is null || speedKmh.Value <= 0)
        {
            return null;
        }

        return Math.Clamp((speedKmh.Value / 3.6) / 343.0, 0.0, 5.0);
    }

    private double? CalculateClimbAngle()
    {
        var speedKmh = TrueAirspeedKmh ?? IndicatedAirspeedKmh;
        var vy = VerticalSpeedMetersPerSecond;
        // The angle is asin(Vy / speed): 360 km/h is 100 m/s, so Vy 50 gives 30 degrees. The ratio
        // is clamped to -1..1, so a Vy larger than the speed gives ±90 instead of NaN.
        if (speedKmh is null || vy is null || speedKmh.Value <= 1.0)
        {
            return null;
        }

        var speedMetersPerSecond = speedKmh.Value / 3.6;
        return Math.Asin(Math.Clamp(vy.Value / speedMetersPerSecond, -1.0, 1.0)) * 180.0 / Math.PI;
    }

    /// <summary>
    /// {"a":{"b":[1,2]}} yields "a.b[0]"="1" and "a.b[1]"="2". JSON null is dropped, a scalar root
    /// has no prefix and is ignored, and a later duplicate path overwrites an earlier one.
    /// </summary>
    private static void Flatten(JsonElement element, Dictionary<string, string> values, string? prefix)
    {
        switch (element.ValueKind)
        {
            case JsonValueKind.Object:
                foreach (var property in element.EnumerateObject())
                {
                    var next = prefix is null ? property.Name : $"{prefix}.{property.Name}";
                    Flatten(property.Value, values, next);
                }
                break;
            case JsonValueKind.Array:
                var index = 0;
                foreach (var item in element.EnumerateArray())
                {
                    Flatten(item, values, prefix is null ? $"[{index}]" : $"{prefix}[{index}]");
                    index++;
                }
                break;
            case JsonValueKind.String:
                if (prefix is not null)
                {
                    values[prefix] = element.GetString() ?? string.Empty;
                }
                break;
            case JsonValueKind.Number:
            case JsonValueKind.True:
            case JsonValueKind.False:
                if (prefix is not null)
                {
                    values[prefix] = element.ToString();
                }
                break;
        }
    }
}
