// Stands in for ReactiveUI.WPF's ReactiveWindow<TViewModel>: a Window that is an IViewFor<TViewModel>,
// with a ViewModel dependency property kept in step with the DataContext.
using System.Windows;

namespace ReactiveUI;

public class ReactiveWindow<TViewModel> : Window, IViewFor<TViewModel>
    where TViewModel : class
{
    public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
        nameof(ViewModel), typeof(TViewModel), typeof(ReactiveWindow<TViewModel>),
        new PropertyMetadata(null, (d, e) => ViewModelSync.OnViewModelChanged(d, e)));

    public ReactiveWindow() => DataContextChanged += (_, e) => ViewModelSync.OnDataContextChanged<TViewModel>(this, e);

    public TViewModel ViewModel
    {
        get => (TViewModel)GetValue(ViewModelProperty);
        set => SetValue(ViewModelProperty, value);
    }

    object IViewFor.ViewModel
    {
        get => ViewModel;
        set => ViewModel = (TViewModel)value;
    }
}

// Part of the ReactiveUI.WPF stand-in: a new ViewModel becomes the DataContext; a DataContext of the view's
// view model type becomes the ViewModel.
internal static class ViewModelSync
{
    public static void OnViewModelChanged(DependencyObject view, DependencyPropertyChangedEventArgs e)
    {
        if (e.NewValue is not null && view is FrameworkElement element && !Equals(element.DataContext, e.NewValue))
        {
            element.DataContext = e.NewValue;
        }
    }

    public static void OnDataContextChanged<TViewModel>(IViewFor<TViewModel> view, DependencyPropertyChangedEventArgs e)
        where TViewModel : class
    {
        if (e.NewValue is TViewModel viewModel && !ReferenceEquals(view.ViewModel, viewModel))
        {
            view.ViewModel = viewModel;
        }
    }
}
