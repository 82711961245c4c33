/*
 * Wraps a modal grid dialog that lets the user pick one or more rows from tabular data, and offers
 * ready-made pickers for dictionary entries and users. A caller sets the title, either a DataTable
 * or a QueryNode with filter descriptions, the identifier column and the selection mode, then
 * calls Show. Show hands this object to a WindowDataGridSelecter, and when the dialog returns true
 * the picked rows are read from SelectedRows. Each static picker follows one pattern: a public
 * single or multiple variant forwards to a private worker that builds a fresh selecter, shows it
 * and returns its SelectedRows list, or null on failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using Dorsavo.Common;
using Dorsavo.AppService;
using Dorsavo.DataEntity;
using Dorsavo.Query;
using Dorsavo.Utils;

namespace Dorsavo.Business
{
    /// <summary>
    /// 创建一个对话框，允许用户从DataTable数据中选择。
    /// </summary>
    public class DataGridSelecter : IDisposable
    {
        /// <summary>
        /// Created on the first Show and then kept, so later Show calls on the same instance reopen
        /// the same window object until Dispose drops the reference.
        /// </summary>
        private WindowDataGridSelecter _form;

        /// <summary>
        /// 构造函数。
        /// </summary>
        public DataGridSelecter()
        {
            // Filters and SelectedRows are created here and have private setters, so neither list
            // is ever null and callers work with these instances rather than replacing them.
            this.Filters = new List<FilterControlInfo>();
            this.SelectedRows = new List<DataRow>();
        }
        /// <summary>
        /// 获取或设置表格窗体的标题。
        /// </summary>
        public string FormTitle
        {
            get;
            set;
        }
        /// <summary>
        /// 获取或设置表格显示的数据表。
        /// </summary>
        public DataTable DataTable
        {
            get;
            set;
        }
        /// <summary>
        /// 获取或设置表格数据的查询节点。
        /// </summary>
        public QueryNode QueryNode
        {
            // The user picker supplies rows through this query and leaves DataTable unset, while
            // the dictionary picker sets DataTable and leaves this null.
            get;
            set;
        }
        /// <summary>
        /// 获取或设置需要隐藏的列名集合。
        /// </summary>
        public string[] HideColumns
        {
            get;
            set;
        }
        /// <summary>
        /// 过滤栏列表，存储数据列表过滤控件信息集合。
        /// </summary>
        public List<FilterControlInfo> Filters
        {
            get;
            private set;
        }
        /// <summary>
        /// 指示唯一标识字段。
        /// </summary>
        public string IdField
        {
            get;
            set;
        }

        /// <summary>
        /// 指示是否为多选。
        /// </summary>
        public bool IsMultiSelect
        {
            get;
            set;
        }
        /// <summary>
        /// 获取默认唯一标识字段的初始值。
        /// </summary>
        internal string[] IdValues
        {
            // Overwritten by Show on every call from its idValues argument, so each showing sees
            // the identifiers passed that time.
            get;
            set;
        }
        /// <summary>
        /// 一组选定的数据行。
        /// </summary>
        public List<DataRow> SelectedRows
        {
            get;
            private set;
        }
        /// <summary>
        /// 创建一个用于显示或隐藏对话框的方法。
        /// </summary>
        /// <param name="owner">所有者窗体。</param>
        /// <param name="idValues">默认的一组唯一标识字段值。</param>
        /// <returns>指示是否选择成功。成功为true，失败为false。</returns>
        public bool Show(Window owner, params string[] idValues)
        {
            // A second Show on the same selecter reuses this window, and after Dispose the next
            // Show builds a new one.
            if (_form == null) { _form = new WindowDataGridSelecter(this); }
            // Assigned before ShowDialog so the dialog has the default identifiers; calling Show
            // with no identifiers gives an empty array through params.
            IdValues = idValues;
            // This ShowDialog overload takes the owner and returns a bool, and only true counts as
            // success.
            if (_form.ShowDialog(owner)) { return true; };
            return false;
        }

        /// <summary>
        /// 释放此对话框对象。
        /// </summary>
        public void Dispose()
        {
            // Only forgets the window reference; nothing here closes the window.
            if (_form != null) { _form = null; }
            // This is the same list the static pickers hand back, so disposing after handing it
            // out would also empty the caller's result; the pickers themselves never call Dispose.
            SelectedRows.Clear();
        }

        /// <summary>
        /// 创建一个用于选择字典数据的方法。
        /// </summary>
        /// <param name="owner">所有者窗体。</param>
        /// <param name="title">表格窗体标题。</param>
        /// <param name="dictType">字典类型ID。</param>
        /// <param name="idValue">默认的一个字典ID。</param>
        /// <param name="selectedRow">返回选择的一个字典数据行。</param>
        /// <returns>返回true，成功；返回false，失败</returns>
        public static bool SelectDict(Window owner, string title, int dictType, string idValue, out DataRow selectedRow)
        {
            List<DataRow> selectedRows;
            // Wraps the one identifier in a one-element array and forces single selection, so
            // idValue "5" becomes { "5" }.
            bool result = SelectDict(owner, title, dictType, false, new string[] { idValue }, out selectedRows);
            // On success the first row of the returned list is handed back; on failure the out row
            // is null.
            if (result) { selectedRow = selectedRows[0]; return result; }
            else { selectedRow = null; return result; }
        }
        /// <summary>
        /// 创建一个用于选择一组字典数据的方法。
        /// </summary>
        /// <param name="owner">所有者窗体。</param>
        /// <param name="title">表格窗体标题。</param>
        /// <param name="dictType">字典类型ID。</param>
        /// <param name="idValues">默认的一组字典ID。</param>
        /// <param name="selectedRows">返回选择的一组数据行。</param>
        /// <returns>返回true，成功；返回false，失败</returns>
        public static bool SelectDicts(Window owner, string title, int dictType, string[] idValues, out List<DataRow> selectedRows)
        {
            return SelectDict(owner, title, dictType, true, idValues, out selectedRows);
        }
        private static bool SelectDict(Window owner, string title, int dictType, bool isMultiSelect, string[] idValues, out List<DataRow> selectedRows)
        {
            // A null, empty or whitespace title falls back to the default dictionary title.
            if (String.IsNullOrWhiteSpace(title)) { title = "选择字典"; }
            DataGridSelecter dataGridSelecter = new DataGridSelecter();
            dataGridSelecter.FormTitle = title;

            // Rows come from a service call keyed by the dictionary type and the logged-in user's
            // enterprise code, so the list is limited to that enterprise.
            TelleraDataTable selecterTable = GlobalService.GetDictTableForSelecter(dictType, LoginUserInfo.Current.EntCode);
            dataGridSelecter.DataTable = selecterTable;

            // The identifier column is named by its caption text rather than a database column
            // name.
            dataGridSelecter.IdField = "字典ID";
            dataGridSelecter.IsMultiSelect = isMultiSelect;
            bool result = dataGridSelecter.Show(owner, idValues);
            if (result)
            {
                // Hands over the selecter's own SelectedRows list, not a copy.
                selectedRows = dataGridSelecter.SelectedRows;
                return result;
            }
            else { selectedRows = null; return result; }
        }

        /// <summary>
        /// 创建一个用于选择用户的方法。
        /// </summary>
        /// <param name="owner">所有者窗体。</param>
        /// <param name="title">表格窗体标题。</param>
        /// <param name="idValue">默认的一个用户ID。</param>
        /// <param name="selectedRow">返回选择的一个用户数据行。</param>
        /// <returns>返回true，成功；返回false，失败</returns>
        public static bool SelectUser(Window owner, string title, string idValue, out DataRow selectedRow)
        {
            List<DataRow> selectedRows;
            bool result = SelectUser(owner, title, false, new string[] { idValue }, out selectedRows);
            if (result) { selectedRow = selectedRows[0]; return result; }
            else { selectedRow = null; return result; }
        }
        /// <summary>
        /// 创建一个用于选择一组用户的方法。
        /// </summary>
        /// <param name="owner">所有者窗体。</param>
        /// <param name="title">表格窗体标题。</param>
        /// <param name="idValues">默认的一组用户ID。</param>
        /// <param name="selectedRows">返回选择的一组数据行。</param>
        /// <returns>返回true，成功；返回false，失败</returns>
        public static bool SelectUsers(Window owner, string title, string[] idValues, out List<DataRow> selectedRows)
        {
            return SelectUser(owner, title, true, idValues, out selectedRows);
        }
        private static bool SelectUser(Window owner, string title, bool isMultiSelect, string[] idValues, out List<DataRow> selectedRows)
        {
            // A null, empty or whitespace title falls back to the default user title.
            if (String.IsNullOrWhiteSpace(title)) { title = "选择用户"; }
            DataGridSelecter dataGridSelecter = new DataGridSelecter();
            dataGridSelecter.FormTitle = title;

            // The query puts an integer column __SELECTED, fixed at 0 for every row, ahead of the
            // user fields, which get caption aliases. It left-joins organ, role and two dictionary
            // lookups: type 2 scoped to the user's enterprise, and type 3 with an empty enterprise
            // code. The filter keeps users of the current enterprise whose ID is not "1" and whose
            // STATE is 0. The USER_ID test passes on an exact match, or for every row when that
            // parameter is empty. The name and department tests are Like patterns built around the
            // USER_NAME and ORGAN_NAME parameters, and rows are sorted by USER_ID ascending.
            dataGridSelecter.QueryNode = OQL.Select(Formulas.Cast("__SELECTED", OQL.Constant(0), GeneralDbType.Int32),
                OQL.Property("a.USER_ID", "用户ID"),
                OQL.Property("a.USER_NAME", "用户名"),
                OQL.Property("b.ORGAN_NAME", "所属部门"),
                OQL.Property("c.ROLE_NAME", "所属角色"),
                OQL.Property("d.DICT_NAME", "职位"),
                OQL.Property("a.IS_ORGAN_LEADER", "部门领导"),
                OQL.Property("e.DICT_NAME", "性别"))
                .From("SYS_USER", "a")
                .LeftJoin("SYS_ORGAN", "b").On(OQL.Property("b.ORGAN_ID") == OQL.Property("a.ORGAN_ID"))
                .LeftJoin("SYS_ROLE", "c").On(OQL.Property("c.ROLE_ID") == OQL.Property("a.ROLE_ID"))
                .LeftJoin("SYS_DICTITEMS", "d").On((OQL.Property("d.TYPE_ID") == 2) & (OQL.Property("d.ENT_CODE") == OQL.Property("a.ENT_CODE")) & (OQL.Property("d.DICT_ID") == OQL.Property("a.HEADSHIP")))
                .LeftJoin("SYS_DICTITEMS", "e").On((OQL.Property("e.TYPE_ID") == 3) & (OQL.Property("e.ENT_CODE") == OQL.Constant("")) & (OQL.Property("e.DICT_ID") == OQL.Property("a.SEX")))
                .Where((OQL.Property("a.ENT_CODE") == OQL.Constant(LoginUserInfo.Current.EntCode)) & (OQL.Property("a.USER_ID") != OQL.Constant("1")) & ((OQL.Property("a.USER_ID") == OQL.Parameter("USER_ID")) | (OQL.Parameter("USER_ID") == OQL.Constant(""))) & (OQL.Property("a.STATE") == OQL.Constant(0)) & ((OQL.Property("a.USER_NAME")).Like(OQL.Constant("%' + @USER_NAME + '%"))) & (OQL.Property("b.ORGAN_NAME")).Like(OQL.Constant("%' + @ORGAN_NAME + '%")))
                .OrderBy(new OrderByItem(OQL.Property("a.USER_ID"), QuerySortType.Asc));

            // Each ParameterName matches a parameter used in the query above and each label
            // matches a column alias. All three use the text-box constructor with an empty initial
            // value, at widths of 120, 140 and 200.
            dataGridSelecter.Filters.Add(new FilterControlInfo("用户ID", 120, "", "USER_ID"));
            dataGridSelecter.Filters.Add(new FilterControlInfo("用户名", 140, "", "USER_NAME"));
            dataGridSelecter.Filters.Add(new FilterControlInfo("所属部门", 200, "", "ORGAN_NAME"));

            // Matches the 用户ID alias in the query, so rows are identified by the user ID column.
            dataGridSelecter.IdField = "用户ID";
            dataGridSelecter.IsMultiSelect = isMultiSelect;
            bool result = dataGridSelecter.Show(owner, idValues);
            if (result)
            {
                selectedRows = dataGridSelecter.SelectedRows;
                return result;
            }
            else { selectedRows = null; return result; }
        }
    }
}
