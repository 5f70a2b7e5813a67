/*
 * Holds a workspace's serializable settings and frames, and publishes each change through its own
 * observable. Plain property setters only store values. The internal Set methods compare with the
 * current value, store it and emit it, so observers hear only real changes made through them. The
 * value subjects replay their last emission to new subscribers, while content queries go through a
 * non-replaying subject that observers must already be listening to.
 */
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Xml.Serialization;
using CYTEREN.UI.Models.Workspace.Filter;
using CYTEREN.UI.Models.Workspace.Info;

namespace CYTEREN.UI.Services.Workspaces.Models;

[Serializable]
public class Workspace
{
    /// <summary>
    /// Not replayed: a query published while nobody is subscribed is lost.
    /// </summary>
    private readonly Subject<ContentQueryRequest> _contentQueryRequestedSubject = new();
    /// <summary>
    /// Each replay subject holds one value, but only after a Set call; property values assigned
    /// directly, such as loaded ones, are not emitted.
    /// </summary>
    private readonly ReplaySubject<string> _titleChangedSubject = new(1);
    private readonly ReplaySubject<string> _iconChangedSubject = new(1);
    private readonly ReplaySubject<int> _positionChangedSubject = new(1);
    private readonly ReplaySubject<bool> _isVisibleChangedSubject = new(1);
    private readonly ReplaySubject<bool> _selectedChangedSubject = new(1);
    private readonly ReplaySubject<List<WorkspaceFrame>> _framesChangedSubject = new(1);

    public IObservable<ContentQueryRequest> ContentQueryRequested => _contentQueryRequestedSubject.AsObservable();
    public IObservable<string> TitleChanged => _titleChangedSubject.AsObservable();
    public IObservable<string> IconChanged => _iconChangedSubject.AsObservable();
    public IObservable<int> PositionChanged => _positionChangedSubject.AsObservable();
    public IObservable<bool> IsVisibleChanged => _isVisibleChangedSubject.AsObservable();
    public IObservable<bool> SelectedChanged => _selectedChangedSubject.AsObservable();
    public IObservable<List<WorkspaceFrame>> FramesChanged => _framesChangedSubject.AsObservable();

    public string Id { get; set; } = null!;
    public string Title { get; set; } = null!;
    public string Icon { get; set; } = "workspace_custom.svg";
    /// <summary>
    /// Stays at minus one until a position is assigned.
    /// </summary>
    public int Position { get; set; } = -1;
    public bool IsDefault { get; set; } = false;
    public bool IsVisible { get; set; } = true;
    public bool Selected { get; set; } = false;
    public List<WorkspaceFrame> Frames { get; set; } = [];

    internal void PublishContentQuery(ContentQueryRequest contentQueryRequest)
    {
        _contentQueryRequestedSubject.OnNext(contentQueryRequest);
    }

    internal void SetTitle(string title)
    {
        if (title == Title)
        {
            return;
        }

        Title = title;
        _titleChangedSubject.OnNext(title);
    }

    internal void SetIcon(string icon)
    {
        if (icon == Icon)
        {
            return;
        }

        Icon = icon;
        _iconChangedSubject.OnNext(icon);
    }

    internal void SetPosition(int position)
    {
        if (position == Position)
        {
            return;
        }

        Position = position;
        _positionChangedSubject.OnNext(position);
    }

    internal void SetIsVisible(bool isVisible)
    {
        if (isVisible == IsVisible)
        {
            return;
        }

        IsVisible = isVisible;
        _isVisibleChangedSubject.OnNext(isVisible);
    }

    internal void SetSelected(bool selected)
    {
        if (selected == Selected)
        {
            return;
        }

        Selected = selected;
        _selectedChangedSubject.OnNext(selected);
    }

    internal void SetFrames(List<WorkspaceFrame> frames)
    {
        // WorkspaceFrame is a record struct, so this compares frames field by field and in order;
        // a reordered list counts as changed.
        if (frames.SequenceEqual(Frames))
        {
            return;
        }

        // The new list is stored and emitted by reference, so any later edit to it is seen by both
        // the workspace and its observers.
        Frames = frames;
        _framesChangedSubject.OnNext(Frames);
    }
}
