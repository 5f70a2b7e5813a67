/*
 * One selectable Signal phone number is shown as a radio button with an optional group-name
 * prefix. Clicking it invokes the view model's set command, while the checked state, number text
 * and group name flow only from the view model to the controls. The three group-related elements
 * share one rule: they are collapsed together whenever the group name is null or empty. Every
 * binding is tied to activation and disposed when the view deactivates.
 */
using System.Reactive.Disposables;
using System.Windows;

using ReactiveUI;

using CYTEREN.UI.ViewModels.Widgets.SignalPhoneNumbers;

namespace CYTEREN.UI.Views.Widgets.SignalPhoneNumbers.Controls;

public partial class SignalPhoneNumberView: ReactiveUserControl<SignalPhoneNumberViewModel>
{
    public SignalPhoneNumberView()
    {
        InitializeComponent();

        this.WhenActivated(disposable =>
            {
                // Clicking the radio button invokes CommandSetSignalPhoneNumber rather than
                // writing Enabled directly.
                this.BindCommand(ViewModel,
                    vm => vm.CommandSetSignalPhoneNumber,
                    view => view.RadioButtonSignalPhoneNumber)
                    .DisposeWith(disposable);

                this.OneWayBind(ViewModel,
                    vm => vm.GroupName,
                    view => view.TextBlockGroupName.Text)
                    .DisposeWith(disposable);

                // Collapsed rather than Hidden, so an empty name takes no layout space. For
                // example, GroupName "" collapses this text block, and "Work" shows it.
                this.OneWayBind(ViewModel,
                    vm => vm.GroupName,
                    view => view.TextBlockGroupName.Visibility,
                    name => string.IsNullOrEmpty(name)
                        ? Visibility.Collapsed
                        : Visibility.Visible)
                    .DisposeWith(disposable);

                // The icon uses the same null-or-empty test, so it only appears alongside a group
                // name.
                this.OneWayBind(ViewModel,
                    vm => vm.GroupName,
                    view => view.ImageIcon.Visibility,
                    name => string.IsNullOrEmpty(name)
                        ? Visibility.Collapsed
                        : Visibility.Visible)
                    .DisposeWith(disposable);

                // The separator is also hidden without a group, which avoids a dangling separator
                // in front of the number.
                this.OneWayBind(ViewModel,
                    vm => vm.GroupName,
                    view => view.TextBlockSeparator.Visibility,
                    name => string.IsNullOrEmpty(name)
                        ? Visibility.Collapsed
                        : Visibility.Visible)
                    .DisposeWith(disposable);

                this.OneWayBind(ViewModel,
                    vm => vm.DisplayNumber,
                    view => view.TextBlockSignalPhoneNumber.Text)
                    .DisposeWith(disposable);

                // This is one-way, so the checked state always reflects Enabled. A click changes
                // Enabled only through the command bound above.
                this.OneWayBind(ViewModel,
                    vm => vm.Enabled,
                    view => view.RadioButtonSignalPhoneNumber.IsChecked)
                    .DisposeWith(disposable);
            }
        );
    }
}
