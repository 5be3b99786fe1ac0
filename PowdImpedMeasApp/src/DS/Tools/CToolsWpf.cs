/*
 * Helpers for DataGrid mouse handlers that hit-test the pointer position against the grid's visual
 * tree and walk up from the hit element to find the enclosing row, cell or text block.
 * DataGrid_ClickCellIndex and DataGrid_ToolTipViewCellValue both rely on GetDataGridObject for
 * that search.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace DS.Tools
{
    public static class CToolsWpf
    {
        /// <summary>
        /// DataGridでのクリック行と列のインデックスを返す
        /// </summary>
        public static void DataGrid_ClickCellIndex(object sender, MouseButtonEventArgs e, out int rowIndex, out int columnIndex)
        {
            var dataGrid = sender as DataGrid;
            var point = e.GetPosition(dataGrid);

            // Both indexes start at 0, so a click that hits no row leaves both at 0, and a click
            // on a row but outside any cell leaves the column at 0.
            rowIndex = 0;
            columnIndex = 0;

            var row = GetDataGridObject<DataGridRow>(dataGrid, point);
            if (row == null) return;
            rowIndex = row.GetIndex();

            var cell = GetDataGridObject<DataGridCell>(dataGrid, point);
            if (cell == null) return;
            // DisplayIndex is the column's current on-screen position, which follows any
            // reordering of columns by the user.
            columnIndex = cell.Column.DisplayIndex;
        }

        /// <summary>
        /// DataGridセルのマウスカーソル上にある値をツールチップに表示する
        /// </summary>
        public static void DataGrid_ToolTipViewCellValue(object sender, MouseEventArgs e)
        {
            var dataGrid = sender as DataGrid;
            var point = e.GetPosition(dataGrid);

            var txtBlock = GetDataGridObject<TextBlock>(dataGrid, point);
            if (txtBlock == null) return;

            // The tooltip is set on the hit TextBlock itself and is refreshed with its current
            // text on each mouse move over it.
            txtBlock.ToolTip = txtBlock.Text;
        }

        /// <summary>
        /// DataGrid上のマウスポインタ直下にあるT型オブジェクトを返す
        /// </summary>
        public static T GetDataGridObject<T>(DataGrid dataGrid, Point point)
        {
            T targetObj = default(T);
            var hitResult = VisualTreeHelper.HitTest(dataGrid, point);

            if (hitResult == null) return targetObj;

            var dependencyObject = hitResult.VisualHit;

            // Climb parents from the hit visual until one is of type T; reaching the root without
            // a match returns default(T), which is null for reference types.
            while (dependencyObject != null)
            {
                if (dependencyObject is T)
                {
                    targetObj = (T)(object)dependencyObject;
                    break;
                }
                else
                {
                    dependencyObject = VisualTreeHelper.GetParent(dependencyObject);
                }
            }

            return targetObj;
        }
    }
}
