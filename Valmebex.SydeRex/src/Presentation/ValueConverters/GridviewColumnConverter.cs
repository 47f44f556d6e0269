/*
 * Builds the column list for a grid view from a table's column collection. It makes two fixed
 * columns, for serial and address, with headers from the resources, then one column for each
 * remaining table column, headed by that column's name. Each column binds through the indexer path
 * Item[n], so each row item needs an integer indexer, as a DataRowView has, and table column n
 * lines up with grid column n.
 */
using System;
using System.Collections.Generic;
using System.Windows.Data;

namespace Valmebex.SydeRex.Presentation.ValueConverters
{
    public class GridviewColumnConverter : IValueConverter
    {
        public System.Windows.DataTemplate SerialCellTemplate { get; set; }
        public System.Windows.DataTemplate AddressCellTemplate { get; set; }
        public System.Windows.DataTemplate CellTemplate { get; set; }
        public System.Windows.DataTemplate HeaderTemplate { get; set; }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var dataTable = value as System.Data.DataColumnCollection;
            if (dataTable != null)
            {
                var columns = new List<System.Windows.Controls.GridViewColumn>();
                //Serial
                {
                    var column = new System.Windows.Controls.GridViewColumn();
                    column.Header = Properties.Resources.sSerial;
                    column.CellTemplate = this.SerialCellTemplate;
                    column.DisplayMemberBinding = new System.Windows.Data.Binding("Item[0]");
                    columns.Add(column);
                }
                //Address
                {
                    var column = new System.Windows.Controls.GridViewColumn();
                    column.Header = Properties.Resources.sAddress;
                    column.CellTemplate = this.AddressCellTemplate;
                    column.DisplayMemberBinding = new System.Windows.Data.Binding("Item[1]");
                    columns.Add(column);
                }

                // Starts at 2 because indexes 0 and 1 are already covered. A five-column table
                // gives the two fixed columns plus columns for indexes 2, 3 and 4, while a table
                // with fewer than three columns gives only the fixed pair.
                for (var c = 2; c < dataTable.Count; c++)
                {
                    var column = new System.Windows.Controls.GridViewColumn();
                    column.CellTemplate = CellTemplate;
                    column.HeaderTemplate = this.HeaderTemplate;
                    column.Header = dataTable[c].ColumnName;
                    column.DisplayMemberBinding = new Binding("Item[" + c.ToString() + "]");
                    columns.Add(column);
                }
                return columns;
            }
            // Any other input leaves the target's current value unchanged.
            return Binding.DoNothing;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // not needed
            return null;
        }
    }
}
