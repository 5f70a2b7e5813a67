using System.Windows.Controls;

namespace CYTEREN.Domain.Services.Contact.Models;

public class PropertySortBy
{
    /// <summary>
    /// The contact property that a column of the address book sorts by (its sort member path).
    /// </summary>
    public static SortByProperty GetProperty(DataGridColumn dataGridColumn) =>
        Enum.TryParse<SortByProperty>(dataGridColumn.SortMemberPath, out var property) ? property : SortByProperty.LastName;
}
