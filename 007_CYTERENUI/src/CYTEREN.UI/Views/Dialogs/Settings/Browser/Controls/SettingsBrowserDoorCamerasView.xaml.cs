/*
 * Shows the door camera entries of the browser settings and answers the view model's add and edit
 * interactions. On activation it registers both interaction handlers, binds the add button, hides
 * the list container when it is empty and hands the view model to DataContext, and all of this is
 * disposed on deactivation. Each handler runs a dialog function supplied by the view model and
 * passes it the window that hosts this control.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Disposables;
using System.Windows;
using ReactiveUI;
using CYTEREN.UI.Services.WebViews.Models;
using CYTEREN.UI.ViewModels.Dialogs.Settings.Browser.Controls;

namespace CYTEREN.UI.Views.Dialogs.Settings.Browser.Controls;

/// <summary>
/// Interaction logic for SettingsBrowserDoorCamerasView.xaml
/// </summary>
[ExcludeFromCodeCoverage]
public partial class SettingsBrowserDoorCamerasView: ReactiveUserControl<SettingsBrowserDoorCamerasViewModel>
{
    public SettingsBrowserDoorCamerasView()
    {
        InitializeComponent();

        this.WhenActivated(disposable =>
        {
            // If the view model is null at activation, the whole chain is skipped and no handler
            // is registered.
            ViewModel?
                .AddWebView
                .RegisterHandler(this.AddWebView)
                .DisposeWith(disposable);

            ViewModel?
                .EditWebView
                .RegisterHandler(this.EditWebView)
                .DisposeWith(disposable);

            this.BindCommand(this.ViewModel,
                    viewModel => viewModel.AddWebViewCommand,
                    view => view.ButtonAddDoorCamera)
                .DisposeWith(disposable);

            // A count of 0 collapses the container, and a count of 1 or more shows it.
            this.OneWayBind(this.ViewModel,
                    viewModel => viewModel.WebViewCount,
                    view => view.BorderContainer.Visibility,
                    webViews => webViews > 0
                        ? Visibility.Visible
                        : Visibility.Collapsed)
                .DisposeWith(disposable);

            this.OneWayBind(this.ViewModel,
                    viewModel => viewModel.WebViews,
                    view => view.ItemsControlDoorCameras.ItemsSource)
                .DisposeWith(disposable);

            // This lets ordinary XAML bindings resolve against the view model.
            this.WhenAnyValue(x => x.ViewModel)
                .BindTo(this, x => x.DataContext)
                .DisposeWith(disposable);
        });
    }

    private void AddWebView(IInteractionContext<Func<Window, WebView>, WebView> interaction)
    {
        // The view model decides what dialog to show, and this view only supplies the owning
        // window and returns the created entry as the interaction output.
        var webView = interaction.Input(Window.GetWindow(this));
        interaction.SetOutput(webView);
    }

    private void EditWebView(IInteractionContext<Func<Window, bool?>, bool?> interaction)
    {
        var result = interaction.Input(Window.GetWindow(this));
        interaction.SetOutput(result);
    }
}
