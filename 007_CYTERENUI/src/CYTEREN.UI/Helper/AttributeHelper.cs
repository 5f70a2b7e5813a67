/*
 * Builds, once per process, a lookup from workspace frame content type to the content class that
 * declares it, and offers small reflection helpers. The static constructor scans the executing
 * assembly for IContent implementations and reads each one's public static AttachableInfo property
 * through GetStaticProperty. It then records the type under that info's WorkspaceFrameContentType.
 * GetAttachableInfos is a plain dictionary read that returns null for a content type nobody
 * registered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CYTEREN.UI.Models.Workspace;
using CYTEREN.UI.Services.Workspaces.Models;
using CYTEREN.UI.ViewModels.Widgets.Base;

namespace CYTEREN.UI.Helper
{
    public static class AttributeHelper
    {
        private static readonly Dictionary<WorkspaceFrameContentType, AttachableInfos?> AttachableInfos;

        static AttributeHelper()
        {
            AttachableInfos = new Dictionary<WorkspaceFrameContentType, AttachableInfos?>();

            // Abstract classes pass this filter because only interfaces are excluded. Types
            // without the static property are dropped below.
            foreach (var type in Assembly.GetExecutingAssembly().GetTypes().Where(type => typeof(IContent).IsAssignableFrom(type) && !type.IsInterface))
            {
                var attachableInfo = GetStaticProperty<CYTEREN.UI.Models.Workspace.AttachableInfo?>(type, "AttachableInfo");

                if (!attachableInfo.HasValue)
                {
                    continue;
                }

                // TryAdd keeps the first type seen for a content type and ignores any later type
                // with the same key, without an error.
                AttachableInfos.TryAdd(attachableInfo.Value.WorkspaceFrameContentType, new AttachableInfos(type, attachableInfo));
            }
        }

        public static TAttribute? GetCustomAttribute<TAttribute>(Type type)
        {
            // SingleOrDefault throws if the type carries more than one matching attribute, and
            // inherited attributes count because inherit is true.
            return (TAttribute?) type.GetCustomAttributes(true).SingleOrDefault(customAttribute => customAttribute is TAttribute);
        }

        public static TPropertyType? GetStaticProperty<TPropertyType>(Type type, string propertyName)
        {
            var propertyInfo = type.GetProperty(propertyName, BindingFlags.Static | BindingFlags.Public);

            // A missing property yields null here, so the constructor's HasValue check treats it
            // the same as a null value.
            return (TPropertyType?) propertyInfo?.GetValue(null);
        }

        public static AttachableInfos? GetAttachableInfos(WorkspaceFrameContentType workspaceFrameContentType) => AttachableInfos.TryGetValue(workspaceFrameContentType, out var attachableInfos) ? attachableInfos : null;
    }

    public record AttachableInfos(Type ContentType, AttachableInfo? AttachableInfo)
    {
        public Type ContentType { get; init; } = ContentType;

        public AttachableInfo? AttachableInfo { get; init; } = AttachableInfo;
    }
}
