using System;
using CYTEREN.UI.Models.Workspace.Filter;

namespace CYTEREN.UI.Factories.Interfaces;

/// <summary>
/// Creates the filter view model that a workspace frame's content names, on the frame's stored filter.
/// </summary>
public interface IContentFilterFactory
{
    /// <summary>
    /// filterType needs a public constructor that takes the filter first and only optional
    /// parameters after it.
    /// </summary>
    T Create<T>(Type filterType, WorkspaceFrameContentFilter? workspaceFrameContentFilter) where T : class;
}
