/*
 * Keeps an items control's source in step with a list taken from the view's current view model.
 * The list expression is compiled once, and the control is looked up once when the binding is
 * made.
 */
using System;
using System.Collections;
using System.Linq.Expressions;
using System.Reactive.Linq;
using System.Windows.Controls;
using ReactiveUI;

namespace CYTEREN.UI.Views.Widgets.Chat;

/// <summary>
/// Shows a list of the view model in an items control of the view.
/// </summary>
public static class ViewForListBindingExtensions
{
    public static IDisposable BindList<TView, TViewModel>(
        this TView view,
        TViewModel? viewModel,
        Expression<Func<TViewModel, IEnumerable?>> viewModelList,
        Expression<Func<TView, ItemsControl>> viewItemsControl)
        where TView : class, IViewFor<TViewModel>
        where TViewModel : class
    {
        var getList = viewModelList.Compile();
        var itemsControl = viewItemsControl.Compile()(view);

        // StartWith applies the passed view model at once, and a null view model clears the
        // source. Only a change of the view model is followed, so replacing the list property on
        // the same view model does not update the control.
        return view.WhenAnyValue(x => x.ViewModel)
            .StartWith(viewModel)
            .Select(currentViewModel => currentViewModel is null ? null : getList(currentViewModel))
            .Subscribe(list => itemsControl.ItemsSource = list);
    }
}
