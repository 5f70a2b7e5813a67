/*
 * A value type describing an attachable workspace item: its title and icon, the group and type
 * enums it belongs to, default and minimal sizes, and the Type objects of the filter and info
 * classes used with its workspace frame content.
 */
using CYTEREN.UI.Controls;
using CYTEREN.UI.Services.Workspaces.Models;
using CYTEREN.UI.Various;
using System;

namespace CYTEREN.UI.Models.Workspace;

public struct AttachableInfo
{
    public string Title { get; set; }

    public string IconName { get; set; }

    public Uri? IconUri { get; set; }

    public ImageCategory ImageCategory { get; set; }

    public WorkspaceFrameContentType WorkspaceFrameContentType { get; set; }

    public AttachableGroup AttachableGroup { get; set; }

    public AttachableType AttachableType { get; set; }

    public Type WorkspaceFrameContentFilterType { get; set; }

    public Type WorkspaceFrameContentInfoType { get; set; }

    public int DefaultHeight { get; set; }

    public int DefaultWidth { get; set; }

    public int MinimalHeight { get; set; }

    public int MinimalWidth { get; set; }
}
