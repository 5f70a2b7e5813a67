using System.Reactive.Disposables;
using ReactiveUI;
using ReactiveUI.Wpf;
using CYTEREN.UI.ViewModels.Widgets.WebViews;
using System.Windows.Controls;

namespace CYTEREN.UI.Views.Widgets.WebViews;

/// <summary>
/// A WPF UserControl for displaying a door camera webview.
/// </summary>
public partial class WebViewDoorCameraView : ReactiveUserControl<WebViewDoorCameraViewModel>
{
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="WebViewDoorCameraView"/> class.
    /// </summary>
    public WebViewDoorCameraView()
    {
        InitializeComponent();

        // Both bindings are released when the view deactivates, so a hidden camera view stops
        // receiving image updates.
        this.WhenActivated(disposable =>
        {
            // The path runs through WebViewDoorCamera, so the title refreshes when either that
            // object or its Title changes.
            this.OneWayBind(
                    ViewModel,
                    viewModel => viewModel.WebViewDoorCamera.Title,
                    view => view.TextBlockTitle.Text)
                .DisposeWith(disposable);

            this.OneWayBind(
                    ViewModel,
                    viewModel => viewModel.CameraImage,
                    view => view.ImageDoorCamera.Source)
                .DisposeWith(disposable);
        });
    }

    #endregion
}
