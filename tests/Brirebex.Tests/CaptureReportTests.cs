/*
 * Builds capture folders by hand and checks the analyzer's counts, its text report and its
 * warnings, including that missing or unparsable files become warnings rather than exceptions.
 */
using Brirebex.Core.Services;

namespace Brirebex.Tests;

public sealed class CaptureReportTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new instance for each test, so every test starts with its own empty folder,
    /// deleted with its contents on Dispose.
    /// </summary>
    private readonly string _folder = Directory.CreateTempSubdirectory("brirebex-capture-").FullName;

    public void Dispose() => Directory.Delete(_folder, true);

    private void Write(string name, string text) => File.WriteAllText(Path.Combine(_folder, name), text);

    [Fact]
    public void Report_CountsTheCapture_MarksMissingFiles_AndIsUsableForReplay()
    {
        Write("map_info.json", """{"map_min":[0,0],"map_max":[1,1],"grid_steps":[0.1,0.2]}""");
        Write("map_obj.json", """
            [{"icon":"Player","type":"aircraft","x":0.5,"y":0.5},
             {"icon":"Fighter","team":"ally","type":"aircraft"},
             {"icon":"Fighter","name":"squad mate","type":"aircraft"},
             {"icon":"Fighter","team":"enemy","type":"aircraft"},
             {"type":"bombing_point"},
             {"type":"tank","color":"#zz0000","x":0.25,"y":0.75}]
            """);
        File.WriteAllBytes(Path.Combine(_folder, "map.img"), [1, 2, 3]);
        Write("state.json", """{"TAS, km/h":1235,"H, m":1000}""");
        Write("hudmsg.json", """{"damage":[{"msg":"a"},{"msg":"b"}]}""");

        var report = CaptureFixtureAnalyzer.AnalyzeDirectory(_folder);
        var text = report.ToText();

        // Six objects: the player plus the ally-team and "squad mate" fighters make 3 allied
        // aircraft, one fighter is enemy, and the tank with a non-hex colour is the one unknown.
        Assert.Equal((6, 1, 3, 1, 1), (report.ObjectCount, report.PlayerCount, report.AlliedAircraftCount, report.EnemyAircraftCount, report.UnknownObjectCount));
        Assert.Contains("- allied aircraft: 3", text);
        Assert.Contains("- enemy aircraft: 1", text);
        Assert.Contains("- objectives: 1", text);
        Assert.Contains("- bounds: 0..1, 0..1", text);
        Assert.Contains("- grid step: 0.1 x 0.2", text);
        Assert.Contains("- gamechat.json: missing", text);
        Assert.Contains("- hudmsg.json: present", text);
        Assert.Contains("- HUD messages: 2", text);
        // TAS 1235 km/h / 3.6 / 343 ≈ 1.0002, printed as 1.
        Assert.Contains("- derived Mach: 1", text);
        Assert.Contains("id=object:tank:none:5 type=tank color=#zz0000 xy=0.25,0.75", text);
        // Replay stays usable with gamechat.json missing and two fighters without coordinates, and
        // the only warning concerns the unclassified tank.
        Assert.Contains("Replay usable: yes", text);
        Assert.Equal(
            ["Some map objects were not classified; inspect the unknown object samples and object field coverage."],
            report.Warnings);
    }

    [Fact]
    public void Report_WarnsInsteadOfThrowing_ForMissingAndUnparsableFiles()
    {
        Write("map_info.json", "{ not json");
        Write("state.json", "[]");

        // map_info.json exists but is not JSON, and state.json holds an array where an object of
        // telemetry is expected.
        var report = CaptureFixtureAnalyzer.AnalyzeDirectory(_folder);

        Assert.False(report.IsUsableForReplay);
        Assert.Contains("Replay usable: no", report.ToText());
        Assert.Contains("Missing required file: map_obj.json", report.Warnings);
        Assert.Contains("Missing required file: map.img", report.Warnings);
        Assert.Contains(report.Warnings, w => w.StartsWith("map_info.json could not be parsed:", StringComparison.Ordinal));
        Assert.Contains("Map bounds or grid size were not detected; projection may fall back to normalized coordinates.", report.Warnings);
        Assert.Contains("state.json did not contain parseable telemetry fields.", report.Warnings);
        // A present but unparsable map_info.json is reported as a parse failure, never as missing.
        Assert.DoesNotContain(report.Warnings, w => w.StartsWith("Missing required file: map_info", StringComparison.Ordinal));
    }
}
