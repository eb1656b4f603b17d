/*
 * Builds the main window's visual tree in code, binding each control to view-model property paths,
 * and keeps the window title and overlay visibility in step with the view model as its data
 * context or properties change.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Brirebex.App.Rendering;
using Brirebex.App.ViewModels;

namespace Brirebex.App;

public partial class MainWindow : Window
{
    private MainViewModel? _vm;

    private void InitializeComponent()
    {
        var mutedText = Brush.Parse("#93A4B3");
        var panelBackground = Brush.Parse("#121A22");

        TextBlock MutedText(string path) => new TextBlock
        {
            [!TextBlock.TextProperty] = new Binding(path),
            Foreground = mutedText
        };

        CheckBox SettingToggle(string labelPath, string valuePath) => new CheckBox
        {
            [!ContentControl.ContentProperty] = new Binding(labelPath),
            [!ToggleButton.IsCheckedProperty] = new Binding(valuePath)
        };

        Slider SettingSlider(double minimum, double maximum, string valuePath) => new Slider
        {
            Minimum = minimum,
            Maximum = maximum,
            [!RangeBase.ValueProperty] = new Binding(valuePath)
        };

        TextBox ColorBox(string valuePath, string watermark) => new TextBox
        {
            [!TextBox.TextProperty] = new Binding(valuePath),
            Watermark = watermark,
            Margin = new Thickness(0, 4, 0, 10)
        };

        Title = "Brirebex";
        Width = 1280;
        Height = 780;
        MinWidth = 980;
        MinHeight = 640;
        Background = Brush.Parse("#0B0F14");
        WindowStartupLocation = WindowStartupLocation.CenterScreen;

        var minimumMachSlider = SettingSlider(0, 2, "Settings.Overlay.MiniMapMinimumMach");
        minimumMachSlider.TickFrequency = 0.1;

        var spotMinimumMachSlider = SettingSlider(0, 2, "Settings.Overlay.SpotMinimumMach");
        spotMinimumMachSlider.TickFrequency = 0.1;

        var sidebar = new Border
        {
            [Grid.ColumnProperty] = 0,
            Background = panelBackground,
            Padding = new Thickness(24),
            Child = new ScrollViewer
            {
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                Content = new StackPanel
                {
                    Children =
                    {
                        new TextBlock
                        {
                            Text = "Brirebex",
                            FontSize = 32,
                            FontWeight = FontWeight.SemiBold
                        },
                        new TextBlock
                        {
                            [!TextBlock.TextProperty] = new Binding("Ui.Subtitle"),
                            Foreground = mutedText,
                            Margin = new Thickness(0, 4, 0, 18)
                        },
                        new TextBlock
                        {
                            [!TextBlock.TextProperty] = new Binding("Ui.Language"),
                            FontSize = 13,
                            Foreground = mutedText
                        },
                        new ComboBox
                        {
                            [!ItemsControl.ItemsSourceProperty] = new Binding("LanguageOptions"),
                            [!SelectingItemsControl.SelectedItemProperty] = new Binding("SelectedLanguageOption"),
                            Margin = new Thickness(0, 4, 0, 20),
                            ItemTemplate = LanguageOptionTemplate
                        },
                        new StackPanel
                        {
                            Orientation = Orientation.Horizontal,
                            Margin = new Thickness(0, 0, 0, 20),
                            Children =
                            {
                                new Button
                                {
                                    [!ContentControl.ContentProperty] = new Binding("Ui.Start"),
                                    [!Button.CommandProperty] = new Binding("StartCommand"),
                                    Margin = new Thickness(0, 0, 8, 0)
                                },
                                new Button
                                {
                                    [!ContentControl.ContentProperty] = new Binding("Ui.Stop"),
                                    Classes = { "secondary" },
                                    [!Button.CommandProperty] = new Binding("StopCommand")
                                }
                            }
                        },
                        new TextBlock
                        {
                            [!TextBlock.TextProperty] = new Binding("Ui.Connection"),
                            FontSize = 13,
                            Foreground = mutedText
                        },
                        new TextBlock
                        {
                            [!TextBlock.TextProperty] = new Binding("Status"),
                            TextWrapping = TextWrapping.Wrap,
                            Margin = new Thickness(0, 4, 0, 18)
                        },
                        new Expander
                        {
                            [!HeaderedContentControl.HeaderProperty] = new Binding("Ui.Diagnostics"),
                            IsExpanded = false,
                            Margin = new Thickness(0, 0, 0, 6),
                            Content = new ItemsControl
                            {
                                [!ItemsControl.ItemsSourceProperty] = new Binding("EndpointHealthEntries"),
                                ItemTemplate = CompactEntryTemplate
                            }
                        },
                        new Expander
                        {
                            [!HeaderedContentControl.HeaderProperty] = new Binding("Ui.Map"),
                            IsExpanded = true,
                            Margin = new Thickness(0, 0, 0, 6),
                            Content = new StackPanel
                            {
                                Children =
                                {
                                    SettingToggle("Ui.ShowLabels", "Settings.Map.ShowLabels"),
                                    SettingToggle("Ui.ShowAircraftMach", "Settings.Map.ShowAircraftMach"),
                                    SettingToggle("Ui.FollowPlayer", "Settings.Map.FollowPlayer"),
                                    SettingToggle("Ui.RotateWithPlayer", "Settings.Map.RotateWithPlayer"),
                                    SettingToggle("Ui.ShowRangeRings", "Settings.Map.ShowRangeRings"),
                                    SettingToggle("Ui.ShowBattleLog", "Settings.Map.ShowBattleLog"),
                                    SettingToggle("Ui.DeliveryTracker", "Settings.Map.ShowDeliveryTracker"),
                                    MutedText("Ui.DeliveryTrackerAngle"),
                                    SettingSlider(0.1, 1, "Settings.Map.DeliveryTrackerAngle")
                                }
                            }
                        },
                        SettingToggle("Ui.ShowOverlay", "IsOverlayEnabled"),
                        SettingToggle("Ui.ShowMinimap", "Settings.Overlay.ShowMiniMap"),
                        SettingToggle("Ui.ShowMachLabels", "Settings.Overlay.ShowMach"),
                        SettingToggle("Ui.ShowSpotRadar", "Settings.Overlay.ShowSpotRadar"),
                        MutedText("Ui.OverlaySize"),
                        SettingSlider(160, 2000, "Settings.Overlay.Size"),
                        MutedText("Ui.TopOffset"),
                        SettingSlider(0, 500, "Settings.Overlay.Top"),
                        MutedText("Ui.RightOffset"),
                        SettingSlider(0, 2000, "Settings.Overlay.Right"),
                        MutedText("Ui.Zoom"),
                        SettingSlider(25, 400, "Settings.Overlay.ZoomPercent"),
                        new Expander
                        {
                            [!HeaderedContentControl.HeaderProperty] = new Binding("Ui.Minimap"),
                            IsExpanded = true,
                            Margin = new Thickness(0, 6, 0, 0),
                            Content = new StackPanel
                            {
                                Children =
                                {
                                    MutedText("Ui.AircraftScale"),
                                    SettingSlider(50, 200, "Settings.Overlay.MiniMapAircraftScale"),
                                    MutedText("Ui.MinimumMach"),
                                    minimumMachSlider
                                }
                            }
                        },
                        new Expander
                        {
                            [!HeaderedContentControl.HeaderProperty] = new Binding("Ui.SpotRadar"),
                            IsExpanded = true,
                            Margin = new Thickness(0, 4, 0, 0),
                            Content = new StackPanel
                            {
                                Children =
                                {
                                    SettingToggle("Ui.ShowDistance", "Settings.Overlay.SpotShowDistance"),
                                    SettingToggle("Ui.ShowMach", "Settings.Overlay.SpotShowMach"),
                                    SettingToggle("Ui.ShowClosureSpeed", "Settings.Overlay.SpotShowRelativeSpeed"),
                                    MutedText("Ui.RadarRangeKm"),
                                    SettingSlider(0, 30, "Settings.Overlay.SpotDetectDistanceKm"),
                                    MutedText("Ui.RadarSpread"),
                                    SettingSlider(40, 600, "Settings.Overlay.SpotDistance"),
                                    MutedText("Ui.MinimumMach"),
                                    spotMinimumMachSlider,
                                    MutedText("Ui.MarkerOpacity"),
                                    SettingSlider(0, 100, "Settings.Overlay.SpotOpacity"),
                                    MutedText("Ui.FontOpacity"),
                                    SettingSlider(0, 100, "Settings.Overlay.SpotFontOpacity"),
                                    MutedText("Ui.VerticalScale"),
                                    SettingSlider(40, 140, "Settings.Overlay.SpotVerticalScale"),
                                    MutedText("Ui.VerticalOffset"),
                                    SettingSlider(-500, 500, "Settings.Overlay.SpotVerticalOffset"),
                                    MutedText("Ui.ArrowScale"),
                                    SettingSlider(50, 200, "Settings.Overlay.SpotArrowScale"),
                                    MutedText("Ui.ArrowOutline"),
                                    SettingSlider(0, 10, "Settings.Overlay.SpotOutlineWidth"),
                                    MutedText("Ui.DistanceFontSize"),
                                    SettingSlider(10, 60, "Settings.Overlay.DistanceFontSize"),
                                    MutedText("Ui.MachFontSize"),
                                    SettingSlider(10, 60, "Settings.Overlay.MachFontSize"),
                                    MutedText("Ui.ClosureFontSize"),
                                    SettingSlider(10, 60, "Settings.Overlay.RelativeFontSize"),
                                    MutedText("Ui.ArrowColor"),
                                    ColorBox("Settings.Overlay.SpotArrowColor", "#ff1e1e"),
                                    MutedText("Ui.DistanceColor"),
                                    ColorBox("Settings.Overlay.DistanceTextColor", "#ff1e1e"),
                                    MutedText("Ui.MachColor"),
                                    ColorBox("Settings.Overlay.MachTextColor", "#57c7f2"),
                                    MutedText("Ui.ClosureColor"),
                                    ColorBox("Settings.Overlay.RelativeTextColor", "#19f24f")
                                }
                            }
                        },
                        new StackPanel
                        {
                            Orientation = Orientation.Horizontal,
                            Margin = new Thickness(0, 10, 0, 0),
                            Children =
                            {
                                new Button
                                {
                                    [!ContentControl.ContentProperty] = new Binding("Ui.Save"),
                                    [!Button.CommandProperty] = new Binding("SaveCommand"),
                                    Margin = new Thickness(0, 0, 8, 0)
                                },
                                new Button
                                {
                                    [!ContentControl.ContentProperty] = new Binding("Ui.Reset"),
                                    Classes = { "secondary" },
                                    [!Button.CommandProperty] = new Binding("ResetSettingsCommand")
                                }
                            }
                        }
                    }
                }
            }
        };

        var header = new Grid
        {
            [Grid.RowProperty] = 0,
            Margin = new Thickness(0, 0, 0, 18),
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            Children =
            {
                new StackPanel
                {
                    Children =
                    {
                        new TextBlock
                        {
                            [!TextBlock.TextProperty] = new Binding("Ui.LiveMap"),
                            FontSize = 24,
                            FontWeight = FontWeight.SemiBold
                        },
                        MutedText("Ui.LocalApiScope"),
                        new TextBlock
                        {
                            [!TextBlock.TextProperty] = new Binding("PlayerInfo"),
                            Foreground = Brush.Parse("#C9D3DD"),
                            Margin = new Thickness(0, 6, 0, 0)
                        }
                    }
                },
                new StackPanel
                {
                    [Grid.ColumnProperty] = 1,
                    Orientation = Orientation.Horizontal,
                    VerticalAlignment = VerticalAlignment.Bottom,
                    Spacing = 16,
                    Children =
                    {
                        new TextBlock
                        {
                            [!TextBlock.TextProperty] = new Binding("AllySummary"),
                            Foreground = Brush.Parse("#4CC9A7")
                        },
                        new TextBlock
                        {
                            [!TextBlock.TextProperty] = new Binding("EnemySummary"),
                            Foreground = Brush.Parse("#FF5252")
                        },
                        new TextBlock
                        {
                            [!TextBlock.TextProperty] = new Binding("BattleTimerText"),
                            Foreground = Brush.Parse("#F6C85F")
                        },
                        MutedText("SnapshotSummary")
                    }
                }
            }
        };

        var mapArea = new Grid
        {
            [Grid.RowProperty] = 1,
            ColumnDefinitions = new ColumnDefinitions("*,280"),
            Children =
            {
                new Border
                {
                    [Grid.ColumnProperty] = 0,
                    Background = Brush.Parse("#071014"),
                    ClipToBounds = true,
                    Child = new MapCanvas
                    {
                        [!MapCanvas.SnapshotProperty] = new Binding("Snapshot"),
                        [!MapCanvas.MapSettingsProperty] = new Binding("Settings.Map"),
                        [!MapCanvas.OverlaySettingsProperty] = new Binding("Settings.Overlay"),
                        [!MapCanvas.UiProperty] = new Binding("Ui")
                    }
                },
                new Border
                {
                    [Grid.ColumnProperty] = 1,
                    Background = panelBackground,
                    Padding = new Thickness(16),
                    Margin = new Thickness(18, 0, 0, 0),
                    [!Visual.IsVisibleProperty] = new Binding("Settings.Map.ShowBattleLog"),
                    Child = new Grid
                    {
                        RowDefinitions = new RowDefinitions("Auto,*"),
                        Children =
                        {
                            new TextBlock
                            {
                                [!TextBlock.TextProperty] = new Binding("Ui.BattleLog"),
                                FontSize = 16,
                                FontWeight = FontWeight.SemiBold,
                                Margin = new Thickness(0, 0, 0, 12)
                            },
                            new ScrollViewer
                            {
                                [Grid.RowProperty] = 1,
                                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                                Content = new ItemsControl
                                {
                                    [!ItemsControl.ItemsSourceProperty] = new Binding("BattleLogEntries"),
                                    ItemTemplate = EntryTemplate
                                }
                            }
                        }
                    }
                }
            }
        };

        var footer = new Grid
        {
            [Grid.RowProperty] = 2,
            Margin = new Thickness(0, 18, 0, 0),
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            Children =
            {
                MutedText("ProcessStatus"),
                new TextBlock
                {
                    [Grid.ColumnProperty] = 1,
                    [!TextBlock.TextProperty] = new Binding("LastUpdatedText"),
                    Foreground = mutedText
                }
            }
        };

        Content = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("320,*"),
            Children =
            {
                sidebar,
                new Grid
                {
                    [Grid.ColumnProperty] = 1,
                    Margin = new Thickness(24),
                    RowDefinitions = new RowDefinitions("Auto,*,Auto"),
                    Children = { header, mapArea, footer }
                }
            }
        };
    }

    private void OnDataContextChanged(object? sender, System.EventArgs e)
    {
        if (_vm != null)
        {
            // Detaches from the previous view model first, so a replaced data context no longer
            // drives title or overlay updates.
            _vm.PropertyChanged -= OnViewModelPropertyChanged;
        }

        _vm = DataContext as MainViewModel;

        if (_vm != null)
        {
            _vm.PropertyChanged += OnViewModelPropertyChanged;
            Title = _vm.Ui.Title;
        }
    }

    private void OnViewModelPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (_vm != null && e.PropertyName == nameof(MainViewModel.Ui))
        {
            Title = _vm.Ui.Title;
        }

        if (e.PropertyName == nameof(MainViewModel.IsOverlayEnabled))
        {
            UpdateOverlayVisibility();
        }
    }
}
