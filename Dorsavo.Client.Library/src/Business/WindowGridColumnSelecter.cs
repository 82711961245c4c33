/*
 * Lets the user choose which columns of a grid are visible: one check box per column, pre-checked
 * from its current visibility, and on submit each listed column is shown or collapsed to match its
 * box. Columns in ignoreColumns get no box, so this dialog never changes their visibility.
 */
using Dorsavo.Controls;
using Dorsavo.Windows;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Dorsavo.Business
{
    public partial class WindowGridColumnSelecter : DialogWindow
    {
        internal WindowGridColumnSelecter(TelleraDataGrid dataGrid, List<DataGridColumn> ignoreColumns)
        {
            this.InitializeComponent();
            this.SelfInit(dataGrid, ignoreColumns);
        }

        public static bool Show(Window owner, TelleraDataGrid dataGrid, List<DataGridColumn> ignoreColumns)
        {
            var frm = new WindowGridColumnSelecter(dataGrid, ignoreColumns);
            if (frm.ShowDialog(owner))
            {
                return true;
            }
            return false;
        }

        private void SelfInit(TelleraDataGrid dataGrid, List<DataGridColumn> ignoreColumns)
        {
            foreach (var column in dataGrid.Columns)
            {
                // A null ignore list means every column is listed.
                if (ignoreColumns != null && ignoreColumns.Contains(column)) continue;

                // Tag keeps the column itself, so submit reaches it directly rather than by header
                // text, which may repeat.
                var checkbox = new CheckBox
                {
                    Content = column.Header,
                    Tag = column,
                    IsChecked = (column.Visibility == Visibility.Visible),
                };
                lbColumnList.Items.Add(checkbox);
            }
        }

        protected override void btnSubmitClick()
        {
            foreach (CheckBox checkbox in lbColumnList.Items)
            {
                var column = checkbox.Tag as DataGridColumn;
                if (checkbox.IsChecked == true)
                {
                    column.Visibility = Visibility.Visible;
                }
                else
                {
                    // Collapsed rather than Hidden, so an unchecked column gives up its width.
                    column.Visibility = Visibility.Collapsed;
                }
            }
            DialogResult = true;
        }

        protected override void btnCnacelClick()
        {
            // Cancel leaves every column as it was, since visibility changes only in
            // btnSubmitClick.
            DialogResult = false;
        }
    }
}
