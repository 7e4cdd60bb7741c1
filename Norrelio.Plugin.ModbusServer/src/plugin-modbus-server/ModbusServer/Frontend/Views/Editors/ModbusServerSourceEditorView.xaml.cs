/*
 * Takes over DataGrid sorting. Each header click flips that column's direction, clears the other
 * columns' arrows and passes the key and direction to the view model.
 */
using System.ComponentModel;
using System.Windows.Controls;
using Norrelio.ViewModels;

namespace Norrelio.Views.Editors;

public partial class ModbusServerSourceEditorView : UserControl
{
    public ModbusServerSourceEditorView()
    {
        InitializeComponent();
    }

    private void DataGrid_Sorting(object sender, DataGridSortingEventArgs e)
    {
        // Handling the event stops the grid's own sort, so ordering comes only from the view
        // model.
        e.Handled = true;

        var column = e.Column;
        var sortDirection = column.SortDirection == ListSortDirection.Ascending
            ? ListSortDirection.Descending
            : ListSortDirection.Ascending;

        column.SortDirection = sortDirection;

        var dataGrid = (DataGrid)sender;
        foreach (var col in dataGrid.Columns)
        {
            if (col != column)
                col.SortDirection = null;
        }

        if (DataContext is ModbusServerSourceEditorViewModel vm)
        {
            vm.SortPoints(column.SortMemberPath, sortDirection);
        }
    }
}
