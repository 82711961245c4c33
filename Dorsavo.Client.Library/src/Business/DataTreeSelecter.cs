/*
 * Wraps a modal tree dialog for picking one or more nodes from a coded table, and provides
 * ready-made pickers for administrative divisions, departments, roles and report categories. A
 * caller sets the table, table name, code rule and the identifier, code and name fields, can
 * subscribe to NodeBuilding and NodeBuilded, then calls Show. Show creates a
 * WindowDataTreeSelecter around this object, which may raise the two events through the internal
 * On methods. On a true result the chosen rows are read from SelectedRows. Each static picker
 * forwards a single or multiple variant to a private worker that configures a fresh selecter,
 * shows it and returns its list, or null on failure.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using Dorsavo.Common;
using Dorsavo.Controls;
using Dorsavo.DataEntity;
using Dorsavo.AppService;
using Dorsavo.Utils;

namespace Dorsavo.Business
{
    /// <summary>
    /// Holds the settings and results for a tree-selection dialog; it keeps no window between
    /// calls, so each Show starts from a new window.
    /// </summary>
    public class DataTreeSelecter : IDisposable
    {
        /// <summary>
        /// 构造函数。
        /// </summary>
        public DataTreeSelecter()
        {
            // SelectedRows is created here and only privately settable, so it is never null and
            // the static pickers return this same instance.
            this.SelectedRows = new List<DataRow>();
        }
        /// <summary>
        /// 获取或设置树菜单窗体的标题。
        /// </summary>
        public string FormTitle
        {
            get;
            set;
        }

        /// <summary>
        /// 获取树菜单建立在的数据表。
        /// </summary>
        public DataTable CodeTable
        {
            // The static pickers pass the table they receive through unchanged, so a null table
            // reaches the window as null.
            get;
            set;
        }

        /// <summary>
        /// 获取或设置树菜单建立的数据表名。
        /// </summary>
        public string TableName
        {
            get;
            set;
        }
        /// <summary>
        /// 获取或设置编码规则。
        /// </summary>
        public string CodeRule
        {
            // The division, department and role pickers copy this and the three field names from
            // entries 1, 2 and 3 of DbUtils.CodeRules, while the category picker sets literal
            // values.
            get;
            set;
        }
        /// <summary>
        /// 获取或设置编码表的唯一标识的字段名。
        /// </summary>
        public string IdField
        {
            get;
            set;
        }
        /// <summary>
        /// 获取或设置编码表的编码字段名。
        /// </summary>
        public string CodeField
        {
            get;
            set;
        }
        /// <summary>
        /// 获取或设置编码表的编码名称字段名。
        /// </summary>
        public string NameField
        {
            get;
            set;
        }
        /// <summary>
        /// 获取或设置是否能够多选树节点。
        /// </summary>
        public bool IsMultiSelect
        {
            get;
            set;
        }
        /// <summary>
        /// 获取默认的树节点的唯一标识字段值。
        /// </summary>
        internal string[] IdValues
        {
            // Overwritten by every Show call from its idValues argument.
            get;
            set;
        }
        /// <summary>
        /// 创建树节点时发生的事件。
        /// </summary>
        public event BuildCodeTreeCallback NodeBuilding;
        /// <summary>
        /// 引发 NodeBuilding 事件。
        /// </summary>
        /// <param name="item">树节点项。</param>
        /// <param name="row">绑定的树节点数据行。</param>
        internal void OnNodeBuilding(TelleraTreeViewItem item, DataRow row)
        {
            // With no subscribers the call does nothing; the static pickers create their selecter
            // internally and never subscribe, so on their paths neither event has handlers.
            if (NodeBuilding != null)
            {
                // Each subscribed handler receives both the tree item and the row it was built
                // from, in subscription order.
                NodeBuilding(item, row);
            }
        }
        /// <summary>
        /// 创建完树节点后发生的事件。
        /// </summary>
        public event Action<TelleraTreeView> NodeBuilded;

        /// <summary>
        /// 引发 NodeBuilded 事件。
        /// </summary>
        /// <param name="treeView">树菜单控件。</param>
        internal void OnNodeBuilded(TelleraTreeView treeView)
        {
            // Same guard as OnNodeBuilding; internal, so only code in this assembly can raise the
            // event.
            if (NodeBuilded != null)
            {
                NodeBuilded(treeView);
            }
        }
        /// <summary>
        /// 获取树菜单中选定的数据行。
        /// </summary>
        public List<DataRow> SelectedRows
        {
            get;
            private set;
        }
        /// <summary>
        /// 显示树菜单选择对话框。
        /// </summary>
        /// <param name="owner">所属窗体。</param>
        /// <param name="idValues">指定的树节点唯一标识字段值集合。</param>
        /// <returns>指示是否选择成功。如成功返回true，否则返回false。</returns>
        public bool Show(Window owner, params string[] idValues)
        {
            // A new window is built on every call, unlike DataGridSelecter which keeps its window,
            // but SelectedRows stays on this object between calls.
            WindowDataTreeSelecter windowDataTreeSelecter = new WindowDataTreeSelecter(this);
            // Set before the dialog opens so it has the default identifiers; with no arguments,
            // params yields an empty array.
            IdValues = idValues;

            // Only a true result from this ShowDialog overload counts as success.
            if (windowDataTreeSelecter.ShowDialog(owner)) { return true; };
            return false;
        }
        /// <summary>
        /// 释放 DataTreeSelecter 对象所使用的所有资源。
        /// </summary>
        public void Dispose()
        {
            // Only the result list needs clearing because no window is held; this also empties any
            // list a static picker has already returned from this instance.
            SelectedRows.Clear();
        }


        /// <summary>
        /// 调用树菜单选择器选择行政区划菜单树。
        /// </summary>
        /// <param name="owner">所属窗体。</param>
        /// <param name="title">窗体标题。</param>
        /// <param name="cityTable">行政区划数据表。</param>
        /// <param name="idValue">行政区划ID。</param>
        /// <param name="selectedRow">选择的结果。</param>
        /// <returns>指示是否选择成功。如成功返回true，否则返回false。</returns>
        public static bool SelectCity(Window owner, string title, DataTable cityTable, string idValue, out DataRow selectedRow)
        {
            List<DataRow> selectedRows;
            // Single-select form: the one identifier becomes a one-element array, and the first
            // row of the result is handed back, or null on failure.
            bool result = SelectCity(owner, title, cityTable, false, new string[] { idValue }, out selectedRows);
            if (result) { selectedRow = selectedRows[0]; return result; }
            else { selectedRow = null; return result; }
        }
        /// <summary>
        /// 调用树菜单选择器选择一组行政区划菜单树。
        /// </summary>
        /// <param name="owner">所属窗体。</param>
        /// <param name="title">窗体标题。</param>
        /// <param name="cityTable">行政区划数据表。</param>
        /// <param name="idValues">一组默认的行政区划ID。</param>
        /// <param name="selectedRows">选择的结果。</param>
        /// <returns>指示是否选择成功。如成功返回true，否则返回false。</returns>
        public static bool SelectCitys(Window owner, string title, DataTable cityTable, string[] idValues, out List<DataRow> selectedRows)
        {
            // Passes the caller's array through unchanged and turns on multi-select.
            return SelectCity(owner, title, cityTable, true, idValues, out selectedRows);
        }
        private static bool SelectCity(Window owner, string title, DataTable cityTable, bool isMultiSelect, string[] idValues, out List<DataRow> selectedRows)
        {
            // A null, empty or whitespace title falls back to the default title for this picker.
            if (String.IsNullOrWhiteSpace(title)) { title = "选择行政区划"; }
            DataTreeSelecter treeSelecter = new DataTreeSelecter();
            treeSelecter.FormTitle = title;
            treeSelecter.CodeTable = cityTable;
            // Division trees use the SYS_CITYCODE table and take the rule and field names from
            // entry 1 of DbUtils.CodeRules.
            treeSelecter.TableName = "SYS_CITYCODE";
            treeSelecter.CodeRule = DbUtils.CodeRules[1].CodeRule;
            treeSelecter.IdField = DbUtils.CodeRules[1].IdField;
            treeSelecter.CodeField = DbUtils.CodeRules[1].CodeField;
            treeSelecter.NameField = DbUtils.CodeRules[1].TextField;
            treeSelecter.IsMultiSelect = isMultiSelect;
            bool result = treeSelecter.Show(owner, idValues);
            if (result)
            {
                // Returns the selecter's own list rather than a copy; the selecter is never
                // disposed here, so the list keeps its rows.
                selectedRows = treeSelecter.SelectedRows;
                return result;
            }
            else { selectedRows = null; return result; }
        }

        /// <summary>
        /// 调用树菜单选择器选择部门菜单树。
        /// </summary>
        /// <param name="owner">所属窗体。</param>
        /// <param name="title">窗体标题。</param>
        /// <param name="organTable">部门数据表。</param>
        /// <param name="idValue">部门ID。</param>
        /// <param name="selectedRow">选择的结果。</param>
        /// <returns>指示是否选择成功。如成功返回true，否则返回false。</returns>
        public static bool SelectOrgan(Window owner, string title, DataTable organTable, string idValue, out DataRow selectedRow)
        {
            List<DataRow> selectedRows;
            // Same single-select wrapping as the division picker.
            bool result = SelectOrgan(owner, title, organTable, false, new string[] { idValue }, out selectedRows);
            if (result) { selectedRow = selectedRows[0]; return result; }
            else { selectedRow = null; return result; }
        }
        /// <summary>
        /// 调用树菜单选择器选择一组部门菜单树。
        /// </summary>
        /// <param name="owner">所属窗体。</param>
        /// <param name="title">窗体标题。</param>
        /// <param name="organTable">部门数据表。</param>
        /// <param name="idValues">一组默认的部门ID。</param>
        /// <param name="selectedRows">选择的结果。</param>
        /// <returns>指示是否选择成功。如成功返回true，否则返回false。</returns>
        public static bool SelectOrgans(Window owner, string title, DataTable organTable, string[] idValues, out List<DataRow> selectedRows)
        {
            return SelectOrgan(owner, title, organTable, true, idValues, out selectedRows);
        }
        private static bool SelectOrgan(Window owner, string title, DataTable organTable, bool isMultiSelect, string[] idValues, out List<DataRow> selectedRows)
        {
            if (String.IsNullOrWhiteSpace(title)) { title = "选择部门"; }
            DataTreeSelecter treeSelecter = new DataTreeSelecter();
            treeSelecter.FormTitle = title;
            treeSelecter.CodeTable = organTable;
            // Same setup as the division picker, but with SYS_ORGAN and entry 2.
            treeSelecter.TableName = "SYS_ORGAN";
            treeSelecter.CodeRule = DbUtils.CodeRules[2].CodeRule;
            treeSelecter.IdField = DbUtils.CodeRules[2].IdField;
            treeSelecter.CodeField = DbUtils.CodeRules[2].CodeField;
            treeSelecter.NameField = DbUtils.CodeRules[2].TextField;
            treeSelecter.IsMultiSelect = isMultiSelect;
            bool result = treeSelecter.Show(owner, idValues);
            if (result)
            {
                selectedRows = treeSelecter.SelectedRows;
                return result;
            }
            else { selectedRows = null; return result; }
        }

        /// <summary>
        /// 调用树菜单选择器选择角色菜单树。
        /// </summary>
        /// <param name="owner">所属窗体。</param>
        /// <param name="title">窗体标题。</param>
        /// <param name="roleTable">角色数据表。</param>
        /// <param name="idValue">角色ID。</param>
        /// <param name="selectedRow">选择的结果。</param>
        /// <returns>指示是否选择成功。如成功返回true，否则返回false。</returns>
        public static bool SelectRole(Window owner, string title, DataTable roleTable, string idValue, out DataRow selectedRow)
        {
            List<DataRow> selectedRows;
            // Same single-select wrapping as the division picker.
            bool result = SelectRole(owner, title, roleTable, false, new string[] { idValue }, out selectedRows);
            if (result) { selectedRow = selectedRows[0]; return result; }
            else { selectedRow = null; return result; }
        }
        /// <summary>
        /// 调用树菜单选择器选择一组角色菜单树。
        /// </summary>
        /// <param name="owner">所属窗体。</param>
        /// <param name="title">窗体标题。</param>
        /// <param name="roleTable">角色数据表。</param>
        /// <param name="idValues">一组默认的角色ID。</param>
        /// <param name="selectedRows">选择的结果。</param>
        /// <returns>指示是否选择成功。如成功返回true，否则返回false。</returns>
        public static bool SelectRoles(Window owner, string title, DataTable roleTable, string[] idValues, out List<DataRow> selectedRows)
        {
            return SelectRole(owner, title, roleTable, true, idValues, out selectedRows);
        }
        private static bool SelectRole(Window owner, string title, DataTable roleTable, bool isMultiSelect, string[] idValues, out List<DataRow> selectedRows)
        {
            if (String.IsNullOrWhiteSpace(title)) { title = "选择角色"; }
            DataTreeSelecter treeSelecter = new DataTreeSelecter();
            treeSelecter.FormTitle = title;
            treeSelecter.CodeTable = roleTable;
            // Same setup as the division picker, but with SYS_ROLE and entry 3.
            treeSelecter.TableName = "SYS_ROLE";
            treeSelecter.CodeRule = DbUtils.CodeRules[3].CodeRule;
            treeSelecter.IdField = DbUtils.CodeRules[3].IdField;
            treeSelecter.CodeField = DbUtils.CodeRules[3].CodeField;
            treeSelecter.NameField = DbUtils.CodeRules[3].TextField;
            treeSelecter.IsMultiSelect = isMultiSelect;
            bool result = treeSelecter.Show(owner, idValues);
            if (result)
            {
                selectedRows = treeSelecter.SelectedRows;
                return result;
            }
            else { selectedRows = null; return result; }
        }   




        /// <summary>
        /// 调用树菜单选择器选择显示报表分类菜单树。
        /// </summary>
        /// <param name="owner">所属窗体。</param>
        /// <param name="title">窗体标题。</param>
        /// <param name="categoryTable">分类数据表。</param>
        /// <param name="idValue">分类ID。</param>
        /// <param name="selectedRow">选择的结果。</param>
        /// <returns>指示是否选择成功。如成功返回true，否则返回false。</returns>
        public static bool SelectCategory(Window owner, string title, DataTable categoryTable, string idValue, out DataRow selectedRow)
        {
            List<DataRow> selectedRows;
            // Same single-select wrapping as the other pickers.
            bool result = SelectCategory(owner, title, categoryTable, false, new string[] { idValue }, out selectedRows);
            if (result) { selectedRow = selectedRows[0]; return result; }
            else { selectedRow = null; return result; }
        }
        /// <summary>
        /// 调用树菜单选择器选择一组显示报表分类菜单树。
        /// </summary>
        /// <param name="owner">所属窗体。</param>
        /// <param name="title">窗体标题。</param>
        /// <param name="categoryTable">分类数据表。</param>
        /// <param name="idValues">一组默认的分类ID。</param>
        /// <param name="selectedRows">选择的结果。</param>
        /// <returns>指示是否选择成功。如成功返回true，否则返回false。</returns>
        public static bool SelectCategory(Window owner, string title, DataTable categoryTable, string[] idValues, out List<DataRow> selectedRows)
        {
            // This overload shares its name with the single-row form; the compiler tells them
            // apart by string versus string array for idValues and by the out parameter type.
            return SelectCategory(owner, title, categoryTable, true, idValues, out selectedRows);
        }
        /// <summary>
        /// 选择报表分类菜单树。
        /// </summary>
        /// <param name="owner">窗体所属。</param>
        /// <param name="title">窗体标题。</param>
        /// <param name="categoryTable">显示报表分类表。</param>
        /// <param name="isMultiSelect">是否多选。</param>
        /// <param name="idValues">默认的分类ID值集合。</param>
        /// <param name="selectedRows">返回选择的菜单树的数据行集合。</param>
        /// <returns>返回true，成功；返回false，失败</returns>
        private static bool SelectCategory(Window owner, string title, DataTable categoryTable, bool isMultiSelect, string[] idValues, out List<DataRow> selectedRows)
        {
            if (String.IsNullOrWhiteSpace(title)) { title = "选择分类"; }
            DataTreeSelecter chooser = new DataTreeSelecter();
            chooser.FormTitle = title;
            // Unlike the other pickers, the rule and field names here are literal values rather
            // than entries of DbUtils.CodeRules.
            chooser.CodeRule = "333333";
            chooser.IdField = "CATEGORY_ID";
            chooser.CodeField = "CATEGORY_CODE";
            chooser.NameField = "CATEGORY_NAME";
            chooser.TableName = "SYS_CATEGORY_ITEMS";
            chooser.CodeTable = categoryTable;
            chooser.IsMultiSelect = isMultiSelect;
            bool result = chooser.Show(owner, idValues);
            if (result)
            {
                // Returns the selecter's own list rather than a copy.
                selectedRows = chooser.SelectedRows;
                return result;
            }
            else { selectedRows = null; return result; }
        }
    }
}
