/*
 * Lets a user set business and query rights per role on the categories of one category type,
 * within one enterprise. Loading builds a tree of business systems with their category types, then
 * runs the enterprise query. Selecting an enterprise, a type node or a role all lead to
 * QueryShowCategoryTree, which reloads the category tree (for enterprise and type changes) and the
 * role's SYS_ROLECATEGORYRIGHT rows. Those rows are copied onto the tree entities for editing, and
 * Save copies the entities back, adding rows where none exist, before writing the table remotely.
 * _typeId, _treeModel and _roleRightTable are shared state set by QueryShowCategoryTree and read
 * by the button handlers.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

using Dorsavo.Collections;
using Dorsavo.Common;
using Dorsavo.Controls;
using Dorsavo.DataEntity;
using Dorsavo.DataSource;
using Dorsavo.Query;
using Dorsavo.Utils;
using Dorsavo.AppService;
using Dorsavo.Windows;
using Dorsavo.Platform.SysMng;
using static Dorsavo.Query.OQL;

namespace Dorsavo.Platform.SysRight
{
    public partial class Tellera204 : PageBase
    {
        /// <summary>
        /// Roles of the selected enterprise, which DbUtils.ShowRoleTree uses to build tvRoleTree.
        /// </summary>
        TelleraDataTable _roleTable;
        /// <summary>
        /// Right rows for the selected role, type and enterprise, keyed by INTERNAL_ID; edited in
        /// place by SetCategoryNodeRight and then saved.
        /// </summary>
        TelleraDataTable _roleRightTable;
        /// <summary>
        /// Categories of the current type and enterprise, plus the two boolean right columns added
        /// in QueryShowCategoryTree.
        /// </summary>
        TelleraDataTable _categoryTable;
        /// <summary>
        /// Tree built over _categoryTable with root id "0"; its entities hold the right flags that
        /// the checkboxes edit.
        /// </summary>
        CategoryRightCodeTreeModel _treeModel;
        // Category type id that the shown category tree and rights table were loaded for.
        int _typeId;

        public Tellera204()
        {
            InitializeComponent();
        }

        protected override void PageLoaded(RoutedEventArgs e)
        {
            try
            {
                //如果登录用户为系统管理员角色类型，那么“单位编码”从“单位信息”表中检索
                if (!LoginUserInfo.Current.IsAdmin)
                {
                    // Setting column 0 of grdCategory to zero width hides it, so non-admins work
                    // only with their own enterprise.
                    grdCategory.ColumnDefinitions[0].Width = new System.Windows.GridLength(0);
                }

                //绑定业务系统分类树
                FromNode fNode = QueryNodeExtend.From(Select(true, Property("SYS_ID")), "SYS_CATEGORY_MASTER");
                WhereNode wNode = QueryNodeExtend.From(Select(AllProperty("SYS_SYSTEM")), "SYS_SYSTEM").Where(Property("SYS_ID").In(fNode));
                // Systems and types are both read through DataQueryByRight for the current user on
                // SYS_ID, so each list holds only what the user may access.
                TelleraDataTable sysSysTable = QueryService.DataQueryByRight(1, LoginUserInfo.Current.UserId, 1, "SYS_ID", wNode, "SYS_ID");
                fNode = QueryNodeExtend.From(Select(AllProperty("SYS_CATEGORY_MASTER")), "SYS_CATEGORY_MASTER");
                TelleraDataTable typeTable = QueryService.DataQueryByRight(1, LoginUserInfo.Current.UserId, 1, "SYS_ID", fNode, "SYS_ID,TYPE_ID");
                foreach (DataRow row in sysSysTable.Rows)
                {
                    // Node text is "name(id)" and TreeId keeps the bare id; these system nodes are
                    // level 0.
                    TelleraTreeViewItem item = new TelleraTreeViewItem(string.Format("{0}({1})", row["SYS_NAME"], row["SYS_ID"]));
                    item.TreeId = DbValueConvert.ToString(row["SYS_ID"], "");
                    this.tvCategoryList.Items.Add(item);

                    // The filter string compares SYS_ID without quotes, e.g. TreeId "3" gives
                    // "SYS_ID=3".
                    foreach (DataRow typeRow in typeTable.Select(string.Format("SYS_ID={0}", item.TreeId)))
                    {
                        TelleraTreeViewItem typeItem = new TelleraTreeViewItem(string.Format("{0}({1})", typeRow["TYPE_NAME"], typeRow["TYPE_ID"]));
                        typeItem.TreeId = DbValueConvert.ToString(typeRow["TYPE_ID"], "");
                        item.Items.Add(typeItem);
                    }
                }
                // Selects the first type of the first system, or the system node itself when it
                // has no types.
                if (sysSysTable.Rows.Count > 0)
                {
                    TelleraTreeViewItem curItem = this.tvCategoryList.Items[0] as TelleraTreeViewItem;
                    curItem.IsExpanded = true;
                    if (curItem.Items.Count > 0)
                    {
                        curItem = curItem.Items[0] as TelleraTreeViewItem;
                    }
                    this.tvCategoryList.SetSelectedItem(curItem);
                }

                // Handlers are attached only after the initial selection, so SetSelectedItem does
                // not reload categories before an enterprise is selected.
                tvCategoryList.SelectedItemChanged += new RoutedPropertyChangedEventHandler<object>(tvCategoryList_SelectedItemChanged);
                pcEntList.OnGetQuerySql += new Action<GetQuerySqlEventArgs>(pcEntList_OnGetQuerySql);
                pcEntList.OnExecuteQueryed += new Action<DataTable>(pcEntList_OnExecuteQueryed);
                lbEntList.SelectionChanged += new SelectionChangedEventHandler(lbEntList_SelectionChanged);

                // The query raises OnGetQuerySql, then OnExecuteQueryed, whose selection of the
                // first row loads roles and the category tree.
                pcEntList.ExecuteQuery();
            }
            catch (Exception ex)
            {
                this.ShowWarning(ex.Message, "", MessageBoxButton.OK);
            }
        }

        //查询并绑定单位
        private void pcEntList_OnGetQuerySql(GetQuerySqlEventArgs e)
        {
            // Non-admins are limited to their own ENT_CODE. Admins may filter by name: text " abc
            // " is trimmed and becomes LIKE "%abc%"; blank text lists every enterprise.
            e.QueryNode = QueryNodeExtend.From(Select(Property("ENT_CODE"), Property("ENT_NAME")), "SYS_ENTERPRISEINFO");
            if (!LoginUserInfo.Current.IsAdmin)
            {
                e.QueryNode = (e.QueryNode as FromNode).Where(Property("ENT_CODE") == Constant(LoginUserInfo.Current.EntCode));
            }
            else if (!string.IsNullOrWhiteSpace(this.edtEntFind.Text))
            {
                e.QueryNode = (e.QueryNode as FromNode).Where(Property("ENT_NAME").Like("%" + this.edtEntFind.Text.Trim() + "%"));
            }
            e.PrimaryKey = "ENT_CODE";
            e.OrderStr = "ENT_CODE";
        }
        private void pcEntList_OnExecuteQueryed(DataTable dataTable)
        {
            // Selecting row 0 raises lbEntList_SelectionChanged, which loads the roles and
            // categories for that enterprise.
            this.lbEntList.ItemsSource = dataTable.DefaultView;
            if (dataTable.Rows.Count > 0)
            {
                this.lbEntList.SelectedIndex = 0;
            }
            // An admin with at most one enterprise and no search text gets the enterprise column
            // hidden, as non-admins do; with search text it stays visible.
            if (LoginUserInfo.Current.IsAdmin && dataTable.Rows.Count <= 1 && this.edtEntFind.Text == "")
            {
                grdCategory.ColumnDefinitions[0].Width = new System.Windows.GridLength(0);
            }
        }
        private void edtEntFind_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Enter reruns the enterprise query with the current search text.
                pcEntList.ExecuteQuery();
            }
        }

        //分类节点树
        private void tvCategoryList_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            TelleraTreeViewItem curItem = this.tvCategoryList.SelectedItem;
            // Level-0 nodes are business systems, so only selecting a type node reloads the
            // categories.
            if (curItem == null || curItem.Level == 0)
            {
                return;
            }
            QueryShowCategoryTree(true);
        }
        //角色分类树
        private void lbEntList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.lbEntList.SelectedItem == null)
            {
                return;
            }
            string entCode = DbValueConvert.ToString((this.lbEntList.SelectedItem as DataRowView)["ENT_CODE"], "");

            _roleTable = GlobalService.GetRoleTable(entCode, "");
            // The role handler is detached while the role tree is rebuilt and its first node
            // selected, so QueryShowCategoryTree(false) does not run ahead of the full reload at
            // the end. It is reattached only when roles exist, and the -= before += keeps a single
            // subscription.
            tvRoleTree.SelectedItemChanged -= new RoutedPropertyChangedEventHandler<object>(tvRoleTree_SelectedItemChanged);
            DbUtils.ShowRoleTree(tvRoleTree, _roleTable, 0, false);
            if (tvRoleTree.Items.Count > 0)
            {
                (tvRoleTree.Items[0] as TelleraTreeViewItem).IsExpanded = true;
                this.tvRoleTree.SetSelectedItem((TelleraTreeViewItem)tvRoleTree.Items[0]);
                this.tvRoleTree.SelectedItemChanged += new RoutedPropertyChangedEventHandler<object>(tvRoleTree_SelectedItemChanged);
                this.btnSave.IsEnabled = true;
                this.btnCancel.IsEnabled = true;
                this.btnSelAll.IsEnabled = true;
                this.btnUnSel.IsEnabled = true;
                this.tvCategoryTree.IsEnabled = true;
            }
            else
            {
                // With no roles, editing controls are disabled until an enterprise that has roles
                // is chosen.
                this.btnSave.IsEnabled = false;
                this.btnCancel.IsEnabled = false;
                this.btnSelAll.IsEnabled = false;
                this.btnUnSel.IsEnabled = false;
                this.tvCategoryTree.IsEnabled = false;
                this.ShowWarning("当前单位下未配置角色！", "", MessageBoxButton.OK);
            }
            //切换单位,重新生成分类权限树
            QueryShowCategoryTree(true);
        }
        //角色权限分类树
        private void tvRoleTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            QueryShowCategoryTree(false);
        }
        //重新生成分类权限树
        private void QueryShowCategoryTree(bool isAll)
        {
            TelleraTreeViewItem curItemType = this.tvCategoryList.SelectedItem;
            DataRowView curItemEnt = this.lbEntList.SelectedItem as DataRowView;
            // A level-0 node is a business system, so the last loaded type id is kept instead.
            int typeId = curItemType.Level == 0 ? _typeId : DbValueConvert.ToInt32(curItemType.TreeId, 0);
            // Remembered for later calls and for TYPE_ID on new right rows. A TreeId of "12" gives
            // 12; a non-numeric id gives 0.
            _typeId = typeId;
            string entCode = DbValueConvert.ToString(curItemEnt["ENT_CODE"], "");

            if (isAll)
            {
                _categoryTable = GlobalService.GetCategoryTable(typeId, entCode);
                // New columns default to false, so categories with no right row start unchecked.
                _categoryTable.Columns.Add("BUSI_RIGHT", typeof(bool)).DefaultValue = false;
                _categoryTable.Columns.Add("QUERY_RIGHT", typeof(bool)).DefaultValue = false;
                this.tvCategoryTree.Model = _treeModel = new CategoryRightCodeTreeModel(_categoryTable, "0");
                // Keeps the model's current entity selected, or else falls back to the first row.
                if (_treeModel.CurrentEntity != null)
                {
                    this.tvCategoryTree.SelectedDataItem = _treeModel.CurrentEntity;
                }
                else if (_treeModel.DataTable.Rows.Count > 0)
                {
                    this.tvCategoryTree.SelectedIndex = 0;
                }
            }

            if (tvRoleTree.SelectedItem != null)
            {
                // Right rows are filtered by the selected role, the type and the enterprise, so
                // each role/type/enterprise has its own set.
                WhereNode wNode = QueryNodeExtend.From(Select(AllProperty("SYS_ROLECATEGORYRIGHT")), "SYS_ROLECATEGORYRIGHT").Where(Property("ROLE_ID") == Constant(this.tvRoleTree.SelectedItem.TreeId)
                    & (Property("TYPE_ID") == Constant(typeId)) & (Property("ENT_CODE") == Constant(entCode)));
                _roleRightTable = QueryService.ExecuteSelect(wNode);
                // The table name and INTERNAL_ID key are set here because SaveToRemoteDb later
                // writes this table back.
                _roleRightTable.TableName = "SYS_ROLECATEGORYRIGHT";
                _roleRightTable.SetPrimaryKey(new string[] { "INTERNAL_ID" });
                ShowCategoryNodeRight(_treeModel.Root.Children);
            }
        }
        /// <summary>
        /// Walks the tree depth-first. A category with exactly one matching right row takes its
        /// flags; zero or several matches set both flags false.
        /// </summary>
        private void ShowCategoryNodeRight(TelleraObservableCollection<IDynamicEntity> items)
        {
            foreach (CategoryRightCodeData item in items)
            {
                DataRow[] rows = _roleRightTable.Select(string.Format("CATEGORY_ID={0}", item.CATEGORY_ID));
                if (rows.Length == 1)
                {
                    item.BUSI_RIGHT = DbValueConvert.ToBoolean(rows[0]["BUSI_RIGHT"], false);
                    item.QUERY_RIGHT = DbValueConvert.ToBoolean(rows[0]["QUERY_RIGHT"], false);
                }
                else
                {
                    item.BUSI_RIGHT = false;
                    item.QUERY_RIGHT = false;
                }
                if (item.Children.Count > 0)
                {
                    ShowCategoryNodeRight(item.Children);
                }
            }
        }
        //保存
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // Nothing to save until a role's right rows have been loaded.
            if (_roleRightTable == null)
            {
                return;
            }
            // Entity flags are copied into the table on the calling thread first; only the remote
            // save runs inside the wait prompt.
            SetCategoryNodeRight(_treeModel.Root.Children);
            ShowWaitPrompt("", (Action)delegate
            {
                _roleRightTable.SaveToRemoteDb(1);
            }, null);
        }
        /// <summary>
        /// Updates the single matching row per category; any other count of matches adds a new row,
        /// one sequence id per added row.
        /// </summary>
        private void SetCategoryNodeRight(TelleraObservableCollection<IDynamicEntity> items)
        {
            foreach (IDynamicEntity item in items)
            {
                DataRow[] rows = _roleRightTable.Select(string.Format("CATEGORY_ID={0}", item["CATEGORY_ID"]));
                if (rows.Length == 1)
                {
                    rows[0]["BUSI_RIGHT"] = item["BUSI_RIGHT"];
                    rows[0]["QUERY_RIGHT"] = item["QUERY_RIGHT"];
                }
                else
                {
                    // New rows take the enterprise and role selected at save time and the type the
                    // tree was last loaded for.
                    string entCode = DbValueConvert.ToString((this.lbEntList.SelectedItem as DataRowView)["ENT_CODE"], "");
                    DataRow row = _roleRightTable.NewRow();
                    row["INTERNAL_ID"] = GlobalService.GetSequenceMaxId(1)[1];
                    row["ROLE_ID"] = this.tvRoleTree.SelectedItem.TreeId;
                    // TYPE_ID comes from the type the category tree was last loaded for.
                    row["TYPE_ID"] = _typeId;
                    row["ENT_CODE"] = entCode;
                    row["CATEGORY_ID"] = item["CATEGORY_ID"];
                    row["BUSI_RIGHT"] = item["BUSI_RIGHT"];
                    row["QUERY_RIGHT"] = item["QUERY_RIGHT"];
                    _roleRightTable.Rows.Add(row);
                }
                if (item.Children.Count > 0)
                {
                    SetCategoryNodeRight(item.Children);
                }
            }
        }
        //恢复
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            if (_roleRightTable == null)
            {
                return;
            }
            // Reapplies the loaded (or last saved) rows to the tree, discarding unsaved checkbox
            // edits.
            ShowCategoryNodeRight(_treeModel.Root.Children);
        }
        //全选
        private void btnSelAll_Click(object sender, RoutedEventArgs e)
        {
            SelectCategoryNodeRight(_treeModel.Root.Children, true);
        }
        /// <summary>
        /// With isAll true every flag becomes true; with false each flag is inverted, e.g. BUSI
        /// true and QUERY false become false and true.
        /// </summary>
        private void SelectCategoryNodeRight(TelleraObservableCollection<IDynamicEntity> items, bool isAll)
        {
            foreach (CategoryRightCodeData item in items)
            {
                item.BUSI_RIGHT = isAll || !item.BUSI_RIGHT;
                item.QUERY_RIGHT = isAll || !item.QUERY_RIGHT;
                if (item.Children.Count > 0)
                {
                    SelectCategoryNodeRight(item.Children, isAll);
                }
            }
        }
        //反选
        private void btnUnSel_Click(object sender, RoutedEventArgs e)
        {
            SelectCategoryNodeRight(_treeModel.Root.Children, false);
        }

        /// <summary>
        /// Tree entity whose two right properties read and write the added row columns; a null or
        /// DBNull value reads as false.
        /// </summary>
        internal class CategoryRightCodeData : CategoryCodeData
        {
            public CategoryRightCodeData()
                : base()
            { }

            public CategoryRightCodeData(DataRow row)
                : base(row)
            { }

            public bool BUSI_RIGHT
            {
                get
                {
                    return DbValueConvert.ToBoolean(this["BUSI_RIGHT"], false);
                }
                set
                {
                    this["BUSI_RIGHT"] = value;
                }
            }
            public bool QUERY_RIGHT
            {
                get
                {
                    return DbValueConvert.ToBoolean(this["QUERY_RIGHT"], false);
                }
                set
                {
                    this["QUERY_RIGHT"] = value;
                }
            }
        }

        /// <summary>
        /// Tree model over the category table, keyed by CATEGORY_ID and using CATEGORY_CODE and
        /// CATEGORY_NAME, with currId as the root id.
        /// </summary>
        internal class CategoryRightCodeTreeModel : TreeListModel<CategoryRightCodeData>
        {
            public CategoryRightCodeTreeModel(TelleraDataTable categoryTable, string currId)
                : base(categoryTable, "333333", "CATEGORY_ID", "CATEGORY_CODE", "CATEGORY_NAME", currId)
            { }
        }
    }
}
