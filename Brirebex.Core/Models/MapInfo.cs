/*
 * Reads map bounds and grid steps from a JSON object that may spell them in several ways, and
 * merges the sources by a fixed priority. Each bound comes from the first source that supplies it:
 * flat keys, then the map_min and map_max arrays, then the nested bounds pair, then grid_size.
 * Later sources only fill values that are still null, through ??=. Grid steps come only from
 * grid_steps. Numbers may arrive as JSON numbers or as numeric strings.
 */
using System.Text.Json;

namespace Brirebex.Core.Models;

/// <summary>
/// Static bounds and grid-cell values of the current map.
/// </summary>
public sealed class MapInfo
{
    public MapInfo(double? minX, double? maxX, double? minY, double? maxY, double? gridStepX, double? gridStepY, string raw)
    {
        MinX = minX;
        MaxX = maxX;
        MinY = minY;
        MaxY = maxY;
        GridStepX = gridStepX;
        GridStepY = gridStepY;
        Raw = raw;
    }

    public double? MinX { get; }
    public double? MaxX { get; }
    public double? MinY { get; }
    public double? MaxY { get; }
    public double? GridStepX { get; }
    public double? GridStepY { get; }
    public string Raw { get; }

    public static MapInfo Empty { get; } = new(null, null, null, null, null, null, null!);

    public static MapInfo FromJson(string json)
    {
        // Text that is not valid JSON makes JsonDocument.Parse throw JsonException, and that
        // exception reaches the caller.
        using var document = JsonDocument.Parse(json);
        var root = document.RootElement;
        var minX = ReadNumber(root, "min_x", "xmin", "map_min_x");
        var maxX = ReadNumber(root, "max_x", "xmax", "map_max_x");
        var minY = ReadNumber(root, "min_y", "ymin", "map_min_y");
        var maxY = ReadNumber(root, "max_y", "ymax", "map_max_y");

        if (root.TryGetProperty("map_min", out var mapMin) && mapMin.ValueKind == JsonValueKind.Array)
        {
            minX ??= ReadArrayNumber(mapMin, 0);
            minY ??= ReadArrayNumber(mapMin, 1);
        }

        if (root.TryGetProperty("map_max", out var mapMax) && mapMax.ValueKind == JsonValueKind.Array)
        {
            maxX ??= ReadArrayNumber(mapMax, 0);
            maxY ??= ReadArrayNumber(mapMax, 1);
        }

        // Expects [[minX, minY], [maxX, maxY]]; unless both entries are arrays, the whole bounds
        // property is ignored.
        if (root.TryGetProperty("bounds", out var bounds) && bounds.ValueKind == JsonValueKind.Array && bounds.GetArrayLength() >= 2)
        {
            if (bounds[0].ValueKind == JsonValueKind.Array && bounds[1].ValueKind == JsonValueKind.Array)
            {
                minX ??= ReadArrayNumber(bounds[0], 0);
                minY ??= ReadArrayNumber(bounds[0], 1);
                maxX ??= ReadArrayNumber(bounds[1], 0);
                maxY ??= ReadArrayNumber(bounds[1], 1);
            }
        }

        // Read as an extent from the origin: {"grid_size":[4096,2048]} with no other bounds gives
        // min 0,0 and max 4096,2048. Values already known are kept.
        if (root.TryGetProperty("grid_size", out var gridSize) && gridSize.ValueKind == JsonValueKind.Array)
        {
            minX ??= 0;
            minY ??= 0;
            maxX ??= ReadArrayNumber(gridSize, 0);
            maxY ??= ReadArrayNumber(gridSize, 1);
        }

        double? gridStepX = null;
        double? gridStepY = null;
        if (root.TryGetProperty("grid_steps", out var gridSteps) && gridSteps.ValueKind == JsonValueKind.Array)
        {
            gridStepX = ReadArrayNumber(gridSteps, 0);
            gridStepY = ReadArrayNumber(gridSteps, 1);
        }

        return new MapInfo(minX, maxX, minY, maxY, gridStepX, gridStepY, json);
    }

    /// <summary>
    /// An alias whose value is neither a number nor a parseable string is skipped in favour of the
    /// next alias. A non-object element gives null.
    /// </summary>
    private static double? ReadNumber(JsonElement element, params string[] names)
    {
        foreach (var name in names)
        {
            if (element.ValueKind != JsonValueKind.Object || !element.TryGetProperty(name, out var value))
            {
                continue;
            }

            var number = ReadNumber(value);
            if (number is not null)
            {
                return number;
            }
        }

        return null;
    }

    private static double? ReadNumber(JsonElement value)
    {
        switch (value.ValueKind)
        {
            // A number that TryGetDouble cannot read fails the when guard, reaches default and
            // gives null.
            case JsonValueKind.Number when value.TryGetDouble(out var number):
                return number;
            case JsonValueKind.String:
                return ParseNumber(value.GetString());
            default:
                return null;
        }
    }

    /// <summary>
    /// Gives null when the element is not an array or is too short, so [5] read at index 1 gives
    /// null rather than throwing.
    /// </summary>
    private static double? ReadArrayNumber(JsonElement array, int index) =>
        array.ValueKind != JsonValueKind.Array || array.GetArrayLength() <= index ? null : ReadNumber(array[index]);

    /// <summary>
    /// Parses with the invariant culture first, then again with commas turned into dots: "12,5"
    /// gives 12.5, and blank text gives null.
    /// </summary>
    private static double? ParseNumber(string? text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return null;
        }

        if (double.TryParse(text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var value))
        {
            return value;
        }

        return double.TryParse(text.Replace(',', '.'), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value)
            ? value
            : null;
    }
}
