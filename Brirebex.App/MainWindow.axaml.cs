/*
 * Builds the main window's services by hand: it loads saved settings, wires a game client and
 * process probe into a live map service, and gives them to the view model that becomes the data
 * context. Opening the window starts the view model. Overlay setting changes reposition the
 * overlay window if one exists. Closing shuts the overlay before disposing the view model.
 */
using System;
using System.ComponentModel;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Brirebex.App.Models;
using Brirebex.App.Services;
using Brirebex.App.ViewModels;
using Brirebex.Core.Services;

namespace Brirebex.App;

public partial class MainWindow : Window
{
    private readonly MainViewModel _viewModel;
    private OverlayWindow? _overlayWindow;

    public MainWindow()
    {
        InitializeComponent();
        DataContextChanged += OnDataContextChanged;

        var settingsStore = new SettingsStore();
        var settings = settingsStore.Load();
        var warThunderClient = new WarThunderClient();
        var processProbe = new ProcessProbe();
        var mapService = new LiveMapService(warThunderClient, processProbe);
        _viewModel = new MainViewModel(mapService, settingsStore, settings);
        _viewModel.Settings.Overlay.PropertyChanged += OnOverlaySettingsChanged;
        DataContext = _viewModel;

        Opened += OnOpened;
        Closing += OnClosing;
    }

    private void OnOpened(object? sender, EventArgs e)
    {
        _viewModel.StartCommand.Execute(null);
    }

    private void OnOverlaySettingsChanged(object? sender, PropertyChangedEventArgs e)
    {
        _overlayWindow?.ApplyBounds();
    }

    private void UpdateOverlayVisibility()
    {
        if (_viewModel.IsOverlayEnabled)
        {
            // The overlay is created on first enable and then reused, so a hide keeps it alive for
            // the next show with the same shared view model.
            _overlayWindow ??= new OverlayWindow(_viewModel.Settings.Overlay)
            {
                DataContext = _viewModel
            };

            _overlayWindow.Show();
            _overlayWindow.ApplyBounds();
        }
        else
        {
            _overlayWindow?.Hide();
        }
    }

    private void OnClosing(object? sender, Avalonia.Controls.WindowClosingEventArgs e)
    {
        // The overlay is a separate window bound to this view model, so it is closed before the
        // view model is disposed.
        _overlayWindow?.Close();
        _viewModel.Dispose();
    }
}
