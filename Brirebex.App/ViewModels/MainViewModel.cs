/*
 * Turns each LiveSnapshot raised by LiveMapService into bindable text, an endpoint health list and
 * a capped, localized battle log, and exposes commands that start or stop polling and save or
 * reset settings. Snapshots are applied on the UI thread through the Snapshot setter, which raises
 * notices for every derived text and then refreshes health and log. Changing language re-raises
 * those notices and rebuilds the log from the current snapshot.
 */
using Brirebex.App.Models;
using Brirebex.App.Services;
using Brirebex.Core.Models;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace Brirebex.App.ViewModels;

public sealed class MainViewModel : ObservableObject, IDisposable
{
    private readonly LiveMapService _service;
    private readonly SettingsStore _settingsStore;
    private bool _isOverlayEnabled;
    private DateTimeOffset? _sessionStartedAt;
    private LiveSnapshot _snapshot = LiveSnapshot.Empty;
    /// <summary>
    /// -1 means no counts have been logged yet, so the next logged snapshot writes a
    /// session-started line instead of change lines.
    /// </summary>
    private int _lastAllyCount = -1;
    private int _lastEnemyCount = -1;
    /// <summary>
    /// Keys of messages already logged, built as "Enemy:Text", so a message repeated across
    /// snapshots is written only once; the ordinal comparison treats case differences as distinct.
    /// </summary>
    private readonly HashSet<string> _seenMessages = new(StringComparer.Ordinal);

    public MainViewModel(LiveMapService service, SettingsStore settingsStore, AppSettings settings)
    {
        _service = service;
        _settingsStore = settingsStore;
        Settings = settings;
        StartCommand = new RelayCommand(Start);
        StopCommand = new RelayCommand(Stop);
        SaveCommand = new RelayCommand(Save);
        ResetSettingsCommand = new RelayCommand(ResetSettings);
        _service.SnapshotUpdated += OnSnapshotUpdated;
        // The initial Empty snapshot never passes through the setter, so the health entries are
        // filled here once.
        UpdateEndpointHealth(Snapshot);
    }

    public ObservableCollection<string> BattleLogEntries { get; } = new();

    public AppSettings Settings { get; }

    public ICommand StartCommand { get; }

    public ICommand StopCommand { get; }

    public ICommand SaveCommand { get; }

    public ICommand ResetSettingsCommand { get; }

    public IReadOnlyList<LanguageOption> LanguageOptions => UiText.LanguageOptions;

    public UiText Ui => UiText.For(Settings.Language);

