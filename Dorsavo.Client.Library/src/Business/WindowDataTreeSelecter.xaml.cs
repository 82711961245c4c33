/*
 * A dialog that shows coded records as a tree and writes the chosen row or rows into a
 * DataTreeSelecter. On load it queries id, code and name from TableName, ordered by code, unless a
 * CodeTable was supplied. DbUtils.BuildCodeTree then builds the nodes, and each node keeps its
 * DataRow in Tag and has a checkbox in multi-select. Preset ids are expanded to and selected, and
 * only after that is the check-change handler attached. Submit returns the selected node's row, or
 * in multi-select the rows of every checked node at any depth; a find box jumps to a node by code
 * or name.
 */
using System;
using System.Linq;
using System.Data;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using Dorsavo.Controls;
using Dorsavo.Query;
using Dorsavo.DataSource;
using Dorsavo.Utils;
using Dorsavo.Windows;
using Dorsavo.AppService;

namespace Dorsavo.Business
{
    /// <summary>
    /// WindowDataTreeSelecter.xaml 的交互逻辑
    /// </summary>
    public partial class WindowDataTreeSelecter : DialogWindow
    {
        /// <summary>
        /// Created only in multi-select mode; while it is ticked, ticking or unticking a node does
        /// the same to all its descendants.
        /// </summary>
        private TelleraCheckBox _checkBox;
        private DataTreeSelecter _selecter;

        internal WindowDataTreeSelecter(DataTreeSelecter selecter)
        {
            InitializeComponent();
            SelfInit(selecter);
        }

        private void SelfInit(DataTreeSelecter selecter)
        {
            _selecter = selecter;

            this.tvDatas.ItemDoubleClick += tvDatas_NodeMouseDoubleClick;
            if (_selecter.IsMultiSelect)
            {
                _checkBox = new TelleraCheckBox();
                _checkBox.Content = "勾选项时同时勾选子项";
                _checkBox.Margin = new Thickness(0, 10, 40, 0);
                _checkBox.Width = 200;
                _checkBox.VerticalAlignment = VerticalAlignment.Center;
                this.AddBottomControl(_checkBox);
            }
        }

        protected override void PageLoaded(RoutedEventArgs e)
        {
            this.Title = _selecter.FormTitle;

            this.ShowWaitPrompt(
                string.Empty,
                () =>
                {
                    if (_selecter.CodeTable == null)
	                {
                        OrderByNode queryNode = OQL.Select(_selecter.IdField, _selecter.CodeField, _selecter.NameField)
                            .From(_selecter.TableName)
                            .OrderBy(new OrderByItem(_selecter.CodeField, QuerySortType.Asc));
		                // The result is stored on the selecter, so a later load with the same
		                // selecter skips the query.
		                _selecter.CodeTable = QueryService.ExecuteSelect(queryNode);
	                }

                    DbUtils.BuildCodeTree(
                        this.tvDatas, _selecter.CodeTable, _selecter.CodeRule, _selecter.IdField, _selecter.CodeField, _selecter.NameField,
                        "0", false, string.Empty,
                        (treeNode, nodeRow) =>
                        {
                            // Example: name "Steel" with code "0102" gives the header "Steel -
                            // 0102". The row in Tag is what search and submit read, and
                            // OnNodeBuilding runs after these defaults so the selecter can
                            // override them.
                            treeNode.HasCheckBox = _selecter.IsMultiSelect;
                            treeNode.Header = string.Format("{0} - {1}", nodeRow[_selecter.NameField], nodeRow[_selecter.CodeField]);
                            treeNode.Tag = nodeRow;
                            _selecter.OnNodeBuilding(treeNode, nodeRow);
                        },
                        true);
                    _selecter.OnNodeBuilded(this.tvDatas);

                    if (_selecter.IdValues != null)
                    {
                        // Each non-empty id is searched from the root and compared with the node's
                        // TreeId.
                        foreach (string idValue in _selecter.IdValues)
                        {
                            if (!string.IsNullOrEmpty(idValue))
                            {
                                FindAndSelectNodeById(this.tvDatas.Items, idValue);
                            }
                        }
                    }

                    if (_checkBox != null)
                    {
                        // This is attached only after preselection, so ticking the preset nodes
                        // doesn't cascade to parents or children.
                        this.tvDatas.ItemCheckChanged += TvDatas_ItemCheckChanged;
                    }
                });
        }

        private void TvDatas_ItemCheckChanged(TelleraTreeViewItem item, EventArgs e)
        {
            // The handler detaches itself while it changes other nodes' IsChecked, so those
            // changes don't call back into it, and it reattaches at the end.
            this.tvDatas.ItemCheckChanged -= TvDatas_ItemCheckChanged;
            // Ticking a node also ticks all of its ancestors, while unticking leaves the ancestors
            // alone; with the cascade box ticked, the descendants copy the node's new state either
            // way.
            if (item.IsChecked) // 勾选时级联父节点
            {
                TelleraTreeViewItem parentItem = item.ParentItem;
                while (parentItem != null)
                {
                    parentItem.IsChecked = true;
                    parentItem = parentItem.ParentItem;
                }
            }
            if (_checkBox.IsChecked == true) // 级联子节点
            {
                SetChildItemIsChecked(item);
            }
            this.tvDatas.ItemCheckChanged += TvDatas_ItemCheckChanged;
        }

