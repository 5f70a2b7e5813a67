/*
 * Tags a class with a single Type, stored at construction and exposed read-only as InfoType.
 */
using System;

namespace CYTEREN.UI.Models.Workspace.Info
{
    [AttributeUsage(AttributeTargets.Class)]
    public class WorkspaceFrameContentInfoAttribute : Attribute
    {
        public WorkspaceFrameContentInfoAttribute(Type infoType)
        {
            InfoType = infoType;
        }

        public Type InfoType { get; }
    }
}
