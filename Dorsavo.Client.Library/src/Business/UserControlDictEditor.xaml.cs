/*
 * Lists the items of one dictionary type in a grid and adds, modifies or deletes them one at a
 * time against the database. ShowDict must be called first to store the type row and item table
 * and to bind the grid to the table's default view. Add and modify stage the change in the table
 * and open SysDictMng_Edit. On OK they send a single insert or update, accepting the table's
 * changes on success and rejecting them on failure. Cancel undoes the staged change.
 * IsDataModified becomes true after any successful write.
 */
using System.Data;
using System.Windows;
using System.Windows.Controls;
using Dorsavo.AppService;
using Dorsavo.Common;
using Dorsavo.Controls;
using Dorsavo.DataSource;
using Dorsavo.Query;
using Dorsavo.Utils;

namespace Dorsavo.Business
{
    /// <summary>
    /// UserControlDictEditor.xaml 的交互逻辑
    /// </summary>
    public partial class UserControlDictEditor : UserControl
    {
        private DataRow _typeRow;
        private DataTable _dictTable;
        private DataView _dictView;
        /// <summary>
        /// Set after each successful add, edit or delete, and never cleared here.
        /// </summary>
        internal bool IsDataModified = false;

        public UserControlDictEditor()
        {
            InitializeComponent();
            SelfInit();
        }

        private void SelfInit()
        {
            dgDataDicts.AutoGenerateColumns = false;
        }

        /// <summary>
        /// 显示指定字典类别的字典项
        /// </summary>
        public void ShowDict(DataRow typeRow, DataTable dictTable)
        {
            _typeRow = typeRow;
            _dictTable = dictTable;
            _dictView = dictTable.DefaultView;
            dgDataDicts.ItemsSource = _dictView;
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing until ShowDict has bound a view.
            if (dgDataDicts.ItemsSource == null)
            {
                return;
            }
            // The new row gets defaults before the dialog opens, because the dialog reads its key,
            // MANAGE_FLAG and value fields.
            DataRowView newDictRow = _dictView.AddNew();
            newDictRow.BeginEdit();
            newDictRow["TYPE_ID"] = _typeRow["TYPE_ID"];
            // Admins create items with an empty ENT_CODE, and other users with their own code.
            newDictRow["ENT_CODE"] = LoginUserInfo.Current.IsAdmin ? "" : LoginUserInfo.Current.EntCode;
            newDictRow["DICT_ID"] = 0;
            newDictRow["DICT_NAME"] = string.Empty;
            newDictRow["DICT_VALUE1"] = string.Empty;
            newDictRow["DICT_VALUE2"] = string.Empty;
            newDictRow["IS_DISABLED"] = false;
            newDictRow["DICT_DESC"] = string.Empty;
            newDictRow["MANAGE_FLAG"] = 0;
            newDictRow.EndEdit();

            if (SysDictMng_Edit.ShowForm(this.GetParentWindow(), 1, _typeRow, newDictRow))
            {
                QueryNode insertNode = _dictTable.GetInsertNode();
                ParameterCollection parameters = _dictTable.GetInsertParameters(newDictRow.Row);
                try
                {
                    // Exactly one affected row counts as success. Any other count, or an
                    // exception, reaches RejectChanges, which removes the still-added row from the
                    // table.
                    if(QueryService.ExecuteNonQuery(insertNode, parameters) != 1)
                    {
                        throw new TelleraException("增加字典项错误！");
                    }
                    // Marks the rows Unchanged, so a later RejectChanges doesn't undo this insert.
                    _dictTable.AcceptChanges();
                    dgDataDicts.SelectedItem = newDictRow;
                    IsDataModified = true;
                }
                catch (System.Exception ex)
                {
                    _dictTable.RejectChanges();
                    this.ShowWarning(ex.Message);
                }
            }
            else
            {
                // Deleting a row that was never accepted removes it from the table entirely.
                newDictRow.Delete();
            }
        }

        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            if (dgDataDicts.SelectedItem == null)
            {
                return;
            }
            DataRowView dictRow = dgDataDicts.SelectedItem as DataRowView;
            // A flag above 1 blocks editing, while deletion is blocked from 1 upward. So flag 0
            // allows both, and flag 1 allows editing but not deletion.
            if (dictRow["MANAGE_FLAG"].ToInt32(0) > 1)
            {
                this.ShowWarning("当前字典项不可修改！");
                return;
            }

            if (SysDictMng_Edit.ShowForm(this.GetParentWindow(), 2, _typeRow,dictRow))
            {
                QueryNode updateNode = _dictTable.GetUpdateNode(dictRow.Row, false);
                ParameterCollection parameters = _dictTable.GetUpdateParameters(dictRow.Row, false); 
                try
                {
                    if (QueryService.ExecuteNonQuery(updateNode, parameters) != 1)
                    {
                        throw new TelleraException("修改字典项错误！");
                    }

                    _dictTable.AcceptChanges();
                    IsDataModified = true;
                }
                catch (System.Exception ex)
                {
                    _dictTable.RejectChanges();
                    this.ShowWarning(ex.Message);
                }
            }
            else
            {
                // Undoes whatever the dialog wrote into the row.
                dictRow.Row.RejectChanges();
            }
        }

        private void btnDel_Click(object sender, RoutedEventArgs e)
        {
            if (dgDataDicts.SelectedItem == null)
            {
                return;
            }
            DataRowView dictRow = dgDataDicts.SelectedItem as DataRowView;
            if (dictRow["MANAGE_FLAG"].ToInt32(0) > 0)
            {
                this.ShowWarning("当前字典项不可删除！");
                return;
            }
            if (this.ShowWarning("确定删除当前字典项吗？", "", MessageBoxButton.YesNo) == MessageBoxResult.No)
            {
                return;
            }
            try
            {
                int dictId = dictRow["DICT_ID"].ToInt32(0);
                IPageBaseIntf pageFrame = this.GetParentPageFrame();
                string entCode = LoginUserInfo.Current.IsAdmin ? "" : LoginUserInfo.Current.EntCode;
                // Uses the same ENT_CODE rule as add. The row is removed locally only if this call
                // doesn't throw.
                DataDictHelper.DictDelete(pageFrame, "删除字典项．．．", dictRow["TYPE_ID"].ToInt32(0), dictId, entCode);

                // Delete followed by AcceptChanges drops the row from the table for good.
                dictRow.Delete();
                _dictTable.AcceptChanges();
                IsDataModified = true;
            }
            catch (System.Exception ex)
            {
                _dictTable.RejectChanges();
                this.ShowWarning(ex.Message);
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // Closes the host only when the page frame is itself a Window.
            IPageBaseIntf pageFrame = this.GetParentPageFrame();
            if (pageFrame is Window)
            {
                ((Window)pageFrame).Close();
            }
        }
    }
}
