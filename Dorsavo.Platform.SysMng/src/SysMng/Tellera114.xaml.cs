/*
 * Builds a category-maintenance page: a tree of systems and their category types on one side, a
 * searchable enterprise list, and a tree grid of the category items for the chosen type and
 * enterprise. PageLoaded fills the type tree from two right-filtered queries and wires the
 * enterprise pager. Selecting a type node or an enterprise stores it in _currentCategoryTypeNode
 * or _currentEntRow, and QueryShowCategoryTree reloads _categoryTable and _treeModel from those
 * two fields. Add, edit, delete, move and re-parent actions all act on _treeModel. Parent-child
 * links rest on CATEGORY_CODE prefixes, so moves and deletes rewrite or match codes by prefix.
 */
using System;
using System.Windows;
using System.Windows.Input;

using Dorsavo.Common;
using Dorsavo.AppService;
using Dorsavo.Platform.SysMng.Services;
using Dorsavo.Controls;
using Dorsavo.Windows;
using Dorsavo.DataEntity;
using Dorsavo.DataSource;
using Dorsavo.Query;
using Dorsavo.Utils;

using System.Data;

namespace Dorsavo.Platform.SysMng
{
    public partial class Tellera114 : PageBase
    {
        /// <summary>
        /// Category items for the current type and enterprise. It is replaced on every reload and
        /// read for the next CATEGORY_ID when adding.
        /// </summary>
        private TelleraDataTable _categoryTable;
        private CategoryCodeTreeModel _treeModel;
        /// <summary>
        /// The selected level-1 tree node. TreeId holds TYPE_ID and TelleraTag holds
        /// CUSTOM_COL_NAME. It stays null until a type node is selected.
        /// </summary>
        private TelleraTreeViewItem _currentCategoryTypeNode;
        /// <summary>
        /// The selected enterprise row. Its ENT_CODE and the type node's TreeId together pick which
        /// items get loaded.
        /// </summary>
        private DataRowView _currentEntRow;

        public Tellera114()
        {
            InitializeComponent();
        }

