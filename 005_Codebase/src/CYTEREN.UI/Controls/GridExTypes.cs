using System;
using System.Windows;

namespace CYTEREN.UI.Controls
{
	/// <summary>
	/// The part of a grid frame that the mouse is over: a corner (upper/lower, left/right), an edge or the body.
	/// </summary>
	public enum HitType
	{
		/// <summary>
		/// The mouse is outside the frame.
		/// </summary>
		None,
		/// <summary>
		/// Inside the frame, but not within EdgeWidth of any edge.
		/// </summary>
		Body,
		UL,
		UR,
		LL,
		LR,
		L,
		R,
		T,
		B
	}

	public enum GridExError
	{
		DragStartSourceNotAllowed,
		DropFailed
	}

	public class GridExErrorEventArgs : EventArgs
	{
		public GridExError Error { get; }

		public Exception Exception { get; }

		public GridExErrorEventArgs(GridExError error, Exception exception = null)
		{
			Error = error;
			// Exception is never null. Without one, an InvalidOperationException carrying the
			// error's name is created, so handlers can always log it.
			Exception = exception ?? new InvalidOperationException(error.ToString());
		}
	}

	/// <summary>
	/// A position and a length in grid cells (row and height, or column and width); -1 stands for "unchanged".
	/// </summary>
	public readonly struct PositionLength
	{
		public int Position { get; }

		public int Length { get; }

		public PositionLength(int position, int length)
		{
			Position = position;
			Length = length;
		}
	}

	/// <summary>
	/// A frame placed on a <see cref="GridEx"/>, in grid cells.
	/// </summary>
	public interface IGridExFrame
	{
		delegate void DetachElement(IGridExFrame gridExFrame, bool resetSize);

		event DetachElement OnDetachElement;

		string Id { get; }

		int Row { get; set; }

		int Column { get; set; }

		int Height { get; set; }

		int Width { get; set; }

		int DefaultHeight { get; }

		int DefaultWidth { get; }

		int MinimalHeight { get; }

		int MinimalWidth { get; }

		/// <summary>
		/// GridExContainer fills this in from the attachable it was built from, but only when it is
		/// still null.
		/// </summary>
		IGridExAttachable Attachable { get; set; }

		IGridExVisual Visual { get; }
	}

	/// <summary>
	/// Something that can be dropped on a <see cref="GridEx"/>, where it becomes a frame.
	/// </summary>
	public interface IGridExAttachable
	{
		AttachableType AttachableType { get; set; }

		Type ContentType { get; }

		bool IsActive { get; set; }

		int DefaultHeight { get; }

		int DefaultWidth { get; }

		/// <summary>
		/// A new container takes the returned frame's Attachable and Visual, so Visual should be
		/// set when the frame is returned.
		/// </summary>
		IGridExFrame CreateGridFrame();
	}

	/// <summary>
	/// The view model shown in a frame of a <see cref="GridEx"/>.
	/// </summary>
	public interface IGridExVisual
	{
		bool IsLocked { get; set; }

		bool IsAdjusting { get; set; }
	}

	/// <summary>
	/// A cell of a <see cref="GridEx"/>: the background that shows where a frame would be dropped.
	/// </summary>
	public class GridExCell : System.Windows.Controls.Border
	{
		/// <param name="gridEx">The grid whose GridCellStroke the cell's border shows.</param>
		public GridExCell(System.Windows.Controls.Grid gridEx)
		{
			// A transparent brush, unlike a null background, makes the whole cell take part in hit
			// testing, including drag and drop.
			Background = System.Windows.Media.Brushes.Transparent;
			BorderThickness = new Thickness(0.5d);
			// The stroke follows the grid's GridCellStroke property by name, so the grid passed in
			// must expose it.
			SetBinding(BorderBrushProperty, new System.Windows.Data.Binding("GridCellStroke") { Source = gridEx });
		}
	}

	/// <summary>
	/// The element that shows a frame on a <see cref="GridEx"/> (through the view of its visual).
	/// </summary>
	public class GridExContainer : ReactiveContentControl, IEquatable<GridExContainer>
	{
		public IGridExFrame GridExFrame { get; }

		public IGridExAttachable GridExAttachable { get; }

		public GridExContainer(IGridExFrame gridExFrame)
		{
			GridExFrame = gridExFrame;
			GridExAttachable = gridExFrame.Attachable;
			ViewModel = gridExFrame.Visual;
		}

		/// <summary>
		/// The chained constructor runs first and reads the new frame's Attachable, which may be
		/// null. This body then overrides it with the given attachable.
		/// </summary>
		public GridExContainer(IGridExAttachable gridExAttachable)
			: this(gridExAttachable.CreateGridFrame())
		{
			GridExAttachable = gridExAttachable;
			GridExFrame.Attachable ??= gridExAttachable;
		}

		/// <summary>
		/// Two containers are equal only when they show the very same frame object.
		/// </summary>
		public bool Equals(GridExContainer other)
		{
			return other is not null && ReferenceEquals(GridExFrame, other.GridExFrame);
		}
	}

	/// <summary>
	/// The frame being moved or resized and where it started.
	/// </summary>
	public class GridExDragInfo
	{
		public GridExContainer DraggedExContainer { get; }

		public int DraggedContainerRow { get; set; }

		public int DraggedContainerColumn { get; set; }

		public int DraggedContainerHeight { get; set; }

		public int DraggedContainerWidth { get; set; }

		/// <summary>
		/// Height and width are not set here and stay 0 until the caller assigns them.
		/// </summary>
		public GridExDragInfo(GridExContainer draggedExContainer, int draggedContainerRow, int draggedContainerColumn)
		{
			DraggedExContainer = draggedExContainer;
			DraggedContainerRow = draggedContainerRow;
			DraggedContainerColumn = draggedContainerColumn;
		}
	}
}
