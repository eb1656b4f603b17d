/*
 * Parses a JSON list of map markers into MapObject values, each tagged with a kind and flags taken
 * from its text fields and colour. FromJson accepts a bare array or an object with an objects
 * array, and any other shape gives an empty list. FromElement reads each field through alias lists
 * and fills position and direction from scalar keys, then from two-element arrays. It classifies
 * the object and passes its id and position to the shared ObjectTracker, whose result supplies
 * Mach and ClosureSpeed. Flight state only affects the object classified as Player.
 */
using System.Text.Json;

namespace Brirebex.Core.Models;

public sealed class MapObject
{
    public required string Id { get; init; }
    public string? Name { get; init; }
    public string? Type { get; init; }
    public string? Icon { get; init; }
    public string? Team { get; init; }
    public string? Color { get; init; }
    public double? X { get; init; }
    public double? Y { get; init; }
    public double? DirectionX { get; init; }
    public double? DirectionY { get; init; }
    public double? HeadingRadians { get; init; }
    public double? Mach { get; init; }
    public double? ClosureSpeed { get; init; }
    public double? ClimbAngleDegrees { get; init; }
    public MapObjectKind Kind { get; init; }
    public bool IsPlayer { get; init; }
    public bool IsAircraft { get; init; }
    public bool IsObjective { get; init; }
    public bool IsEnemyBombingPoint { get; init; }
    public string RawJson { get; init; } = "{}";

    /// <summary>
    /// A missing flight state becomes FlightState.Empty, so the player's Mach then comes only from
    /// the tracker and its climb angle is null. Invalid JSON throws from Parse.
    /// </summary>
    public static IReadOnlyList<MapObject> FromJson(string json, ObjectTracker tracker, FlightState? flightState = null)
    {
        using var document = JsonDocument.Parse(json);
        var root = document.RootElement;
        var elements = root.ValueKind switch
        {
            JsonValueKind.Array => root.EnumerateArray(),
            JsonValueKind.Object when root.TryGetProperty("objects", out var objects) && objects.ValueKind == JsonValueKind.Array => objects.EnumerateArray(),
            _ => Enumerable.Empty<JsonElement>(),
        };

        return elements.Select((item, index) => FromElement(item, index, tracker, flightState ?? FlightState.Empty)).ToArray();
    }

    private static MapObject FromElement(JsonElement element, int index, ObjectTracker tracker, FlightState flightState)
    {
        var name = ReadString(element, "name", "title", "label");
        var type = ReadString(element, "type", "object_type");
        var icon = ReadString(element, "icon", "icon_type");
        var team = ReadString(element, "team", "army", "side");
        var color = ReadString(element, "color", "colour");
        // Without id or uid, the generated id joins name, type, icon and list index. For example,
        // "object:unknown:none:3" is the fourth element when it has none of those fields, so the
        // same object gets a different id if its place in the list changes.
        var id = ReadString(element, "id", "uid") ?? StableId(name, type, icon, index);

        double? x = ReadNumber(element, "x", "sx", "lon");
        double? y = ReadNumber(element, "y", "sy", "lat");
        // The array forms only fill components that are still null: {"x":10,"pos":[1,2]} gives x
        // 10 and y 2.
        ReadVector(element, ref x, ref y, "pos", "position", "coord", "coords", "location");

        double? dx = ReadNumber(element, "dx", "dir_x", "vx");
        double? dy = ReadNumber(element, "dy", "dir_y", "vy");
        ReadVector(element, ref dx, ref dy, "dir", "direction", "velocity", "vector");

        // "dir" is tried here too, but an array value is neither a number nor a string, so
        // ReadNumber skips it and moves on to "heading".
        var heading = NormalizeHeading(ReadNumber(element, "angle", "rotation", "dir", "heading"));

        // All text fields are joined and lower-cased, so a match in any of them counts; "own" and
        // "air" count only as whole words, so "town", "airfield" and "repair" do not match.
        var classifier = $"{name} {type} {icon} {team}".ToLowerInvariant();
        var kind = Classify(classifier, color);
        var isPlayer = kind == MapObjectKind.Player;
        // Aircraft status depends on text alone, so an object classified as Player only by its
        // colour is not an aircraft unless a keyword matches.
        var isAircraft = IsWord(classifier, "air") || classifier.Contains("aircraft", StringComparison.Ordinal)
            || classifier.Contains("plane", StringComparison.Ordinal)
            || classifier.Contains("fighter", StringComparison.Ordinal)
            || classifier.Contains("bomber", StringComparison.Ordinal)
            || classifier.Contains("attacker", StringComparison.Ordinal)
            || classifier.Contains("interceptor", StringComparison.Ordinal)
            || classifier.Contains("player", StringComparison.Ordinal);
        // Requires the Enemy kind, so "squad bombing_point" becomes Squad and is neither an enemy
        // bombing point nor an objective.
        var isEnemyBombingPoint = classifier.Contains("bombing_point", StringComparison.Ordinal) && kind == MapObjectKind.Enemy;
        // Objective words count whatever the kind is, so "enemy capture zone" has the Enemy kind
        // and is still an objective.
        var isObjective = kind == MapObjectKind.Objective
            || isEnemyBombingPoint
            || classifier.Contains("capture", StringComparison.Ordinal)
            || classifier.Contains("zone", StringComparison.Ordinal)
            || classifier.Contains("objective", StringComparison.Ordinal);

        // Called once per element, even when the coordinates are null. For the player, the
        // flight-state Mach is used when it is not null and replaces the tracker's value.
        var motion = tracker.Update(id, x, y);
        return new MapObject
        {
            Id = id,
            Name = name,
            Type = type,
            Icon = icon,
            Team = team,
            Color = color,
            X = x,
            Y = y,
            DirectionX = dx,
            DirectionY = dy,
            HeadingRadians = heading,
            Mach = isPlayer ? flightState.Mach ?? motion.Mach : motion.Mach,
            ClosureSpeed = motion.ClosureSpeed,
            ClimbAngleDegrees = isPlayer ? flightState.ClimbAngleDegrees : null,
            Kind = kind,
            IsPlayer = isPlayer,
            IsAircraft = isAircraft,
            IsObjective = isObjective,
            IsEnemyBombingPoint = isEnemyBombingPoint,
            RawJson = element.GetRawText(),
        };
    }

