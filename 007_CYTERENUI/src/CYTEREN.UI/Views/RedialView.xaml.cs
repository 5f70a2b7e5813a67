/*
 * Code-behind for a redial entry. Once the control is activated, it wires the place-call and
 * start-chat buttons to view-model commands and shows the view model's name and number as text. A
 * separate button opens the grid's context menu, and the view model is mirrored into DataContext.
 * Every subscription is tied to the activation's disposable, so it ends when the control
 * deactivates.
 */
using System;
using System.Reactive.Disposables;
using System.Windows.Controls.Primitives;
using ReactiveUI;
using ReactiveUI.Wpf;
using CYTEREN.UI.ViewModels;

namespace CYTEREN.UI.Views;

public partial class RedialView : ReactiveUserControl<RedialViewModel>
{
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="RedialView"/> class.
    /// </summary>
    public RedialView()
    {
        InitializeComponent();

        this.WhenActivated(disposable =>
        {
            ButtonContextMenu
                .Events()
                .Click
                .Subscribe(x =>
                {
                    // The grid may have no context menu assigned; the click then does nothing
                    // instead of throwing.
                    if (GridRedial.ContextMenu is null) return;
                    GridRedial.ContextMenu.IsOpen = true;
                })
                .DisposeWith(disposable);

            this
                .BindCommand(
                    ViewModel,
                    viewModel => viewModel.PlaceCallCommand,
                    view => view.ButtonPlaceCall)
                .DisposeWith(disposable);

            this
                .BindCommand(
                    ViewModel,
                    viewModel => viewModel.ShowRelatedChatCommand,
                    view => view.ButtonStartChat)
                .DisposeWith(disposable);

            this.OneWayBind(
                    ViewModel,
                    viewModel => viewModel.Name,
                    view => view.TextBlockName.Text)
                .DisposeWith(disposable);

            this.OneWayBind(
                    ViewModel,
                    viewModel => viewModel.Number,
                    view => view.TextBlockNumber.Text)
                .DisposeWith(disposable);

            // Copying the view model into DataContext lets XAML bindings use the same object as
            // these code bindings.
            this.WhenAnyValue(x => x.ViewModel)
                .BindTo(this, x => x.DataContext)
                .DisposeWith(disposable);
        });
    }

    #endregion
}
