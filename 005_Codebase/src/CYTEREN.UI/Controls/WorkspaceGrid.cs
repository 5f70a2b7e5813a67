/*
 * Builds a grid of Rows by Columns equal star-sized cells once at initialization. Each time
 * WorkspaceFrames is replaced, it rebuilds its children: one ReactiveContentControl per frame,
 * placed by reflection from the frame's int Row, Column, Height and Width properties. Only
 * replacing the collection triggers the rebuild; changes inside the same collection are not
 * observed here.
 */
using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace CYTEREN.UI.Controls;

/// <summary>
/// A grid of <see cref="Rows"/> x <see cref="Columns"/> cells that shows each workspace frame of
/// <see cref="WorkspaceFrames"/> at its Row/Column with its Height/Width (in cells), through its view.
/// </summary>
public class WorkspaceGrid : Grid
{
    public static readonly DependencyProperty WorkspaceFramesProperty = DependencyProperty.Register(
        nameof(WorkspaceFrames), typeof(IEnumerable), typeof(WorkspaceGrid),
        new PropertyMetadata(null, (d, _) => ((WorkspaceGrid)d).ShowWorkspaceFrames()));

    /// <summary>
    /// Rows and Columns both default to 24 and are read only in OnInitialized, so a later change
    /// adds or removes no row or column definitions.
    /// </summary>
    public static readonly DependencyProperty RowsProperty = DependencyProperty.Register(
        nameof(Rows), typeof(int), typeof(WorkspaceGrid), new PropertyMetadata(24));

    public static readonly DependencyProperty ColumnsProperty = DependencyProperty.Register(
        nameof(Columns), typeof(int), typeof(WorkspaceGrid), new PropertyMetadata(24));

    public IEnumerable WorkspaceFrames
    {
        get => (IEnumerable)GetValue(WorkspaceFramesProperty);
        set => SetValue(WorkspaceFramesProperty, value);
    }

    public int Rows
    {
        get => (int)GetValue(RowsProperty);
        set => SetValue(RowsProperty, value);
    }

    public int Columns
    {
        get => (int)GetValue(ColumnsProperty);
        set => SetValue(ColumnsProperty, value);
    }

    protected override void OnInitialized(EventArgs e)
    {
        base.OnInitialized(e);
        // Star sizing splits the space evenly; for example, 24 rows in 480 px gives 20 px per row.
        for (var row = 0; row < Rows; row++)
        {
            RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
        }

        for (var column = 0; column < Columns; column++)
        {
            ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        }
    }

    private void ShowWorkspaceFrames()
    {
        // Old frame controls are dropped before the new set is added, and a null collection leaves
        // the grid empty.
        Children.Clear();
        if (WorkspaceFrames is null)
        {
            return;
        }

        foreach (var workspaceFrame in WorkspaceFrames)
        {
            var frameControl = new ReactiveContentControl { ViewModel = workspaceFrame };
            SetRow(frameControl, GetCellValue(workspaceFrame, "Row", 0));
            SetColumn(frameControl, GetCellValue(workspaceFrame, "Column", 0));
            // Spans are kept at least 1 because Grid rejects a span of zero; a missing Height or
            // Width gives a span of 1.
            SetRowSpan(frameControl, Math.Max(1, GetCellValue(workspaceFrame, "Height", 1)));
            SetColumnSpan(frameControl, Math.Max(1, GetCellValue(workspaceFrame, "Width", 1)));
            Children.Add(frameControl);
        }
    }

    private static int GetCellValue(object workspaceFrame, string propertyName, int defaultValue)
    {
        // Falls back to the default when the frame is null, has no public property of that name,
        // or the value is not an int; for example, a Row property of type long with the value 3
        // yields 0.
        return workspaceFrame?.GetType().GetProperty(propertyName)?.GetValue(workspaceFrame) is int value ? value : defaultValue;
    }
}
