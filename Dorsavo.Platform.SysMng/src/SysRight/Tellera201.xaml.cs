/*
 * This WPF page manages a tree of departments for each enterprise. PageLoaded checks the user,
 * sets up the city name converter and fills the enterprise list. Selecting an enterprise runs
 * LoadData, which builds an OrganCodeTreeModel from that enterprise's department table. The add,
 * edit, delete, move, reparent and find handlers then work on that shared model and on tgvOrgans,
 * and several of them return early while _treeModel is still null. Department codes are treated as
 * hierarchical prefixes: a descendant's ORGAN_CODE begins with its ancestor's code, and both the
 * counting and the reordering logic depend on this.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Dorsavo.Business;
using Dorsavo.Common;
using Dorsavo.AppService;
using Dorsavo.Collections;
using Dorsavo.Controls;
using Dorsavo.Converter;
using Dorsavo.DataEntity;
using Dorsavo.DataSource;
using Dorsavo.Query;
using Dorsavo.Utils;
using Dorsavo.Windows;
using Xceed.Wpf.Toolkit;
using WPF = System.Windows;

namespace Dorsavo.Platform.SysRight
{
    /// <summary>
    /// 部门管理.
    /// </summary>
    public partial class Tellera201 : PageBase
    {
        /// <summary>
        /// Null until the first LoadData; replaced by each LoadData and by each successful move.
        /// Its DataTable is the working copy that every handler reads and edits.
        /// </summary>
        OrganCodeTreeModel _treeModel; //部门表树.
        /// <summary>
        /// Read once in PageLoaded; it both collapses the city column and is passed to every edit
        /// dialog.
        /// </summary>
        bool _isHideCity; //是否隐藏城市.

        /// <summary>
        /// 构造器.
        /// </summary>
        public Tellera201()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 页面加载后执行的方法.
        /// </summary>
        /// <param name="e"></param>
        protected override void PageLoaded(RoutedEventArgs e)
        {
            // A non-admin user with no department stops here before the enterprise list is filled,
            // so no selection event fires and _treeModel stays null.
            if (!LoginUserInfo.Current.IsAdmin && LoginUserInfo.Current.OrganId == 0)
            {
                ShowRightPrompt("您当前所属部门为空, 不能显示!");
                return;
            }

            //是否隐藏城市.
            _isHideCity = base.TelleraContext["IsHideCity"].ToBoolean(false);
            // The column is shrunk to zero width rather than removed, so the grid layout is
            // unchanged.
            if (_isHideCity)
                colCity.Width = 0;

            //取得城市数据表.
            var cityData = GlobalService.GetCityTable(LoginUserInfo.Current.EntCode, "");
            // The converter is a XAML resource that maps CITY_ID values to CITY_NAME using the
            // city table. It must be configured before the tree is bound so the city column can
            // render names.
            var cvt = LayoutRoot.Resources["IdToNameConverter"] as IdToNameConverter;
            cvt.IdField = "CITY_ID";
            cvt.NameField = "CITY_NAME";
            cvt.DataTable = cityData;

            //读取可访问的企业列表.
            var from = OQL.Select("ENT_CODE", "ENT_NAME").From("SYS_ENTERPRISEINFO");
            QueryNode mql;
            // Admins see every enterprise; everyone else sees only their own EntCode. Both cases
            // are sorted by CREATETIME ascending.
            if (LoginUserInfo.Current.IsAdmin)
                mql = from.OrderBy(OQL.OrderBy("CREATETIME", QuerySortType.Asc));
            else
            {
                mql = from.Where(OQL.Property("ENT_CODE") == OQL.Constant(LoginUserInfo.Current.EntCode))
                    .OrderBy(OQL.OrderBy("CREATETIME", QuerySortType.Asc));
            }
            var entData = QueryService.ExecuteSelect(mql);
            lvEntList.ItemsSource = entData.DefaultView;
            // When there is exactly one enterprise, the list and its grid column are hidden so the
            // tree takes the full width.
            if (entData.Rows.Count == 1)
            {
                lvEntList.Visibility = Visibility.Collapsed;
                grdEntList.ColumnDefinitions[0].Width = new GridLength(0);
            }
            // Setting the index raises lvEntList_SelectionChanged, which performs the first
            // LoadData(0).
            lvEntList.SelectedIndex = 0;
        }

        /// <summary>
        /// 装载数据.
        /// </summary>
        /// <param name="currOrganId">当前部门ID.</param>
        private void LoadData(long currOrganId)
        {
            // LoadData reads the enterprise code from the current list selection, so it relies on
            // an enterprise being selected.
            var entInfo = lvEntList.SelectedItem as DataRowView;
            // Admins and users with HasAuthorize pass an empty user id; all other users pass their
            // own id to GetOrganTable.
            string userId = LoginUserInfo.Current.IsAdmin || LoginUserInfo.Current.HasAuthorize ? "" : LoginUserInfo.Current.UserId; //只限制在一般用户时出现.

            //取得数据表.
            var dataTable = GlobalService.GetOrganTable((string)entInfo["ENT_CODE"], userId);
            // The same table object lives on after this point: MoveRecord saves it and rebuilds
            // the tree from it without reloading.
            dataTable.TableName = "SYS_ORGAN";
            dataTable.SetPrimaryKey("ORGAN_ID");
            // currOrganId lets the model locate CurrentEntity. It is 0 after an enterprise change
            // and the moved department's id after a reparent.
            tgvOrgans.Model = _treeModel = new OrganCodeTreeModel(dataTable, currOrganId);
            //选择当前显示数据.
            if (_treeModel.CurrentEntity != null)
                tgvOrgans.SelectedDataItem = _treeModel.CurrentEntity;
            else if (_treeModel.DataTable.Rows.Count > 0)
                tgvOrgans.SelectedIndex = 0;
            ShowTotalCount();
        }

        /// <summary>
        /// 当值改变时.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void lvEntList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            LoadData(0);
        }

        /// <summary>
        /// 当值改变时.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tgvOrgans_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ShowTotalCount();
        }

        /// <summary>
        /// 显示记录数.
        /// </summary>
        private void ShowTotalCount()
        {
            // Before any tree is loaded the labels are left as they are.
            if (_treeModel == null)
                return;
            lblTotalCount.Text = _treeModel.DataTable.Rows.Count.ToString();
            if (tgvOrgans.SelectedDataItem == null)
                lblSubTotalCount.Text = "0";
            else
            {
                var data = tgvOrgans.SelectedDataItem as OrganCodeData;
                string code = data.ORGAN_CODE;
                // Counts all descendants by code prefix, not just direct children. For example,
                // with the selected code "01", rows "0101" and "010203" match, while "01" itself
                // (not longer) and "02" do not. Every row is scanned on each selection change.
                var count = _treeModel.DataTable.AsEnumerable().Where(r => ((string)r["ORGAN_CODE"]).Length > code.Length && ((string)r["ORGAN_CODE"]).Substring(0, code.Length) == code).Count();
                lblSubTotalCount.Text = count.ToString();
            }
            // The "no information" panel shows only when the enterprise has no departments at all.
            pnlNoInfo.Visibility = _treeModel.DataTable.Rows.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// 调用增加菜单.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnAdd_Click(object sender, EventArgs e)
        {
            // Both menu items route to miAdd_Brother_Click and are told apart by their Tag.
            cmAddMenu.IsOpen = true;
        }

        /// <summary>
        /// 响应菜单.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void miAdd_Brother_Click(object sender, RoutedEventArgs e)
        {
            if (_treeModel == null) return;

            try
            {
                // A Tag of 0 adds a sibling of the selected department; any other value adds a
                // child under it.
                int tag = (sender as WPF.FrameworkElement).Tag.ToInt32(0);
                // "0" stands for "no parent", meaning the new department will be top level.
                var enFatherCode = "0";
                OrganCodeData fatherData = null;
                if (tag == 0)
                {
                    if (tgvOrgans.SelectedDataItem != null)
                    {
                        var selData = tgvOrgans.SelectedNode.DataItem as OrganCodeData;
                        fatherData = selData.ParentEntity as OrganCodeData;
                        if (fatherData != null)
                            enFatherCode = fatherData.ORGAN_CODE;
                        //无父亲节点与当前不是超级管理员时.
                        if ((string.IsNullOrEmpty(enFatherCode) || enFatherCode == "0") && !LoginUserInfo.Current.IsAdmin)
                        {
                            enFatherCode = selData.ORGAN_CODE;
                            fatherData = selData;
                        }
                    }
                }
                else
                {
                    if (tgvOrgans.SelectedDataItem != null)
                    {
                        fatherData = tgvOrgans.SelectedNode.DataItem as OrganCodeData;
                        enFatherCode = fatherData.ORGAN_CODE;
                    }
                }

                // NewRow creates a row with the table's schema but does not put it in the table's
                // Rows collection.
                var dataRow = _treeModel.DataTable.NewRow();
                dataRow["ENT_CODE"] = (lvEntList.SelectedItem as DataRowView)["ENT_CODE"];
                // The next free child code under enFatherCode is derived from the existing codes
                // in the table. It uses code rule 2, the same rule OrganCodeTreeModel uses to
                // build the tree, so the two must stay in step.
                dataRow["ORGAN_CODE"] = DbUtils.GetTableChildCode(DbUtils.CodeRules[2].CodeRule, DbUtils.CodeRules[2].CodeSeed, DbUtils.CodeRules[2].CodeInc, _treeModel.DataTable, "ORGAN_CODE", enFatherCode, true);

                //获取新的单元ID.
                var result = GlobalService.GetSequenceMaxId(1);
                // Element 0 of the result is a success flag. On success, element 1 is the new id;
                // on failure, it is the error message, which is thrown and caught below.
                if (!(bool)result[0])
                    throw new TelleraException((string)result[1]);
                dataRow["ORGAN_ID"] = result[1].ToInt64(0);
                dataRow["ORGAN_TYPE"] = 1;
                var newData = new OrganCodeData(dataRow);

                //弹出增加对话框.
                if (Tellera201_Edit.ShowForm(null, _isHideCity, 1, newData))
                {
                    //将新节点添加到父节点.
                    if (fatherData != null)
                        fatherData.Children.Add(newData);
                    else
                        _treeModel.Root.Children.Add(newData);
                    tgvOrgans.SelectedDataItem = newData;

                    // Marks all pending row changes as accepted, so a later RejectChanges or
                    // SaveToRemoteDb does not treat this addition as pending.
                    _treeModel.DataTable.AcceptChanges();
                    ShowTotalCount(); //显示记录数.
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a failed id request or a dialog error, rolls back every
                // uncommitted change in the table before the message is shown.
                _treeModel.DataTable.RejectChanges();
                this.ShowWarning(ex.Message);
            }
        }

        /// <summary>
        /// 修改数据.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnEdit_Click(object sender, EventArgs e)
        {
            var data = tgvOrgans.SelectedDataItem as OrganCodeData;
            if (data == null)
                return;

            //如果是当前部门, 则不能修改, 因为用户一旦改变部门, 将不能使用.
            if (!LoginUserInfo.Current.IsAdmin && LoginUserInfo.Current.OrganId == data.ORGAN_ID)
            {
                this.ShowWarning("只能由上级管理员修改您所属部门信息！");
                return;
            }

            //弹出修改对话框.
            Tellera201_Edit.ShowForm(null, _isHideCity, 2, data);
        }

        /// <summary>
        /// 删除数据.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnDelete_Click(object sender, EventArgs e)
        {
            var dataItem = tgvOrgans.SelectedDataItem as OrganCodeData;
            if (dataItem == null)
                return;

            //如果是当前部门, 则不能删除, 因为用户一旦删除部门, 将不能使用.
            if (!LoginUserInfo.Current.IsAdmin && LoginUserInfo.Current.OrganId == dataItem.ORGAN_ID)
            {
                this.ShowWarning("您不能删除您所属部门！");
                return;
            }

            //是否有下级部门.
            if (tgvOrgans.SelectedDataItem.Children.Count > 0)
            {
                WpfCtrlUtils.ShowWarning(null, "当前部门包含下级部门！", "部门管理", MessageBoxButton.OK);
                return;
            }

            //提示是否删除.
            if (WpfCtrlUtils.ShowWarning(null, "确定要删除当前部门吗？", "部门管理", MessageBoxButton.YesNo) == MessageBoxResult.No)
                return;

            //保存删除父、同级部门ID与企业号.
            var parent = tgvOrgans.SelectedDataItem.ParentEntity as OrganCodeData;
            long organId = dataItem.ORGAN_ID;
            string entCode = dataItem.ENT_CODE;
            
            // The first callback deletes the department by table, key field, id and enterprise
            // through DataDictHelper. The second callback removes it from the local table and
            // tree.
            this.ShowWaitPromptAsync("", e1 =>
            {
                DataDictHelper.AssociateDelete("SYS_ORGAN", "ORGAN_ID", organId.ToString(), entCode);
            }, e1 =>
            {
                //删除数据行.
                dataItem.DataRow.Delete();
                // Delete marks the row as deleted, and AcceptChanges then drops it from the table,
                // so the total count shown afterwards is one lower.
                _treeModel.DataTable.AcceptChanges();
                // The selection moves to the parent before the node is removed, so it never points
                // at a node that no longer exists. A top-level department is removed from the root.
                tgvOrgans.SelectedDataItem = parent;
                if (parent != null)
                    parent.Children.Remove(dataItem);
                else
                    _treeModel.Root.Children.Remove(dataItem);

                ShowTotalCount(); //显示记录数.
            });
        }

        /// <summary>
        /// 向上移动数据行.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnMoveUp_Click(object sender, EventArgs e)
        {
            MoveRecord(true);
        }

        /// <summary>
        /// 向下移动数据行.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnMoveDown_Click(object sender, EventArgs e)
        {
            MoveRecord(false);
        }

        /// <summary>
        /// 移动数据行.
        /// </summary>
        /// <param name="isUp">是否向上移动数据行.</param>
        private void MoveRecord(bool isUp)
        {
            if (tgvOrgans.SelectedNode == null)
                return;
            var currNode = tgvOrgans.SelectedNode;
            // The first child cannot move up and the last child cannot move down; both cases
            // return without prompting.
            if (isUp && currNode.Index == 0)
                return;
            if (!isUp && currNode.Index == currNode.Parent.Nodes.Count - 1)
                return;
            
            OrganCodeData currData = currNode.DataItem as OrganCodeData;
            string currCode = currData.ORGAN_CODE;
            OrganCodeData otherData;
            if (isUp)
                otherData = currNode.PreviousNode.DataItem as OrganCodeData;
            else
                otherData = currNode.NextNode.DataItem as OrganCodeData;
            string otherCode = otherData.ORGAN_CODE;

            this.ShowWaitPrompt("", () =>
            {
                //保存当前选择的部门ID.
                long organId = currData.ORGAN_ID;

                // The two siblings swap codes, which swaps their order once the tree is rebuilt.
                // For example, moving "0102" up past "0101" gives the current node "0101" and the
                // other node "0102".
                currData.ORGAN_CODE = otherCode;
                otherData.ORGAN_CODE = currCode;

                // The descendants of both nodes are then re-prefixed. Continuing the example,
                // "010201" under the moved node becomes "0101" + "01" = "010101".
                SetAllNodeCode(currData);
                SetAllNodeCode(otherData);

                //保存更新.
                _treeModel.DataTable.SaveToRemoteDb();
                //重新建立树.
                tgvOrgans.Model = _treeModel = new OrganCodeTreeModel(_treeModel.DataTable, organId);
                tgvOrgans.SelectedDataItem = _treeModel.CurrentEntity;
            }, ex =>
            {
                // If the swap, re-prefixing or save fails, the table's code changes are rolled
                // back before the warning is shown.
                _treeModel.DataTable.RejectChanges();
                WpfCtrlUtils.ShowWarning(null, ex.Message);
            });
        }

        /// <summary>
        /// Walks the subtree depth-first. Each child keeps its own suffix after the first
        /// parentCode.Length characters and takes the parent's current code as its prefix. This
        /// assumes the old and new parent codes have the same length, as they do for swapped
        /// siblings.
        /// </summary>
        private void SetAllNodeCode(OrganCodeData parentData)
        {
            string parentCode = parentData.ORGAN_CODE;
            foreach(OrganCodeData childData in parentData.Children)
            {
                childData.ORGAN_CODE = parentCode + childData.ORGAN_CODE.Substring(parentCode.Length);
                if (childData.Children.Count > 0)
                    SetAllNodeCode(childData);
            }
        }

        /// <summary>
        /// 调整部门.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnChangeParent_Click(object sender, RoutedEventArgs e)
        {
            if (tgvOrgans.SelectedDataItem == null) return;

            //保存原来部门ID.
            var organId = (tgvOrgans.SelectedDataItem as OrganCodeData).ORGAN_ID;
            // The dialog receives the department id and the working table. On confirmation, the
            // whole tree is reloaded from the server rather than patched locally.
            var fm = new Tellera201_SetParent(organId, _treeModel.DataTable);
            if (fm.ShowDialog() == true)
            {
                //调出等待对话框.
                this.ShowWaitPrompt("", () =>
                {
                    //重新获取数据.
                    LoadData(organId);
                });
            }
        }

        /// <summary>
        /// 响应回车键查找.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void edtFindName_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                e.Handled = true; //防止蜂鸣.
                // Enter with blank text is swallowed silently, while the Find button shows a
                // warning in the same case.
                if (!string.IsNullOrWhiteSpace(edtFindName.Text))
                    btnFind_Click(sender, e);
            }
        }

        /// <summary>
        /// 调出查找对话框.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnFind_Click(object sender, EventArgs e)
        {
            if (_treeModel == null) return;

            //检查名称是否为空.
            if (string.IsNullOrWhiteSpace(edtFindName.Text))
            {
                this.ShowWarning("请输入名称查找！");
                edtFindName.Focus();
                return;
            }

            //调出等待对话框.
            this.ShowWaitPrompt("", () =>
            {
                //查询满足条件的部门.
                var result = FindItemByFind(_treeModel.Root.Children, edtFindName.Text);
                if (result == null)
                {
                    this.ShowWarning(string.Format("部门“{0}”不存在！", edtFindName.Text));
                    edtFindName.Focus();
                    return;
                }
                tgvOrgans.SelectedDataItem = result;
            });
        }

        /// <summary>
        /// 递归查询部门记录.
        /// </summary>
        /// <param name="items">下级部门集合.</param>
        /// <param name="name">查找的名称.</param>
        /// <returns></returns>
        private OrganCodeData FindItemByFind(TelleraObservableCollection<IDynamicEntity> items, string name)
        {
            // Pre-order, depth-first search: a node is tested before its descendants, and the
            // first name that contains the text wins. Each item must be an OrganCodeData, or the
            // foreach cast throws.
            foreach (OrganCodeData childData in items)
            {
                if (childData.ORGAN_NAME.Contains(name))
                    return childData;
                if (childData.Children.Count > 0)
                {
                    var result = FindItemByFind(childData.Children, name);
                    if (result != null)
                        return result;
                }
            }
            return null;
        }
    }


    /// <summary>
    /// 部门数据行.
    /// </summary>
    class OrganCodeData : DynamicData
    {
        /// <summary>
        /// Ctor.
        /// </summary>
        public OrganCodeData()
        { }

        /// <summary>
        /// Ctor.
        /// </summary>
        /// <param name="row">Row.</param>
        public OrganCodeData(System.Data.DataRow row)
            : base(row)
        { }

        /// <summary>
        /// 部门ID.
        /// </summary>
        public long ORGAN_ID
        {
            // Each property reads and writes one column of the wrapped row by name through the
            // entity indexer. For rows taken from the tree, the handlers' edits therefore reach
            // the model's DataTable, which is what SaveToRemoteDb and RejectChanges act on.
            get { return this["ORGAN_ID"].ToInt64(0); }
            set { this["ORGAN_ID"] = value; }
        }

        /// <summary>
        /// 企业号.
        /// </summary>
        public string ENT_CODE
        {
            get { return this["ENT_CODE"].ToString(""); }
            set { this["ENT_CODE"] = value; }
        }

        /// <summary>
        /// 部门代码.
        /// </summary>
        public string ORGAN_CODE
        {
            get { return this["ORGAN_CODE"].ToString(""); }
            set { this["ORGAN_CODE"] = value; }
        }

        /// <summary>
        /// 部门名称.
        /// </summary>
        public string ORGAN_NAME
        {
            get { return this["ORGAN_NAME"].ToString(""); }
            set { this["ORGAN_NAME"] = value; }
        }

        /// <summary>
        /// 部门类型.
        /// </summary>
        public int ORGAN_TYPE
        {
            get { return this["ORGAN_TYPE"].ToInt32(0); }
            set { this["ORGAN_TYPE"] = value; }
        }

        /// <summary>
        /// 负责人.
        /// </summary>
        public string ORGAN_MAN
        {
            get { return this["ORGAN_MAN"].ToString(""); }
            set { this["ORGAN_MAN"] = value; }
        }

        /// <summary>
        /// 办公电话.
        /// </summary>
        public string ORGAN_PHONE
        {
            get { return this["ORGAN_PHONE"].ToString(""); }
            set { this["ORGAN_PHONE"] = value; }
        }

        /// <summary>
        /// 办公地址.
        /// </summary>
        public string ORGAN_ADDR
        {
            get { return this["ORGAN_ADDR"].ToString(""); }
            set { this["ORGAN_ADDR"] = value; }
        }

        /// <summary>
        /// 城市ID.
        /// </summary>
        public long CITY_ID
        {
            get { return this["CITY_ID"].ToInt64(0); }
            set { this["CITY_ID"] = value; }
        }

        /// <summary>
        /// 备注.
        /// </summary>
        public string ORGAN_DESC
        {
            get { return this["ORGAN_DESC"].ToString(""); }
            set { this["ORGAN_DESC"] = value; }
        }
    }


    /// <summary>
    /// 部门树.
    /// </summary>
    class OrganCodeTreeModel : TreeListModel<OrganCodeData>
    {
        /// <summary>
        /// Ctor.
        /// </summary>
        /// <param name="organTable">部门表.</param>
        /// <param name="currOrganId">当前部门ID.</param>
        public OrganCodeTreeModel(DataEntity.TelleraDataTable organTable, long currOrganId)
            : base(organTable, DbUtils.CodeRules[2].CodeRule
            , DbUtils.CodeRules[2].IdField, DbUtils.CodeRules[2].CodeField, DbUtils.CodeRules[2].TextField, currOrganId.ToString())
        {
        }
    }

}
