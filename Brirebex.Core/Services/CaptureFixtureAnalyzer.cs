/*
 * Inspects a directory of captured endpoint files and builds a quality report on whether they can
 * drive a replay. AnalyzeDirectory first records which of six named files exist. It then reads
 * each present file into a model; map info and objects turn read or JSON failures into warnings,
 * while the other readers turn only read failures into warnings. From those models it derives
 * object counts, field coverage, unknown-object samples and telemetry flags. All steps append to
 * one shared warnings list, so reader warnings come first, then field-inspection warnings, then
 * the summary checks. CaptureFixtureReport stores the results and renders them as text.
 */
using Brirebex.Core.Models;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace Brirebex.Core.Services;

public static class CaptureFixtureAnalyzer
{
    /// <summary>
    /// Each of these files gets a "Missing required file" warning when absent. The same three names
    /// are written out again in CaptureFixtureReport.HasRequiredFiles, so the two lists must change
    /// together.
    /// </summary>
    private static readonly string[] RequiredFiles =
    [
        "map_info.json",
        "map_obj.json",
        "map.img"
    ];

    /// <summary>
    /// These files are only recorded as present or absent, and a missing one adds no warning of its
    /// own.
    /// </summary>
    private static readonly string[] OptionalFiles =
    [
        "state.json",
        "hudmsg.json",
        "gamechat.json"
    ];

    /// <summary>
    /// The path is made absolute first, so the report shows where the files were actually read
    /// from, and every reader joins that absolute path with a fixed file name.
    /// </summary>
    public static CaptureFixtureReport AnalyzeDirectory(string directory)
    {
        var fullPath = Path.GetFullPath(directory);
        // ToDictionary throws on a duplicate key, so no name may appear in both arrays. The
        // ordinal comparer means later lookups must use the exact lower-case names.
        var files = RequiredFiles.Concat(OptionalFiles)
            .ToDictionary(
                name => name,
                name => File.Exists(Path.Combine(fullPath, name)),
                StringComparer.Ordinal);

        var warnings = new List<string>();
        foreach (var required in RequiredFiles)
        {
            if (!files[required])
            {
                warnings.Add($"Missing required file: {required}");
            }
        }

        var mapInfo = ReadMapInfo(fullPath, warnings);
        // Flight state is read before objects because the object parser takes it as input.
        var flightState = ReadFlightState(fullPath, warnings);
        var objects = ReadObjects(fullPath, flightState, warnings);
        var hudMessages = ReadMessages(fullPath, "hudmsg.json", warnings);
        var chatMessages = ReadMessages(fullPath, "gamechat.json", warnings);
        var mapImageBytes = ReadMapImageBytes(fullPath, warnings);

        var playerCount = objects.Count(o => o.IsPlayer);
        // The allied count includes squad and the player's own aircraft, as the app counts allies.
        // For example, 3 ally, 2 enemy and 1 player aircraft give allied=4 and enemy=2.
        var alliedCount = objects.Count(o => o.IsAircraft && o.Kind is MapObjectKind.Ally or MapObjectKind.Squad or MapObjectKind.Player);
        var enemyCount = objects.Count(o => o.IsAircraft && o.Kind == MapObjectKind.Enemy);
        var objectiveCount = objects.Count(o => o.IsObjective);
        var unknownCount = objects.Count(o => o.Kind == MapObjectKind.Unknown);
        // This runs after all readers, so any field-inspection warnings follow the read warnings.
        var objectFields = CollectObjectFieldStats(objects, warnings);
        var unknownSamples = CollectUnknownObjectSamples(objects);
        // Only the first 40 names in ordinal order are kept, while StateFieldCount still reports
        // the full count. For example, with 55 fields the report lists 40 names and a count of 55.
        var stateFieldNames = flightState.Values.Keys.Order(StringComparer.Ordinal).Take(40).ToArray();

        // This fires only when the file exists, so a missing map_obj.json produces only the
        // missing-file warning.
        if (objects.Count == 0 && files["map_obj.json"])
        {
            warnings.Add("map_obj.json parsed successfully but did not contain any recognized objects.");
        }

        // The player and enemy checks are skipped when there are no objects at all, so an empty
        // capture does not stack these warnings on top of the ones above.
        if (objects.Count > 0 && playerCount == 0)
        {
            warnings.Add("No player object was detected; follow/rotate/player panel behavior may need map_obj tuning.");
        }

        if (objects.Count > 0 && enemyCount == 0)
        {
            warnings.Add("No enemy aircraft were detected; spot radar tuning needs a richer capture.");
        }

        if (unknownCount > 0)
        {
            warnings.Add("Some map objects were not classified; inspect the unknown object samples and object field coverage.");
        }

        // All four bounds must be set to pass. An absent map_info.json skips this check because it
        // already has a missing-file warning.
        if (!HasMapBounds(mapInfo) && files["map_info.json"])
        {
            warnings.Add("Map bounds or grid size were not detected; projection may fall back to normalized coordinates.");
        }

        if (flightState.Values.Count == 0 && files["state.json"])
        {
            warnings.Add("state.json did not contain parseable telemetry fields.");
        }

        // Speed telemetry counts as present when either true or indicated airspeed was parsed.
        return new CaptureFixtureReport(
            fullPath,
            files,
            mapInfo,
            objects.Count,
            playerCount,
            alliedCount,
            enemyCount,
            objectiveCount,
            unknownCount,
            mapImageBytes,
            flightState.Values.Count,
            flightState.TrueAirspeedKmh.HasValue || flightState.IndicatedAirspeedKmh.HasValue,
            flightState.AltitudeMeters.HasValue,
            flightState.Mach,
            hudMessages.Count,
            chatMessages.Count,
            objectFields,
            unknownSamples,
            stateFieldNames,
            warnings);
    }

