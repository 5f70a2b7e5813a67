/*
 * Mirrors a workspace's title, icon, position, selection and frame list into change-notifying
 * properties for binding. The constructor copies the current values, then Track subscribes to each
 * of the workspace's change streams. Each subscription is tied to one composite, which Dispose
 * releases once.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using DynamicData.Binding;
using CYTEREN.UI.Helper.Extensions;
using CYTEREN.UI.Services.Workspaces.Models;

namespace CYTEREN.UI.Models.Proxies
{
    using Workspace = CYTEREN.UI.Services.Workspaces.Models.Workspace;

    /// <summary>
    /// The Workspace alias declared inside this namespace makes the name refer to the workspace
    /// model type. Without it, the name would resolve to the sibling namespace
    /// CYTEREN.UI.Models.Workspace.
    /// </summary>
    public class WorkspaceProxy : AbstractNotifyPropertyChanged, IDisposable
    {
        private bool _disposed;
        private readonly CompositeDisposable _cleanUp = new CompositeDisposable();
        private string _title;
        private string _icon;
        private int _position;
        private bool _selected;
        private List<WorkspaceFrame> _frames = new List<WorkspaceFrame>();

        public string Title
        {
            get => _title;
            set => SetAndRaise(ref _title, value);
        }

        public string Icon
        {
            get => _icon;
            set => SetAndRaise(ref _icon, value);
        }

        public int Position
        {
            get => _position;
            set => SetAndRaise(ref _position, value);
        }

        public bool Selected
        {
            get => _selected;
            set => SetAndRaise(ref _selected, value);
        }

        public List<WorkspaceFrame> Frames
        {
            get => _frames;
            set => SetAndRaise(ref _frames, value);
        }

        public WorkspaceProxy(Workspace workspace)
        {
            Title = workspace.Title;
            Icon = workspace.Icon;
            Position = workspace.Position;
            Selected = workspace.Selected;
            // Stores the list the workspace returns without copying it, so edits made inside that
            // list raise no PropertyChanged here. Only assigning a different list raises it.
            Frames = workspace.Frames;

            workspace.TitleChanged.Track(value => Title = value, _cleanUp);
            workspace.IconChanged.Track(value => Icon = value, _cleanUp);
            workspace.PositionChanged.Track(value => Position = value, _cleanUp);
            workspace.SelectedChanged.Track(value => Selected = value, _cleanUp);
            workspace.FramesChanged.Track(value => Frames = value, _cleanUp);
        }

        public void Dispose()
        {
            // Repeated calls return here, so the composite is disposed at most once.
            if (_disposed)
            {
                return;
            }

            _cleanUp.Dispose();
            _disposed = true;
        }
    }
}