    /// <summary>
    /// The first matching keyword group wins, in this order: player, squad, enemy, ally, objective.
    /// Colour decides only when no keyword matches. So "player enemy" is Player, and "squad" beats
    /// "enemy".
    /// </summary>
    private static MapObjectKind Classify(string classifier, string? color)
    {
        if (classifier.Contains("player", StringComparison.Ordinal)
            || IsWord(classifier, "own")
            || classifier.Contains("self", StringComparison.Ordinal))
        {
            return MapObjectKind.Player;
        }

        if (classifier.Contains("squad", StringComparison.Ordinal))
        {
            return MapObjectKind.Squad;
        }

        if (classifier.Contains("enemy", StringComparison.Ordinal)
            || classifier.Contains("hostile", StringComparison.Ordinal)
            || classifier.Contains("bombing_point", StringComparison.Ordinal))
        {
            return MapObjectKind.Enemy;
        }

        if (classifier.Contains("ally", StringComparison.Ordinal)
            || classifier.Contains("friendly", StringComparison.Ordinal)
            || classifier.Contains("defending_point", StringComparison.Ordinal))
        {
            return MapObjectKind.Ally;
        }

        if (classifier.Contains("capture", StringComparison.Ordinal)
            || classifier.Contains("objective", StringComparison.Ordinal)
            || classifier.Contains("zone", StringComparison.Ordinal))
        {
            return MapObjectKind.Objective;
        }

        return ClassifyColor(color);
    }

    private static MapObjectKind ClassifyColor(string? color)
    {
        if (string.IsNullOrWhiteSpace(color))
        {
            return MapObjectKind.Unknown;
        }

        var value = color.Trim();
        // Only "#RRGGBB" is read; short or alpha forms and non-hex digits give Unknown.
        if (value.StartsWith('#') && value.Length == 7 && value.Skip(1).All(char.IsAsciiHexDigit))
        {
            var r = Convert.ToInt32(value.Substring(1, 2), 16);
            var g = Convert.ToInt32(value.Substring(3, 2), 16);
            var b = Convert.ToInt32(value.Substring(5, 2), 16);
            return ClassifyRgb(r, g, b);
        }

        return MapObjectKind.Unknown;
    }