    /// <summary>
    /// An absent file returns MapInfo.Empty without a warning, since the missing-file warning
    /// already covers it. IO and JSON failures add a warning and give the same empty result.
    /// </summary>
    private static MapInfo ReadMapInfo(string directory, List<string> warnings)
    {
        var path = Path.Combine(directory, "map_info.json");
        if (!File.Exists(path))
        {
            return MapInfo.Empty;
        }

        try
        {
            return MapInfo.FromJson(File.ReadAllText(path));
        }
        catch (Exception ex) when (ex is IOException or JsonException)
        {
            warnings.Add($"map_info.json could not be parsed: {ex.Message}");
            return MapInfo.Empty;
        }
    }

    /// <summary>
    /// A new ObjectTracker is created on each call and passed to the parser together with the
    /// flight state read earlier.
    /// </summary>
    private static IReadOnlyList<MapObject> ReadObjects(string directory, FlightState flightState, List<string> warnings)
    {
        var path = Path.Combine(directory, "map_obj.json");
        if (!File.Exists(path))
        {
            return [];
        }

        try
        {
            return MapObject.FromJson(File.ReadAllText(path), new ObjectTracker(), flightState);
        }
        catch (Exception ex) when (ex is IOException or JsonException)
        {
            warnings.Add($"map_obj.json could not be parsed: {ex.Message}");
            return [];
        }
    }

    /// <summary>
    /// Only read failures are turned into a warning here; whatever FlightState.FromJson produces is
    /// returned as is.
    /// </summary>
    private static FlightState ReadFlightState(string directory, List<string> warnings)
    {
        var path = Path.Combine(directory, "state.json");
        if (!File.Exists(path))
        {
            return FlightState.Empty;
        }

        try
        {
            return FlightState.FromJson(File.ReadAllText(path));
        }
        catch (IOException ex)
        {
            warnings.Add($"state.json could not be read: {ex.Message}");
            return FlightState.Empty;
        }
    }