        protected override void PageLoaded(RoutedEventArgs e)
        {
            try
            {
                // Non-admin users see only their own enterprise (see the query hook below), so the
                // first column of grdCategory is collapsed.
                if (LoginUserInfo.Current.IsAdmin == false)
                {
                    grdCategory.ColumnDefinitions[0].Width = new GridLength(0);
                }

                // Subquery of the SYS_IDs that have category master rows, so only systems that own
                // at least one category type are listed.
                var idsQuery = OQL.Select(true, OQL.Property("SYS_ID"))
                                    .From("SYS_CATEGORY_MASTER");

                QueryNode query = OQL.Select(OQL.AllProperty("SYS_SYSTEM"))
                                     .From("SYS_SYSTEM")
                                     .Where(OQL.Property("SYS_ID").In(idsQuery));

                var sysDataTable = QueryService.DataQueryByRight(1, LoginUserInfo.Current.UserId, 1, "SYS_ID", query, "SYS_ID");

                query = OQL.Select(OQL.AllProperty("SYS_CATEGORY_MASTER"))
                           .From("SYS_CATEGORY_MASTER");

                var mainDataTable = QueryService.DataQueryByRight(1, LoginUserInfo.Current.UserId, 1, "SYS_ID", query, "SYS_ID,TYPE_ID");

                // Builds two levels: each system node gets its category types as children. Node
                // text is "Name(Id)", for example a system named Sales with id 3 shows as
                // "Sales(3)".
                foreach (DataRow sysRow in sysDataTable.Rows)
                {
                    TelleraTreeViewItem sysNode = new TelleraTreeViewItem(string.Format("{0}({1})", sysRow["SYS_NAME"], sysRow["SYS_ID"]));
                    sysNode.TreeId = DbValueConvert.ToString(sysRow["SYS_ID"], "");
                    this.tvCategoryList.Items.Add(sysNode);

                    var rows = mainDataTable.Select(string.Format("SYS_ID={0}", sysNode.TreeId));
                    foreach (DataRow typeRow in rows)
                    {
                        TelleraTreeViewItem typeNode = new TelleraTreeViewItem(string.Format("{0}({1})", typeRow["TYPE_NAME"], typeRow["TYPE_ID"]));
                        typeNode.TreeId = DbValueConvert.ToString(typeRow["TYPE_ID"], "");
                        typeNode.TelleraTag = DbValueConvert.ToString(typeRow["CUSTOM_COL_NAME"], "");
                        sysNode.Items.Add(typeNode);
                    }
                }

                // Expands the first system and selects its first type, or the system itself when
                // it has no types. The handler is subscribed only after this selection, so the
                // initial selection does not reload the grid.
                if (sysDataTable.Rows.Count > 0)
                {
                    TelleraTreeViewItem node = (TelleraTreeViewItem)this.tvCategoryList.Items[0];
                    node.IsExpanded = true;

                    if (node.HasItems)
                    {
                        node = node.Items[0] as TelleraTreeViewItem;
                    }

                    this.tvCategoryList.SetSelectedItem(node);
                    this.tvCategoryList.SelectedItemChanged += tvCategoryList_SelectedItemChanged;
                }

                // Supplies the enterprise query on each ExecuteQuery. Non-admins are limited to
                // their own ENT_CODE. Admins with search text get a contains match, so " abc "
                // becomes LIKE '%abc%'. Admins with a blank search see every enterprise.
                this.pcEntList.OnGetQuerySql += e1 =>
                {
                    e1.QueryNode = OQL.Select(OQL.Property("ENT_CODE"), OQL.Property("ENT_NAME"))
                                      .From("SYS_ENTERPRISEINFO");

                    if (!LoginUserInfo.Current.IsAdmin)
                    {
                        e1.QueryNode = ((FromNode)e1.QueryNode).Where(OQL.Property("ENT_CODE") == OQL.Constant(LoginUserInfo.Current.EntCode));
                    }
                    else if (!string.IsNullOrWhiteSpace(this.edtEntFind.Text))
                    {
                        e1.QueryNode = ((FromNode)e1.QueryNode).Where(OQL.Property("ENT_NAME").Like("%" + this.edtEntFind.Text.Trim() + "%"));
                    }

                    e1.PrimaryKey = "ENT_CODE";
                    e1.OrderStr = "ENT_CODE";
                };

                // Binds the results and selects the first row. Through lbEntList_SelectionChanged,
                // that selection loads the category grid for the current type.
                this.pcEntList.OnExecuteQueryed += dataTable =>
                {
                    this.lbEntList.ItemsSource = dataTable.DefaultView;

                    if (dataTable.Rows.Count > 0)
                    {
                        this.lbEntList.SelectedIndex = 0;
                    }

                    // An admin with at most one enterprise and no search text has nothing to
                    // choose from, so the first column of grdCategory is collapsed here as well.
                    if (LoginUserInfo.Current.IsAdmin
                        && (dataTable.Rows.Count <= 1)
                        && (this.edtEntFind.Text == ""))
                    {
                        grdCategory.ColumnDefinitions[0].Width = new GridLength(0);
                    }
                };

                // Removing the handler before adding it keeps this handler subscribed only once if
                // the page loads again.
                this.lbEntList.SelectionChanged -= lbEntList_SelectionChanged;
                this.lbEntList.SelectionChanged += lbEntList_SelectionChanged;

                // The null sender records the initially selected type node and sets up the custom
                // column without querying. The grid load then comes from the enterprise selection
                // that ExecuteQuery triggers.
                tvCategoryList_SelectedItemChanged(null, null);
                pcEntList.ExecuteQuery();
            }
            catch (Exception ex)
            {
                this.ShowWarning(ex.Message);
            }
        }

        private void edtEntFind_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Pressing Enter in the search box reruns the enterprise query with the new filter
            // text.
            if (e.Key == Key.Return)
            {
                this.pcEntList.ExecuteQuery();
            }
        }

        private void tvCategoryList_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            TelleraTreeViewItem node = this.tvCategoryList.SelectedItem;

            // Level 0 nodes are systems, which carry no category items, so they change nothing.
            if ((node == null)
                || (node.Level == 0))
            {
                return;
            }

