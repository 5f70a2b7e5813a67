// Stands in for ReactiveUI.WPF's ViewModelViewHost and AutoDataTemplateBindingHook: an ItemsControl whose ItemsSource
// is bound (OneWayBind/BindTo) without any item template shows each item through the view that the ViewLocator
// resolves for it (the item itself where none is found).
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace ReactiveUI;

/// <summary>
/// Derives from ContentControl here, while ReactiveUI's host derives from
/// TransitioningContentControl and also has ViewContract and ViewLocator properties; this one plays
/// no transition and always resolves through ViewLocator.Current without a contract.
/// </summary>
public class ViewModelViewHost : ContentControl
{
    public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
        nameof(ViewModel), typeof(object), typeof(ViewModelViewHost),
        new PropertyMetadata(null, (d, e) => ((ViewModelViewHost)d).Show(e.NewValue)));

    public object ViewModel
    {
        get => GetValue(ViewModelProperty);
        set => SetValue(ViewModelProperty, value);
    }

    private void Show(object viewModel)
    {
        var view = viewModel is null ? null : ViewLocator.Current.ResolveView(viewModel);
        if (view is not null)
        {
            view.ViewModel = viewModel;
        }

        Content = view ?? viewModel;
    }
}

public class AutoDataTemplateBindingHook : IPropertyBindingHook
{
    private static readonly Lazy<DataTemplate> ItemTemplate = new(() =>
    {
        var host = new FrameworkElementFactory(typeof(ViewModelViewHost));
        host.SetBinding(ViewModelViewHost.ViewModelProperty, new Binding { Mode = BindingMode.OneWay });
        host.SetValue(Control.HorizontalContentAlignmentProperty, HorizontalAlignment.Stretch);
        host.SetValue(Control.VerticalContentAlignmentProperty, VerticalAlignment.Stretch);
        var template = new DataTemplate { VisualTree = host };
        template.Seal();
        return template;
    });

    public bool ExecuteHook(object source, object target, Func<IObservedChange<object, object>[]> getCurrentViewModelProperties,
        Func<IObservedChange<object, object>[]> getCurrentViewProperties, BindingDirection direction)
    {
        var viewProperty = getCurrentViewProperties().LastOrDefault();
        if (viewProperty?.Sender is ItemsControl itemsControl
            && viewProperty.GetPropertyName() == nameof(ItemsControl.ItemsSource)
            && itemsControl.ItemTemplate is null
            && itemsControl.ItemTemplateSelector is null
            && string.IsNullOrEmpty(itemsControl.DisplayMemberPath))
        {
            itemsControl.ItemTemplate = ItemTemplate.Value;
        }

        return true;
    }
}
