/*
 * Holds the details-collapsed flag of a list workspace frame as a reactive property, copying it in
 * at construction and back on every change.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using CYTEREN.UI.Models.Workspace.Info;

namespace CYTEREN.UI.ViewModels.Widgets.Base;

/// <inheritdoc />
public class ListContentInfo : ContentInfo
{
    private bool _disposed;
    private readonly ListWorkspaceFrameContentInfo _contentInfo;

    [Reactive]
    public bool IsDetailsCollapsed { get; set; }

    public override WorkspaceFrameContentInfo WorkspaceFrameContentInfo
    {
        get
        {
            // Writes the current flag first, so the returned object matches the property even when
            // read directly.
            UpdateContentInfo();
            return _contentInfo;
        }
    }

    private readonly CompositeDisposable _cleanUp = new CompositeDisposable();

    public ListContentInfo(ListWorkspaceFrameContentInfo contentInfo)
    {
        _contentInfo = contentInfo;
        IsDetailsCollapsed = _contentInfo.IsDetailsCollapsed;

        // The subscription's first call happens immediately with the value just loaded from the
        // frame.
        this.WhenAnyValue(x => x.IsDetailsCollapsed).Subscribe(_ => UpdateContentInfo())
            .DisposeWith(_cleanUp);
    }

    private void UpdateContentInfo()
    {
        _contentInfo.IsDetailsCollapsed = IsDetailsCollapsed;
    }

    protected override void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                // Stops the write-back; the frame object keeps whatever value it last received.
                _cleanUp?.Dispose();
            }

            _disposed = true;
        }

        base.Dispose(disposing);
    }
}
