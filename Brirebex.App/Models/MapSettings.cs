/*
 * Holds the map display toggles and the delivery tracker angle as an ObservableObject. Each setter
 * goes through SetProperty. Reset writes the same defaults as the field initializers, going
 * through the setters.
 */
using Brirebex.App.ViewModels;

namespace Brirebex.App.Models;

public sealed class MapSettings : ObservableObject
{
    private bool _showLabels = true;
    private bool _showAircraftMach = true;
    private bool _followPlayer = true;
    private bool _rotateWithPlayer;
    private bool _showRangeRings = true;
    private bool _showBattleLog = true;
    private bool _showDeliveryTracker = true;
    /// <summary>
    /// Starts at 0.8, inside the 0.1 to 1.0 range the setter enforces.
    /// </summary>
    private double _deliveryTrackerAngle = 0.8;

    public bool ShowLabels
    {
        get => _showLabels;
        set => SetProperty(ref _showLabels, value);
    }

    public bool ShowAircraftMach
    {
        get => _showAircraftMach;
        set => SetProperty(ref _showAircraftMach, value);
    }

    public bool FollowPlayer
    {
        get => _followPlayer;
        set => SetProperty(ref _followPlayer, value);
    }

    public bool RotateWithPlayer
    {
        get => _rotateWithPlayer;
        set => SetProperty(ref _rotateWithPlayer, value);
    }

    public bool ShowRangeRings
    {
        get => _showRangeRings;
        set => SetProperty(ref _showRangeRings, value);
    }

    public bool ShowBattleLog
    {
        get => _showBattleLog;
        set => SetProperty(ref _showBattleLog, value);
    }

    public bool ShowDeliveryTracker
    {
        get => _showDeliveryTracker;
        set => SetProperty(ref _showDeliveryTracker, value);
    }

    public double DeliveryTrackerAngle
    {
        get => _deliveryTrackerAngle;
        // Values are clamped before they are stored: 1.5 becomes 1.0 and 0 becomes 0.1.
        set => SetProperty(ref _deliveryTrackerAngle, Math.Clamp(value, 0.1, 1.0));
    }

    /// <summary>
    /// Goes through the property setters rather than the fields, so each change takes the
    /// SetProperty path. The angle also passes through the clamp.
    /// </summary>
    public void Reset()
    {
        ShowLabels = true;
        ShowAircraftMach = true;
        FollowPlayer = true;
        RotateWithPlayer = false;
        ShowRangeRings = true;
        ShowBattleLog = true;
        ShowDeliveryTracker = true;
        DeliveryTrackerAngle = 0.8;
    }
}
