/*
 * Drives the main window and view model headlessly through starting the poll, switching language,
 * persisting settings and closing, then reads results back through a fresh SettingsStore, so what
 * is checked is what reached disk. Two tests poll FeedHandler's canned feeds; the window test uses
 * the window's own service and waits only for any first snapshot.
 */
using System.Reflection;
using Avalonia.Headless.XUnit;
using Brirebex.App;
using Brirebex.App.Models;
using Brirebex.App.Services;
using Brirebex.App.ViewModels;
using Brirebex.Core.Services;

namespace Brirebex.Tests;

public sealed class AppJobTests
{
    [AvaloniaFact]
    public void MainWindow_StartsPolling_FollowsLanguage_TogglesOverlay_AndSavesOnClose()
    {
        // Starts with no settings file, so the window loads defaults and shows the English title
        // checked below.
        TestApp.DeleteSettings();
        var window = new MainWindow();
        var viewModel = Assert.IsType<MainViewModel>(window.DataContext);
        Assert.Equal(UiText.For("en-US").Title, window.Title);

        window.Show();
        // Opening starts the poll, so a first snapshot arrives whether or not the game answers.
        TestApp.WaitFor(() => viewModel.Snapshot.UpdatedAt != DateTimeOffset.MinValue);

        // Index 1 of the options is Korean, and the title follows the selection at once, with no
        // poll needed.
        viewModel.SelectedLanguageOption = viewModel.LanguageOptions[1];
        Assert.Equal(UiText.For("ko-KR").Title, window.Title);

        // The overlay window is reachable only through this private field, found by reflection, so
        // renaming the field breaks the test.
        var overlayField = typeof(MainWindow).GetField("_overlayWindow", BindingFlags.NonPublic | BindingFlags.Instance)!;
        viewModel.IsOverlayEnabled = true;
        var overlay = Assert.IsType<OverlayWindow>(overlayField.GetValue(window));
        Assert.True(overlay.IsVisible);
        viewModel.IsOverlayEnabled = false;
        Assert.False(overlay.IsVisible);

        viewModel.Settings.Map.ShowLabels = false;
        // Closing saves the settings, so a new store reads back the label flag cleared just
        // before.
        window.Close();
        Assert.False(new SettingsStore().Load().Map.ShowLabels);
    }

    [AvaloniaFact]
    public void Language_SwitchesEveryTextAndTheLog_SavesIt_AndUnknownCodeFallsBack()
    {
        TestApp.DeleteSettings();
        var store = new SettingsStore();
        using var viewModel = new MainViewModel(FeedHandler.CreateService(new FeedHandler()), store, store.Load());
        viewModel.StartCommand.Execute(null);
        // Waits until the first required feed reports ok and the log holds the three feed messages
        // plus the session start row.
        TestApp.WaitFor(() => viewModel.EndpointHealthEntries[0].Contains("(required): ok", StringComparison.Ordinal)
            && viewModel.BattleLogEntries.Count == 4);
        Assert.Equal("Connected", viewModel.Status);

        viewModel.SelectedLanguageOption = viewModel.LanguageOptions[1];
        viewModel.StopCommand.Execute(null);

        // The lookup ignores case and returns the same UiText instance, so Ui can be compared by
        // reference.
        Assert.Same(UiText.For("KO-kr"), viewModel.Ui);
        // Text shown before the switch is rebuilt in Korean even after polling has stopped,
        // including health rows and every log row; the ally count of 2 includes the player.
        Assert.Equal("연결됨", viewModel.Status);
        Assert.Equal("아군: 2", viewModel.AllySummary);
        Assert.Equal("적군: 1", viewModel.EnemySummary);
        Assert.Equal("객체 3개", viewModel.SnapshotSummary);
        Assert.Equal("map_info.json (필수): 정상 - ok", viewModel.EndpointHealthEntries[0]);
        Assert.Equal("state (선택): 정상 - ok", viewModel.EndpointHealthEntries[3]);
        Assert.Collection(
            viewModel.BattleLogEntries,
            entry => Assert.EndsWith("적: Bandit hit you", entry),
            entry => Assert.EndsWith("이벤트: Zone A captured", entry),
            entry => Assert.EndsWith("아군: cover me", entry),
            entry => Assert.EndsWith("세션 시작: 아군 2기, 적군 1기", entry));
        Assert.Equal("ko-KR", new SettingsStore().Load().Language);

        // An unknown language code falls back to the first option, English.
        var unknown = new MainViewModel(FeedHandler.CreateService(new FeedHandler()), store, new AppSettings { Language = "xx-XX" });
        Assert.Equal(unknown.LanguageOptions[0], unknown.SelectedLanguageOption);
        Assert.Same(UiText.For("en-US"), unknown.Ui);
    }

    [AvaloniaFact]
    public void Settings_SaveLoadsTheSameValues_AndResetRestoresAndSavesDefaults()
    {
        TestApp.DeleteSettings();
        var store = new SettingsStore();
        var viewModel = new MainViewModel(FeedHandler.CreateService(new FeedHandler()), store, store.Load());
        viewModel.Settings.Map.RotateWithPlayer = true;
        viewModel.Settings.Map.DeliveryTrackerAngle = 1.5;
        viewModel.Settings.Overlay.ZoomPercent = 250;
        viewModel.Settings.Overlay.SpotArrowColor = "#00ff00";
        viewModel.Settings.Overlay.ShowSpotRadar = false;

        viewModel.SaveCommand.Execute(null);
        var loaded = new SettingsStore().Load();
        Assert.True(loaded.Map.RotateWithPlayer);
        // The 1.5 written before saving comes back as 1.0, so the delivery tracker angle is capped
        // at 1.0 on its way through save or load.
        Assert.Equal(1.0, loaded.Map.DeliveryTrackerAngle);
        Assert.Equal(250, loaded.Overlay.ZoomPercent);
        Assert.Equal("#00ff00", loaded.Overlay.SpotArrowColor);
        Assert.False(loaded.Overlay.ShowSpotRadar);

        viewModel.ResetSettingsCommand.Execute(null);
        var reset = new SettingsStore().Load();
        Assert.False(reset.Map.RotateWithPlayer);
        Assert.Equal(0.8, reset.Map.DeliveryTrackerAngle);
        Assert.Equal(100, reset.Overlay.ZoomPercent);
        Assert.Equal("#ff1e1e", reset.Overlay.SpotArrowColor);
        Assert.True(reset.Overlay.ShowSpotRadar);

        File.WriteAllText(store.SettingsPath, "{ not json");
        Assert.Equal("en-US", new SettingsStore().Load().Language);
    }
}