    /// <summary>
    /// Shared by the HUD and chat files. fileName both locates the file and labels any warning.
    /// </summary>
    private static IReadOnlyList<BattleMessage> ReadMessages(string directory, string fileName, List<string> warnings)
    {
        var path = Path.Combine(directory, fileName);
        if (!File.Exists(path))
        {
            return [];
        }

        try
        {
            return BattleMessage.FromJson(File.ReadAllText(path));
        }
        catch (IOException ex)
        {
            warnings.Add($"{fileName} could not be read: {ex.Message}");
            return [];
        }
    }

    /// <summary>
    /// Only the file length is read; the image contents are never loaded. Null means the file is
    /// absent or could not be inspected, and IsUsableForReplay treats null as zero bytes.
    /// </summary>
    private static long? ReadMapImageBytes(string directory, List<string> warnings)
    {
        var path = Path.Combine(directory, "map.img");
        if (!File.Exists(path))
        {
            return null;
        }

        try
        {
            return new FileInfo(path).Length;
        }
        catch (IOException ex)
        {
            warnings.Add($"map.img could not be inspected: {ex.Message}");
            return null;
        }
    }

    private static bool HasMapBounds(MapInfo info)
        => info.MinX.HasValue && info.MaxX.HasValue && info.MinY.HasValue && info.MaxY.HasValue;

    /// <summary>
    /// Counts how many times each top-level property name appears across the raw JSON of all
    /// objects; a name repeated inside one object is counted each time. Roots that are not JSON
    /// objects are skipped silently. Malformed JSON adds a warning naming the object id, and the
    /// loop continues. Results sort by count descending, then by name; for example x:5, id:5,
    /// icon:3 gives id, x, icon.
    /// </summary>
    private static IReadOnlyList<CaptureFieldStat> CollectObjectFieldStats(IReadOnlyList<MapObject> objects, List<string> warnings)
    {
        var counts = new Dictionary<string, int>(StringComparer.Ordinal);
        foreach (var obj in objects)
        {
            try
            {
                // The using declaration disposes each parsed document at the end of its iteration,
                // including when the loop continues early.
                using var document = JsonDocument.Parse(obj.RawJson);
                if (document.RootElement.ValueKind != JsonValueKind.Object)
                {
                    continue;
                }

                foreach (var property in document.RootElement.EnumerateObject())
                {
                    counts[property.Name] = counts.TryGetValue(property.Name, out var count) ? count + 1 : 1;
                }
            }
            catch (JsonException ex)
            {
                warnings.Add($"Could not inspect raw object fields for {obj.Id}: {ex.Message}");
            }
        }

        return counts
            .OrderByDescending(item => item.Value)
            .ThenBy(item => item.Key, StringComparer.Ordinal)
            .Select(item => new CaptureFieldStat(item.Key, item.Value))
            .ToArray();
    }

    /// <summary>
    /// Keeps at most eight unknown objects, in the order the parser returned them.
    /// </summary>
    private static IReadOnlyList<string> CollectUnknownObjectSamples(IReadOnlyList<MapObject> objects)
        => objects
            .Where(o => o.Kind == MapObjectKind.Unknown)
            .Take(8)
            .Select(SummarizeObject)
            .ToArray();

