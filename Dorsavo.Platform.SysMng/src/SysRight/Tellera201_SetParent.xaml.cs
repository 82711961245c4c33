/*
 * Moves a department under a different parent department. The constructor fills the tree from the
 * whole department table, and PageLoaded finds the department's node and preselects its current
 * parent. The Yes handler rejects the current parent, the department itself and its subordinates,
 * then derives a new code under the chosen node. SysMngMiscService performs the move with the
 * enterprise code, the old code and the new code.
 */
using System.Data;
using System.Windows;

using Dorsavo.Common;
using Dorsavo.Controls;
using Dorsavo.DataSource;
using Dorsavo.Platform.SysMng.Services;
using Dorsavo.Utils;
using Dorsavo.Windows;

namespace Dorsavo.Platform.SysRight
{
    public partial class Tellera201_SetParent : DialogWindow
    {
        #region 定义属性

        /// <summary>
        /// Compared with tree ids in string form through ToString.
        /// </summary>
        private long _organId;

        private DataTable _organTable;

        /// <summary>
        /// Tree id of the current parent; it stays null when the department's node has no parent
        /// item.
        /// </summary>
        private string _parentId;

        #endregion

        #region 定义事件

        public Tellera201_SetParent(long organ_id, DataTable organTable)
        {
            InitializeComponent();
            InitData(organ_id, organTable);
        }

        void InitData(long organ_id, DataTable organTable)
        {
            // HasBottom is cleared, and this dialog confirms and cancels through its own
            // btnYes_Click and btnCancel_Click handlers.
            HasBottom = false;
            _organId = organ_id;
            _organTable = organTable;
            // The whole department table is loaded into the tree so any node can be picked as the
            // new parent; picking the root node moves the department to the top level.
            DbUtils.ShowOrganTree(tvParentOrgan, organTable, 0, true);
        }

        protected override void PageLoaded(RoutedEventArgs e)
        {
            var currNode = tvParentOrgan.GetNodeByTreeId(_organId.ToString());

            // A top-level department has the root node as its parent, so the root is preselected
            // and refused as the current parent.
            if (currNode.ParentItem != null)
            {
                _parentId = currNode.ParentItem.TreeId;
                currNode.ParentItem.IsExpanded = true;
                tvParentOrgan.SetSelectedItem(_parentId);
            }
            // Shows the node header as the department name, or an empty string if the header is
            // null.
            lblOrganName.Text = DbValueConvert.ToString(currNode.Header, "");
        }

        #endregion


        #region 定义按钮事件和方法（保存，取消）

        private void btnYes_Click(object sender, RoutedEventArgs e)
        {
            var selectedNode = tvParentOrgan.SelectedItem;
            if (selectedNode == null)
            {
                // With nothing selected, the click is ignored without a warning.
                return;
            }

            if (selectedNode.TreeId == _parentId)
            {
                WpfCtrlUtils.ShowWarning(this, "新的上级部门不能为选择部门的当前上级部门！");
                return;
            }

            if (selectedNode.TreeId == _organId.ToString())
            {
                WpfCtrlUtils.ShowWarning(this, "新的上级部门不能为选择的部门本身！");
                return;
            }

            // Rejects a target under the department's own node, because making a descendant the
            // parent would create a cycle in the tree.
            if (DbUtils.IsChildFormNode(selectedNode, tvParentOrgan.GetNodeByTreeId(_organId.ToString())))
            {
                WpfCtrlUtils.ShowWarning(this, "新的上级部门不能为选择的部门本身的下级部门！");
                return;
            }

            var currNode = tvParentOrgan.GetNodeByTreeId(_organId.ToString());
            var currCode = currNode.TreeCode;
            // GetTreeNextCode derives the new code from the organ-type rule, seed and increment
            // and the selected node; the current code is taken from the node before the move.
            var newCode = DbUtils.GetTreeNextCode(DbUtils.CodeRules[EMenuCodeRule.OrganType].CodeRule,
                                                  DbUtils.CodeRules[EMenuCodeRule.OrganType].CodeSeed,
                                                  DbUtils.CodeRules[EMenuCodeRule.OrganType].CodeInc,
                                                  tvParentOrgan, selectedNode, false);
            // The enterprise code is read from the table's first row, so all rows are taken to
            // share it, and an empty table would fail here.
            var entCode = DbValueConvert.ToString(_organTable.Rows[0]["ENT_CODE"], "");

            ShowWaitPrompt("", () =>
            {
                // DialogResult becomes true only after the service call returns without throwing.
                SysMngMiscService.Tellera201SetParent_btnYes(entCode, currCode, newCode);
                DialogResult = true;
            });
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        #endregion
    }
}
