/*
 * Shows one attachable item as a draggable tile. The view model's title and icon are bound in, and
 * its AttachCommand is bound to the drag border. Moving the mouse with the left button pressed
 * starts a WPF drag that carries the view model itself as data. Mouse moves set the cursor and
 * decide whether a drag may begin, while give-feedback events let DragDropHelper handle feedback
 * during the drag.
 */
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Input;
using ReactiveUI;
using CYTEREN.UI.ViewModels.Dialogs.WorkspaceSetup.Controls;
using CYTEREN.Utils.DragDrop;

namespace CYTEREN.UI.Views.Dialogs.WorkspaceSetup.Controls
{
    public partial class WorkspaceSetupAttachableView : ReactiveUserControl<WorkspaceSetupAttachableViewModel>
    {
        public WorkspaceSetupAttachableView()
        {
            InitializeComponent();

            this.WhenActivated(
                disposable =>
                    {
                        this.BindCommand(this.ViewModel, viewModel => viewModel.AttachCommand, view => view.BorderDragableWidget)
                            .DisposeWith(disposable);

                        this.OneWayBind(this.ViewModel, viewModel => viewModel.Title, view => view.TextBlockTitle.Text)
                            .DisposeWith(disposable);

                        this.OneWayBind(this.ViewModel, viewModel => viewModel.IconUri, view => view.ImageWidget.Source)
                            .DisposeWith(disposable);

                        // Mirrors ViewModel into DataContext so plain WPF bindings in the control
                        // see the same object whenever it changes.
                        this.WhenAnyValue(x => x.ViewModel)
                            .BindTo(this, x => x.DataContext)
                            .DisposeWith(disposable);
                    });
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (this.ViewModel is null)
            {
                return;
            }

            // Active or non-attachable items get a No cursor and return before any drag can start.
            if (this.ViewModel.IsActive || !this.ViewModel.CanAttach)
            {
                this.Cursor = Cursors.No;
                
                return;
            }

            this.Cursor = Cursors.SizeAll;

            switch (e.LeftButton)
            {
                case MouseButtonState.Released:

                    DragDropHelper.TerminateDragDrop(this);

                    break;

                case MouseButtonState.Pressed:

                    DragDropHelper.InitializeDragDrop(this);

                    // Blocks until the drop ends; the view model object is the payload, so a drop
                    // target receives it directly.
                    DragDrop.DoDragDrop(this, this.ViewModel, DragDropEffects.Move);

                    break;
            }
        }

        protected override void OnGiveFeedback(GiveFeedbackEventArgs e)
        {
            DragDropHelper.MoveDragDropFeedback();

            // When this returns false, Handled stays unset and WPF keeps showing its default drag
            // cursor.
            if (!DragDropHelper.TryVisualizeInvalidation())
            {
                return;
            }

            e.Handled = true;
        }
    }
}