    /// <summary>
    /// Builds one line such as "id=7 type=ship xy=0.125,0.5". Blank fields are left out, and
    /// coordinates appear only when both are set, with up to three decimals in invariant culture.
    /// </summary>
    private static string SummarizeObject(MapObject obj)
    {
        var parts = new List<string> { $"id={obj.Id}" };
        AddPart(parts, "name", obj.Name);
        AddPart(parts, "type", obj.Type);
        AddPart(parts, "icon", obj.Icon);
        AddPart(parts, "team", obj.Team);
        AddPart(parts, "color", obj.Color);
        if (obj.X.HasValue && obj.Y.HasValue)
        {
            parts.Add($"xy={obj.X.Value.ToString("0.###", CultureInfo.InvariantCulture)},{obj.Y.Value.ToString("0.###", CultureInfo.InvariantCulture)}");
        }

        return string.Join(" ", parts);
    }

    /// <summary>
    /// Null, empty or whitespace-only values are dropped, so the summary never shows an empty
    /// "key=" entry.
    /// </summary>
    private static void AddPart(List<string> parts, string name, string? value)
    {
        if (!string.IsNullOrWhiteSpace(value))
        {
            parts.Add($"{name}={value}");
        }
    }
}

/// <summary>
/// One row of field coverage: a property name and how many times it was seen across all objects.
/// </summary>
public sealed record CaptureFieldStat(string Name, int Count);

/// <summary>
/// Holds the results of AnalyzeDirectory. All values are computed before construction, and the
/// constructor only stores them.
/// </summary>
public sealed class CaptureFixtureReport
{
    public CaptureFixtureReport(
        string directory,
        IReadOnlyDictionary<string, bool> files,
        MapInfo mapInfo,
        int objectCount,
        int playerCount,
        int alliedAircraftCount,
        int enemyAircraftCount,
        int objectiveCount,
        int unknownObjectCount,
        long? mapImageBytes,
        int stateFieldCount,
        bool hasSpeedTelemetry,
        bool hasAltitudeTelemetry,
        double? mach,
        int hudMessageCount,
        int chatMessageCount,
        IReadOnlyList<CaptureFieldStat> objectFields,
        IReadOnlyList<string> unknownObjectSamples,
        IReadOnlyList<string> stateFieldNames,
        IReadOnlyList<string> warnings)
    {
        Directory = directory;
        Files = files;
        MapInfo = mapInfo;
        ObjectCount = objectCount;
        PlayerCount = playerCount;
        AlliedAircraftCount = alliedAircraftCount;
        EnemyAircraftCount = enemyAircraftCount;
        ObjectiveCount = objectiveCount;
        UnknownObjectCount = unknownObjectCount;
        MapImageBytes = mapImageBytes;
        StateFieldCount = stateFieldCount;
        HasSpeedTelemetry = hasSpeedTelemetry;
        HasAltitudeTelemetry = hasAltitudeTelemetry;
        Mach = mach;
        HudMessageCount = hudMessageCount;
        ChatMessageCount = chatMessageCount;
        ObjectFields = objectFields;
        UnknownObjectSamples = unknownObjectSamples;
        StateFieldNames = stateFieldNames;
        Warnings = warnings;
    }

    public string Directory { get; }
    public IReadOnlyDictionary<string, bool> Files { get; }
    public MapInfo MapInfo { get; }
    public int ObjectCount { get; }
    public int PlayerCount { get; }
    public int AlliedAircraftCount { get; }
    public int EnemyAircraftCount { get; }
    public int ObjectiveCount { get; }
    public int UnknownObjectCount { get; }
    public long? MapImageBytes { get; }
    public int StateFieldCount { get; }
    public bool HasSpeedTelemetry { get; }
    public bool HasAltitudeTelemetry { get; }
    public double? Mach { get; }
    public int HudMessageCount { get; }
    public int ChatMessageCount { get; }
    public IReadOnlyList<CaptureFieldStat> ObjectFields { get; }
    public IReadOnlyList<string> UnknownObjectSamples { get; }
    public IReadOnlyList<string> StateFieldNames { get; }
    public IReadOnlyList<string> Warnings { get; }
    /// <summary>
    /// Filters Files to the three required names, then requires each of them to map to true. A name
    /// that is not a key is simply not checked.
    /// </summary>
    public bool HasRequiredFiles => Files.Where(item => item.Key is
        "map_info.json" or
        "map_obj.json" or
        "map.img").All(item => item.Value);
    /// <summary>
    /// A replay needs the required files, at least one recognized object and a non-empty map image;
    /// a null image size counts as 0.
    /// </summary>
    public bool IsUsableForReplay => HasRequiredFiles && ObjectCount > 0 && (MapImageBytes ?? 0) > 0;

