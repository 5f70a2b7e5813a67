/*
 * Renders one function key tile and forwards a left mouse button release to its view model's
 * execute command. While the view is active, the view model's accessibility image, function image
 * and title are bound one way into the tile. The title fills both the visible text and its
 * tooltip. Every subscription is disposed when the view deactivates.
 */
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Controls;
using ReactiveUI;
using CYTEREN.UI.ViewModels.Widgets.FunctionKeys.Controls;

namespace CYTEREN.UI.Views.Widgets.FunctionKeys.Controls;

/// <summary>
/// View for the function key control.
/// </summary>
public partial class FunctionKeyView
{
    #region Constructor

    public FunctionKeyView()
    {
        InitializeComponent();

        this.WhenActivated(disposable =>
        {
            // A button release on the tile runs the command; each event is mapped to Unit so the
            // mouse event arguments never become the command parameter.
            this.Events().MouseLeftButtonUp
                    .Select(_ => Unit.Default)
                    .InvokeCommand(this, x => x.ViewModel.ExecuteFunctionCommand)
                    .DisposeWith(disposable);

            this.OneWayBind(
                    ViewModel,
                    viewModel => viewModel.AccessibilityImage,
                    view => view.ImageAccessibility.Source)
                .DisposeWith(disposable);

            this.OneWayBind(
                    ViewModel,
                    viewModel => viewModel.FunctionImage,
                    view => view.ImageFunction.Source)
                .DisposeWith(disposable);

            this.OneWayBind(
                    ViewModel,
                    viewModel => viewModel.Title,
                    view => view.TextBlockTitle.Text)
                .DisposeWith(disposable);

            // The same title feeds the tooltip, so hovering shows the full text even when the
            // visible block is too narrow.
            this.OneWayBind(
                    ViewModel,
                    viewModel => viewModel.Title,
                    view => view.TextBlockTitle.ToolTip)
                .DisposeWith(disposable);
        });
    }

    #endregion
}
