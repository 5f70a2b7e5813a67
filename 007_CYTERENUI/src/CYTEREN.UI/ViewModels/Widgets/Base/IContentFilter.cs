/*
 * Defines the filter kinds, and the content contracts that carry a filter view model. The generic
 * variant narrows the filter to a derived type.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using ReactiveUI.Validation.Extensions;
using CYTEREN.UI.Models;
using Splat;

namespace CYTEREN.UI.ViewModels.Widgets.Base;

public enum FilterType
{
    Custom,
    Folder,
    Group,
    Sort,
    Time
}

public interface IContentFilter : IContent, IDisposable
{
    ContentFilterViewModel FilterViewModel { get; set; }
}

public interface IContentFilter<TFilter> : IContentFilter where TFilter : ContentFilterViewModel
{
    /// <summary>
    /// Hides the base property with new. Code holding only IContentFilter reads the base
    /// ContentFilterViewModel property, which an implementation supplies separately.
    /// </summary>
    new TFilter FilterViewModel { get; set; }
}
