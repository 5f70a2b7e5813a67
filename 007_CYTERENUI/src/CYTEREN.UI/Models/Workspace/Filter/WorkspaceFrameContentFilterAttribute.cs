/*
 * Tags a class with one Type, stored by the constructor and exposed read-only through FilterType;
 * a class can carry it only once.
 */
using System;

namespace CYTEREN.UI.Models.Workspace.Filter
{
    [AttributeUsage(AttributeTargets.Class)]
    public class WorkspaceFrameContentFilterAttribute : Attribute
    {
        public WorkspaceFrameContentFilterAttribute(Type filterType)
        {
            FilterType = filterType;
        }

        public Type FilterType { get; }
    }
}
