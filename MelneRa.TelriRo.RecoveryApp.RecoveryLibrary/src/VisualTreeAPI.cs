using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace MelneRa.TelriRo.RecoveryApp.RecoveryLibrary
{
    /// <summary>
    /// Visual tree look-ups used by the drag and drop code of the wizard's views.
    /// </summary>
    public static class VisualTreeAPI
    {
        /// <summary>
        /// Returns the mouse position relative to an element, e.g. MouseEventArgs.GetPosition.
        /// </summary>
        public delegate Point GetDragDropPosition(IInputElement theElement);

        /// <summary>
        /// Index of the DataGrid row under the mouse, -1 when the mouse is over no row.
        /// </summary>
        public static int GetDataGridItemCurrentRowIndex(GetDragDropPosition pos, DataGrid grid)
        {
            for (int i = 0; i < grid.Items.Count; i++)
            {
                DataGridRow row = grid.ItemContainerGenerator.ContainerFromIndex(i) as DataGridRow;
                if (row != null && IsTheMouseOnTargetRow(row, pos))
                {
                    return i;
                }
            }
            return -1;
        }

        private static bool IsTheMouseOnTargetRow(Visual target, GetDragDropPosition pos)
        {
            Rect bounds = VisualTreeHelper.GetDescendantBounds(target);
            Point mousePos = pos((IInputElement)target);
            return bounds.Contains(mousePos);
        }

        /// <summary>
        /// First descendant of type T whose Name is childName (any T when childName is empty),
        /// null when there is none.
        /// </summary>
        public static T FindChild<T>(DependencyObject parent, string childName) where T : DependencyObject
        {
            if (parent == null)
            {
                return null;
            }
            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childrenCount; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                T typedChild = child as T;
                if (typedChild != null)
                {
                    FrameworkElement element = child as FrameworkElement;
                    if (string.IsNullOrEmpty(childName) || (element != null && element.Name == childName))
                    {
                        return typedChild;
                    }
                }
                T found = FindChild<T>(child, childName);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>
        /// The cell of a row in the given column, null when the row is not generated.
        /// </summary>
        public static DataGridCell GetCell(DataGrid grid, DataGridRow row, int column)
        {
            if (row == null)
            {
                return null;
            }
            DataGridCellsPresenter presenter = GetVisualChild<DataGridCellsPresenter>(row);
            if (presenter == null)
            {
                // The row is virtualized: bring it into view to create its cells.
                grid.ScrollIntoView(row.Item, grid.Columns[column]);
                presenter = GetVisualChild<DataGridCellsPresenter>(row);
            }
            if (presenter == null)
            {
                return null;
            }
            return (DataGridCell)presenter.ItemContainerGenerator.ContainerFromIndex(column);
        }

        private static T GetVisualChild<T>(Visual parent) where T : Visual
        {
            return FindChild<T>(parent, null);
        }
    }
}
