/*
 * Displays one chat search result by binding the result's name to a text block while the view is
 * active. The view model is also copied into DataContext, so the XAML's own bindings read from the
 * same object.
 */
using System.Reactive.Disposables;
using ReactiveUI;
using CYTEREN.UI.ViewModels.Widgets.Chat.Controls;

namespace CYTEREN.UI.Views.Widgets.Chat.Controls;

/// <summary>
/// Search result item view class.
/// </summary>
public partial class ChatSearchResultMessageView
{
    #region Constructor

    public ChatSearchResultMessageView()
    {
        InitializeComponent();

        this.WhenActivated(disposable =>
        {
            this.OneWayBind(
                    ViewModel,
                    viewModel => viewModel.Name,
                    view => view.TextBlockName.Text)
                .DisposeWith(disposable);

            // DataContext follows every ViewModel change, including replacement with another
            // result.
            this.WhenAnyValue(x => x.ViewModel)
                .BindTo(this, x => x.DataContext)
                .DisposeWith(disposable);
        });
    }

    #endregion
}
