/*
 * Shows a modal dialog for editing a hierarchical code table held in a DataTable whose id, code
 * and name columns the caller names. On load the rows are built into a tree under a root node, and
 * each non-root node gets an editable header; adding a node inserts a new row under the selected
 * node, and renaming a header writes the new name back, both through queries run behind a wait
 * prompt. Each completed write sets _hasChanged, which becomes a true dialog result when the
 * window closes, so Show reports whether the table was touched.
 */
using System;
using System.Linq;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using Dorsavo.Utils;
using Dorsavo.AppService;
using Dorsavo.Windows;
using Dorsavo.Controls;
using Dorsavo.Query;
using Dorsavo.Common;
using Dorsavo.DataSource;

namespace Dorsavo.Business
{
    public partial class WindowCodeTreeManager : WindowBase
    {
        /// <summary>
        /// Set only after a database write has gone through; OnClosing reads it to decide the
        /// dialog result.
        /// </summary>
        private bool _hasChanged = false;
        private DataTable _codeTable;
        private string _idField;
        private string _codeField;
        private string _nameField;
        private Action<DataRow> _addCallback;
        private Func<DataRow, bool> _canDeleteCallback;
        /// <summary>
        /// Shared by PageLoaded and btnAdd_Click, so tree building and new-code generation both use
        /// this same rule; the seed is passed for both seed arguments of GetTreeNextCode.
        /// </summary>
        private static string CodeRule = "333333";
        private static string CodeSeed = "001001001001001001";

        internal WindowCodeTreeManager(DataTable codeTable, string idField, string codeField, string nameField)
        {
            this.InitializeComponent();
            _codeTable = codeTable;
            _idField = idField;
            _codeField = codeField;
            _nameField = nameField;
        }

        /// <summary>
        /// Preset for category tables: new rows get the next id after the loaded maximum, the
        /// current enterprise and user, and a leaf flag, and the delete check is delegated to the
        /// server.
        /// </summary>
        public static bool ShowCategory(Window owner, int typeId, DataTable categoryTable)
        {
            return WindowCodeTreeManager.Show(owner, "树分类管理", categoryTable, "CATEGORY_ID", "CATEGORY_CODE", "CATEGORY_NAME",
                delegate (DataRow newRow)
                {
                    newRow["TYPE_ID"] = typeId;
                    newRow["ENT_CODE"] = LoginUserInfo.Current.EntCode;
                    // Maximum over the loaded rows plus one: with ids 3, 7 and 41 in the table,
                    // the new row gets 42.
                    newRow["CATEGORY_ID"] = MathUtils.Max(categoryTable, "CATEGORY_ID").ToInt32() + 1;
                    newRow["ISLEAF_NODE"] = true;
                    newRow["CREATE_USERID"] = LoginUserInfo.Current.UserId;
                    newRow["CREATE_TIME"] = DateTime.Now;
                },
                (DataRow row) =>
                {
                    var entCode = DbValueConvert.ToString(row["ENT_CODE"], "");
                    var categoryId = row["CATEGORY_ID"].ToInt32();
                    return ClientLibraryServices.CanDelete_CategoryCode(typeId, entCode, categoryId);
                });
        }

        /// <summary>
        /// Without addCallback a new row gets a GUID string id. The result is true only when the
        /// dialog ends with a true result, which OnClosing forces after any saved change.
        /// </summary>
        public static bool Show(Window owner, string title, DataTable codeTable, string idField, string codeField, string nameField, Action<DataRow> addCallback = null, Func<DataRow, bool> canDeleteCallback = null)
        {
            var grid = new WindowCodeTreeManager(codeTable, idField, codeField, nameField)
            {
                Title = title,
                _addCallback = addCallback,
                _canDeleteCallback = canDeleteCallback
            };
            if (grid.ShowDialog(owner))
            {
                return true;
            }
            return false;
        }

        protected override void PageLoaded(RoutedEventArgs e)
        {
            // The root item, with tree id "0", keeps its plain header; only real rows get a
            // CodeTreeHeaderControl whose Tag holds the DataRow, which Header_PropertyChanged
            // relies on.
            DbUtils.BuildCodeTree(this.tvTreeView, _codeTable, CodeRule, _idField, _codeField, _nameField, "0", true, "根节点", (item, row) =>
            {
                if (item.TreeId != "" && item.TreeId != "0")
                {
                    var header = new CodeTreeHeaderControl((string)row[_nameField]);
                    header.Tag = row;
                    header.PropertyChanged += Header_PropertyChanged;
                    item.Header = header;
                }
            }, true);

            // Selecting the root first gives btnAdd_Click a parent before the user clicks
            // anything, so the first add lands at the top level.
            var rootItem = (TelleraTreeViewItem)this.tvTreeView.Items[0];
            this.tvTreeView.SetSelectedItem(rootItem);
            rootItem.IsExpanded = true;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            // Forcing DialogResult here makes ShowDialog return true however the window is closed,
            // as long as something was saved.
            if (_hasChanged)
            {
                base.DialogResult = true;
            }
        }

        void Header_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The header's Tag was set to its DataRow when the node was built, so the row is
            // updated in place before the database write.
            var header = sender as CodeTreeHeaderControl;
            var row = header.Tag as DataRow;
            row[_nameField] = header.Header;

            // The UPDATE uses _codeTable.TableName as the table and matches on the id column, so
            // the DataTable's TableName must be the database table name.
            var updateNode = OQL.Update(_codeTable.TableName, new SetItem(_nameField, header.Header)).Where(OQL.Property(_idField) == row[_idField]);
            this.ShowWaitPromptAsync("", (ee) =>
            {
                QueryService.ExecuteNonQuery(updateNode);
                // AcceptChanges runs only after the query returns, so the row is marked unchanged
                // only once the database holds the new name.
                row.AcceptChanges();
                _hasChanged = true;
            });
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            var parent = this.tvTreeView.SelectedItem;
            var row = _codeTable.NewRow();
            if (_addCallback != null)
            {
                _addCallback(row);
            }
            else
            {
                row[_idField] = Guid.NewGuid().ToString("N");
            }
            // The callback has already run, so the code and the empty name here overwrite anything
            // it put in those two columns.
            row[_codeField] = DbUtils.GetTreeNextCode(CodeRule, CodeSeed, CodeSeed, this.tvTreeView, parent, false);
            row[_nameField] = "";

            // The insert is built from the row's values before the row joins the table; it is
            // added to Rows only after ExecuteNonQuery returns, so a throwing insert leaves the
            // table as it was.
            var insertNode = _codeTable.GetInsertNodeByValue(row);
            this.ShowWaitPromptAsync("", (ee) =>
            {
                QueryService.ExecuteNonQuery(insertNode);
                _codeTable.Rows.Add(row);
            }, (ee) =>
            {
                // Builds the visible node with the same header wiring as PageLoaded, then selects
                // it and starts editing its empty name at once.
                _hasChanged = true;
                var item = new TelleraTreeViewItem();
                var header = new CodeTreeHeaderControl((string)row[_nameField]);
                header.Tag = row;
                header.PropertyChanged += Header_PropertyChanged;
                item.Header = header;
                // The id is converted to text, so a numeric id such as CATEGORY_ID also works;
                // the code column is expected to hold a string.
                item.TreeId = Convert.ToString(row[_idField]);
                item.TreeCode = (string)row[_codeField];

                parent.IsExpanded = true;
                parent.Items.Add(item);
                item.BringIntoView();
                this.tvTreeView.SetSelectedItem(item);
                header.BeginEdit();
            });
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
