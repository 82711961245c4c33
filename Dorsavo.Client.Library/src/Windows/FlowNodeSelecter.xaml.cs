/*
 * Shows a modal dialog that lists the rows of a node table and gives back the row the user picks.
 * ShowForm builds the window and shows it, and on OK it returns the row that btnSubmitClick stored
 * in _selectedRow.
 */
using System.Windows;
using System.Windows.Input;
using Dorsavo.Controls;
using Dorsavo.DataSource;
using System.Data;
using Dorsavo.Common;
using Dorsavo.AppService;
using Dorsavo.Utils;
using Dorsavo.DataEntity;

namespace Dorsavo.Windows
{
    public sealed partial class FlowNodeSelecter : DialogWindow
    {
        private DataRow _selectedRow;

        public static DataRow ShowForm(Window owner, DataTable nodeTable)
        {
            FlowNodeSelecter aForm = new FlowNodeSelecter(nodeTable);
            if (aForm.ShowDialog(owner))
            {
                return aForm._selectedRow;
            }
            else
            {
                return null;
            }
        }

        internal FlowNodeSelecter(DataTable nodeTable)
        {
            InitializeComponent();
            SelfInit(nodeTable);
        }

        private void SelfInit(DataTable nodeTable)
        {
            // With auto-generation off, only the columns defined on the grid itself appear, not
            // every column of nodeTable.
            dgNodeList.AutoGenerateColumns = false;
            // nodeTable must not be null, since its DefaultView is read directly.
            dgNodeList.ItemsSource = nodeTable.DefaultView;
            dgNodeList.MouseDoubleClick += new MouseButtonEventHandler(DgNodeList_MouseDoubleClick);            
        }

        /// <summary>
        /// Double-clicking a row acts like the submit button.
        /// </summary>
        private void DgNodeList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double-click with no selection does nothing, so it skips the warning that
            // btnSubmitClick would show.
            if (dgNodeList.SelectedItem == null)
            {
                return;
            }
            this.btnSubmitClick();
        }

        /// <summary>
        /// Keeps the row only when one is selected; ShowForm returns null when the dialog is
        /// cancelled.
        /// </summary>
        protected override void btnSubmitClick()
        {
            if (dgNodeList.SelectedItem == null)
            {
                ShowWarning("请先选择位置行！", "", MessageBoxButton.OK);
                return;
            }
            // The row is stored before the base submit runs, so ShowForm can read it once
            // ShowDialog returns true.
            _selectedRow = dgNodeList.SelectedDataRow;
            base.btnSubmitClick();
        }

    }
}
