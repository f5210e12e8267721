using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Selroto.Utilities.Wpf;

namespace Selroto.Vdf.Controls.Wpf.Extensions
{
    public static class DataGridExtensions
    {
        /// <summary>
        /// The cell at a row and column of the grid, scrolled into view first when its container
        /// has not been generated yet; null when it cannot be found.
        /// </summary>
        public static DataGridCell GetCell(this DataGrid grid, int rowIndex, int columnIndex)
        {
            if (rowIndex < 0 || rowIndex >= grid.Items.Count || columnIndex < 0 || columnIndex >= grid.Columns.Count)
                return null;

            var row = grid.ItemContainerGenerator.ContainerFromIndex(rowIndex) as DataGridRow;
            if (row == null)
            {
                grid.UpdateLayout();
                grid.ScrollIntoView(grid.Items[rowIndex]);
                row = grid.ItemContainerGenerator.ContainerFromIndex(rowIndex) as DataGridRow;
            }
            if (row == null)
                return null;

            var presenter = row.FindVisualChild<DataGridCellsPresenter>();
            if (presenter == null)
                return null;

            var cell = presenter.ItemContainerGenerator.ContainerFromIndex(columnIndex) as DataGridCell;
            if (cell == null)
            {
                grid.ScrollIntoView(row.Item, grid.Columns[columnIndex]);
                cell = presenter.ItemContainerGenerator.ContainerFromIndex(columnIndex) as DataGridCell;
            }
            return cell;
        }
    }
}