        private void SetChildItemIsChecked(TelleraTreeViewItem item)
        {
            // Depth-first, so every level below the node gets the same state.
            foreach (TelleraTreeViewItem childItem in item.Items)
            {
                childItem.IsChecked = item.IsChecked;
                SetChildItemIsChecked(childItem);
            }
        }

        /// <summary>
        /// Stops at the first node whose TreeId matches and expands the whole parent chain so the
        /// node is visible. When several preset ids are found, the selection moves each time and
        /// the last one stays selected; in multi-select each one is also checked.
        /// </summary>
        private bool FindAndSelectNodeById(ItemCollection items, string idValue)
        {
            foreach (TelleraTreeViewItem item in items)
            {
                if (item.TreeId == idValue)
                {
                    TelleraTreeViewItem parent = item;
                    while (parent.ParentItem != null)
                    {
                        parent = parent.ParentItem;
                        if (!parent.IsExpanded)
                        {
                            parent.IsExpanded = true;
                        }
                    }
                    this.tvDatas.SetSelectedItem(item.TreeId);
                    if (_selecter.IsMultiSelect)
                    {
                        item.IsChecked = true;
                    }
                    return true;
                }
                else if (item.Items.Count > 0 && FindAndSelectNodeById(item.Items, idValue))
                {
                    return true;
                }
            }
            return false;
        }

        private void tvDatas_NodeMouseDoubleClick(TelleraTreeViewItem item, EventArgs e)
        {
            // Double-click ends the dialog only in single-select; in multi-select it is ignored
            // here.
            if (item != null && !_selecter.IsMultiSelect)
            {
                _selecter.SelectedRows.Clear();
                _selecter.SelectedRows.Add(item.Tag as DataRow);
                DialogResult = true;
            }
        }

        private void edtFind_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Enter is marked handled so no other handler acts on it, and an empty or blank
                // box starts no search.
                e.Handled = true;
                if (!string.IsNullOrWhiteSpace(this.edtFind.Text))
                {
                    this.btnFind_Click(sender, e);
                }
            }
        }

        private void btnFind_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(this.edtFind.Text))
            {
                return;
            }

            if (!FindAndSelectNodeByText(this.tvDatas.Items, this.edtFind.Text))
            {
                this.ShowWarning(string.Format("没有找到“{0}”！", this.edtFind.Text), "", MessageBoxButton.OK);
                this.edtFind.Focus();
            }
        }

        /// <summary>
        /// Matches a node when its code equals the text exactly or its name starts with it, using
        /// culture-sensitive StartsWith. The search always starts at the root, so pressing Find
        /// again with the same text lands on the same node.
        /// </summary>
        private bool FindAndSelectNodeByText(ItemCollection items, string text)
        {
            foreach (TelleraTreeViewItem item in items)
            {
                DataRow row = item.Tag as DataRow;
                if (DbValueConvert.ToString(row[_selecter.CodeField], "") == text ||
                    DbValueConvert.ToString(row[_selecter.NameField], "").StartsWith(text))
                {
                    TelleraTreeViewItem parent = item;
                    while (parent.ParentItem != null)
                    {
                        parent = parent.ParentItem;
                        if (!parent.IsExpanded)
                        {
                            parent.IsExpanded = true;
                        }
                    }
                    this.tvDatas.SetSelectedItem(item.TreeId);
                    return true;
                }
                else if (item.Items.Count > 0 && FindAndSelectNodeByText(item.Items, text))
                {
                    return true;
                }
            }
            return false;
        }

        protected override void btnSubmitClick()
        {
            if (!_selecter.IsMultiSelect)
            {
                TelleraTreeViewItem item = this.tvDatas.SelectedItem;
                if (item == null)
                {
                    this.ShowWarning("请先选择数据节点！", "", MessageBoxButton.OK);
                    return;
                }

                _selecter.SelectedRows.Clear();
                _selecter.SelectedRows.Add(item.Tag as DataRow);
            }
            else
            {
                _selecter.SelectedRows.Clear();
                GetAllSelectNode(this.tvDatas.Items);
            }

            this.DialogResult = true;
        }

        /// <summary>
        /// Collects checked nodes in tree order, parents before children, so ancestors checked by
        /// the cascade are returned as well.
        /// </summary>
        private void GetAllSelectNode(ItemCollection items)
        {
            foreach (TelleraTreeViewItem item in items)
            {
                if (item.IsChecked)
                {
                    _selecter.SelectedRows.Add(item.Tag as DataRow);
                }
                if (item.Items.Count > 0)
                {
                    GetAllSelectNode(item.Items);
                }
            }
        }

        protected override void btnCnacelClick()
        {
            this.DialogResult = false;
        }
    }
}
