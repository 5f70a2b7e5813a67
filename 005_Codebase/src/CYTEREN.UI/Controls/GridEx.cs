/*
 * Turns a WPF Grid into a board of equal star-sized cells on which framed elements can be dropped
 * from a drag source, moved by their body and resized by their edges or corners. Each placed
 * element lives in a GridExContainer whose attached Row, Column, RowSpan and ColumnSpan mirror the
 * Row, Column, Height and Width of its IGridExFrame. Drag-over paints target cells with
 * ShadowBrush, or InvalidShadowBrush where another container already sits, and a drop attaches a
 * new container when the area fits. Mouse down on a hovered container starts an adjustment whose
 * state lives in _gridExDragInfo and _mouseHitType until mouse up or mouse leave ends it. The
 * GridFrames property holds the frame list: replacing it detaches the old frames and attaches the
 * new ones.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using NLog;
using SolvaRia.Utils.Utils;
using CYTEREN.Localization;
using CYTEREN.Utils.DragDrop;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using SvgImageControl = SVGImage.SVG.SVGImage;

namespace CYTEREN.UI.Controls
{
	/// <summary>
	/// Cells are GridExCell children laid out one per grid slot, and containers are further
	/// children spanning several slots on top of them.
	/// </summary>
	public class GridEx : Grid
	{
		#region Events

		/// <summary>
		/// Raised with GridExError.DropFailed when a dropped element does not fit at the pointer's
		/// cell.
		/// </summary>
		public event EventHandler<GridExErrorEventArgs> OnError;

		#endregion

		#region Private Fields

		private readonly Logger _logger = NLogConfigurator.GetLogger4CurrentClass();
		/// <summary>
		/// Cells currently painted by SetDragShadow, kept so RemoveDragShadow can reset just those
		/// instead of scanning every child. A cell can appear twice when it is both affected and
		/// occupied.
		/// </summary>
		private readonly List<GridExCell> _shadowedCells = new();
		/// <summary>
		/// Containers attached to this grid, in attach order. Hit testing, visual locking and the
		/// placeholder's visibility all read this list.
		/// </summary>
		private readonly List<GridExContainer> _activeGridContainer = new();

		// needed to determine the drag anchor area
		private GridExDragInfo _gridExDragInfo;

		// movement
		private HitType _mouseHitType;
		/// <summary>
		/// Set on a left press over an adjustable container; while true, mouse moves resize or move
		/// that container instead of only updating the hover cursor.
		/// </summary>
		private bool _dragInProgress;

		/// <summary>
		/// Last cell the drag-over shadow was computed for, with -1 meaning none yet, so repeated
		/// DragOver events inside one cell skip the work.
		/// </summary>
		private int _dragOverTargetRow = -1;
		private int _dragOverTargetColumn = -1;

		// placeholder
		private Grid _placeholder;

		#endregion

		#region Constructor

		/// <summary>
		/// The GridFrames metadata default is one list instance shared by every GridEx, so each
		/// instance gets its own list here; SetCurrentValue also runs the frames change callback.
		/// </summary>
		public GridEx()
		{
			AllowDrop = true;
			SetCurrentValue(GridFramesProperty, new List<IGridExFrame>());
		}

		#endregion

		#region Inherited Events

		/// <summary>
		/// Rows and Columns are read only here, so their values must be set before initialization;
		/// later changes do not rebuild the cells.
		/// </summary>
		protected override void OnInitialized(EventArgs e)
		{
			CreateGrid();
			base.OnInitialized(e);
		}

		/// <summary>
		/// The placeholder would otherwise sit over the shadowed cells while something is dragged
		/// over the grid.
		/// </summary>
		protected override void OnDragEnter(DragEventArgs e)
		{
			HidePlaceholder();
		}
		
		/// <summary>
		/// Maps the pointer to a cell, then shadows the cells the dragged element would cover at
		/// its default size and publishes validity through DragDropHelper.IsDragDropValid.
		/// </summary>
		protected override void OnDragOver(DragEventArgs e)
		{
			var p = e.GetPosition(this);
			this.GetRowColumn(p, out var tr, out var tc);

			// Only a change of cell triggers a new shadow and validity check.
			if (IsSameDragOverTarget(tr, tc)) return;

			// try get object
			var attachable = GridExHelper.TryGetElement(GridExHelper.GetDragObject(e.Data));
			// Returning before the target is stored means a later recognisable drag object over
			// the same cell still gets processed.
			if (attachable is null) return;

			_dragOverTargetRow = tr;
			_dragOverTargetColumn = tc;

			// get affected cells
			var affectedCells = GridExHelper.GetAffectedCells(tr, tc, attachable.DefaultHeight, attachable.DefaultWidth);

			// The attachable overload checks occupancy against every container, because a new
			// element has no container of its own yet.
			var valid = IsDragDropValid(attachable, tr, tc, out var occupy);

			if (!valid)
			{
				// Occupied cells are painted after the affected ones, so they end up in
				// InvalidShadowBrush.
				SetDragShadow(affectedCells, occupy?.ToList());
				DragDropHelper.IsDragDropValid = false;
				return;
			}
			DragDropHelper.IsDragDropValid = true;
			SetDragShadow(affectedCells, null);
		}

		/// <summary>
		/// DragLeave is also raised when the pointer passes between child elements, so the shadow
		/// and placeholder are only restored when IsMouseOutOfRange reports the pointer outside
		/// this grid.
		/// </summary>
		protected override void OnDragLeave(DragEventArgs e)
		{
			if (!this.IsMouseOutOfRange(e)) return;
			RemoveDragShadow();
			TogglePlaceholder();
		}

		/// <summary>
		/// Resets the drag-over target so the next drag recomputes its first shadow, then validates
		/// again at the drop cell because the last DragOver may have been for another cell.
		/// </summary>
		protected override void OnDrop(DragEventArgs e)
		{
			var attachable = GridExHelper.TryGetElement(GridExHelper.GetDragObject(e.Data));
			this.GetRowColumn(e.GetPosition(this), out var td, out var tc);
			if (attachable is null) return;

			_dragOverTargetRow = -1;
			_dragOverTargetColumn = -1;

			var valid = IsDragDropValid(attachable, td, tc, out _);

			// A failed drop clears the shadow and reports through OnError instead of attaching.
			if (!valid)
			{
				RemoveDragShadow();
				OnError?.Invoke(this, new GridExErrorEventArgs(GridExError.DropFailed));
				return;
			}
			// AttachElement clears the shadow itself before the helper's drag state is ended.
			AttachElement(attachable, td, tc);
			DragDropHelper.TerminateDragDrop();
		}
		
		/// <summary>
		/// Starts an adjustment only for a left press on a container that hover already classified,
		/// since _mouseHitType is set by the previous OnMouseMove.
		/// </summary>
		protected override void OnMouseDown(MouseButtonEventArgs e)
		{
			if (e.ChangedButton != MouseButton.Left || e.ButtonState != MouseButtonState.Pressed) return;

			var p = e.GetPosition(this);
			this.GetRowColumn(p, out var mr, out var mc);

			var element = TryGetContainer(mr, mc);
			if (element is null) return;

			// None means the pointer is not over an adjustable part of the container, so no
			// adjustment begins.
			if (_mouseHitType == HitType.None) return;

			// Records the container and the pressed cell; MoveContainer uses the stored row and
			// column as the anchor that later pointer cells are measured from.
			_gridExDragInfo = new GridExDragInfo(element, mr, mc);
			_dragInProgress = true;

			// locking
			if (element.GridExFrame.Visual != null)
			{
				// Every other visual is locked and the dragged one flagged as adjusting until
				// CompleteDragDrop undoes both.
				LockVisual(GetVisualsExcept(element.GridExFrame.Visual));
				element.GridExFrame.Visual.IsAdjusting = true;
			}

			// Hit type is recomputed from the press position so the cursor matches the part
			// actually grabbed.
			SetHitType(p, element);
			SetMouseCursor();
		}

		/// <summary>
		/// Without an adjustment in progress the move only updates hover hit type and cursor.
		/// </summary>
		protected override void OnMouseMove(MouseEventArgs e)
		{
			var p = e.GetPosition(this);
			this.GetRowColumn(p, out var mr, out var mc);

			if (!_dragInProgress)
			{
				ShowAdjustOpportunities(p, mr, mc);
				return;
			}
			CalculateResizedContainer(p, mr, mc);
		}

		/// <summary>
		/// Both mouse up and leaving the grid end an adjustment, so a drag never outlives the
		/// pointer's stay over the grid.
		/// </summary>
		protected override void OnMouseUp(MouseButtonEventArgs e)
		{
			CompleteDragDrop();
		}

		protected override void OnMouseLeave(MouseEventArgs e)
		{
			CompleteDragDrop();
		}

		#endregion

		#region Drag Resize

		/// <summary>
		/// Turns the pointer position into a new row, column, height or width for the dragged frame
		/// according to the grabbed part, using -1 in PositionLength to mean unchanged. Body hits
		/// are moved instead of resized.
		/// </summary>
		private void CalculateResizedContainer(Point mousePosition, int targetRow, int targetColumn)
		{
			if (_gridExDragInfo == null) return;

			// The two extension calls give the cells under the pointer with the gap between cells
			// counted in the positive and negative direction; top and left edges use the negative
			// result, bottom and right edges the positive one.
			this.GetRowColumnWithGapPositive(mousePosition, out var br, out var bc);
			this.GetRowColumnWithGapNegative(mousePosition, out var tr, out var tc);
			var gridExFrame = _gridExDragInfo.DraggedExContainer.GridExFrame;

			// No change is computed while the positive-gap row lies above the frame's first row
			// and the negative-gap row below it.
			if (br < gridExFrame.Row && tr > gridExFrame.Row) return;

			// br2 and tc2 are the frame's last row and last column, e.g. Row 3 with Height 4 gives
			// br2 = 6. The upper-right corner feeds br1, one below the positive-gap row, into the
			// top calculation.
			var br1 = br + 1;
			var br2 = gridExFrame.Row + gridExFrame.Height - 1;
			var tc2 = gridExFrame.Column + gridExFrame.Width - 1;

			var rowHeightTop = new PositionLength(-1, -1);
			var columnWidthLeft = new PositionLength(-1, -1);

			switch (_mouseHitType)
			{
				case HitType.Body:
					MoveContainer(targetRow, targetColumn);
					return;
				case HitType.UR:
					rowHeightTop = GetResizedRowHeightTop(gridExFrame, br1);
					columnWidthLeft = new PositionLength(-1, GetResizedWidthRight(gridExFrame, bc, tc2));
					break;
				case HitType.UL:
					rowHeightTop = GetResizedRowHeightTop(gridExFrame, tr);
					columnWidthLeft = GetResizedColumnWidthLeft(gridExFrame, tc);
					break;
				case HitType.LR:
					rowHeightTop = new PositionLength(-1, GetResizedHeightBottom(gridExFrame, br, br2));
					columnWidthLeft = new PositionLength(-1, GetResizedWidthRight(gridExFrame, bc, tc2));
					break;
				case HitType.LL:
					rowHeightTop = new PositionLength(-1, GetResizedHeightBottom(gridExFrame, br, br2));
					columnWidthLeft = GetResizedColumnWidthLeft(gridExFrame, targetColumn);
					break;
				case HitType.L:
					columnWidthLeft = GetResizedColumnWidthLeft(gridExFrame, tc);
					break;
				case HitType.R:
					columnWidthLeft = new PositionLength(-1, GetResizedWidthRight(gridExFrame, bc, tc2));
					break;
				case HitType.B:
					rowHeightTop = new PositionLength(-1, GetResizedHeightBottom(gridExFrame, br, br2));
					break;
				case HitType.T:
					rowHeightTop = GetResizedRowHeightTop(gridExFrame, tr);
					break;
			}

			// Only non-negative results overwrite the drag info, so a refused direction keeps the
			// last accepted size while the other direction can still change.
			if (rowHeightTop.Position >= 0)
				_gridExDragInfo.DraggedContainerRow = rowHeightTop.Position;
			if (rowHeightTop.Length >= 0)
				_gridExDragInfo.DraggedContainerHeight = rowHeightTop.Length;
			if (columnWidthLeft.Position >= 0)
				_gridExDragInfo.DraggedContainerColumn = columnWidthLeft.Position;
			if (columnWidthLeft.Length >= 0)
				_gridExDragInfo.DraggedContainerWidth = columnWidthLeft.Length;

			// AdjustContainer applies stored values only for the axes the current hit type
			// touches.
			AdjustContainer(_gridExDragInfo.DraggedContainerRow, _gridExDragInfo.DraggedContainerColumn);
		}

		/// <summary>
		/// Shifts the frame by the distance the pointer moved since the anchor cell and commits the
		/// move only if the shifted frame fits without overlapping another container.
		/// </summary>
		private void MoveContainer(int targetRow, int targetColumn)
		{
			if (_gridExDragInfo == null) return;
			var draggedRow = _gridExDragInfo.DraggedContainerRow;
			var draggedColumn = _gridExDragInfo.DraggedContainerColumn;

			// cancel
			if (draggedRow == targetRow && draggedColumn == targetColumn)
				return;

			// adjust target positions
			AdjustTargetRow(ref targetRow, ref draggedRow);
			AdjustTargetColumn(ref targetColumn, ref draggedColumn);

			// no valid position -> cancel
			var valid = IsDragDropValid(_gridExDragInfo.DraggedExContainer.GridExFrame, targetRow, targetColumn, out var _);
			// On an invalid spot the cursor turns to No and the anchor stays, so the next move is
			// measured from the last accepted position.
			if (!valid)
			{
				SetMouseCursor(true);
				return;
			}

			SetMouseCursor();

			// set new positions
			_gridExDragInfo.DraggedContainerRow = draggedRow;
			// Anchor now equals the pointer's cell, so the next move is measured from here.
			_gridExDragInfo.DraggedContainerColumn = draggedColumn;
			AdjustContainer(targetRow, targetColumn);
		}

		/// <summary>
		/// With no container under the pointer the hit type becomes None and the cursor returns to
		/// Arrow.
		/// </summary>
		private void ShowAdjustOpportunities(Point mousePosition, int targetRow, int targetColumn)
		{
			var element = TryGetContainer(targetRow, targetColumn);
			SetHitType(mousePosition, element);
			SetMouseCursor();
		}

		#endregion

		#region Adjust

		/// <summary>
		/// Writes the drag info into the frame and the attached grid properties; the position is
		/// set before the size in every case so both read the same origin.
		/// </summary>
		private void AdjustContainer(int targetRow, int targetColumn)
		{
			switch (_mouseHitType)
			{
				case HitType.Body:
					AdjustRow(targetRow);
					AdjustColumn(targetColumn);
					break;
				case HitType.UR:
					AdjustRow(targetRow);
					AdjustHeight();
					AdjustWidth();
					break;
				case HitType.UL:
					AdjustRow(targetRow);
					AdjustColumn(targetColumn);
					AdjustHeight();
					AdjustWidth();
					break;
				case HitType.LR:
					AdjustHeight();
					AdjustWidth();
					break;
				case HitType.LL:
					AdjustColumn(targetColumn);
					AdjustHeight();
					AdjustWidth();
					break;
				case HitType.R:
					AdjustWidth();
					break;
				case HitType.L:
					AdjustColumn(targetColumn);
					AdjustWidth();
					break;
				case HitType.B:
					AdjustHeight();
					break;
				case HitType.T:
					AdjustRow(targetRow);
					AdjustHeight();
					break;
			}
		}

		/// <summary>
		/// Negative rows are ignored, so a -1 from the resize calculations leaves the row
		/// unchanged.
		/// </summary>
		private void AdjustRow(int targetRow)
		{
			if (_gridExDragInfo == null) return;
			if (targetRow < 0) return;

			_gridExDragInfo.DraggedExContainer.GridExFrame.Row = targetRow;
			SetRow(_gridExDragInfo.DraggedExContainer, targetRow);
		}

		private void AdjustColumn(int targetColumn)
		{
			if (_gridExDragInfo == null) return;
			if (targetColumn < 0) return;

			_gridExDragInfo.DraggedExContainer.GridExFrame.Column = targetColumn;
			SetColumn(_gridExDragInfo.DraggedExContainer, targetColumn);
		}

		/// <summary>
		/// A stored height of zero is skipped, leaving the frame's height and RowSpan as they are.
		/// </summary>
		private void AdjustHeight()
		{
			if (_gridExDragInfo == null) return;
			if (_gridExDragInfo.DraggedContainerHeight == 0) return;

			_gridExDragInfo.DraggedExContainer.GridExFrame.Height = _gridExDragInfo.DraggedContainerHeight;
			SetRowSpan(_gridExDragInfo.DraggedExContainer, _gridExDragInfo.DraggedContainerHeight);
		}

		private void AdjustWidth()
		{
			if (_gridExDragInfo == null) return;
			if (_gridExDragInfo.DraggedContainerWidth == 0) return;

			_gridExDragInfo.DraggedExContainer.GridExFrame.Width = _gridExDragInfo.DraggedContainerWidth;
			SetColumnSpan(_gridExDragInfo.DraggedExContainer, _gridExDragInfo.DraggedContainerWidth);
		}

		/// <summary>
		/// Converts the pointer's row move into the frame's new row. Example: frame row 5 grabbed
		/// at row 7, pointer now at row 9 gives targetRow 5 + 2 = 7 and draggedRow 7 + (7 - 5) = 9.
		/// Pointer at row 6 instead gives targetRow 4 and draggedRow 6. An unchanged row keeps the
		/// frame's row.
		/// </summary>
		private void AdjustTargetRow(ref int targetRow, ref int draggedRow)
		{
			if (draggedRow == targetRow)
			{
				targetRow = _gridExDragInfo.DraggedExContainer.GridExFrame.Row;
			}
			else if (targetRow > draggedRow)
			{
				targetRow = _gridExDragInfo.DraggedExContainer.GridExFrame.Row + (targetRow - draggedRow);
				draggedRow += targetRow - _gridExDragInfo.DraggedExContainer.GridExFrame.Row;
			}
			else if (targetRow < draggedRow)
			{
				targetRow = _gridExDragInfo.DraggedExContainer.GridExFrame.Row - (draggedRow - targetRow);
				draggedRow -= _gridExDragInfo.DraggedExContainer.GridExFrame.Row - targetRow;
			}
		}

		/// <summary>
		/// Same shift as AdjustTargetRow on the column axis: the frame moves by the pointer's
		/// column change and the anchor becomes the pointer's column.
		/// </summary>
		private void AdjustTargetColumn(ref int targetColumn, ref int draggedColumn)
		{
			if (draggedColumn == targetColumn)
			{
				targetColumn = _gridExDragInfo.DraggedExContainer.GridExFrame.Column;
			}
			else if (targetColumn > draggedColumn)
			{
				targetColumn = _gridExDragInfo.DraggedExContainer.GridExFrame.Column + (targetColumn - draggedColumn);
				draggedColumn += targetColumn - _gridExDragInfo.DraggedExContainer.GridExFrame.Column;
			}
			else if (targetColumn < draggedColumn)
			{
				targetColumn = _gridExDragInfo.DraggedExContainer.GridExFrame.Column - (draggedColumn - targetColumn);
				draggedColumn -= _gridExDragInfo.DraggedExContainer.GridExFrame.Column - targetColumn;
			}
		}

		#endregion

		#region Resizing

		/// <summary>
		/// Top edge: a target above the frame grows it upward, a target below shrinks it from the
		/// top, and the frame's own row gives (-1, -1).
		/// </summary>
		private PositionLength GetResizedRowHeightTop(IGridExFrame gridExFrame, int targetRow)
		{
			if (targetRow < gridExFrame.Row) // Resize positive
			{
				var draggedHeight = gridExFrame.Row - targetRow;
				var gridRow = targetRow;
				return GetResizedRowHeightTopPositive(gridExFrame, draggedHeight, gridRow);
			}
			else if (targetRow > gridExFrame.Row) // resize negative
			{
				var draggedHeight = targetRow - gridExFrame.Row;
				var gridRow = targetRow;

				return GetResizedRowHeightTopNegative(gridExFrame, draggedHeight, gridRow);
			}

			return new PositionLength(-1, -1);
		}

		/// <summary>
		/// Validates the strip between target row and frame top, then returns the target row as new
		/// top and adds the strip's distinct rows. Example: Row 5, Height 3, target 3 checks rows 3
		/// and 4 and yields (3, 5).
		/// </summary>
		private PositionLength GetResizedRowHeightTopPositive(IGridExFrame gridExFrame, int draggedHeight, int gridRow)
		{
			var valid = IsDragDropValid(_gridExDragInfo.DraggedExContainer.GridExFrame, gridRow, gridExFrame.Column, out var _, draggedHeight, gridExFrame.Width);

			if(!valid) return new PositionLength(-1, -1);


			var affected = GridExHelper.GetAffectedCells(gridRow, gridExFrame.Column, draggedHeight, gridExFrame.Width);
			return new PositionLength(gridRow, gridExFrame.Height + affected.Select(x => x.Row).Distinct().ToList().Count);
		}

		/// <summary>
		/// Refuses when the frame is already at or below MinimalHeight. Otherwise the target row
		/// becomes the top and the dragged rows are subtracted, e.g. Row 5, Height 4, target 7
		/// yields (7, 2).
		/// </summary>
		private PositionLength GetResizedRowHeightTopNegative(IGridExFrame gridExFrame, int draggedHeight, int gridRow)
		{
			if (gridExFrame.MinimalHeight >= gridExFrame.Height) return new PositionLength(-1, -1);

			var valid = IsDragDropValid(_gridExDragInfo.DraggedExContainer.GridExFrame, gridRow, gridExFrame.Column, out var _, draggedHeight, gridExFrame.Width);

			if (!valid) return new PositionLength(-1, -1);


			var affected = GridExHelper.GetAffectedCells(gridRow, gridExFrame.Column, draggedHeight, gridExFrame.Width);
			return new PositionLength(gridRow, gridExFrame.Height - affected.Select(x => x.Row).Distinct().ToList().Count);
		}

		/// <summary>
		/// Bottom edge compared against the frame's last row; only a height is returned, so callers
		/// wrap it with position -1. Example: last row 6, target 8 checks rows 7 and 8 and gives
		/// Height plus 2.
		/// </summary>
		private int GetResizedHeightBottom(IGridExFrame gridExFrame, int targetRow, int lastRowOfTarget)
		{
			if (targetRow > lastRowOfTarget) // Resize positive
			{
				var draggedHeight = targetRow - lastRowOfTarget;
				var gridRow = lastRowOfTarget + 1;

				return GetResizedHeightBottomPositive(gridExFrame, draggedHeight, gridRow);
			}

			if (targetRow < lastRowOfTarget)  // resize negative
			{
				if (gridExFrame.MinimalHeight >= gridExFrame.Height) return -1;

				var draggedHeight = lastRowOfTarget - targetRow;
				var gridRow = lastRowOfTarget;

				return GetResizedHeightBottomNegative(gridExFrame, draggedHeight, gridRow);
			}

			return -1;
		}

		/// <summary>
		/// Growth validates the strip just below the frame before adding its distinct row count to
		/// the height.
		/// </summary>
		private int GetResizedHeightBottomPositive(IGridExFrame gridExFrame, int draggedHeight, int gridRow)
		{
			var valid = IsDragDropValid(_gridExDragInfo.DraggedExContainer.GridExFrame, gridRow, gridExFrame.Column, out var _, draggedHeight, gridExFrame.Width);
			if (!valid) return -1;


			var affected = GridExHelper.GetAffectedCells(gridRow, gridExFrame.Column, draggedHeight, gridExFrame.Width);
			return gridExFrame.Height + affected.Select(x => x.Row).Distinct().ToList().Count;
		}

		/// <summary>
		/// Shrinking subtracts the distinct rows of the strip starting at the frame's last row,
		/// e.g. last row 6, target 5 removes one row.
		/// </summary>
		private int GetResizedHeightBottomNegative(IGridExFrame gridExFrame, int draggedHeight, int gridRow)
		{
			var valid = IsDragDropValid(_gridExDragInfo.DraggedExContainer.GridExFrame, gridRow, gridExFrame.Column, out var _, draggedHeight, gridExFrame.Width);
			if (!valid) return -1;

			var affected = GridExHelper.GetAffectedCells(gridRow, gridExFrame.Column, draggedHeight, gridExFrame.Width);
			return gridExFrame.Height - affected.Select(x => x.Row).Distinct().ToList().Count;
		}

		/// <summary>
		/// Left edge, mirroring the top edge on columns; gridColumn reduces to targetColumn when
		/// growing.
		/// </summary>
		private PositionLength GetResizedColumnWidthLeft(IGridExFrame gridExFrame, int targetColumn)
		{
			if (targetColumn < gridExFrame.Column) // Resize positive
			{
				var draggedWidth = gridExFrame.Column - targetColumn;
				var gridColumn = gridExFrame.Column - (gridExFrame.Column - targetColumn);

				return GetResizedColumnWidthLeftPositive(gridExFrame, draggedWidth, gridColumn);
			}
			if (targetColumn > gridExFrame.Column)// Resize negative
			{
				var draggedWidth = targetColumn - gridExFrame.Column;
				var gridColumn = targetColumn;

				return GetResizedColumnWidthLeftNegative(gridExFrame, draggedWidth, gridColumn);
			}
			return new PositionLength(-1, -1);
		}

		/// <summary>
		/// Validates the frame-high strip left of the frame and returns the target column with the
		/// widened width.
		/// </summary>
		private PositionLength GetResizedColumnWidthLeftPositive(IGridExFrame gridExFrame, int draggedWidth, int gridColumn)
		{
			var valid = IsDragDropValid(_gridExDragInfo.DraggedExContainer.GridExFrame, gridExFrame.Row, gridColumn, out var _, gridExFrame.Height, draggedWidth);
			if (!valid) return new PositionLength(-1, -1);

			var affected = GridExHelper.GetAffectedCells(gridExFrame.Row, gridColumn, gridExFrame.Height, draggedWidth);
			return new PositionLength(gridColumn, gridExFrame.Width + affected.Select(x => x.Column).Distinct().ToList().Count);
		}

		/// <summary>
		/// Refuses at or below MinimalWidth, otherwise the target column becomes the left edge and
		/// the dragged columns are subtracted.
		/// </summary>
		private PositionLength GetResizedColumnWidthLeftNegative(IGridExFrame gridExFrame, int draggedWidth, int gridColumn)
		{
			if (gridExFrame.MinimalWidth >= gridExFrame.Width) return new PositionLength(-1, -1);

			var valid = IsDragDropValid(_gridExDragInfo.DraggedExContainer.GridExFrame, gridExFrame.Row, gridColumn, out var _, gridExFrame.Height, draggedWidth);
			if (!valid) return new PositionLength(-1, -1);

			var affected = GridExHelper.GetAffectedCells(gridExFrame.Row, gridColumn, gridExFrame.Height, draggedWidth);
			return new PositionLength(gridColumn, gridExFrame.Width - affected.Select(x => x.Column).Distinct().ToList().Count);
		}

		/// <summary>
		/// Right edge compared against the frame's last column; returns only a width or -1.
		/// Example: Column 2, Width 3 ends at 4, target 6 checks columns 5 and 6.
		/// </summary>
		private int GetResizedWidthRight(IGridExFrame gridExFrame, int targetColumn, int lastColumnOfTarget)
		{
			if (targetColumn > lastColumnOfTarget) // Resize positive
			{
				var draggedWidth = targetColumn - lastColumnOfTarget;
				var gridColumn = lastColumnOfTarget + 1;

				return GetCellsResizedRightPositive(gridExFrame, draggedWidth, gridColumn);
			}

			if (targetColumn < lastColumnOfTarget)  // Resize negative
			{
				if (gridExFrame.MinimalWidth >= gridExFrame.Width) return -1;

				var draggedWidth = lastColumnOfTarget - targetColumn;
				var gridColumn = lastColumnOfTarget;

				return GetCellsResizedRightNegative(gridExFrame, draggedWidth, gridColumn);
			}

			return -1;
		}

		/// <summary>
		/// The frame itself is passed for validation, so its own container is excluded from the
		/// overlap check.
		/// </summary>
		private int GetCellsResizedRightPositive(IGridExFrame gridExFrame, int draggedWidth, int gridColumn)
		{
			var valid = IsDragDropValid(gridExFrame, gridExFrame.Row, gridColumn, out var _, gridExFrame.Height, draggedWidth);
			if (!valid) return -1;

			var affected = GridExHelper.GetAffectedCells(gridExFrame.Row, gridColumn, gridExFrame.Height, draggedWidth);
			return gridExFrame.Width + affected.Select(x => x.Column).Distinct().ToList().Count;
		}

		private int GetCellsResizedRightNegative(IGridExFrame gridExFrame, int draggedWidth, int gridColumn)
		{
			var valid = IsDragDropValid(gridExFrame, gridExFrame.Row, gridColumn, out var _, gridExFrame.Height, draggedWidth);
			if (!valid) return -1;

			var affected = GridExHelper.GetAffectedCells(gridExFrame.Row, gridColumn, gridExFrame.Height, draggedWidth);
			return gridExFrame.Width - affected.Select(x => x.Column).Distinct().ToList().Count;
		}


		#endregion

		#region Grid

		#region Private methods

		/// <summary>
		/// Rows first, then columns, then one cell per slot, so every cell has a row and column to
		/// occupy.
		/// </summary>
		private void CreateGrid()
		{
			CreateRows();
			CreateColumns();
			CreateCells();
		}

		/// <summary>
		/// Star sizing with equal weights splits the height evenly among all rows.
		/// </summary>
		private void CreateRows()
		{
			for (var i = 0; i < Rows; i++)
			{
				RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
			}
		}

		private void CreateColumns()
		{
			for (var i = 0; i < Columns; i++)
			{
				ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			}
		}

		/// <summary>
		/// With the default 24 by 24 this adds 576 cells, each a distinct target for shadows and
		/// hit tests.
		/// </summary>
		private void CreateCells()
		{
			for (var r = 0; r < Rows; r++)
			{
				for (var c = 0; c < Columns; c++)
				{
					var cell = new GridExCell(this);

					// Ids follow the cell's coordinates, e.g. row 2, column 5 becomes
					// GridCellR2C5.
					cell.SetValue(AutomationProperties.AutomationIdProperty, $"GridCellR{r}C{c}");
					SetRow(cell, r);
					SetColumn(cell, c);
					Children.Add(cell);
				}
			}
		}

		/// <summary>
		/// Placeholder shows only while no container is attached; it does nothing when creation
		/// failed or no Placeholder was set.
		/// </summary>
		private void TogglePlaceholder()
		{
			if (_placeholder == null) return;
			_placeholder.Visibility = _activeGridContainer.Any() ? Visibility.Collapsed : Visibility.Visible;
		}

		private void HidePlaceholder()
		{
			if (_placeholder == null) return;

			_placeholder.Visibility = Visibility.Collapsed;
		}

		#endregion

		#region Container

		/// <summary>
		/// Attaches a frame from the GridFrames list at the Row, Column, Height and Width it
		/// already carries, without adding it to the list again.
		/// </summary>
		private void AttachElement(IGridExFrame gridExFrame)
		{
			var container = new GridExContainer(gridExFrame);

			SetRow(container, container.GridExFrame.Row);
			SetColumn(container, container.GridExFrame.Column);
			SetRowSpan(container, container.GridExFrame.Height);
			SetColumnSpan(container, container.GridExFrame.Width);

			Children.Add(container);

			_activeGridContainer.Add(container);
			// IsActive becomes true only for AttachableType.Once, otherwise false.
			container.GridExAttachable.IsActive = container.GridExAttachable.AttachableType == AttachableType.Once;

			// listen to element detachment
			container.GridExFrame.OnDetachElement += DetachElement;
		}

		/// <summary>
		/// Attaches a dropped element at the target cell with its default size, then writes that
		/// placement back into its frame so frame and attached properties agree.
		/// </summary>
		private void AttachElement(IGridExAttachable gridExAttachable, int targetRow, int targetColumn)
		{
			var container = new GridExContainer(gridExAttachable);

			SetRow(container, targetRow);
			SetColumn(container, targetColumn);
			SetRowSpan(container, container.GridExFrame.DefaultHeight);
			SetColumnSpan(container, container.GridExFrame.DefaultWidth);

			// Adding to the existing list does not replace the property value, so
			// GridFramesChangedCallback is not run for this frame.
			GridFrames.Add(container.GridExFrame);

			Children.Add(container);

			_activeGridContainer.Add(container);
			container.GridExAttachable.IsActive = container.GridExAttachable.AttachableType == AttachableType.Once;

			container.GridExFrame.Row = targetRow;
			container.GridExFrame.Column = targetColumn;
			container.GridExFrame.Height = container.GridExFrame.DefaultHeight;
			container.GridExFrame.Width = container.GridExFrame.DefaultWidth;

			// listen to element detachment
			container.GridExFrame.OnDetachElement += DetachElement;

			// Clears the orange drop preview now that the element occupies those cells.
			RemoveDragShadow();
		}

		/// <summary>
		/// Removes a frame's container from the grid without touching GridFrames; used when a whole
		/// frame list is replaced. Unknown frames are ignored.
		/// </summary>
		private void DetachElement(IGridExFrame gridExFrame)
		{
			// get container
			var container = TryGetContainer(gridExFrame);
			if (container is null) return;

			// remove GridEx specific
			container.GridExAttachable.IsActive = false;

			// unsubscribe
			container.GridExFrame.OnDetachElement -= DetachElement;

			// remove container
			Children.Remove(container);
			_activeGridContainer.Remove(container);

			TogglePlaceholder();
		}

		/// <summary>
		/// Like the one-argument overload, but can restore the default size and also removes the
		/// frame from GridFrames.
		/// </summary>
		private void DetachElement(IGridExFrame gridExFrame, bool resetSize)
		{
			// get container
			var container = TryGetContainer(gridExFrame);
			if (container is null) return;

			// remove GridEx specific
			container.GridExAttachable.IsActive = false;

			if (resetSize)
			{
				container.GridExFrame.Height = container.GridExFrame.DefaultHeight;
				container.GridExFrame.Width = container.GridExFrame.DefaultWidth;
			}

			// unsubscribe
			container.GridExFrame.OnDetachElement -= DetachElement;

			GridFrames.Remove(gridExFrame);

			// remove container
			Children.Remove(container);
			_activeGridContainer.Remove(container);

			TogglePlaceholder();
		}

		#endregion

		#region Find container

		/// <summary>
		/// Returns the first attached container whose span covers the cell, or null. Attached grid
		/// properties are read rather than the frame, so a container is found where it is laid out.
		/// </summary>
		private GridExContainer TryGetContainer(int targetRow, int targetColumn)
		{
			foreach (var item in _activeGridContainer)
			{
				var row = GetRow(item);
				var column = GetColumn(item);
				var height = GetRowSpan(item);
				var width = GetColumnSpan(item);

				var affectedCells = GridExHelper.GetAffectedCells(row, column, height, width);
				foreach (var (r, c) in affectedCells)
				{
					if (targetRow == r && targetColumn == c)
						return item;
				}
			}
			return null;
		}

		/// <summary>
		/// Matches by Equals on the frame; a null argument matches no container.
		/// </summary>
		private GridExContainer TryGetContainer(IGridExFrame gridExFrame)
		{
			foreach (var item in _activeGridContainer)
			{
				if (item.GridExFrame.Equals(gridExFrame))
					return item;
			}
			return null;
		}

		#endregion

		#region Validation

		/// <summary>
		/// Lists candidate cells that fall inside another container, skipping the container holding
		/// gridExFrame so a frame never collides with itself. Returns an empty list when no
		/// containers exist.
		/// </summary>
		private IEnumerable<(int Row, int Column)> GetOccupiedCells(int row, int column, int height, int width, IGridExFrame gridExFrame)
		{
			var outList = new List<(int Row, int Column)>();
			var affectedCells = GridExHelper.GetAffectedCells(row, column, height, width);
			var targetContainer = TryGetContainer(gridExFrame);
			var activeContainer = GetActiveContainerRowsColumns();

			if (!activeContainer.Any())
				return outList;

			foreach (var cell in affectedCells)
			{
				var targetRow = cell.Row;
				var targetColumn = cell.Column;

				foreach (var (inCon, inCells) in activeContainer)
				{
					// A null targetContainer excludes nothing, which is how new drops are checked
					// against all containers.
					if (inCon.Equals(targetContainer)) continue;

					foreach (var inCell in inCells)
					{
						var inRow = inCell.Row;
						var inColumn = inCell.Column;

						if (targetRow == inRow && targetColumn == inColumn)
							outList.Add((targetRow, targetColumn));

					}

				}


			}

			return outList;
		}

		/// <summary>
		/// Expands each container child of the grid into every cell its span covers.
		/// </summary>
		private List<(GridExContainer Container, List<(int Row, int Column)> Cells)> GetActiveContainerRowsColumns()
		{
			var outList = new List<(GridExContainer Container, List<(int Row, int Column)> Cells)>();

			foreach (var element in Children)
			{
				if (element is not GridExContainer container) continue;

				var inList = new List<(int Row, int Column)>();

				var row = GetRow(container);
				var column = GetColumn(container);
				var height = GetRowSpan(container);
				var width = GetColumnSpan(container);

				// End bounds are exclusive: row 2 with height 3 covers rows 2, 3 and 4.
				var endRow = height + row;
				var endColumn = width + column;


				for (var r = row; r < endRow; r++)
				{
					for (var c = column; c < endColumn; c++)
					{
						inList.Add((r, c));
					}
				}

				outList.Add((container, inList));
			}
			return outList;
		}

		#endregion

		#region Shadow Manipulation

		/// <summary>
		/// Clears the previous shadow first so stale cells never stay painted; a cell in both lists
		/// ends up with InvalidShadowBrush because occupied cells are painted second.
		/// </summary>
		private void SetDragShadow(List<(int Row, int Column)> affectedCells, List<(int Row, int Column)> occupiedCells)
		{
			RemoveDragShadow();
			foreach (var element in Children)
			{
				if(element is not GridExCell cell) continue;

				var row = GetRow(cell);
				var column = GetColumn(cell);

				foreach (var (r, c) in affectedCells)
				{
					if (row != r || column != c) continue;

					_shadowedCells.Add(cell);
					cell.Background = ShadowBrush;
				}

				if (occupiedCells == null) continue;

				foreach (var (r, c) in occupiedCells)
				{
					if (row != r || column != c) continue;

					_shadowedCells.Add(cell);
					cell.Background = InvalidShadowBrush;
				}
			}
		}

		/// <summary>
		/// Resets only cells recorded in _shadowedCells to transparent and forgets them.
		/// </summary>
		private void RemoveDragShadow()
		{
			foreach (var element in _shadowedCells)
			{
				element.Background = Brushes.Transparent;
			}
			_shadowedCells.Clear();
		}

		#endregion

		#endregion

		#region Hit

		/// <summary>
		/// Null target means None; otherwise GridExHelper classifies the pointer by its distance to
		/// the container's edges.
		/// </summary>
		private void SetHitType(Point mousePosition, GridExContainer targetElement)
		{
			if (targetElement == null)
			{
				_mouseHitType = HitType.None;
				return;
			}

			_mouseHitType = GridExHelper.GetHitType(mousePosition, this.GetElementDistance(targetElement));
		}

		#endregion

		#region Drag Drop

		/// <summary>
		/// Ends an adjustment, also when none is running; TryDisableIsCurrentlyAdjusting must run
		/// before _gridExDragInfo is cleared because it reads the dragged frame.
		/// </summary>
		private void CompleteDragDrop()
		{
			TryDisableIsCurrentlyAdjusting();
			UnlockVisual();
			ResetMouseCursor();
			_gridExDragInfo = null;
			_dragInProgress = false;
		}

		private void TryDisableIsCurrentlyAdjusting()
		{
			if (_gridExDragInfo?.DraggedExContainer.GridExFrame.Visual != null)
				_gridExDragInfo.DraggedExContainer.GridExFrame.Visual.IsAdjusting = false;
		}

		#endregion

		#region Mouse cursor

		/// <summary>
		/// isInvalid wins over the hit type; otherwise corners get diagonal arrows, edges straight
		/// arrows and the body SizeAll.
		/// </summary>
		private void SetMouseCursor(bool isInvalid = false)
		{
			var cursor = Cursors.Arrow;

			if (isInvalid)
				cursor = Cursors.No;
			else
			{
				switch (_mouseHitType)
				{
					case HitType.None:
						cursor = Cursors.Arrow;
						break;
					case HitType.Body:
						cursor = Cursors.SizeAll;
						break;
					case HitType.UL:
					case HitType.LR:
						cursor = Cursors.SizeNWSE;
						break;
					case HitType.UR:
					case HitType.LL:
						cursor = Cursors.SizeNESW;
						break;
					case HitType.T:
					case HitType.B:
						cursor = Cursors.SizeNS;
						break;
					case HitType.L:
					case HitType.R:
						cursor = Cursors.SizeWE;
						break;
				}
			}

			// Assigning only on change avoids setting the same cursor on every mouse move.
			if (Cursor != cursor)
				Cursor = cursor;
		}

		/// <summary>
		/// Hit type None makes the cursor Arrow again.
		/// </summary>
		private void ResetMouseCursor()
		{
			SetHitType(new Point(), null);
			SetMouseCursor();
		}


		#endregion

		#region Visual locking

		/// <summary>
		/// Collects the non-null visuals of all attached containers except the given one; passing
		/// null returns all of them.
		/// </summary>
		private List<IGridExVisual> GetVisualsExcept(IGridExVisual gridExVisual)
		{
			return _activeGridContainer.Select(x => x.GridExFrame.Visual).Where(x => x != null && x != gridExVisual).ToList();
		}

		private void LockVisual(List<IGridExVisual> gridExVisuals)
		{
			gridExVisuals.ForEach(gridExVisual => gridExVisual.IsLocked = true);
		}

		/// <summary>
		/// Unlocks every attached visual, including the one that was adjusting.
		/// </summary>
		private void UnlockVisual()
		{
			GetVisualsExcept(null).ForEach(gridExVisual => gridExVisual.IsLocked = false);

		}

		#endregion

		#region Drag Drop Bounds

		/// <summary>
		/// Checks whether a frame fits at the target with an overridden size; -1 for height or
		/// width means the frame's own value. Returns false first when the area runs past the grid.
		/// </summary>
		private bool IsDragDropValid(IGridExFrame gridExFrame, int targetRow, int targetColumn,
			out IEnumerable<(int Row, int Column)> occupiedCells,
			int height = -1,
			int width = -1)
		{
			occupiedCells = null;
			if (height == -1)
				height = gridExFrame.Height;

			if (width == -1)
				width = gridExFrame.Width;

			// outside grid
			if (IsDropTargetOutOfRange(targetRow, targetColumn, height, width))
				return false;

			// occupied cells
			if (IsDropTargetOccupied(targetRow, targetColumn, height, width, gridExFrame, out occupiedCells))
			{
				// Occupancy results are also published to DragDropHelper so the drag source can
				// react.
				DragDropHelper.IsDragDropValid = false;
				return false;
			}

			DragDropHelper.IsDragDropValid = true;
			return true;
		}

		/// <summary>
		/// Dropped elements are checked at their default size with no container excluded; the
		/// caller sets DragDropHelper's flag.
		/// </summary>
		private bool IsDragDropValid(IGridExAttachable gridExAttachable, int targetRow, int targetColumn, out IEnumerable<(int Row, int Column)> occupiedCells)
		{
			occupiedCells = null;

			// occupied cells
			if (IsDropTargetOccupied(targetRow, targetColumn, gridExAttachable.DefaultHeight, gridExAttachable.DefaultWidth, null, out occupiedCells))
				return false;

			// outside grid
			if (IsDropTargetOutOfRange(targetRow, targetColumn, gridExAttachable.DefaultHeight, gridExAttachable.DefaultWidth))
				return false;

			return true;
		}

		/// <summary>
		/// Checks only the far edges: row 22 with height 3 on 24 rows ends at 25 and is out of
		/// range.
		/// </summary>
		private bool IsDropTargetOutOfRange(int targetRow, int targetColumn, int height, int width)
		{
			if (targetRow + height > Rows) return true;
			if (targetColumn + width > Columns) return true;

			return false;
		}

		/// <summary>
		/// The occupied list is returned even when empty, so callers get a list rather than null
		/// from this path.
		/// </summary>
		private bool IsDropTargetOccupied(int targetRow, int targetColumn, int height, int width, IGridExFrame gridExFrame, out IEnumerable<(int Row, int Column)> occupiedCells)
		{
			occupiedCells = GetOccupiedCells(targetRow, targetColumn, height, width, gridExFrame);
			return occupiedCells.Any();
		}

		/// <summary>
		/// Both coordinates must match; -1 never equals a real cell, so the first DragOver always
		/// proceeds.
		/// </summary>
		private bool IsSameDragOverTarget(int targetRow, int targetColumn) =>
			_dragOverTargetRow == targetRow && _dragOverTargetColumn == targetColumn;

		#endregion

		#region Dependency Properties

		/// <summary>
		/// Number of grid rows, read once when the grid is built; defaults to 24.
		/// </summary>
		public static readonly DependencyProperty RowsProperty = DependencyProperty.Register(
			nameof(Rows), typeof(int), typeof(GridEx),
			new FrameworkPropertyMetadata(24));

		public int Rows
		{
			get => (int)GetValue(RowsProperty);
			set => SetValue(RowsProperty, value);
		}

		public static readonly DependencyProperty ColumnsProperty = DependencyProperty.Register(
			nameof(Columns), typeof(int), typeof(GridEx),
			new FrameworkPropertyMetadata(24));

		public int Columns
		{
			get => (int)GetValue(ColumnsProperty);
			set => SetValue(ColumnsProperty, value);
		}

		/// <summary>
		/// Painted on cells a valid drop would cover.
		/// </summary>
		public static readonly DependencyProperty ShadowBrushProperty = DependencyProperty.Register(
			nameof(ShadowBrush), typeof(Brush), typeof(GridEx),
			new FrameworkPropertyMetadata(Brushes.Orange));

		public Brush ShadowBrush
		{
			get => (Brush)GetValue(ShadowBrushProperty);
			set => SetValue(ShadowBrushProperty, value);
		}

		/// <summary>
		/// Painted on cells another container already occupies.
		/// </summary>
		public static readonly DependencyProperty InvalidShadowBrushProperty = DependencyProperty.Register(
			nameof(InvalidShadowBrush), typeof(Brush), typeof(GridEx),
			new FrameworkPropertyMetadata(Brushes.Red));

		public Brush InvalidShadowBrush
		{
			get => (Brush)GetValue(InvalidShadowBrushProperty);
			set => SetValue(InvalidShadowBrushProperty, value);
		}

		public static readonly DependencyProperty GridCellStrokeProperty = DependencyProperty.Register(
			nameof(GridCellStroke), typeof(Brush), typeof(GridEx),
			new FrameworkPropertyMetadata(Brushes.DimGray));

		public Brush GridCellStroke
		{
			get => (Brush)GetValue(GridCellStrokeProperty);
			set => SetValue(GridCellStrokeProperty, value);
		}

		/// <summary>
		/// Every change builds a new placeholder from this SVG source through
		/// PlaceholderChangedCallback.
		/// </summary>
		public static readonly DependencyProperty PlaceholderProperty = DependencyProperty.Register(nameof(Placeholder), typeof(Uri), typeof(GridEx), new PropertyMetadata(null, PlaceholderChangedCallback));

		public Uri Placeholder
		{
			get => (Uri)GetValue(PlaceholderProperty);
			set => SetValue(PlaceholderProperty, value);
		}

		private static void PlaceholderChangedCallback(DependencyObject obj, DependencyPropertyChangedEventArgs e)
		{
			((GridEx)obj).CreatePlaceholder();
		}

		public static readonly DependencyProperty PlaceholderForegroundProperty = DependencyProperty.Register(
			nameof(PlaceholderForeground), typeof(Brush), typeof(GridEx),
			new FrameworkPropertyMetadata(Brushes.White));

		public Brush PlaceholderForeground
		{
			get => (Brush)GetValue(PlaceholderForegroundProperty);
			set => SetValue(PlaceholderForegroundProperty, value);
		}

		/// <summary>
		/// Builds a non-hit-testable overlay of the SVG and a localized header, visible only while
		/// no container is attached.
		/// </summary>
		private void CreatePlaceholder()
		{
			_placeholder = new Grid()
			{
				Visibility = _activeGridContainer.Any() ? Visibility.Collapsed : Visibility.Visible,
				HorizontalAlignment = HorizontalAlignment.Center,
				VerticalAlignment = VerticalAlignment.Center,
				IsHitTestVisible = false,
			};

			// Failure to build the image or text is logged and leaves _placeholder null, which
			// turns off every later placeholder toggle.
			try
			{
				// set SVG image
				_placeholder.Children.Add(new SvgImageControl()
				{
					UriSource = Placeholder,
					Height = 192,
					Width = 192,
					HorizontalAlignment = HorizontalAlignment.Center,
					VerticalAlignment = VerticalAlignment.Center,
					IsHitTestVisible = false,
				});
				_placeholder.Children.Add(new TextBlock
				{
					Text = LocalizationResource.WorkspaceSetupPlaceholderHeader,
					FontSize = 27d,
					FontFamily = new FontFamily("Kalam"),
					FontWeight = FontWeights.Light,
					Foreground = PlaceholderForeground,
					HorizontalAlignment = HorizontalAlignment.Center,
					VerticalAlignment = VerticalAlignment.Center,
					Margin = new Thickness(0d, 150d, 0d, 0d),
					IsHitTestVisible = false,
				});
			}
			catch (Exception e)
			{
				_logger.Error(e);
				_placeholder = null;

				return;
			}

			// The overlay is centred inside a span one row and one column short of the full grid,
			// 23 by 23 with the defaults.
			SetRow(_placeholder, 0);
			SetColumn(_placeholder, 0);
			SetRowSpan(_placeholder, Rows - 1);
			SetColumnSpan(_placeholder, Columns - 1);
			Children.Add(_placeholder);
		}
		/// <summary>
		/// Replacing the list runs GridFramesChangedCallback; adding to or removing from the
		/// current list does not.
		/// </summary>
		public static readonly DependencyProperty GridFramesProperty = DependencyProperty.Register(
			nameof(GridFrames), typeof(List<IGridExFrame>), typeof(GridEx),
			new FrameworkPropertyMetadata(new List<IGridExFrame>(), GridFramesChangedCallback));

		public List<IGridExFrame> GridFrames
		{
			get => (List<IGridExFrame>)GetValue(GridFramesProperty);
			set => SetValue(GridFramesProperty, value);
		}

		/// <summary>
		/// Detaches every frame of the old list, attaches every frame of the new one, then updates
		/// the placeholder from the resulting containers.
		/// </summary>
		private static void GridFramesChangedCallback(DependencyObject obj, DependencyPropertyChangedEventArgs e)
		{
			var gridEx = (GridEx)obj;

			gridEx.DetachGridFrames(e.OldValue);
			gridEx.AttachGridFrames(e.NewValue);
			gridEx.TogglePlaceholder();
		}

		/// <summary>
		/// Values that are not a frame list, such as null, are ignored.
		/// </summary>
		private void DetachGridFrames(object value)
		{
			if (value is not List<IGridExFrame> gridExFrames) return;

			gridExFrames.ForEach(DetachElement);
		}

		/// <summary>
		/// Each frame is placed where its own Row, Column, Height and Width say, with no validity
		/// check.
		/// </summary>
		private void AttachGridFrames(object value)
		{
			if (value is not List<IGridExFrame> gridExFrames) return;
			gridExFrames.ForEach(AttachElement);
		}

		#endregion
	}
}