    /// <summary>
    /// Checks the 0..255 channels in order. All above 210 gives Player (#F0F0F0). Red above 160 and
    /// more than 1.25 times both other channels gives Enemy (#FF4040, since 255 &gt; 80). Green and
    /// blue above 120 with red below 120 gives Ally (#40C0C0). Otherwise high red, middling green
    /// and low blue gives Player: #C8A040 (200, 160, 64) misses Enemy because 200 is not above 160
    /// × 1.25.
    /// </summary>
    private static MapObjectKind ClassifyRgb(int r, int g, int b)
    {
        if (r > 210 && g > 210 && b > 210)
        {
            return MapObjectKind.Player;
        }

        if (r > 160 && r > g * 1.25 && r > b * 1.25)
        {
            return MapObjectKind.Enemy;
        }

        if (g > 120 && b > 120 && r < 120)
        {
            return MapObjectKind.Ally;
        }

        return r > 185 && g > 145 && b < 130 ? MapObjectKind.Player : MapObjectKind.Unknown;
    }

    /// <summary>
    /// Letters may not touch the word on either side, but digits, spaces and underscores may, so
    /// "own_unit" matches "own" while "owner" does not.
    /// </summary>
    private static bool IsWord(string classifier, string word) =>
        System.Text.RegularExpressions.Regex.IsMatch(classifier, $"(?<![a-z]){word}(?![a-z])");

    /// <summary>
    /// Values beyond ±2π are taken as degrees and converted, so a small degree value such as 5 is
    /// read as radians. The result is then wrapped into -π..π: 90 gives about 1.571, and 270
    /// becomes about 4.712 and then -1.571. NaN and infinity give null.
    /// </summary>
    private static double? NormalizeHeading(double? heading)
    {
        if (heading is null || !double.IsFinite(heading.Value))
        {
            return null;
        }

        var value = heading.Value;
        if (Math.Abs(value) > Math.PI * 2)
        {
            value *= Math.PI / 180.0;
        }

        while (value < -Math.PI)
        {
            value += Math.PI * 2;
        }

        while (value > Math.PI)
        {
            value -= Math.PI * 2;
        }

        return value;
    }

    private static string StableId(string? name, string? type, string? icon, int index) =>
        $"{name ?? "object"}:{type ?? "unknown"}:{icon ?? "none"}:{index}";

    /// <summary>
    /// Numbers and booleans are returned as text, so an id of 42 becomes "42". Null, object and
    /// array values are skipped in favour of the next alias.
    /// </summary>
    private static string? ReadString(JsonElement element, params string[] names)
    {
        foreach (var name in names)
        {
            if (!element.TryGetProperty(name, out var value))
            {
                continue;
            }

            if (value.ValueKind == JsonValueKind.String)
            {
                return value.GetString();
            }

            if (value.ValueKind is JsonValueKind.Number or JsonValueKind.True or JsonValueKind.False)
            {
                return value.ToString();
            }
        }

        return null;
    }

    /// <summary>
    /// A string alias that doesn't parse is skipped, so the next alias can still supply the number.
    /// </summary>
    private static double? ReadNumber(JsonElement element, params string[] names)
    {
        foreach (var name in names)
        {
            if (!element.TryGetProperty(name, out var value))
            {
                continue;
            }

            if (value.ValueKind == JsonValueKind.Number && value.TryGetDouble(out var number))
            {
                return number;
            }

            if (value.ValueKind == JsonValueKind.String && ParseNumber(value.GetString()) is { } parsed)
            {
                return parsed;
            }
        }

        return null;
    }

    /// <summary>
    /// Returns at once when both components are known. Only the first alias holding an array of at
    /// least two elements is used, even if its items don't parse, and the aliases after it are not
    /// consulted.
    /// </summary>
    private static void ReadVector(JsonElement element, ref double? x, ref double? y, params string[] names)
    {
        if (x is not null && y is not null)
        {
            return;
        }

        foreach (var name in names)
        {
            if (!element.TryGetProperty(name, out var value) || value.ValueKind != JsonValueKind.Array || value.GetArrayLength() < 2)
            {
                continue;
            }

            x ??= ReadNumberValue(value[0]);
            y ??= ReadNumberValue(value[1]);
            return;
        }
    }

    private static double? ReadNumberValue(JsonElement value)
    {
        return value.ValueKind switch
        {
            JsonValueKind.Number when value.TryGetDouble(out var number) => number,
            JsonValueKind.String => ParseNumber(value.GetString()),
            _ => null,
        };
    }

    /// <summary>
    /// Parses with the invariant culture first, then with commas turned into dots, so "-3,5" gives
    /// -3.5.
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
