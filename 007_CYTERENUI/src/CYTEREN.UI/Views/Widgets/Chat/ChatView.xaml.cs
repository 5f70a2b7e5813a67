/*
 * Connects the chat widget's controls to ChatViewModel while the view is activated, and disposes
 * every binding when it deactivates. Two commands drive the add-session dialog and the
 * mark-all-seen action. IsSearching switches between the search results and the session content.
 * The filter term and the selected session flow both ways, and the view model is copied into
 * DataContext so plain XAML bindings see the same object.
 */
using System;
using System.Reactive.Disposables;
using System.Windows.Controls.Primitives;
using ReactiveUI;
using Splat;
using CYTEREN.UI.ViewModels.Widgets.Chat;
using INotifyPropertyChanged = System.ComponentModel.INotifyPropertyChanged;
using PropertyChangedEventHandler = System.ComponentModel.PropertyChangedEventHandler;

namespace CYTEREN.UI.Views.Widgets.Chat
{
    // ReSharper disable once InconsistentNaming
    public partial class ChatView : ReactiveUserControl<ChatViewModel>, IEnableLogger
    {
        #region Constructors

        public ChatView()
        {
            InitializeComponent();

            this.WhenActivated(disposable =>
            {
                // Marking the tunnelling preview event handled keeps the right-click from reaching
                // the list items, so right-clicking does not change the selected session.
                ListBoxChatSessionFields.Events().PreviewMouseRightButtonDown.Subscribe(e => e.Handled = true).DisposeWith(disposable);

                this.BindCommand(ViewModel,
                    viewModel => viewModel.CommandOpenAddChatSessionDialog,
                    view => view.ButtonOpenAddChatSession)
                    .DisposeWith(disposable);
                this.BindCommand(ViewModel,
                    viewModel => viewModel.CommandSetAllMessagesSeen,
                    view => view.ButtonSetAllMessagesSeen)
                    .DisposeWith(disposable);

                this.OneWayBind(ViewModel,
                    viewModel => viewModel.FilterViewModel,
                    view => view.ControlFilter.ViewModel)
                    .DisposeWith(disposable);
                
                // This binding and the next read the same flag with opposite hints. With
                // IsSearching true the results border is visible and the session content is
                // hidden, and with false the reverse, so only one of the two is shown at a time.
                this.OneWayBind(ViewModel,
                    viewModel => viewModel.IsSearching,
                    view => view.BorderChatSearchResults.Visibility,
                    vmToViewConverterOverride: new BooleanToVisibilityTypeConverter())
                    .DisposeWith(disposable);
                
                this.OneWayBind(ViewModel,
                    viewModel => viewModel.IsSearching,
                    view => view.BorderChatSessionContent.Visibility,
                    BooleanToVisibilityHint.Inverse,
                    new BooleanToVisibilityTypeConverter())
                    .DisposeWith(disposable);
                
                this.Bind(ViewModel,
                    viewModel => viewModel.FilterChatSessionsTerm,
                    view => view.SearchTextBoxFilterChatSessions.Text)
                    .DisposeWith(disposable);

                // The binding is two-way: a click in the list sets the view model's selection, and
                // a selection set in code shows up in the list.
                this.Bind(ViewModel,
                    viewModel => viewModel.SelectedChatSessionFieldViewModel,
                    view => view.ListBoxChatSessionFields.SelectedItem)
                    .DisposeWith(disposable);
                
                this.WhenAnyValue(x => x.ViewModel)
                    .BindTo(this, x => x.DataContext)
                    .DisposeWith(disposable);
            });
        }

        #endregion
    }
}
