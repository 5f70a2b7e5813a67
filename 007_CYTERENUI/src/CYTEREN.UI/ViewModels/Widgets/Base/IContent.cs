using System;

namespace CYTEREN.UI.ViewModels.Widgets.Base;

/// <summary>The content of a workspace frame: a widget's view model.</summary>
public interface IContent : IDisposable
{
}
