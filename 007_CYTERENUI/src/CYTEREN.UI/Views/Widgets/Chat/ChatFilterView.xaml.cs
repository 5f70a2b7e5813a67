/*
 * Wires a chat search and filter bar to its view model for as long as the view is active. The
 * search toggle is bound both ways to ShowSearchTextBox, and that value both enables the search
 * box and plays a show or hide animation on it. The search mode list, the selected mode and the
 * search text are bound to the view model, and pressing Enter in the search box runs the search
 * command.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;
using CYTEREN.UI.ViewModels.Widgets.Chat;
using ReactiveUI;
using CYTEREN.UI.Resources;

namespace CYTEREN.UI.Views.Widgets.Chat
{

    public partial class ChatFilterView : ReactiveUserControl<ChatFilterViewModel>
    {
        public ChatFilterView()
        {
            InitializeComponent();

            this.WhenActivated(disposable =>
            {
                // The box is enabled only when the value is exactly true, so both false and null
                // disable it.
                this.WhenAnyValue(x => x.ViewModel!.ShowSearchTextBox) .Subscribe(isChecked => SearchTextBoxChat.IsEnabled = isChecked == true) .DisposeWith(disposable);
                this.Bind(ViewModel, viewModel => viewModel.ShowSearchTextBox, view => view.ToggleButtonSearch .IsChecked) .DisposeWith(disposable);
                // A resource that is not a Storyboard becomes null and is dropped. Each remaining
                // storyboard is cloned so that targeting and starting it leaves the shared
                // resource untouched.
                this.WhenAnyValue(x => x.ViewModel!.ShowSearchTextBox) .Select(isChecked => FindResource(isChecked == true ? ResourceKeys.ShowTextBoxAnimation : ResourceKeys.HideTextBoxAnimation) as Storyboard) .WhereNotNull() .Select(storyboard => storyboard.Clone()) .Subscribe(storyboard =>
                {
                    Storyboard.SetTarget(storyboard, SearchTextBoxChat);
                    storyboard.Begin();
                }) .DisposeWith(disposable);
                this.OneWayBind(ViewModel, viewModel => viewModel.ShowFilterButton, view => view.ToggleButtonFilter .IsChecked) .DisposeWith(disposable);
                this.BindList(ViewModel, viewModel => viewModel.ChatSearchModes, view => view.ListBoxChatSearchMode) .DisposeWith(disposable);
                this.Bind(ViewModel, viewModel => viewModel.ChatSearchMode, view => view.ListBoxChatSearchMode.SelectedItem).DisposeWith(disposable);
                this.Bind(ViewModel, viewModel => viewModel.SearchTerm, view => view.SearchTextBoxChat.Text).DisposeWith(disposable);
                // Setting DataContext lets any plain XAML bindings resolve against the same view
                // model.
                this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext) .DisposeWith(disposable);

                // The command is read from the view model at activation time, and each Enter key
                // press sends it one Unit.
                SearchTextBoxChat .Events() .KeyDown .Where(x => x.Key == Key.Enter) .Select(b => Unit.Default) .InvokeCommand(ViewModel!.CommandExecuteSearch) .DisposeWith(disposable);
            });
        }
    }
}
