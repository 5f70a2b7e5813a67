/*
 * One selectable row in the dialog for picking participants of a temporary multi-user chat. It
 * shows the entity's display name and keeps the checkbox two-way bound to IsSelected, so a left
 * click on the row that toggles the checkbox also updates the view model.
 */
using System;
using System.Reactive.Disposables;
using System.Windows.Controls;
using ReactiveUI;
using CYTEREN.UI.ViewModels.Widgets.Chat.Dialogs.Controls;

namespace CYTEREN.UI.Views.Widgets.Chat.Dialogs.Controls;

/// <summary>
/// Interaction logic for AddTemporaryMultiUserChatSessionEntityFieldView.xaml
/// </summary>
public partial class AddTemporaryMultiUserChatSessionEntityFieldView : ReactiveUserControl<AddTemporaryMultiUserChatSessionEntityFieldViewModel> {
    public AddTemporaryMultiUserChatSessionEntityFieldView() {
        this.InitializeComponent();
        this.WhenActivated(disposable => {
            this.Events()
                .MouseLeftButtonDown
                .Subscribe(_ => {
                    // IsChecked is a bool?, so a null state stays null under negation instead of
                    // toggling.
                    this.CheckBoxSelected.IsChecked = !this.CheckBoxSelected.IsChecked;
                })
                .DisposeWith(disposable);
            this.OneWayBind(this.ViewModel,
                viewModel => viewModel.DisplayName,
                view => view.TextBlockDisplayInformation.Text)
                .DisposeWith(disposable);
            this.Bind(this.ViewModel,
                viewModel => viewModel.IsSelected,
                view => view.CheckBoxSelected.IsChecked)
                .DisposeWith(disposable);
        });
    }
}