    public LanguageOption SelectedLanguageOption
    {
        // Matches the stored code case-insensitively and falls back to the first option when none
        // matches, so LanguageOptions must not be empty.
        get => LanguageOptions.FirstOrDefault(o => string.Equals(o.Code, Settings.Language, StringComparison.OrdinalIgnoreCase)) ?? LanguageOptions[0];
        set
        {
            // Setting the same code again, ignoring case, does nothing, so the log is not rebuilt
            // and nothing is saved.
            if (string.Equals(Settings.Language, value.Code, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            Settings.Language = value.Code;
            OnPropertyChanged(nameof(SelectedLanguageOption));
            OnPropertyChanged(nameof(Ui));
            NotifyLocalizedProperties();
            // The log holds strings that are already formatted, so it is rebuilt to show the new
            // language before the choice is saved.
            RebuildBattleLog();
            Save();
        }
    }

    public ObservableCollection<string> EndpointHealthEntries { get; } = new();

    public LiveSnapshot Snapshot
    {
        get => _snapshot;
        private set
        {
            if (SetProperty(ref _snapshot, value))
            {
                OnPropertyChanged(nameof(Status));
                OnPropertyChanged(nameof(ProcessStatus));
                OnPropertyChanged(nameof(SnapshotSummary));
                OnPropertyChanged(nameof(AllySummary));
                OnPropertyChanged(nameof(EnemySummary));
                OnPropertyChanged(nameof(BattleTimerText));
                OnPropertyChanged(nameof(PlayerInfo));
                OnPropertyChanged(nameof(LastUpdatedText));
                UpdateEndpointHealth(value);
                UpdateBattleLog(value);
            }
        }
    }

    public bool IsOverlayEnabled
    {
        get => _isOverlayEnabled;
        set => SetProperty(ref _isOverlayEnabled, value);
    }

    public string Status => Ui.FormatStatus(Snapshot.Status);

    public string ProcessStatus => Snapshot.IsGameRunning ? Ui.AcesDetected : Ui.AcesNotDetected;

    public string SnapshotSummary => Ui.FormatObjectSummary(Snapshot.Objects.Count);

    public string AllySummary => Ui.FormatAllySummary(AllyCount);

    public string EnemySummary => Ui.FormatEnemySummary(EnemyCount);

    /// <summary>
    /// Computed on read, so the view only sees it move when a notice for it is raised, as happens
    /// on each new snapshot.
    /// </summary>
    public string BattleTimerText => _sessionStartedAt is null ? "0s" : FormatElapsed(DateTimeOffset.Now - _sessionStartedAt.Value);

    public string PlayerInfo => FormatPlayerInfo();

    public string LastUpdatedText => Snapshot.UpdatedAt == DateTimeOffset.MinValue ? Ui.NeverUpdated : Ui.FormatUpdated(Snapshot.UpdatedAt);

    /// <summary>
    /// Counts aircraft only; the player's own aircraft counts as allied along with the squad and
    /// ally kinds.
    /// </summary>
    private int AllyCount => Snapshot.Objects.Count(o => o.IsAircraft && (o.Kind is MapObjectKind.Squad or MapObjectKind.Ally or MapObjectKind.Player));

    private int EnemyCount => Snapshot.Objects.Count(o => o.IsAircraft && o.Kind == MapObjectKind.Enemy);

    private void Start() => _service.Start(Settings.PollIntervalMs);

    private void Stop() => _service.Stop();

    private void Save() => _settingsStore.Save(Settings);

    private void ResetSettings()
    {
        Settings.Map.Reset();
        Settings.Overlay.Reset();
        Save();
    }

    private void UpdateBattleLog(LiveSnapshot snapshot)
    {
        // MinValue marks a snapshot with no data yet, such as Empty; it neither starts the timer
        // nor logs anything.
        if (snapshot.UpdatedAt == DateTimeOffset.MinValue)
        {
            return;
        }

        // The timer starts at the first snapshot with data and is never cleared, even when the log
        // is rebuilt.
        _sessionStartedAt ??= DateTimeOffset.Now;
        var allyCount = AllyCount;
        var enemyCount = EnemyCount;

        foreach (var message in snapshot.Messages)
        {
            var key = $"{message.Enemy}:{message.Text}";
            if (_seenMessages.Add(key))
            {
                // A null Enemy flag gets the event prefix.
                var prefix = message.Enemy switch
                {
                    true => Ui.MessageEnemy,
                    false => Ui.MessageAlly,
                    _ => Ui.MessageEvent
                };
                AddBattleLog($"{prefix}: {message.Text}");
            }
        }

        // After a reset both counts are -1, so one summary line is written; later, going from 4
        // allies to 3 writes a single allied change line from 4 to 3 and nothing for unchanged
        // enemies.
        if (_lastAllyCount < 0 || _lastEnemyCount < 0)
        {
            AddBattleLog(Ui.FormatSessionStarted(allyCount, enemyCount));
        }
        else
        {
            if (allyCount != _lastAllyCount)
            {
                AddBattleLog(Ui.FormatAlliedAircraftChanged(_lastAllyCount, allyCount));
            }

            if (enemyCount != _lastEnemyCount)
            {
                AddBattleLog(Ui.FormatEnemyAircraftChanged(_lastEnemyCount, enemyCount));
            }
        }

        _lastAllyCount = allyCount;
        _lastEnemyCount = enemyCount;
    }

    private void AddBattleLog(string text)
    {
        BattleLogEntries.Add($"{DateTimeOffset.Now:HH:mm:ss}  {text}");
        // Keeps the newest 120 lines: adding a 121st drops the oldest.
        while (BattleLogEntries.Count > 120)
        {
            BattleLogEntries.RemoveAt(0);
        }
    }

    private string FormatPlayerInfo()
    {
        var player = Snapshot.Player;
        if (player is null)
        {
            return Ui.PlayerNotDetected;
        }

        var parts = new List<string>
        {
            player.Name ?? Ui.Player
        };

        if (player.X is not null && player.Y is not null)
        {
            parts.Add($"{Ui.Pos} {player.X.Value:0.000}, {player.Y.Value:0.000}");
        }

        if (player.Mach is not null)
        {
            parts.Add($"M {player.Mach.Value:0.0}");
        }

        if (player.ClimbAngleDegrees is not null)
        {
            // The format +0;-0;0 shows 5.4 as "+5", -3 as "-3" and zero as "0".
            parts.Add($"{Ui.Climb} {player.ClimbAngleDegrees.Value:+0;-0;0} deg");
        }

        // True airspeed is preferred, and indicated airspeed is used when it is missing.
        var speedKmh = Snapshot.FlightState.TrueAirspeedKmh ?? Snapshot.FlightState.IndicatedAirspeedKmh;
        if (speedKmh is not null)
        {
            parts.Add($"{speedKmh.Value:0} km/h");
        }

        if (player.HeadingRadians is not null)
        {
            // Radians are converted to degrees: 1.5708 shows as "90 deg".
            parts.Add($"{Ui.Heading} {player.HeadingRadians.Value * 180.0 / Math.PI:0} deg");
        }
        return string.Join(" | ", parts);
    }

    private static string FormatElapsed(TimeSpan elapsed)
    {
        // 125 seconds is 2.08 minutes, so the text is "2m 5s"; under a minute only seconds show,
        // and a negative span is clamped to "0s".
        if (elapsed.TotalMinutes >= 1)
        {
            return $"{(int)elapsed.TotalMinutes}m {elapsed.Seconds}s";
        }

        return $"{Math.Max(0, elapsed.Seconds)}s";
    }

    private void OnSnapshotUpdated(object? sender, LiveSnapshot snapshot)
    {
        // Setting Snapshot raises bound notifications and edits collections, so it is posted to
        // the UI thread whatever thread raised the event.
        // The map image it replaces is released here, once no canvas draws it any more.
        Avalonia.Threading.Dispatcher.UIThread.Post(() =>
        {
            // The old image is read before the snapshot is replaced and is disposed only when !=
            // says the new snapshot's image differs.
            var previousImage = Snapshot.MapImage;
            Snapshot = snapshot;
            if (previousImage != snapshot.MapImage)
            {
                previousImage?.Dispose();
            }
        });
    }

    private void RebuildBattleLog()
    {
        // Clearing the seen keys and setting the counts back to -1 makes the current snapshot's
        // messages and a session-started line be written again in the current language.
        BattleLogEntries.Clear();
        _seenMessages.Clear();
        _lastAllyCount = -1;
        _lastEnemyCount = -1;
        UpdateBattleLog(Snapshot);
        UpdateEndpointHealth(Snapshot);
    }

    private void NotifyLocalizedProperties()
    {
        OnPropertyChanged(nameof(Status));
        OnPropertyChanged(nameof(ProcessStatus));
        OnPropertyChanged(nameof(SnapshotSummary));
        OnPropertyChanged(nameof(AllySummary));
        OnPropertyChanged(nameof(EnemySummary));
        OnPropertyChanged(nameof(BattleTimerText));
        OnPropertyChanged(nameof(PlayerInfo));
        OnPropertyChanged(nameof(LastUpdatedText));
        UpdateEndpointHealth(Snapshot);
    }

    private void UpdateEndpointHealth(LiveSnapshot snapshot)
    {
        EndpointHealthEntries.Clear();
        foreach (var endpoint in snapshot.EndpointHealth)
        {
            EndpointHealthEntries.Add(Ui.FormatEndpointHealth(endpoint));
        }
    }

    /// <summary>
    /// Unsubscribing first stops further snapshots being posted; settings are saved before the
    /// service is disposed.
    /// </summary>
    public void Dispose()
    {
        _service.SnapshotUpdated -= OnSnapshotUpdated;
        _settingsStore.Save(Settings);
        _service.Dispose();
    }
}