            _currentCategoryTypeNode = node;

            // TelleraTag holds the type's CUSTOM_COL_NAME. An empty name hides the extra column by
            // setting its width to 0.
            string customColumnName = DbValueConvert.ToString(node.TelleraTag, "");

            if (!string.IsNullOrWhiteSpace(customColumnName))
            {
                this.tvcCustomColumn.Header = customColumnName;
                // A fixed width of 120 shows the column. Width 0 in the else branch hides it.
                this.tvcCustomColumn.Width = 120;
            }
            else
            {
                this.tvcCustomColumn.Width = 0;
            }

            // A null sender means the call came from PageLoaded, before any enterprise is
            // selected.
            if (sender != null)
            {
                QueryShowCategoryTree();
            }
        }

        private void lbEntList_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            DataRowView row = this.lbEntList.SelectedItem as DataRowView;

            if (row == null)
            {
                return;
            }

            _currentEntRow = row;

            // The grid reloads only when a type node is already chosen, because
            // QueryShowCategoryTree reads both fields.
            if (sender != null && _currentCategoryTypeNode != null)
            {
                QueryShowCategoryTree();
            }
        }

        /// <summary>
        /// Requires both _currentCategoryTypeNode and _currentEntRow to be set. It fetches the
        /// items for TYPE_ID (0 if TreeId is not numeric) and ENT_CODE, then rebuilds the tree
        /// model from them.
        /// </summary>
        private void QueryShowCategoryTree()
        {
            var treeNode = _currentCategoryTypeNode;
            var row = _currentEntRow;

            int typeId = DbValueConvert.ToInt32(treeNode.TreeId, 0);
            string entCode = DbValueConvert.ToString(row["ENT_CODE"], "");

            _categoryTable = GlobalService.GetCategoryTable(typeId, entCode);
            _categoryTable.TableName = "SYS_CATEGORY_ITEMS";
            // Rows are identified by the composite key (TYPE_ID, ENT_CODE, CATEGORY_ID).
            _categoryTable.SetPrimaryKey("TYPE_ID", "ENT_CODE", "CATEGORY_ID");

            this.tgvDatas.Model = _treeModel = new CategoryCodeTreeModel(_categoryTable, "0");

            // Selects the model's current entity if it reports one; otherwise it selects the first
            // row when the table is not empty.
            if (_treeModel.CurrentEntity != null)
            {
                this.tgvDatas.SelectedDataItem = _treeModel.CurrentEntity;
            }
            else if (_treeModel.DataTable.Rows.Count > 0)
            {
                this.tgvDatas.SelectedIndex = 0;
            }
        }

        private void btnAdd_Click(object sender, EventArgs e)
        {
            this.cmAddMenu.IsOpen = true;
        }

        /// <summary>
        /// Shared by both add menu items. The sender's Tag picks the mode: 0 adds a sibling of the
        /// selected item, any other value adds a child of it. With nothing selected, the new item
        /// goes under the root with parentId "0".
        /// </summary>
        private void miAdd_Brother_Click(object sender, RoutedEventArgs e)
        {
            if (_treeModel == null)
            {
                return;
            }

            try
            {
                int brotherOrChild = DbValueConvert.ToInt32((sender as FrameworkElement).Tag, 0);

                string parentId = "0";
                CategoryCodeData currParentEntity = null;

                if (brotherOrChild == 0)
                {
                    if (this.tgvDatas.SelectedDataItem != null)
                    {
                        // For a sibling, the parent is the selected item's parent. A top-level
                        // selection has no parent, so parentId stays "0" and the item is added to
                        // the root.
                        currParentEntity = ((this.tgvDatas.SelectedNode.DataItem as CategoryCodeData).ParentEntity as CategoryCodeData);

                        if (currParentEntity != null)
                        {
                            parentId = currParentEntity.CATEGORY_CODE;
                        }
                    }
                }
                else
                {
                    if (this.tgvDatas.SelectedDataItem != null)
                    {
                        currParentEntity = this.tgvDatas.SelectedNode.DataItem as CategoryCodeData;
                        parentId = currParentEntity.CATEGORY_CODE;
                    }
                }

                DataRow newRow = _treeModel.DataTable.NewRow();
                newRow["TYPE_ID"] = _currentCategoryTypeNode.TreeId;
                newRow["ENT_CODE"] = DbValueConvert.ToString(_currentEntRow["ENT_CODE"], "");
                // The next id is the table's maximum plus one, for example 17 becomes 18. If Max
                // gives no usable number it counts as 0, so the first item gets 1.
                newRow["CATEGORY_ID"] = DbValueConvert.ToInt32(MathUtils.Max(_categoryTable, "CATEGORY_ID"), 0) + 1;
                // Derives a new child code under parentId from the codes already in the table, so
                // the new item's code extends its parent's code.
                newRow["CATEGORY_CODE"] = DbUtils.GetTableChildCode("333333", "001001001001001001", "001001001001001001", _treeModel.DataTable, "CATEGORY_CODE", parentId, true);
                newRow["ISLEAF_NODE"] = true;
                newRow["CREATE_USERID"] = LoginUserInfo.Current.UserId;
                newRow["CREATE_TIME"] = System.DateTime.Now;

                CategoryCodeData newEntity = new CategoryCodeData(newRow);
                string customColumnName = DbValueConvert.ToString(_currentCategoryTypeNode.TelleraTag, "");

                // Mode 1 is used here for adding; btnEdit_Click uses 2. The new entity joins the
                // visible tree only if the form returns true.
                if (Tellera114_Edit.ShowForm(null, customColumnName, 1, newEntity))
                {
                    if (currParentEntity != null)
                    {
                        currParentEntity.Children.Add(newEntity);
                    }
                    else
                    {
                        _treeModel.Root.Children.Add(newEntity);
                    }

                    this.tgvDatas.SelectedDataItem = newEntity;
                    // Commits the table's pending changes locally, so they are not left pending in
                    // _treeModel.DataTable.
                    _treeModel.DataTable.AcceptChanges(); //接受编辑操作
                }
            }
            catch (Exception ex)
            {
                this.ShowWarning(ex.Message);
            }
        }

        private void btnEdit_Click(object sender, EventArgs e)
        {
            CategoryCodeData entity = this.tgvDatas.SelectedDataItem as CategoryCodeData;

            if (entity == null)
            {
                return;
            }

            // Items with MANAGE_FLAG above 1 cannot be edited. The delete check uses above 0, so
            // an item with flag 1 can be edited but not deleted.
            if (entity.MANAGE_FLAG > 1)
            {
                this.ShowWarning("当前分类值不可修改！");
                return;
            }

            string customColumnName = DbValueConvert.ToString(_currentCategoryTypeNode.TelleraTag, "");
            Tellera114_Edit.ShowForm(null, customColumnName, 2, entity);
        }

        private void btnDelete_Click(object sender, EventArgs e)
        {
            var currData = this.tgvDatas.SelectedDataItem as CategoryCodeData;

            if (currData == null)
            {
                return;
            }

            if (currData.MANAGE_FLAG > 0)
            {
                this.ShowWarning("当前分类项不可删除！");
                return;
            }

            // Items that have children get a stronger confirmation, because the prefix delete
            // below also removes every descendant.
            if (this.tgvDatas.SelectedDataItem.Children.Count > 0)
            {
                if (WpfCtrlUtils.ShowWarning(null, "如果删除当前类别，包含的子类别项也将一并被删除，\r\n确定删除当前类别吗？", "类别管理", MessageBoxButton.YesNo) == MessageBoxResult.No)
                {
                    return;
                }
            }
            else if (WpfCtrlUtils.ShowWarning(null, "确定要删除当前类别吗？", "类别管理", MessageBoxButton.YesNo) == MessageBoxResult.No)
            {
                return;
            }

            var currParentEntity = this.tgvDatas.SelectedDataItem.ParentEntity as CategoryCodeData;

            // These values are copied before the background work starts, so the worker touches
            // only plain values and not the tree entity.
            int typeId = currData.TYPE_ID;
            string entCode = currData.ENT_CODE;
            string categoryCode = currData.CATEGORY_CODE;

            this.ShowWaitPromptAsync("", delegate(System.ComponentModel.DoWorkEventArgs e1)
            {
                SysMngMiscService.Tellera114_Delete(typeId, entCode, categoryCode);
            }, delegate(System.ComponentModel.RunWorkerCompletedEventArgs e2)
            {
                // Runs after the server delete and removes every local row whose code starts with
                // the deleted code. Deleting "001002" also removes "001002001" and any deeper
                // descendants.
                foreach (DataRow dr in _treeModel.DataTable.Select(string.Format("CATEGORY_CODE LIKE '{0}%'", categoryCode)))
                {
                    dr.Delete();
                }

                _treeModel.DataTable.AcceptChanges();

                // Moves the selection to the parent before the node is removed. With no parent,
                // the node is removed from the root.
                this.tgvDatas.SelectedDataItem = currParentEntity;
                if (currParentEntity != null)
                {
                    currParentEntity.Children.Remove(currData);
                }
                else
                {
                    _treeModel.Root.Children.Remove(currData);
                }
            }, null);
        }

        private void btnMoveUp_Click(object sender, EventArgs e)
        {
            MoveRecord(true);
        }

        private void btnMoveDown_Click(object sender, EventArgs e)
        {
            MoveRecord(false);
        }

        /// <summary>
        /// Swaps the selected item with its previous or next sibling by exchanging their
        /// CATEGORY_CODE values. Moving the first child up or the last child down does nothing.
        /// </summary>
        private void MoveRecord(bool isUp)
        {
            if (this.tgvDatas.SelectedNode == null) return;

            var currNode = this.tgvDatas.SelectedNode;

            if ((isUp && currNode.Index == 0)
                || (!isUp && currNode.Index == currNode.Parent.Nodes.Count - 1))
            {
                return;
            }

            var currData = currNode.DataItem as CategoryCodeData;
            string currCode = currData.CATEGORY_CODE;
            string otherCode = "";
            CategoryCodeData otherData;

            if (isUp)
            {
                otherData = (currNode.PreviousNode.DataItem as CategoryCodeData);
            }
            else
            {
                otherData = (currNode.NextNode.DataItem as CategoryCodeData);
            }

            otherCode = otherData.CATEGORY_CODE;

            this.ShowWaitPrompt("", delegate
            {
                // The id is captured before the codes change, so the same item can be selected
                // again after the model is rebuilt.
                int currentId = currData.CATEGORY_ID;
                currData.CATEGORY_CODE = otherCode;
                otherData.CATEGORY_CODE = currCode;

                // Descendants carry their parent's code as a prefix, so each subtree is rewritten.
                // For example, if the current item goes from "001002" to "001001", its child
                // "001002003" becomes "001001003".
                this.SetAllNodeCode(currData);
                this.SetAllNodeCode(otherData);

                this._treeModel.DataTable.SaveToRemoteDb();
                // The model is rebuilt from the same table because every code changed. Passing
                // currentId keeps the moved item current.
                this.tgvDatas.Model = _treeModel = new CategoryCodeTreeModel(_treeModel.DataTable, currentId.ToString());
                this.tgvDatas.SelectedDataItem = _treeModel.CurrentEntity;

            }, delegate(Exception ex)
            {
                // If the save fails, the local table is reverted, so it goes back to the codes it
                // had before the swap.
                this._treeModel.DataTable.RejectChanges();
                WpfCtrlUtils.ShowWarning(null, ex.Message);
            });
        }

        /// <summary>
        /// Recursively replaces the leading part of each descendant's code with its parent's new
        /// code. This assumes each child code starts with a prefix as long as its parent's code.
        /// Each child is updated before its own children, so they use its new code.
        /// </summary>
        private void SetAllNodeCode(CategoryCodeData parentData)
        {
            string currCode = parentData.CATEGORY_CODE;

            foreach (CategoryCodeData childData in parentData.Children)
            {
                childData.CATEGORY_CODE = currCode + childData.CATEGORY_CODE.Substring(currCode.Length);

                if (childData.Children.Count > 0)
                {
                    this.SetAllNodeCode(childData);
                }
            }
        }

        private void btnChangeParent_Click(object sender, RoutedEventArgs e)
        {
            if (this.tgvDatas.SelectedDataItem == null)
            {
                return;
            }

            // The dialog receives the selected CATEGORY_ID and the whole table. Only a true result
            // triggers a full reload from the server to show the new structure.
            Tellera114_SetParent ctrl = new Tellera114_SetParent((this.tgvDatas.SelectedDataItem as CategoryCodeData).CATEGORY_ID, this._treeModel.DataTable);
            bool? dialogResult = ctrl.ShowDialog();

            if ((dialogResult.HasValue && dialogResult.Value))
            {
                this.ShowWaitPrompt("数据加载中...", delegate { this.QueryShowCategoryTree(); });
            }
        }
    }

    /// <summary>
    /// Typed access to a category item row through the DynamicData indexer. Getters convert stored
    /// values and fall back to 0, "", false or default(DateTime) when conversion fails.
    /// </summary>
    internal class CategoryCodeData : DynamicData
    {
        public CategoryCodeData() { }
        public CategoryCodeData(DataRow row) : base(row) { }

        public int TYPE_ID
        {
            get
            {
                return DbValueConvert.ToInt32(this["TYPE_ID"], 0);
            }
            set
            {
                this["TYPE_ID"] = value;
            }
        }

        public string ENT_CODE
        {
            get
            {
                return DbValueConvert.ToString(this["ENT_CODE"], "");
            }
            set
            {
                this["ENT_CODE"] = value;
            }
        }

        public int CATEGORY_ID
        {
            get
            {
                return DbValueConvert.ToInt32(this["CATEGORY_ID"], 0);
            }
            set
            {
                this["CATEGORY_ID"] = value;
            }
        }

        public string CATEGORY_CODE
        {
            get
            {
                return DbValueConvert.ToString(this["CATEGORY_CODE"], "");
            }
            set
            {
                this["CATEGORY_CODE"] = value;
            }
        }

        public string CATEGORY_NAME
        {
            get
            {
                return DbValueConvert.ToString(this["CATEGORY_NAME"], "");
            }
            set
            {
                this["CATEGORY_NAME"] = value;
            }
        }

        public string CUSTOM_COLUMN
        {
            get
            {
                return DbValueConvert.ToString(this["CUSTOM_COLUMN"], "");
            }
            set
            {
                this["CUSTOM_COLUMN"] = value;
            }
        }

        public bool ISLEAF_NODE
        {
            get
            {
                return DbValueConvert.ToBoolean(this["ISLEAF_NODE"], false);
            }
            set
            {
                this["ISLEAF_NODE"] = value;
            }
        }

        public string CREATE_USERID
        {
            get
            {
                return DbValueConvert.ToString(this["CREATE_USERID"], "");
            }
            set
            {
                this["CREATE_USERID"] = value;
            }
        }

        public DateTime CREATE_TIME
        {
            get
            {
                return DbValueConvert.ToDateTime(this["CREATE_TIME"], default(DateTime));
            }
            set
            {
                this["CREATE_TIME"] = value;
            }
        }

        /// <summary>
        /// The page reads this flag to block editing when it is above 1 and deletion when it is
        /// above 0.
        /// </summary>
        public int MANAGE_FLAG
        {
            get
            {
                return DbValueConvert.ToInt32(this["MANAGE_FLAG"], 0);
            }
            set
            {
                this["MANAGE_FLAG"] = value;
            }
        }
    }

    /// <summary>
    /// Builds the item tree from the CATEGORY_ID, CATEGORY_CODE and CATEGORY_NAME columns. It uses
    /// the same "333333" value that code generation in miAdd_Brother_Click receives, and currId
    /// picks the entity to treat as current.
    /// </summary>
    internal class CategoryCodeTreeModel : TreeListModel<CategoryCodeData>
    {
        public CategoryCodeTreeModel(TelleraDataTable categoryTable, string currId)
            : base(categoryTable, "333333", "CATEGORY_ID", "CATEGORY_CODE", "CATEGORY_NAME", currId)
        {
        }
    }
}
