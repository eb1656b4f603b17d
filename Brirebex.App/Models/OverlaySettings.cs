using Brirebex.App.ViewModels;

namespace Brirebex.App.Models;

/// <summary>
/// Observable overlay options: mini-map, spot radar and the overlay window's size and place. Every
/// setter goes through SetProperty.
/// </summary>
public sealed class OverlaySettings : ObservableObject
{
    private bool _showMiniMap = true;
    private bool _showMach = true;
    private bool _showSpotRadar = true;
    private double _size = 560;
    private double _top = 40;
    private double _right = 40;
    private double _zoomPercent = 100;
    private double _miniMapAircraftScale = 100;
    private double _miniMapMinimumMach = 0;
    private bool _spotShowDistance = true;
    private bool _spotShowMach = true;
    private bool _spotShowRelativeSpeed = true;
    private double _spotDetectDistanceKm = 20;
    private double _spotDistance = 529;
    private double _spotMinimumMach = 0;
    private double _spotOpacity = 100;
    private double _spotFontOpacity = 100;
    private double _spotVerticalScale = 100;
    private double _spotVerticalOffset = 0;
    private double _spotArrowScale = 100;
    private double _spotOutlineWidth = 2;
    private double _distanceFontSize = 16;
    private double _machFontSize = 16;
    private double _relativeFontSize = 16;
    private double _distanceOutlineWidth = 1;
    private double _machOutlineWidth = 1;
    private double _relativeOutlineWidth = 1;
    private string _spotArrowColor = "#ff1e1e";
    private string _distanceTextColor = "#ff1e1e";
    private string _machTextColor = "#57c7f2";
    private string _relativeTextColor = "#19f24f";
    private string _spotTextColor = "#ffffff";

    public bool ShowMiniMap
    {
        get => _showMiniMap;
        set => SetProperty(ref _showMiniMap, value);
    }

    public bool ShowMach
    {
        get => _showMach;
        set => SetProperty(ref _showMach, value);
    }

    public bool ShowSpotRadar
    {
        get => _showSpotRadar;
        set => SetProperty(ref _showSpotRadar, value);
    }

    public double Size
    {
        get => _size;
        set => SetProperty(ref _size, value);
    }

    public double Top
    {
        get => _top;
        set => SetProperty(ref _top, value);
    }

    public double Right
    {
        get => _right;
        set => SetProperty(ref _right, value);
    }

    public double ZoomPercent
    {
        get => _zoomPercent;
        set => SetProperty(ref _zoomPercent, value);
    }

    public double MiniMapAircraftScale
    {
        get => _miniMapAircraftScale;
        set => SetProperty(ref _miniMapAircraftScale, value);
    }

    public double MiniMapMinimumMach
    {
        get => _miniMapMinimumMach;
        set => SetProperty(ref _miniMapMinimumMach, value);
    }

    public bool SpotShowDistance
    {
        get => _spotShowDistance;
        set => SetProperty(ref _spotShowDistance, value);
    }

    public bool SpotShowMach
    {
        get => _spotShowMach;
        set => SetProperty(ref _spotShowMach, value);
    }

    public bool SpotShowRelativeSpeed
    {
        get => _spotShowRelativeSpeed;
        set => SetProperty(ref _spotShowRelativeSpeed, value);
    }

    public double SpotDetectDistanceKm
    {
        get => _spotDetectDistanceKm;
        set => SetProperty(ref _spotDetectDistanceKm, value);
    }

    public double SpotDistance
    {
        get => _spotDistance;
        set => SetProperty(ref _spotDistance, value);
    }

    public double SpotMinimumMach
    {
        get => _spotMinimumMach;
        set => SetProperty(ref _spotMinimumMach, value);
    }

    public double SpotOpacity
    {
        get => _spotOpacity;
        set => SetProperty(ref _spotOpacity, value);
    }

    public double SpotFontOpacity
    {
        get => _spotFontOpacity;
        set => SetProperty(ref _spotFontOpacity, value);
    }

    public double SpotVerticalScale
    {
        get => _spotVerticalScale;
        set => SetProperty(ref _spotVerticalScale, value);
    }

    public double SpotVerticalOffset
    {
        get => _spotVerticalOffset;
        set => SetProperty(ref _spotVerticalOffset, value);
    }

    public double SpotArrowScale
    {
        get => _spotArrowScale;
        set => SetProperty(ref _spotArrowScale, value);
    }

    public double SpotOutlineWidth
    {
        get => _spotOutlineWidth;
        set => SetProperty(ref _spotOutlineWidth, value);
    }

    public double DistanceFontSize
    {
        get => _distanceFontSize;
        set => SetProperty(ref _distanceFontSize, value);
    }

    public double MachFontSize
    {
        get => _machFontSize;
        set => SetProperty(ref _machFontSize, value);
    }

    public double RelativeFontSize
    {
        get => _relativeFontSize;
        set => SetProperty(ref _relativeFontSize, value);
    }

    public double DistanceOutlineWidth
    {
        get => _distanceOutlineWidth;
        set => SetProperty(ref _distanceOutlineWidth, value);
    }

    public double MachOutlineWidth
    {
        get => _machOutlineWidth;
        set => SetProperty(ref _machOutlineWidth, value);
    }

    public double RelativeOutlineWidth
    {
        get => _relativeOutlineWidth;
        set => SetProperty(ref _relativeOutlineWidth, value);
    }

    public string SpotArrowColor
    {
        get => _spotArrowColor;
        set => SetProperty(ref _spotArrowColor, value);
    }

    public string DistanceTextColor
    {
        get => _distanceTextColor;
        set => SetProperty(ref _distanceTextColor, value);
    }

    public string MachTextColor
    {
        get => _machTextColor;
        set => SetProperty(ref _machTextColor, value);
    }

    public string RelativeTextColor
    {
        get => _relativeTextColor;
        set => SetProperty(ref _relativeTextColor, value);
    }

    public string SpotTextColor
    {
        get => _spotTextColor;
        set => SetProperty(ref _spotTextColor, value);
    }

    /// <summary>
    /// Restores the same defaults as the field initialisers, so both must change together. Going
    /// through the setters keeps listeners informed.
    /// </summary>
    public void Reset()
    {
        ShowMiniMap = true;
        ShowMach = true;
        ShowSpotRadar = true;
        Size = 560;
        Top = 40;
        Right = 40;
        ZoomPercent = 100;
        MiniMapAircraftScale = 100;
        MiniMapMinimumMach = 0;
        SpotShowDistance = true;
        SpotShowMach = true;
        SpotShowRelativeSpeed = true;
        SpotDetectDistanceKm = 20;
        SpotDistance = 529;
        SpotMinimumMach = 0;
        SpotOpacity = 100;
        SpotFontOpacity = 100;
        SpotVerticalScale = 100;
        SpotVerticalOffset = 0;
        SpotArrowScale = 100;
        SpotOutlineWidth = 2;
        DistanceFontSize = 16;
        MachFontSize = 16;
        RelativeFontSize = 16;
        DistanceOutlineWidth = 1;
        MachOutlineWidth = 1;
        RelativeOutlineWidth = 1;
        SpotArrowColor = "#ff1e1e";
        DistanceTextColor = "#ff1e1e";
        MachTextColor = "#57c7f2";
        RelativeTextColor = "#19f24f";
        SpotTextColor = "#ffffff";
    }
}
