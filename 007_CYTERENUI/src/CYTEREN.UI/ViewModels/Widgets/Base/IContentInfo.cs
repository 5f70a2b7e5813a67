/*
 * Content contracts that carry a ContentInfo. The generic variant narrows it to a derived info
 * type.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using ReactiveUI.Validation.Extensions;
using CYTEREN.Localization;
using CYTEREN.UI.ViewModels.Widgets.Conferences;

namespace CYTEREN.UI.ViewModels.Widgets.Base;

public interface IContentInfo : IContent, IDisposable
{
    ContentInfo ContentInfo { get; set; }
}

public interface IContentInfo<TInfo> : IContentInfo where TInfo : ContentInfo
{
    /// <summary>
    /// Hides the base property with new, so the caller's static type decides which of the two
    /// properties it reads.
    /// </summary>
    new TInfo ContentInfo { get; set; }
}