    /// <summary>
    /// Renders the sections in a fixed order and ends with a trailing newline. The timestamp is
    /// local time in round-trip format, so two renderings of the same report differ.
    /// </summary>
    public string ToText()
    {
        var lines = new List<string>
        {
            "Brirebex capture quality report",
            $"Generated at: {DateTimeOffset.Now:O}",
            $"Directory: {Directory}",
            "",
            "Files:"
        };

        // Files are sorted by name so the output does not depend on dictionary order.
        foreach (var item in Files.OrderBy(item => item.Key, StringComparer.Ordinal))
        {
            lines.Add($"- {item.Key}: {(item.Value ? "present" : "missing")}");
        }

        lines.Add("");
        lines.Add("Map:");
        lines.Add($"- bounds: {FormatBounds(MapInfo)}");
        lines.Add($"- grid step: {FormatNumber(MapInfo.GridStepX)} x {FormatNumber(MapInfo.GridStepY)}");
        lines.Add($"- map image bytes: {MapImageBytes?.ToString(CultureInfo.InvariantCulture) ?? "missing"}");
        lines.Add("");
        lines.Add("Objects:");
        lines.Add($"- total: {ObjectCount}");
        lines.Add($"- player: {PlayerCount}");
        lines.Add($"- allied aircraft: {AlliedAircraftCount}");
        lines.Add($"- enemy aircraft: {EnemyAircraftCount}");
        lines.Add($"- objectives: {ObjectiveCount}");
        lines.Add($"- unknown: {UnknownObjectCount}");
        lines.Add("");
        lines.Add("Object field coverage:");
        if (ObjectFields.Count == 0)
        {
            lines.Add("- none");
        }
        else
        {
            // Only the top 40 coverage rows are printed; ObjectFields itself keeps every row.
            foreach (var field in ObjectFields.Take(40))
            {
                lines.Add($"- {field.Name}: {field.Count}");
            }
        }

        lines.Add("");
        lines.Add("Unknown object samples:");
        if (UnknownObjectSamples.Count == 0)
        {
            lines.Add("- none");
        }
        else
        {
            foreach (var sample in UnknownObjectSamples)
            {
                lines.Add($"- {sample}");
            }
        }

        lines.Add("");
        lines.Add("Telemetry:");
        lines.Add($"- state fields: {StateFieldCount}");
        lines.Add($"- speed telemetry: {FormatBool(HasSpeedTelemetry)}");
        lines.Add($"- altitude telemetry: {FormatBool(HasAltitudeTelemetry)}");
        lines.Add($"- derived Mach: {FormatNumber(Mach)}");
        lines.Add("");
        lines.Add("State field names:");
        if (StateFieldNames.Count == 0)
        {
            lines.Add("- none");
        }
        else
        {
            foreach (var name in StateFieldNames)
            {
                lines.Add($"- {name}");
            }
        }

        lines.Add("");
        lines.Add("Messages:");
        lines.Add($"- HUD messages: {HudMessageCount}");
        lines.Add($"- game chat messages: {ChatMessageCount}");
        lines.Add("");
        lines.Add($"Replay usable: {FormatBool(IsUsableForReplay)}");
        lines.Add($"Warnings: {Warnings.Count}");
        foreach (var warning in Warnings)
        {
            lines.Add($"- {warning}");
        }

        return string.Join(Environment.NewLine, lines) + Environment.NewLine;
    }

    /// <summary>
    /// Shows "unknown" unless all four bounds are set, which matches the analyzer's HasMapBounds
    /// check.
    /// </summary>
    private static string FormatBounds(MapInfo info)
    {
        if (!info.MinX.HasValue || !info.MaxX.HasValue || !info.MinY.HasValue || !info.MaxY.HasValue)
        {
            return "unknown";
        }

        return $"{FormatNumber(info.MinX)}..{FormatNumber(info.MaxX)}, {FormatNumber(info.MinY)}..{FormatNumber(info.MaxY)}";
    }

    private static string FormatBool(bool value)
        => value ? "yes" : "no";

    /// <summary>
    /// Uses up to three decimals with trailing zeros dropped, in invariant culture: 0.12349 becomes
    /// "0.123" and 2.5 stays "2.5".
    /// </summary>
    private static string FormatNumber(double? value)
        => value.HasValue
            ? value.Value.ToString("0.###", CultureInfo.InvariantCulture)
            : "unknown";
}
