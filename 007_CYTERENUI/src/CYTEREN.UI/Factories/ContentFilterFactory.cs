/*
 * Creates a filter view model by reflection from a frame's stored filter, choosing a constructor
 * that takes the filter as its first parameter and has only optional parameters after it.
 */
using System;
using CYTEREN.UI.Factories.Interfaces;
using CYTEREN.UI.Models.Workspace.Filter;

namespace CYTEREN.UI.Factories;

public class ContentFilterFactory : IContentFilterFactory
{
    /// <summary>
    /// The filter view model's constructor takes the frame's filter as its first argument; the other arguments are
    /// optional services.
    /// </summary>
    public T Create<T>(Type filterType, WorkspaceFrameContentFilter? workspaceFrameContentFilter) where T : class
    {
        var constructor = Array.Find(filterType.GetConstructors(), constructorInfo =>
        {
            var parameters = constructorInfo.GetParameters();
            // IsInstanceOfType returns false for null, so a null filter matches no constructor and
            // the ArgumentException is thrown.
            return parameters.Length > 0 && parameters[0].ParameterType.IsInstanceOfType(workspaceFrameContentFilter) &&
                   Array.TrueForAll(parameters[1..], parameter => parameter.IsOptional);
        }) ?? throw new ArgumentException($"{filterType.Name} takes no {workspaceFrameContentFilter?.GetType().Name}", nameof(filterType));

        var arguments = new object?[constructor.GetParameters().Length];
        arguments[0] = workspaceFrameContentFilter;
        for (var i = 1; i < arguments.Length; i++)
        {
            // Type.Missing makes Invoke use each optional parameter's default; for example,
            // (filter, IService? service = null) is called with [filter, Type.Missing].
            arguments[i] = Type.Missing;
        }

        return (T)constructor.Invoke(arguments);
    }
}
