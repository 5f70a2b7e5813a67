/*
 * Carries one drop attempt to a target: the originating drag info and visual target, plus settable
 * data, effects, adorner type, an allowed flag and a handled flag.
 */
using System;
using System.Windows;

namespace CYTEREN.UI.Helper.DragDrop.Interfaces
{
    public interface IDropInfo
    {
        object Data { get; set; }

        Type DropTargetAdorner { get; set; }

        DragDropEffects Effects { get; set; }

        bool IsDropAllowed { get; set; }

        bool Handled { get; set; }

        IDragInfo DragInfo { get; }

        UIElement VisualTarget { get; }
    }
}
