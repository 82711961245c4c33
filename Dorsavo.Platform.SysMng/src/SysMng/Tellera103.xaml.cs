/*
 * Maintains the current enterprise's tree of administrative regions, stored as SYS_CITYCODE rows
 * keyed by CITY_ID and nested by CITY_CODE prefix. LoadData queries the enterprise's rows and
 * wraps them in a CityCodeTreeModel bound to tgvDatas. The page's actions work on _treeModel and
 * its DataTable, then either rebuild the model or patch its Children collections. Those actions
 * are adding picked reference regions, adding, editing, deleting, reordering, reparenting and
 * finding. Saves that fail are rolled back with RejectChanges, and ShowTotalCount is called after
 * changes so the total and descendant counts follow the data.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Xceed.Wpf.Toolkit;
using Dorsavo;
using Dorsavo.Windows;
using Dorsavo.Controls;
using Dorsavo.DataSource;
using Dorsavo.DataEntity;
using Dorsavo.Common;
using Dorsavo.Query;
using Dorsavo.Utils;
using Dorsavo.AppService;
using Dorsavo.Business;
using Dorsavo.Collections;
using Dorsavo.Structure;

namespace Dorsavo.Platform.SysMng
{
    /// <summary>概述: Tellera103
    /// </summary>
    public partial class Tellera103 : PageBase
    {
        #region 变量定义
        /// <summary>
        /// Reference table of all regions from SYS_CITYCODE_FULL, keyed by CITY_CODE; it stays null
        /// until the first pick-to-add and is then reused for later picks without querying again.
        /// </summary>
        private TelleraDataTable _cityTableFull;
        /// <summary>
        /// The enterprise's region rows loaded by LoadData, keyed by CITY_ID, and the table handed
        /// to the tree model by LoadData and ShowSelecter.
        /// </summary>
        private TelleraDataTable _cityTable;

        /// <summary>
        /// Current tree model; each place that rebuilds it also assigns tgvDatas.Model in the same
        /// statement, so the view and this field refer to the same model.
        /// </summary>
        private CityCodeTreeModel _treeModel;
        #endregion

        #region 客户端代码
        public Tellera103()
        {
            // Required to initialize variables
            InitializeComponent();
        }

        /// <summary>加载数据区域区域</summary>
        private void LoadData(long currCityId)
        {
            //加载本企业的数据，数据太少了只能这样处理，否则数据库提供端确定区域有几级
            SelectBuilder sb = new SelectBuilder();
            // Ordering by CITY_CODE puts a parent's code ahead of the longer codes that extend it.
            sb.SelectFrom("SYS_CITYCODE");
            sb.SetWhere("ENT_CODE", OP.EQ, LoginUserInfo.Current.EntCode);
            sb.AddOrderBy("CITY_CODE");
            _cityTable = QueryService.ExecuteSelect(sb);
            _cityTable.TableName = "SYS_CITYCODE";
            // Keyed by CITY_ID here, while the full reference table is keyed by CITY_CODE.
            _cityTable.SetPrimaryKey("CITY_ID");

            //绑定
            this.tgvDatas.Model = _treeModel = new CityCodeTreeModel(_cityTable, currCityId.ToString());
            // When no entity matches currCityId, the first row is selected if there is one; with
            // no rows nothing is selected and the sub-count shows 0.
            if (_treeModel.CurrentEntity != null)
            {
                this.tgvDatas.SelectedDataItem = _treeModel.CurrentEntity;
            }
            else if (_treeModel.DataTable.Rows.Count >0)
            {
                this.tgvDatas.SelectedIndex = 0;
            }
            ShowTotalCount();
        }

        protected override void PageLoaded(RoutedEventArgs e)
        {
            LoadData(0);
        }
        #endregion

        #region 控件事件代码
        private void tgvDatas_SelectionChanged(object sender, EventArgs e)
        {
            ShowTotalCount();
        }
        /// <summary>显示统计信息</summary>
        private void ShowTotalCount()
        {
            // The total counts every loaded row of the table, not only expanded nodes.
            lblTotalCount.Text = _treeModel.DataTable.Rows.Count.ToString();
            if (tgvDatas.SelectedDataItem == null)
            {
                lblSubTotalCount.Text = "0";
                return;
            }
            CityCodeData data = (tgvDatas.SelectedDataItem as CityCodeData);
            string code= data.CITY_CODE;

            // Descendants are found by code prefix over the whole table: with selected code "11",
            // rows "1101" and "110101" count (2), while "11" itself and "12" do not. The length
            // test runs first so Substring never gets a shorter code.
            int count = (from r in _treeModel.DataTable.AsEnumerable()
                         where ((string)r["CITY_CODE"]).Length > code.Length
                            && ((string)r["CITY_CODE"]).Substring(0, code.Length) == code
                         select r).Count();
            lblSubTotalCount.Text = count.ToString();
        }

        /// <summary>选择添加行政区域下级</summary>
        private void btnSelAdd_Click(object sender, EventArgs e)
        {
            if (_treeModel == null) return;
            // The reference table is loaded once inside the wait prompt, and the selector opens
            // from that same callback so it sees the filled table; the return keeps it from
            // opening twice.
            if (_cityTableFull == null)
            {//还未加载
                this.ShowWaitPrompt("数据加载中...", () =>
                {
                    //加载全部行政区域基础数据
                    SelectBuilder sb = new SelectBuilder();
                    sb.SelectFrom("SYS_CITYCODE_FULL");
                    sb.AddOrderBy("CITY_CODE");
                    _cityTableFull = QueryService.ExecuteSelect(sb);
                    _cityTableFull.TableName = "SYS_CITYCODE_FULL";
                    _cityTableFull.SetPrimaryKey("CITY_CODE");

                    this.ShowSelecter();
                });
                return;
            }
            this.ShowSelecter();
        }
        /// <summary>选择行政区域并保存</summary>
        private void ShowSelecter()
        {
            List<System.Data.DataRow> selectedRows;
            // A false result leaves the table untouched; otherwise selectedRows holds rows of
            // _cityTableFull.
            if (!DataTreeSelecter.SelectCitys(null, "从备选行政区域中选择加入", _cityTableFull, null, out selectedRows))
            {
                return;
            }
            this.ShowWaitPrompt("数据保存中...", () =>
            {
                foreach (System.Data.DataRow dr in selectedRows)
                {
                    // Picked rows are copied into the enterprise table, column by column, so they
                    // are saved together in one SaveToRemoteDb call.
                    System.Data.DataRow newRow = _cityTable.NewRow();
                    foreach (System.Data.DataColumn col in dr.Table.Columns)
                    {
                        // Only columns present in both tables are copied; reference-only columns
                        // are dropped, and columns only the enterprise table has stay unset apart
                        // from ENT_CODE.
                        if (_cityTable.Columns.Contains(col.ColumnName))
                            newRow[col.ColumnName] = dr[col];
                    }
                    // Set after the copy so the new rows belong to the logged-in enterprise
                    // whatever the reference row held.
                    newRow["ENT_CODE"] = LoginUserInfo.Current.EntCode;
                    _cityTable.Rows.Add(newRow);//保存入备份表来准备保存
                }
                _cityTable.SaveToRemoteDb();
                // After a successful save the added rows are marked unchanged, so they no longer
                // count as pending additions in the local table.
                _cityTable.AcceptChanges();

                //刷新
                this.tgvDatas.Model = _treeModel = new CityCodeTreeModel(_cityTable, "0");
                if (_treeModel.CurrentEntity != null)
                {
                    this.tgvDatas.SelectedDataItem = _treeModel.CurrentEntity;
                }
            }, ex =>
            {
                // On failure the still-uncommitted added rows are removed again.
                _cityTable.RejectChanges();
                WpfCtrlUtils.ShowWarning(null, ex.Message);
            });
        }

        private void btnAdd_Click(object sender, EventArgs e)
        {
            cmAddMenu.IsOpen = true;
        }
        private void miAdd_Brother_Click(object sender, RoutedEventArgs e)
        {
            if (_treeModel == null) return;
            try
            {
                // Tag 0 adds a sibling under the selected region's parent, any other value adds a
                // child of the selected region. With nothing selected, or a top-level selection in
                // sibling mode, parentCode stays "0" and the item goes under the root.
                int miTag = DbValueConvert.ToInt32((sender as FrameworkElement).Tag);
                string parentCode = "0";
                CityCodeData parentData = null;
                if (miTag == 0)
                {
                    //增加同级，查找父级
                    if (tgvDatas.SelectedDataItem != null)
                    {
                        parentData = (tgvDatas.SelectedNode.DataItem as CityCodeData).ParentEntity as CityCodeData;
                        if (parentData != null)
                            parentCode = parentData.CITY_CODE;
                    }
                }
                else
                {
                    if (tgvDatas.SelectedDataItem != null)
                    {
                        parentData = tgvDatas.SelectedNode.DataItem as CityCodeData;
                        parentCode = parentData.CITY_CODE;
                    }
                }
                //增加一行
                DataRow newRow = _treeModel.DataTable.NewRow();
                // The next statement derives CITY_CODE as the next child code under parentCode,
                // using code rule 1 and the codes already in the table.
                newRow["ENT_CODE"] = LoginUserInfo.Current.EntCode;
                //编码
                newRow["CITY_CODE"] = DbUtils.GetTableChildCode(DbUtils.CodeRules[1].CodeRule, DbUtils.CodeRules[1].CodeSeed, DbUtils.CodeRules[1].CodeInc, _treeModel.DataTable, "CITY_CODE", parentCode, true);

                // The result is [success flag, value]: on success the second item is the new
                // CITY_ID, otherwise it is error text thrown as TelleraException and shown by the
                // catch below.
                List<object> tmpResult = GlobalService.GetSequenceMaxId(1);
                if (!(bool)tmpResult[0])
                {
                    throw new TelleraException((string)tmpResult[1]);
                }
                newRow["CITY_ID"] = DbValueConvert.ToInt64(tmpResult[1], 0);
                CityCodeData newData = new CityCodeData(newRow);

                //在界面编辑，点【保存】资料会保存到数据库。点【取消】编辑的资料会丢弃
                if (SysCityMng_Edit.ShowForm(null, 1, newData))
                {
                    // The item is linked into the tree only after the form confirms, under the
                    // parent chosen above or the root.
                    if (parentData != null)
                    {
                        parentData.Children.Add(newData);
                    }
                    else
                    {
                        _treeModel.Root.Children.Add(newData);
                    }
                    this.tgvDatas.SelectedDataItem = newData;

                    // Marks the saved row unchanged in the local table before the counts are
                    // refreshed.
                    _treeModel.DataTable.AcceptChanges();
                    ShowTotalCount();
                }
            }
            catch (Exception ex)
            {
                this.ShowWarning(ex.Message);
            }
        }

        /// <summary>编辑</summary>
        private void btnEdit_Click(object sender, EventArgs e)
        {
            if (tgvDatas.SelectedNode == null) return;

            CityCodeData data = this.tgvDatas.SelectedDataItem as CityCodeData;

            // Mode 2 edits the selected entity in place; the result is ignored and the tree is not
            // rebuilt.
            SysCityMng_Edit.ShowForm(null, 2, data);
        }

        /// <summary>删除</summary>
        private void btnDelete_Click(object sender, EventArgs e)
        {
            if (tgvDatas.SelectedDataItem == null) return;
            // Only leaf regions are deleted; a region with children is refused with a warning.
            if (tgvDatas.SelectedDataItem.Children.Count > 0)
            {
                WpfCtrlUtils.ShowWarning(null, "当前区域包含子区域项！","区域管理");
                return;
            }
            if (WpfCtrlUtils.ShowWarning(null, "确定要删除当前区域吗？", "区域管理", MessageBoxButton.YesNo) == MessageBoxResult.No)
            {
                return;
            }
            CityCodeData parent = tgvDatas.SelectedDataItem.ParentEntity as CityCodeData;
            CityCodeData current = tgvDatas.SelectedDataItem as CityCodeData;

            // Id and enterprise code are read before the background step, which uses only these
            // copies.
            long cityId = current.CITY_ID;
            string entCode = current.ENT_CODE;

            //异步方式删除数据
            this.ShowWaitPromptAsync("", ee =>
            {
                // The server-side delete runs first, keyed by the CITY_ID text and ENT_CODE; the
                // local row and tree item change only in the callback after it.
                DataDictHelper.AssociateDelete("SYS_CITYCODE", "CITY_ID", cityId.ToString(), entCode);
            }, ee =>
            {
                //删除数据
                current.DataRow.Delete();
                // Delete followed by AcceptChanges drops the row from the local table without
                // leaving a pending deletion.
                _treeModel.DataTable.AcceptChanges();

                //刷新
                tgvDatas.SelectedDataItem = parent;
                parent.Children.Remove(current);
                this.ShowTotalCount();
            });
        }

        /// <summary>上移</summary>
        private void btnMoveUp_Click(object sender, EventArgs e)
        {
            MoveRecord(true);
        }

        /// <summary>下移</summary>
        private void btnMoveDown_Click(object sender, EventArgs e)
        {
            MoveRecord(false);
        }

        /// <summary>
        /// Swaps the selected region with its previous or next sibling by exchanging their
        /// CITY_CODE values, rewrites both subtrees' codes, saves, and rebuilds the tree.
        /// </summary>
        private void MoveRecord(bool isUp)
        {
            if (tgvDatas.SelectedNode == null) return;

            TreeListNode currNode = this.tgvDatas.SelectedNode;
            // Index and Parent.Nodes are positions among siblings: the first cannot move up and
            // the last cannot move down.
            if (isUp && currNode.Index == 0)
                return;
            if (!isUp && currNode.Index == currNode.Parent.Nodes.Count - 1)
                return;

            CityCodeData currData = currNode.DataItem as CityCodeData;
            string currCode = currData.CITY_CODE;

            CityCodeData otherData;
            if (isUp)
                otherData = currNode.PreviousNode.DataItem as CityCodeData;
            else
                otherData = currNode.NextNode.DataItem as CityCodeData;
            string otherCode = otherData.CITY_CODE;

            //异步方式立即保存数据到服务器
            this.ShowWaitPrompt("", () =>
            {
                // Kept so the same region can be reselected in the rebuilt tree.
                long currId = currData.CITY_ID;

                //交换编号
                currData.CITY_CODE = otherCode;
                otherData.CITY_CODE = currCode;

                // Both subtrees are rewritten before the save, so each child's code again starts
                // with its parent's new code.
                SetAllNodeCode(currData);//更新子节点编码
                SetAllNodeCode(otherData);//更新子节点编码

                _treeModel.DataTable.SaveToRemoteDb();
                //重新载入并设置选中，因为不能保证另一行是否有下级节点
                tgvDatas.Model = _treeModel = new CityCodeTreeModel(_treeModel.DataTable, currId.ToString());
                tgvDatas.SelectedDataItem = _treeModel.CurrentEntity;
            }, ex =>
            {
                // A failed save discards every pending change in the table, restoring the swapped
                // codes.
                _treeModel.DataTable.RejectChanges();
                WpfCtrlUtils.ShowWarning(null, ex.Message);
            });
        }
        /// <summary>更新子节点编码</summary>
        private void SetAllNodeCode(CityCodeData parentData)
        {
            string code= parentData.CITY_CODE;
            foreach (CityCodeData subData in parentData.Children)
            {
                subData.CITY_CODE = code + subData.CITY_CODE.Substring(code.Length);
                if (subData.Children.Count > 0)
                {
                    SetAllNodeCode(subData);
                }
            }
        }

        /// <summary>更改父节点</summary>
        private void btnChangeParent_Click(object sender, RoutedEventArgs e)
        {
            if (tgvDatas.SelectedDataItem == null) return;

            long currCityId = (tgvDatas.SelectedDataItem as CityCodeData).CITY_ID;

            // The dialog gets the region id and the loaded table; on a true result the page
            // reloads from the server and reselects the region by its CITY_ID.
            Tellera103_SetParent form = new Tellera103_SetParent(currCityId, _treeModel.DataTable);
            if (form.ShowDialog() == true )
            {
                this.ShowWaitPrompt("数据加载中...", () =>
                {
                    LoadData(currCityId);
                });
            }
        }

        private void edtFindName_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Enter is marked handled; blank text starts no search.
                e.Handled = true;
                if (!string.IsNullOrWhiteSpace(this.edtFindName.Text))
                    btnFind_Click(sender, e);
            }
        }

        /// <summary>查找名称</summary>
        private void btnFind_Click(object sender, EventArgs e)
        {
            if (_treeModel == null) return;

            if (string.IsNullOrWhiteSpace(edtFindName.Text))
            {
                this.ShowWarning("请输入名称或区号查找！");
                this.edtFindName.Focus();
                return;
            }
            //异步开始查找
            this.ShowWaitPrompt("", () =>
            {
                // Only the first match in depth-first order from the root's children is selected.
                CityCodeData findData = FindItemByFind(_treeModel.Root.Children, edtFindName.Text);
                if (findData == null)
                {
                    this.ShowWarning(string.Format("行政区域“{0}”不存在！", edtFindName.Text));
                    this.edtFindName.Focus();
                    return;
                }
                this.tgvDatas.SelectedDataItem = findData;
            });
        }
        private CityCodeData FindItemByFind(TelleraObservableCollection<IDynamicEntity> items, string nameOrPhoneCode)
        {
            // A region matches when its name contains the text (case-sensitive) or its phone code
            // equals it exactly. Each node is tested before its children, so a parent match wins
            // over its descendants.
            foreach (CityCodeData data in items)
            {
                if (data.CITY_NAME.Contains(nameOrPhoneCode)
                 || data.PHONECODE == nameOrPhoneCode)
                {
                    return data;
                }

                if (data.Children.Count > 0)
                {
                    CityCodeData re = FindItemByFind(data.Children, nameOrPhoneCode);
                    if (re != null)
                        return re;
                }
            }
            return null;
        }
        #endregion
    }

    #region 数据类
    /// <summary>区域数据类</summary>
    class CityCodeData : DynamicData
    {
        public CityCodeData() { }
        public CityCodeData(DataRow row) : base(row) { }

        /// <summary>行政区域ID</summary>
        public long CITY_ID
        {
            // Getters fall back to 0 or an empty string through the default argument of
            // DbValueConvert; setters write straight to the named field.
            get { return DbValueConvert.ToInt64(base["CITY_ID"], 0); }
            set { base["CITY_ID"] = value; }
        }
        /// <summary>企业编码</summary>
        public string ENT_CODE
        {
            get { return DbValueConvert.ToString(base["ENT_CODE"], ""); }
            set { base["ENT_CODE"] = value; }
        }
        /// <summary>行政区域编码</summary>
        public string CITY_CODE
        {
            get { return DbValueConvert.ToString(base["CITY_CODE"], ""); }
            set { base["CITY_CODE"] = value; }
        }
        /// <summary>行政区域名称</summary>
        public string CITY_NAME
        {
            get { return DbValueConvert.ToString(base["CITY_NAME"],""); }
            set { base["CITY_NAME"] = value; }
        }
        /// <summary>简拼</summary>
        public string REGIONCODE
        {
            get { return DbValueConvert.ToString(base["REGIONCODE"],""); }
            set { base["REGIONCODE"] = value; }
        }
        /// <summary>区号</summary>
        public string PHONECODE
        {
            get { return DbValueConvert.ToString(base["PHONECODE"],""); }
            set { base["PHONECODE"] = value; }
        }
        /// <summary>邮政编码</summary>
        public string POSTCODE
        {
            get { return DbValueConvert.ToString(base["POSTCODE"],""); }
            set { base["POSTCODE"] = value; }
        }
    }

    /// <summary>区域代码树的模型</summary>
    class CityCodeTreeModel : TreeListModel<CityCodeData>
    {
        /// <summary>
        /// Uses code rule 1, the same rule used to derive new child codes, for the tree's rule and
        /// its id, code and text field names. currCityId names the item exposed as CurrentEntity.
        /// </summary>
        public CityCodeTreeModel(TelleraDataTable cityCodeTable, string currCityId)
            : base(cityCodeTable, DbUtils.CodeRules[1].CodeRule, DbUtils.CodeRules[1].IdField, DbUtils.CodeRules[1].CodeField, DbUtils.CodeRules[1].TextField, currCityId)
        { }
    }
    #endregion
}
