/*
 * Runs the live poll against FeedHandler's canned feeds and watches what it publishes: a full
 * snapshot, a failure snapshot when required feeds break, recovery, and a clean stop. It then
 * checks the view model's battle log and health rows built from those snapshots.
 */
using System.Collections.Concurrent;
using Avalonia.Headless.XUnit;
using Brirebex.App.Models;
using Brirebex.App.Services;
using Brirebex.App.ViewModels;
using Brirebex.Core.Models;

namespace Brirebex.Tests;

public sealed class PollTests
{
    /// <summary>
    /// Snapshots are added from the poll side; this takes them in order, discarding any that do not
    /// match, until one matches or 10 seconds pass.
    /// </summary>
    private static LiveSnapshot Next(BlockingCollection<LiveSnapshot> snapshots, Func<LiveSnapshot, bool> match)
    {
        var deadline = DateTime.UtcNow.AddSeconds(10);
        while (snapshots.TryTake(out var snapshot, deadline - DateTime.UtcNow))
        {
            if (match(snapshot))
            {
                return snapshot;
            }
        }

        throw new TimeoutException("no matching snapshot");
    }

    [AvaloniaFact]
    public void Poll_PublishesOneSnapshot_ReportsAFailedFeed_Recovers_AndStops()
    {
        var feeds = new FeedHandler();
        using var service = FeedHandler.CreateService(feeds);
        var snapshots = new BlockingCollection<LiveSnapshot>();
        service.SnapshotUpdated += (_, snapshot) => snapshots.Add(snapshot);
        service.Start(100);

        var good = Next(snapshots, _ => true);
        Assert.Equal("Connected", good.Status);
        Assert.Equal(MapObjectKind.Player, good.Player!.Kind);
        // TAS 900 km/h / 3.6 / 343 ≈ 0.729.
        Assert.Equal(900 / 3.6 / 343, good.Player.Mach!.Value, 6);
        Assert.Contains(good.Objects, o => o.Kind == MapObjectKind.Enemy && o.IsAircraft);
        Assert.Equal(2, good.MapImage!.PixelSize.Width);
        Assert.Equal(1, good.MapInfo.MaxX);
        Assert.Equal(
            ["Bandit hit you", "Zone A captured", "cover me"],
            good.Messages.Select(m => m.Text));
        // State is fetched first but listed after map.img, and the optional feeds follow.
        Assert.Equal(
            ["map_info.json", "map_obj.json", "map.img", "state", "hudmsg", "gamechat"],
            good.EndpointHealth.Select(h => h.Path));
        Assert.All(good.EndpointHealth, h => Assert.Equal(EndpointHealthState.Ok, h.State));

        // On a following tick map_info times out, map_obj answers 500 and gamechat answers 404.
        feeds.Failing["map_obj.json"] = true;
        feeds.TimingOut["map_info.json"] = true;
        feeds.Feeds.TryRemove("gamechat", out _);
        var failed = Next(snapshots, s => s.Status != "Connected");
        Assert.Equal(EndpointHealthState.Error, failed.EndpointHealth[0].State);
        var objectsHealth = failed.EndpointHealth[1];
        Assert.Equal(("map_obj.json", EndpointHealthState.Error), (objectsHealth.Path, objectsHealth.State));
        Assert.Contains("500", objectsHealth.Detail);
        // gamechat stays not checked, because optional feeds are read only after all three
        // required feeds succeed.
        Assert.Equal(EndpointHealthState.NotChecked, failed.EndpointHealth[5].State);
        Assert.Empty(failed.Objects);
        // The failure snapshot still carries the same bitmap as the last good one.
        Assert.Same(good.MapImage, failed.MapImage);

        feeds.Failing.Clear();
        feeds.TimingOut.Clear();
        var recovered = Next(snapshots, s => s.Status == "Connected");
        Assert.Equal(3, recovered.Objects.Count);
        // A 404 on an optional feed counts as a warning, not an error.
        Assert.Equal(EndpointHealthState.Warning, recovered.EndpointHealth[5].State);

        service.Stop();
        TestApp.WaitFor(() => !service.IsRunning);
        while (snapshots.TryTake(out _))
        {
        }

        // After draining, 400 ms covers four poll intervals; any snapshot arriving then would mean
        // the loop had not stopped.
        Thread.Sleep(400);
        Assert.Empty(snapshots);
    }

    [AvaloniaFact]
    public void BattleLogAndDiagnostics_LogSessionStart_EachMessageOnce_CountChanges_AndKeep120Rows()
    {
        var feeds = new FeedHandler();
        using var viewModel = new MainViewModel(FeedHandler.CreateService(feeds), new SettingsStore(), new AppSettings { PollIntervalMs = 100 });
        // Before any poll, every health row reads not checked.
        Assert.All(viewModel.EndpointHealthEntries, entry => Assert.EndsWith("not checked - not checked", entry));
        viewModel.StartCommand.Execute(null);
        TestApp.WaitFor(() => viewModel.BattleLogEntries.Count == 4);

        Assert.EndsWith("Enemy: Bandit hit you", viewModel.BattleLogEntries[0]);
        Assert.EndsWith("Event: Zone A captured", viewModel.BattleLogEntries[1]);
        Assert.EndsWith("Ally: cover me", viewModel.BattleLogEntries[2]);
        // The session start row comes after the first tick's three messages.
        Assert.EndsWith("Session started: 2 allied, 1 enemy aircraft", viewModel.BattleLogEntries[3]);
        Assert.Equal(
            ["map_info.json (required): ok - ok", "map_obj.json (required): ok - ok", "map.img (required): ok - ok",
             "state (optional): ok - ok", "hudmsg (optional): ok - ok", "gamechat (optional): ok - ok"],
            viewModel.EndpointHealthEntries);
        // Mach 0.729 is shown to one decimal as 0.7.
        Assert.Equal("Player | Pos 0.500, 0.500 | M 0.7 | 900 km/h", viewModel.PlayerInfo);

        feeds.Feeds["map_obj.json"] = """
            [{"icon":"Player","type":"aircraft","x":0.5,"y":0.5},
             {"icon":"Fighter","team":"enemy","type":"aircraft","x":0.6,"y":0.5},
             {"icon":"Bomber","team":"enemy","type":"aircraft","x":0.7,"y":0.5}]
            """;
        // Swapping the ally for a second enemy adds one row per changed count, and messages
        // already logged are not logged again.
        TestApp.WaitFor(() => viewModel.BattleLogEntries.Count == 6);
        Assert.EndsWith("Allied aircraft: 2 -> 1", viewModel.BattleLogEntries[4]);
        Assert.EndsWith("Enemy aircraft: 1 -> 2", viewModel.BattleLogEntries[5]);

        var messages = Enumerable.Range(1, 130).Select(i => $"{{\"msg\":\"kill {i}\"}}");
        feeds.Feeds["hudmsg"] = $"[{string.Join(",", messages)}]";
        TestApp.WaitFor(() => viewModel.BattleLogEntries[^1].EndsWith("Event: kill 130", StringComparison.Ordinal));
        viewModel.StopCommand.Execute(null);
        Assert.Equal(120, viewModel.BattleLogEntries.Count);
        // 136 rows in all (6 earlier plus 130 kills), less the 120 kept, drops the six earlier
        // rows and kills 1 to 10.
        Assert.EndsWith("Event: kill 11", viewModel.BattleLogEntries[0]);
    }
}
