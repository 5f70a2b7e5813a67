using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace CYTEREN.UI.Controls
{
	/// <summary>
	/// Cell arithmetic and hit testing of a <see cref="GridEx"/>.
	/// </summary>
	public static class GridExHelper
	{
		/// <summary>
		/// How close (in pixels) to a frame's edge the mouse must be to resize it.
		/// </summary>
		private const double EdgeWidth = 8d;

		/// <summary>
		/// Returns null when the drag object is null or not an IGridExAttachable; callers must
		/// check before use.
		/// </summary>
		public static IGridExAttachable TryGetElement(object dragObject)
		{
			return dragObject as IGridExAttachable;
		}

		public static object GetDragObject(IDataObject data)
		{
			// Only the first format offered is read. A null data object or one with no formats
			// gives null.
			var format = data?.GetFormats().FirstOrDefault();
			return format is null ? null : data.GetData(format);
		}

		/// <summary>
		/// Lists the cells row by row, height × width entries. For example, row 2, column 3, height
		/// 2, width 1 gives (2,3) and (3,3). A height or width of zero or less gives an empty list.
		/// </summary>
		public static List<(int Row, int Column)> GetAffectedCells(int row, int column, int height, int width)
		{
			var cells = new List<(int Row, int Column)>();
			for (var r = row; r < row + height; r++)
			{
				for (var c = column; c < column + width; c++)
				{
					cells.Add((r, c));
				}
			}
			return cells;
		}

		/// <summary>
		/// The distance values are the frame's edges in the same coordinates as the mouse position.
		/// A point exactly on an edge still counts as inside.
		/// </summary>
		public static HitType GetHitType(Point mousePosition, Distance distance)
		{
			var x = mousePosition.X;
			var y = mousePosition.Y;
			if (x < distance.LeftDistance || x > distance.RightDistance || y < distance.TopDistance || y > distance.BottomDistance)
				return HitType.None;

			// A point within EdgeWidth of two edges is a corner, because the corners are tested
			// first. If the frame is narrower or lower than 16 px, both opposite flags can be set;
			// then left wins over right and top over bottom.
			var left = x - distance.LeftDistance < EdgeWidth;
			var right = distance.RightDistance - x < EdgeWidth;
			var top = y - distance.TopDistance < EdgeWidth;
			var bottom = distance.BottomDistance - y < EdgeWidth;

			if (top && left) return HitType.UL;
			if (top && right) return HitType.UR;
			if (bottom && left) return HitType.LL;
			if (bottom && right) return HitType.LR;
			if (left) return HitType.L;
			if (right) return HitType.R;
			if (top) return HitType.T;
			if (bottom) return HitType.B;
			return HitType.Body;
		}

		public static void GetRowColumn(this Grid gridEx, Point position, out int row, out int column)
		{
			GetRowColumn(gridEx, position, 0d, out row, out column);
		}

		/// <summary>
		/// The cell half a cell above/left of the position: an edge moves down/right only once the mouse passed half of the next cell.
		/// </summary>
		public static void GetRowColumnWithGapPositive(this Grid gridEx, Point position, out int row, out int column)
		{
			GetRowColumn(gridEx, position, -0.5d, out row, out column);
		}

		/// <summary>
		/// The cell half a cell below/right of the position: an edge moves up/left only once the mouse passed half of the previous cell.
		/// </summary>
		public static void GetRowColumnWithGapNegative(this Grid gridEx, Point position, out int row, out int column)
		{
			GetRowColumn(gridEx, position, 0.5d, out row, out column);
		}

		public static bool IsMouseOutOfRange(this Grid gridEx, DragEventArgs e)
		{
			var position = e.GetPosition(gridEx);
			// A position exactly on the grid's border (0 or the actual size) already counts as out
			// of range.
			return position.X <= 0 || position.Y <= 0 || position.X >= gridEx.ActualWidth || position.Y >= gridEx.ActualHeight;
		}

		/// <summary>
		/// The positions of the container's edges in the grid's coordinates.
		/// </summary>
		public static Distance GetElementDistance(this Grid gridEx, UIElement container)
		{
			// Math.Max avoids dividing by zero when no definitions exist; the whole grid then acts
			// as one cell.
			var cellHeight = gridEx.ActualHeight / Math.Max(1, gridEx.RowDefinitions.Count);
			var cellWidth = gridEx.ActualWidth / Math.Max(1, gridEx.ColumnDefinitions.Count);
			var row = Grid.GetRow(container);
			var column = Grid.GetColumn(container);
			var height = Grid.GetRowSpan(container);
			var width = Grid.GetColumnSpan(container);

			// With 24 columns on 480 px, a cell is 20 px wide, so column 3 with width 2 spans 60
			// to 100.
			return new Distance(column * cellWidth, (column + width) * cellWidth, row * cellHeight, (row + height) * cellHeight);
		}

		private static void GetRowColumn(Grid gridEx, Point position, double cellOffset, out int row, out int column)
		{
			var cellHeight = gridEx.ActualHeight / Math.Max(1, gridEx.RowDefinitions.Count);
			var cellWidth = gridEx.ActualWidth / Math.Max(1, gridEx.ColumnDefinitions.Count);
			// With cells 20 px high and y = 50 (2.5 cells), offset -0.5 gives row 2, offset 0
			// gives row 2 and +0.5 gives row 3. Before layout the size is 0, and the guard returns
			// cell 0 instead of dividing by zero.
			row = cellHeight > 0 ? (int)Math.Floor(position.Y / cellHeight + cellOffset) : 0;
			column = cellWidth > 0 ? (int)Math.Floor(position.X / cellWidth + cellOffset) : 0;
			// Positions outside the grid snap to the first or last cell. With no definitions the
			// upper bound is 0.
			row = Math.Clamp(row, 0, Math.Max(0, gridEx.RowDefinitions.Count - 1));
			column = Math.Clamp(column, 0, Math.Max(0, gridEx.ColumnDefinitions.Count - 1));
		}
	}
}
