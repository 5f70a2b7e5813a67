/*
 * Turns a view model into displayed content. Each ViewModel change resolves a view, from
 * ViewLocatorEx.Current when it is set and otherwise from ReactiveUI's ViewLocator, hands the view
 * the view model and shows it.
 */
using System.Windows;
using System.Windows.Controls;
using ReactiveUI;

namespace CYTEREN.UI.Controls;

/// <summary>
/// Shows its view model through the view that <see cref="ViewLocatorEx"/> (or ReactiveUI's view locator) resolves for it.
/// </summary>
public class ReactiveContentControl : ContentControl, IViewFor
{
    public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
        nameof(ViewModel), typeof(object), typeof(ReactiveContentControl),
        new PropertyMetadata(null, (d, e) => ((ReactiveContentControl)d).ShowViewModel(e.NewValue)));

    public ReactiveContentControl()
    {
        HorizontalContentAlignment = HorizontalAlignment.Stretch;
        VerticalContentAlignment = VerticalAlignment.Stretch;
    }

    public object ViewModel
    {
        get => GetValue(ViewModelProperty);
        set => SetValue(ViewModelProperty, value);
    }

    private void ShowViewModel(object viewModel)
    {
        if (viewModel is null)
        {
            Content = null;
            return;
        }

        // If the first locator finds no view, ReactiveUI's default locator is tried. With no view
        // at all, the raw view model becomes the content and is left to data templates.
        var view = (ViewLocatorEx.Current ?? ViewLocator.Current).ResolveView(viewModel)
                   ?? ViewLocator.Current.ResolveView(viewModel);
        if (view is not null)
        {
            view.ViewModel = viewModel;
        }

        Content = view ?? viewModel;
    }
}
