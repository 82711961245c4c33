/*
 * Edits query scheme definitions: a tree of systems, master schemes and sub-schemes, and for the
 * selected node a main record bound to tabDesignArea plus four detail tables (conditions, display
 * columns, detail controls, sub-area tabs) shown in four DataGrids. PageLoaded builds the tree,
 * and selecting a node runs SetSelectNode, which loads data through GetDynamicSet and binds it in
 * BindInterface. Add and Edit switch _operStatus through SetButtonEnabled; btnSave validates,
 * stores the main record through one of three save methods, and then SaveAllDetailData stores the
 * detail tables. These steps share _currentNode, _currentTable, _dynamicSet, _operStatus and
 * _isSaving, and import, export and a live preview sit beside them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Dorsavo.AppService;
using Dorsavo.Common;
using Dorsavo.Controls;
using Dorsavo.DataEntity;
using Dorsavo.DataSource;
using Dorsavo.Query;
using Dorsavo.Serializers;
using Dorsavo.Windows;
using Dorsavo.Platform.Services;
using Dorsavo.Platform.Controls;
using Dorsavo.Converter;
using Dorsavo.Platform.Entity;

namespace Dorsavo.Platform.Designer
{
    /// <summary>
    /// 查询方案配置类
    /// </summary>
    public sealed partial class Tellera401 : PageBase
    {
        /// <summary>
        /// 某些操作需要较长的时间，需要控制
        /// </summary>
        private bool _isSaving = false;
        /// <summary>
        /// 操作状态：1：未编辑状态；2：新增状态；3：编辑状态
        /// </summary>
        private int _operStatus = 0;
        /// <summary>
        /// 当前方案树节点
        /// </summary>
        private TelleraTreeViewItem _currentNode = null;
        /// <summary>
        /// 方案表结构表
        /// </summary>
        private TelleraDataTable _currentTable = null;
        /// <summary>
        /// 动态实体集
        /// </summary>
        private TelleraDataSet _dynamicSet = null;
        /// <summary>
        /// 查询条件动态生成界面
        /// </summary>
        private QueryCreator _queryCreator = null;

        #region 子数据显示列控制部分
        /// <summary>
        /// 增加一个查询列定义
        /// </summary>
        /// <param name="f">表字段</param>
        /// <param name="c">中文名</param>
        /// <param name="dbType">表字段类型</param>
        private void AddQueryColumn(string f, string c, GeneralDbType dbType)
        {
            // The new row copies MENU_ID and SUB_ID from the entity on the design tab, so
            // BindInterface must already have set tabDesignArea.DataContext; with no entity the
            // cast gives null and the indexer throws.
            IDynamicEntity entity = tabDesignArea.DataContext as IDynamicEntity;
            DataView dv = dgQueryColumns.ItemsSource as DataView;
            // The new ORDERNO is one more than the largest in the view, and rows marked Deleted
            // are not in the view, so they are not counted. ToInt32(0) treats an empty or
            // unconvertible order as 0. Example: orders 2, 5 and 3 give 6, and an empty view gives
            // 1.
            int maxOrder = 0;
            foreach (DataRowView dr in dv)
            {
                if (maxOrder < (dr[DataEntityConst.FIELD_ORDERNO]).ToInt32(0))
                {
                    maxOrder = (dr[DataEntityConst.FIELD_ORDERNO]).ToInt32(0);
                }
            }
            maxOrder++;

            // AddNew puts the row into edit mode on the view. The fields below are filled while it
            // is pending, and EndEdit at the end commits it to the table, which makes it appear in
            // the grid.
            DataRowView row = dv.AddNew();
            row[DataEntityConst.FIELD_MENU_ID] = entity[DataEntityConst.FIELD_MENU_ID];
            row[DataEntityConst.FIELD_SUB_ID] = entity[DataEntityConst.FIELD_SUB_ID];
            row[DataEntityConst.FIELD_ORDERNO] = maxOrder;
            row[DataEntityConst.FIELD_FIELDNAME] = f;
            row[DataEntityConst.FIELD_CAPTION] = c;
            row[DataEntityConst.FIELD_SHOWWIDTH] = string.Empty;
            // Cell type follows the column's data type. Decimal and DateTime columns get
            // right-aligned text, Boolean columns get a checkbox, and every other type, including
            // the String passed by btnAddColumn_Click, gets plain text.
            if (dbType == GeneralDbType.Decimal || dbType == GeneralDbType.DateTime)
            {
                row[DataEntityConst.FIELD_CELLTYPE] = (int)CellType.RightText;
            }
            else if (dbType == GeneralDbType.Boolean)
            {
                row[DataEntityConst.FIELD_CELLTYPE] = (int)CellType.Checkbox;
            }
            else
            {
                row[DataEntityConst.FIELD_CELLTYPE] = (int)CellType.Text;
            }
            // Every new column starts with the date-and-time display style, whatever its data
            // type; the user can change it in the column settings panel.
            row[DataEntityConst.FIELD_DATETYPE] = (int)DataDateType.DateAndTime;
            row[DataEntityConst.FIELD_HYPERLINK] = string.Empty;
            row[DataEntityConst.FIELD_TEMPLATE] = string.Empty;
            row[DataEntityConst.FIELD_DBLCLK_BUSIURL] = string.Empty;
            // Committing the pending row here means the caller's next AddQueryColumn call sees
            // this row's ORDERNO when it computes its own.
            row.EndEdit();
        }

        /// <summary>
        /// 根据SQL语句创建列按钮事件
        /// </summary>
        /// <param name="sender">源</param>
        /// <param name="e">事件</param>
        private void btnBuildColumn_Click(object sender, RoutedEventArgs e)
        {
            // The grid's ItemsSource is the DefaultView of a detail table set by BindInterface, so
            // dv.Table is that detail table in _dynamicSet.
            DataView dv = dgQueryColumns.ItemsSource as DataView;
            // The question is asked only when rows already exist. Answering No stops with nothing
            // changed; answering Yes lets the callback below replace the rows.
            if (dv.Count > 0 && ShowQuestion("已经存在的列将被移除，需要继续吗？") == MessageBoxResult.No)
            {
                return;
            }
            // The user's SQL is wrapped as a derived table and limited to one row, because only
            // the result's column list is needed. Example: "SELECT A, B FROM X" becomes "SELECT
            // TOP 1 * FROM (SELECT A, B FROM X) AS T", which is T-SQL syntax.
            string sql = "SELECT TOP 1 * FROM (" + edtQuerySql.Text + ") AS T";
            int connNo;
            // The connection number comes from its text box; an empty or non-numeric entry such as
            // "abc" falls back to connection 1.
            if (!int.TryParse(edtConnNo.Text, out connNo))
            {
                connNo = 1;
            }
            // The result arrives in a callback. The existing rows are cleared only when
            // LastErrorNo is 0, so a failing query leaves the grid as it was and only shows the
            // error message.
            QueryCreator.ExecuteQueryNoParam(sql, connNo, dbResult =>
            {
                if (dbResult.LastErrorNo == 0)
                {
                    // DataTable.Clear removes the rows from the table instead of marking them
                    // Deleted, so the order numbers of the rebuilt columns start again at 1.
                    dv.Table.Clear();
                    // One display column is added for each result column, in result order.
                    // DataColumn.Caption defaults to ColumnName when no caption was set, so both
                    // fields usually start with the same text.
                    foreach (DataColumn dc in dbResult.DataTable.Columns)
                    { AddQueryColumn(dc.ColumnName, dc.Caption, SystemTypeConvert.ToGeneralDbType(dc.DataType)); }
                }
                else
                {
                    ShowWarning("根据查询语句获取列错误，请手工增加显示列。详细错误信息：\n" + dbResult.LastErrorMsg);
                }
            });
        }

        /// <summary>
        /// 增加一个查询列行按钮事件
        /// </summary>
        /// <param name="sender">源</param>
        /// <param name="e">事件</param>
        private void btnAddColumn_Click(object sender, RoutedEventArgs e)
        {
            // A blank column typed as String gets the Text cell type; the user fills in the field
            // name and caption in the settings panel.
            AddQueryColumn(string.Empty, string.Empty, GeneralDbType.String);
        }

        /// <summary>
        /// 删除列行记录按钮事件
        /// </summary>
        /// <param name="sender">源</param>
        /// <param name="e">事件</param>
        private void btnDeleteColumn_Click(object sender, RoutedEventArgs e)
        {
            // Only the single SelectedItem is deleted, even when several rows are selected.
            // DataRowView.Delete marks a stored row Deleted so the save can remove it, and a row
            // added since the last AcceptChanges is removed outright.
            if (dgQueryColumns.SelectedIndex > -1)
            {
                (dgQueryColumns.SelectedItem as DataRowView).Delete();
            }
        }

        /// <summary>
        /// 数据列行选择更改 
        /// </summary>
        /// <param name="sender">源</param>
        /// <param name="e">事件</param>
        private void dgQueryColumns_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The selected row becomes the DataContext of the column settings panel, so edits
            // there write straight into that row. With no selection the cast gives null and the
            // panel's bindings are emptied.
            DataRowView currColumn = dgQueryColumns.SelectedItem as DataRowView;
            grdColumnSets.DataContext = currColumn;
        }
        #endregion

        #region 数据录入控件部分
        /// <summary>
        /// 增加一个查询条件明细控件位置定义
        /// </summary>
        /// <param name="ctrlType">控件类型</param>
        /// <param name="f">表字段/标签名称</param>
        private void AddQueryDetail(int ctrlType, string f)
        {
            // Works like AddQueryColumn: MENU_ID and SUB_ID come from the entity on the design
            // tab, and ORDERNO is the largest visible order plus one.
            IDynamicEntity entity = tabDesignArea.DataContext as IDynamicEntity;
            DataView dv = dgQueryDetails.ItemsSource as DataView;
            int maxOrder = 0;
            foreach (DataRowView dr in dv)
            {
                if (maxOrder < (dr[DataEntityConst.FIELD_ORDERNO]).ToInt32(0))
                {
                    maxOrder = (dr[DataEntityConst.FIELD_ORDERNO]).ToInt32(0);
                }
            }
            maxOrder++;

            // The row is filled while AddNew keeps it pending and is committed by EndEdit, so a
            // following call in btnBuildDetails_Click counts its ORDERNO.
            DataRowView row = dv.AddNew();
            row[DataEntityConst.FIELD_MENU_ID] = entity[DataEntityConst.FIELD_MENU_ID];
            row[DataEntityConst.FIELD_SUB_ID] = entity[DataEntityConst.FIELD_SUB_ID];
            row[DataEntityConst.FIELD_ORDERNO] = maxOrder;
            row[DataEntityConst.FIELD_ROWPOS] = 0;
            row[DataEntityConst.FIELD_CTRLTYPE] = ctrlType;
            row[DataEntityConst.FIELD_CTRLWIDTH] = string.Empty;
            row[DataEntityConst.FIELD_CTRLHEIGHT] = string.Empty;
            row[DataEntityConst.FIELD_CTRLMARGIN] = string.Empty;
            // A Text control is a label, so f is its displayed text and it has no field name.
            // Every other control type is bound to the field f and shows no text. Example:
            // AddQueryDetail(Text, "Amount") stores TEXTVALUE "Amount" and FIELDNAME "", while
            // AddQueryDetail(EditText, "AMT") stores TEXTVALUE "" and FIELDNAME "AMT".
            row[DataEntityConst.FIELD_TEXTVALUE] = ctrlType == (int)WhereControlType.Text ? f : string.Empty;
            row[DataEntityConst.FIELD_FIELDNAME] = ctrlType == (int)WhereControlType.Text ? string.Empty : f;
            // New detail controls start with the simple-string data type and single-SQL fill, with
            // empty fixed and SQL fill contents for the user to complete.
            row[DataEntityConst.FIELD_DATATYPE] = (int)WhereDateType.SimpleString;
            row[DataEntityConst.FIELD_FILLTYPE] = (int)FillType.SingleSqlFill;
            row[DataEntityConst.FIELD_FILLFIXED] = string.Empty;
            row[DataEntityConst.FIELD_FILLSQL] = string.Empty;
            row.EndEdit();
        }

        /// <summary>
        /// 根据SQL语句创建控件按钮事件
        /// </summary>
        /// <param name="sender">源</param>
        /// <param name="e">事件</param>
        private void btnBuildDetails_Click(object sender, RoutedEventArgs e)
        {
            // Same flow as btnBuildColumn_Click, but run against the detail control grid: confirm
            // before replacing, wrap the SQL, pick the connection, and rebuild only when the query
            // succeeds.
            DataView dv = dgQueryDetails.ItemsSource as DataView;
            if (dv.Count > 0 && ShowQuestion("已经存在的控件将被移除，需要继续吗？") == MessageBoxResult.No)
            {
                return;
            }
            // Only the column list of the wrapped query's single row is used, so the query's own
            // rows have no effect on the result.
            string sql = "SELECT TOP 1 * FROM (" + edtQuerySql.Text + ") AS T";
            int connNo;
            if (!int.TryParse(edtConnNo.Text, out connNo))
            {
                connNo = 1;
            }
            // The callback clears and rebuilds the table only when LastErrorNo is 0; on failure
            // the existing controls stay and a warning carries the server message.
            QueryCreator.ExecuteQueryNoParam(sql, connNo, dbResult =>
            {
                if (dbResult.LastErrorNo == 0)
                {
                    dv.Table.Clear();
                    // Each result column becomes a pair: a label showing the caption, then an edit
                    // box bound to the column name. Example: three result columns give six rows
                    // with orders 1 to 6, label and editor alternating.
                    foreach (DataColumn dc in dbResult.DataTable.Columns)
                    {
                        AddQueryDetail((int)WhereControlType.Text, dc.Caption);
                        AddQueryDetail((int)WhereControlType.EditText, dc.ColumnName); 
                    }
                }
                else
                {
                    ShowWarning("根据查询语句获取列错误，请手工增加控件。详细错误信息：\n" + dbResult.LastErrorMsg);
                }
            });
        }

        /// <summary>
        /// 增加一个查询条件明细控件位置定义按钮事件
        /// </summary>
        /// <param name="sender">源</param>
        /// <param name="e">事件</param>
        private void btnAddDetails_Click(object sender, RoutedEventArgs e)
        {
            // A new edit box with no field name is appended at the end; the user picks the field
            // afterwards.
            AddQueryDetail((int)WhereControlType.EditText, string.Empty);
        }

        /// <summary>
        /// 删除当前选中的数据录入控件
        /// </summary>
        /// <param name="sender">源</param>
        /// <param name="e">事件</param>
        private void btnDeleteDetails_Click(object sender, RoutedEventArgs e)
        {
            // Only the single selected row is deleted; rows added since the last AcceptChanges
            // disappear at once, stored rows are marked Deleted.
            if (dgQueryDetails.SelectedIndex > -1)
            {
                (dgQueryDetails.SelectedItem as DataRowView).Delete();
            }
        }
        #endregion

        #region 各种上移下移处理
        /// <summary>
        /// 上下移动行记录
        /// </summary>
        /// <param name="dg">DataGrid对象</param>
        /// <param name="isUp">上移还是下移</param>
        private void MoveRecord(DataGrid dg, bool isUp)
        {
            // With nothing selected there is nothing to move.
            int currIndex = dg.SelectedIndex;
            if (currIndex == -1) { return; }
            // Positions used below are view positions, which leave out Deleted rows.
            DataView dv = dg.ItemsSource as DataView;

            // In single selection mode one row moves and the returned view row becomes the
            // selected item, so the highlight follows the moved data.
            if(dg.SelectionMode == DataGridSelectionMode.Single)
            {
                DataRowView r = MoveRecord(dv, currIndex, isUp);
                dg.SelectedItem = r;
                return;
            }

            //循环移动记录，这个过程并不需要去读取原来的行记录，所以不会影响性能
            DataRowView[] rr = new DataRowView[dg.SelectedItems.Count];
            // The selected rows are copied first because the selection is cleared and then rebuilt
            // from the moved rows inside the loop; enumerating the live collection while it
            // changes would not work.
            if (isUp)
            {
                // Moving up walks the copied selection from first to last. Example: with rows at
                // view positions 2 and 3 selected in that order, row 2 swaps with 1, then row 3
                // swaps with 2, so the pair ends at 1 and 2.
                for (int i = 0; i < dg.SelectedItems.Count; i++)
                {
                    rr[i] = dg.SelectedItems[i] as DataRowView;
                }
                dg.SelectedItems.Clear();
                foreach (DataRowView row in rr)
                {
                    // The view position of each copied row is looked up again. Swaps exchange
                    // contents and leave the row objects in place, so each copied row is still
                    // found at its own position.
                    int ci = ((System.Collections.IList)dv).IndexOf(row);
                    DataRowView r = MoveRecord(dv, ci, isUp);
                    // When a move hits the top edge MoveRecord returns null and the loop stops;
                    // the rows not yet processed stay where they are and are not reselected.
                    if (r != null)
                    { dg.SelectedItems.Add(r); }
                    else
                    { break; }
                }
            }
            else
            {
                // This loop fills rr in the same order as the up branch, only walking the indexes
                // backwards.
                for (int i = dg.SelectedItems.Count - 1; i >= 0; i--)
                {
                    rr[i] = dg.SelectedItems[i] as DataRowView;
                }
                dg.SelectedItems.Clear();
                // Moving down walks the copied selection from last to first. Example: with
                // positions 2 and 3 selected in that order, row 3 moves to 4 first, then row 2
                // moves to 3, so the pair keeps its order.
                for (int i = rr.Length - 1; i >= 0; i--)
                {
                    DataRowView row = rr[i];
                    int ci = ((System.Collections.IList)dv).IndexOf(row);
                    DataRowView r = MoveRecord(dv, ci, isUp);
                    // A null result means the bottom edge was reached, so the remaining rows stay
                    // put and unselected.
                    if (r != null)
                    { dg.SelectedItems.Add(r); }
                    else
                    { break; }
                }
            }
        }

        /// <summary>
        /// 单行移动行记录
        /// </summary>
        /// <param name="dv">表格显示的数据视图（已删除的行不在其中）</param>
        /// <param name="currIndex">当前行在视图中的索引</param>
        /// <param name="isUp">上移还是下移</param>
        /// <returns>被换后的记录的视图行</returns>
        private DataRowView MoveRecord(DataView dv, int currIndex, bool isUp)
        {
            //无法操作的操作，上移则第一无法上移，下移则最后无法下移
            if ((isUp && currIndex == 0) || (!isUp && currIndex == dv.Count - 1))
            { return null; }

            // c is the row being moved and t its neighbour above or below in the view; both
            // indexes are view positions, so Deleted rows are skipped over.
            DataRow c = dv[currIndex].Row;
            DataRow t;
            if (isUp)
            { t = dv[currIndex - 1].Row; }
            else
            { t = dv[currIndex + 1].Row; }

            // This swaps the contents of the two rows rather than the rows themselves, so both
            // DataRow objects keep their positions in the table. Row t now holds the data that was
            // in the moved row, so its view (the grid's item) is returned for callers to select, to
            // keep the highlight on the moved data.
            DataRow temp = c.Clone();
            // temp holds c's values, because copying t into c first overwrites them; temp is then
            // copied into t to finish the exchange.
            t.CopyTo(c);
            temp.CopyTo(t);
            // Example: moving view position 4 up swaps the contents of rows 4 and 3 and returns
            // the view row at 3, which now holds the moved data.
            return dv[isUp ? currIndex - 1 : currIndex + 1];
        }

        /// <summary>
        /// 上移查询条件数据录入控件按钮事件
        /// </summary>
        /// <param name="sender">源</param>
        /// <param name="e">事件</param>
        private void btnWhereMoveUp_Click(object sender, RoutedEventArgs e)
        {
            // Each move button passes its own grid; MoveRecord picks the single or multi-row path
            // from that grid's SelectionMode.
            MoveRecord(dgQueryParams, true);
        }

        /// <summary>
        /// 下移查询条件数据录入控件按钮事件
        /// </summary>
        /// <param name="sender">源</param>
        /// <param name="e">事件</param>
        private void btnWhereMoveDown_Click(object sender, RoutedEventArgs e)
        {
            // Moving down stops at the last visible row; the swap changes the table's row
            // contents, and SetChildPrimaryKey turns the new row order into ORDERNO values on
            // save.
            MoveRecord(dgQueryParams, false);
        }

        /// <summary>
        /// 上移显示列配置记录按钮事件
        /// </summary>
        /// <param name="sender">源</param>
        /// <param name="e">事件</param>
        private void btnColumnMoveUp_Click(object sender, RoutedEventArgs e)
        {
            // The display column grid moves through the same content swap as the other grids.
            MoveRecord(dgQueryColumns, true);
        }

        /// <summary>
        /// 下移显示列配置记录按钮事件
        /// </summary>
        /// <param name="sender">源</param>
        /// <param name="e">事件</param>
        private void btnColumnMoveDown_Click(object sender, RoutedEventArgs e)
        {
            // At the bottom edge MoveRecord returns null and nothing changes.
            MoveRecord(dgQueryColumns, false);
        }

        /// <summary>
        /// 上移查询条件数据录入控件按钮事件
        /// </summary>
        /// <param name="sender">源</param>
        /// <param name="e">事件</param>
        private void btnDetailsMoveUp_Click(object sender, RoutedEventArgs e)
        {
            // The detail control grid moves through the same content swap as the other grids.
            MoveRecord(dgQueryDetails, true);
        }

        /// <summary>
        /// 下移查询条件数据录入控件按钮事件
        /// </summary>
        /// <param name="sender">源</param>
        /// <param name="e">事件</param>
        private void btnDetailsMoveDown_Click(object sender, RoutedEventArgs e)
        {
            // At the bottom edge MoveRecord returns null and nothing changes.
            MoveRecord(dgQueryDetails, false);
        }

        /// <summary>
        /// 上移子数据页签定义按钮事件
        /// </summary>
        /// <param name="sender">源</param>
        /// <param name="e">事件</param>
        private void btnSubMoveUp_Click(object sender, RoutedEventArgs e)
        {
            // The sub-area tab grid moves through the same content swap as the other grids.
            MoveRecord(dgQuerySubs, true);
        }

        /// <summary>
        /// 下移子数据页签定义按钮事件
        /// </summary>
        /// <param name="sender">源</param>
        /// <param name="e">事件</param>
        private void btnSubMoveDown_Click(object sender, RoutedEventArgs e)
        {
            // At the bottom edge MoveRecord returns null and nothing changes.
            MoveRecord(dgQuerySubs, false);
        }
        #endregion

        #region 查询条件部分
        /// <summary>
        /// 增加一个查询条件定义
        /// </summary>
        /// <param name="ctrlType">控件类型</param>
        /// <param name="p">查询条件</param>
        /// <param name="isInsertAdd">是否是插入行</param>
        /// <param name="isSelect">是否选中新增加的数据行</param>
        private void AddQueryParam(int ctrlType, string p, bool isInsertAdd, bool isSelect)
        {
            // Unlike the other Add methods, this one works on the DataTable itself, so the new row
            // can be placed at a table position with InsertAt.
            IDynamicEntity entity = tabDesignArea.DataContext as IDynamicEntity;
            DataTable dt = (dgQueryParams.ItemsSource as DataView).Table;
            int maxOrder = 0;
            // The table still holds Deleted rows, and reading a field of a Deleted row throws, so
            // they are skipped. Example: visible orders 1 and 4 with a deleted row that had order
            // 9 give a new order of 5.
            foreach (DataRow dr in dt.Rows)
            {
                if (dr.RowState == DataRowState.Deleted) { continue; }
                if (maxOrder < (dr[DataEntityConst.FIELD_ORDERNO]).ToInt32(0))
                {
                    maxOrder = (dr[DataEntityConst.FIELD_ORDERNO]).ToInt32(0);
                }
            }
            maxOrder++;

            // NewRow creates a detached row with this table's schema; it joins the table only at
            // the InsertAt or Add below.
            DataRow row = dt.NewRow();
            row[DataEntityConst.FIELD_MENU_ID] = entity[DataEntityConst.FIELD_MENU_ID];
            row[DataEntityConst.FIELD_SUB_ID] = entity[DataEntityConst.FIELD_SUB_ID];
            row[DataEntityConst.FIELD_ORDERNO] = maxOrder;
            row[DataEntityConst.FIELD_ROWPOS] = 0;
            row[DataEntityConst.FIELD_CTRLTYPE] = ctrlType;
            row[DataEntityConst.FIELD_CTRLWIDTH] = string.Empty;
            row[DataEntityConst.FIELD_CTRLHEIGHT] = string.Empty;
            row[DataEntityConst.FIELD_CTRLMARGIN] = string.Empty;
            // A Text control is a caption label: it shows p, has input type -1, no operator and no
            // parameter name. Any other control is an input bound to parameter p with input type 0
            // and the "=" operator. Example: btnBuildWhere_Click passes "\"CODE\"" for the label
            // and "CODE" for the editor.
            row[DataEntityConst.FIELD_TEXTVALUE] = ctrlType == (int)WhereControlType.Text ? p : string.Empty;
            row[DataEntityConst.FIELD_INPUTTYPE] = ctrlType == (int)WhereControlType.Text ? -1 : 0;
            row[DataEntityConst.FIELD_WHEREOPER] = ctrlType == (int)WhereControlType.Text ? "" : "=";
            row[DataEntityConst.FIELD_PARAMNAME] = ctrlType == (int)WhereControlType.Text ? string.Empty : p;
            row[DataEntityConst.FIELD_DATATYPE] = (int)WhereDateType.SimpleString;
            row[DataEntityConst.FIELD_FILLTYPE] = (int)FillType.SingleSqlFill;
            row[DataEntityConst.FIELD_FILLFIXED] = string.Empty;
            row[DataEntityConst.FIELD_FILLSQL] = string.Empty;
            row[DataEntityConst.FIELD_TREESQL] = string.Empty;
            row[DataEntityConst.FIELD_TREE_CODERULE] = string.Empty;
            // New conditions start with the Method button type and empty script and confirmation
            // texts; SetButtonScriptText labels the script box from this type.
            row[DataEntityConst.FIELD_BUTTONTYPE] = (int)ButtonType.Method;
            row[DataEntityConst.FIELD_BUTTONSCRIPT] = string.Empty;
            row[DataEntityConst.FIELD_BUTTONQUESTION] = string.Empty;

            // In insert mode the new row takes the selected row's table position and pushes that
            // row down. Without a selection, or in append mode, it goes at the end. ORDERNO is
            // still max plus one either way; the save renumbers rows by table position.
            if (isInsertAdd && dgQueryParams.SelectedIndex > -1)
            {
                // The index is taken from dt.Rows, which counts Deleted rows, rather than from the
                // grid's view position.
                int index = dt.Rows.IndexOf((dgQueryParams.SelectedItem as DataRowView).Row);
                dt.Rows.InsertAt(row, index);
            }
            else
            {
                dt.Rows.Add(row);
            }

            // The new row becomes the only selected row; bulk builders pass false so the selection
            // is left alone while many rows are added.
            if (isSelect)
            {
                dgQueryParams.SelectedItems.Clear();
                dgQueryParams.SelectedIndex = dt.Rows.IndexOf(row);
            }
        }

        /// <summary>
        /// 根据SQL语句创建条件按钮事件
        /// </summary>
        /// <param name="sender">源</param>
        /// <param name="e">事件</param>
        private void btnBuildWhere_Click(object sender, RoutedEventArgs e)
        {
            // Rebuilds the condition rows from the parameters found in the SQL text; no query is
            // run, so this works even when the SQL cannot execute yet.
            DataView dv = dgQueryParams.ItemsSource as DataView;
            // The question is asked only when conditions already exist; No leaves everything
            // unchanged.
            if (dv.Count > 0 && ShowQuestion("已经存在的条件将被移除，需要继续吗？") == MessageBoxResult.No)
            {
                return;
            }
            // GetQueryParam returns regex matches over the SQL text. Substring(1) drops each
            // match's first character before the name is stored.
            var r = QueryCreator.GetQueryParam(edtQuerySql.Text);
            // The table is cleared right after the confirmation, so a SQL text with no parameters
            // leaves the condition grid empty.
            dv.Table.Clear();
            // The list removes repeats: a parameter used twice in the SQL yields one label and
            // editor pair, not two. List.Contains compares strings with ordinal equality, so names
            // that differ only in case are both kept.
            List<string> added = new List<string>();
            foreach (Match m in r)
            {
                string s = m.Value.Substring(1);
                if (!added.Contains(s))
                {
                    added.Add(s);
                    // Each parameter becomes a quoted caption label followed by an input control;
                    // isSelect is false so selection isn't redone for every row.
                    AddQueryParam((int)WhereControlType.Text, "\""+s+ "\"", false, false);
                    AddQueryParam((int)WhereControlType.EditText, s, false, false);
                }
            }
        }

        /// <summary>
        /// 增加一个查询条件按钮事件
        /// </summary>
        /// <param name="sender">源</param>
        /// <param name="e">事件</param>
        private void btnAddWhere_Click(object sender, RoutedEventArgs e)
        {
            // A new input condition with no parameter name is appended and selected, so its
            // settings panel opens on it.
            AddQueryParam((int)WhereControlType.EditText, string.Empty, false, true);
        }

        /// <summary>
        /// 插入一个查询条件按钮事件
        /// </summary>
        /// <param name="sender">源</param>
        /// <param name="e">事件</param>
        private void btnInsWhere_Click(object sender, RoutedEventArgs e)
        {
            // Like btnAddWhere_Click, but the new condition goes above the selected row when there
            // is one.
            AddQueryParam((int)WhereControlType.EditText, string.Empty, true, true);
        }

        /// <summary>
        /// 删除所有选中的查询条件
        /// </summary>
        /// <param name="sender">源</param>
        /// <param name="e">事件</param>
        private void btnDeleteWhere_Click(object sender, RoutedEventArgs e)
        {
            // Nothing happens when the grid isn't bound to a DataView or no row is selected.
            if (!(dgQueryParams.ItemsSource is DataView) || dgQueryParams.SelectedItems.Count == 0)
            {
                return;
            }
            // The selected rows are copied before deleting because each Delete removes a row from
            // the view and so from SelectedItems, which would change the collection during the
            // loop.
            DataRowView[] ss = new DataRowView[dgQueryParams.SelectedItems.Count];
            for (int i = 0; i < dgQueryParams.SelectedItems.Count; i++)
            { ss[i] = dgQueryParams.SelectedItems[i] as DataRowView; }
            // Added rows vanish at once; stored rows are marked Deleted and stay in the table for
            // the save.
            foreach (var s in ss)
            { s.Delete(); }
        }

        /// <summary>
        /// 查询条件控件的快捷键
        /// </summary>
        /// <param name="sender">源</param>
        /// <param name="e">事件</param>
        private void dgQueryParams_KeyUp(object sender, KeyEventArgs e)
        {
            // Any exception from copy or paste, such as clipboard text that isn't Base64 or isn't
            // a serialized table, is shown as an error instead of escaping the key handler.
            try
            {
                // Only Ctrl+C and Ctrl+V are handled; other keys and unmodified presses fall
                // through.
                if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                {
                    if (e.Key == Key.C)
                    {
                        var dt = (dgQueryParams.ItemsSource as DataView).Table;
                        if (dt == null) return;
                        if (dgQueryParams.SelectedItems.Count == 0) return;
                        // DataTable.Clone copies the schema without rows, so the clipboard holds
                        // only the selected rows, in SelectedItems order.
                        DataTable dataTable = dt.Clone();
                        foreach (var dataRowView in dgQueryParams.SelectedItems)
                        {
                            DataRow dr = dataTable.NewRow();
                            (dataRowView as DataRowView).Row.CopyTo(dr);
                            dataTable.Rows.Add(dr);
                        }
                        // The table is serialized by StoreBase and Base64-encoded so it can travel
                        // as plain clipboard text, including between this page and another
                        // instance of it.
                        Clipboard.SetText(Convert.ToBase64String(StoreBase.ToBytes(dataTable, false)));
                    }
                    else if (e.Key == Key.V)
                    {
                        var dt = (dgQueryParams.ItemsSource as DataView).Table;
                        if (dt == null) return;
                        string srcData = Clipboard.GetText();
                        // Empty or whitespace-only clipboard text ends the paste silently.
                        if (string.IsNullOrWhiteSpace(srcData)) return;
                        // Content that deserializes to anything other than a DataTable ends the
                        // paste silently through the as cast.
                        DataTable dataTable = StoreBase.FromBytes(Convert.FromBase64String(srcData)) as DataTable;
                        if (dataTable == null) return;
                        // A DataRow belongs to the table that made it, so each row's values are
                        // copied into a new row of this table before the deserialized table is
                        // cleared.
                        DataRow[] drs = Array.ConvertAll(dataTable.Select(), srcRow => { DataRow newRow = dt.NewRow(); newRow.ItemArray = srcRow.ItemArray; return newRow; });
                        dataTable.Clear();
                        // Each pasted row is inserted at the same position, so the copied rows end
                        // up in reverse order. Example: rows A and B pasted with position 2
                        // selected leave B at 2 and A at 3. Without a selection they are appended
                        // in order.
                        int index = dgQueryParams.SelectedIndex;
                        foreach (var dataRow in drs)
                        {
                            // SelectedIndex is a view position but is used here as a table index
                            // for InsertAt.
                            if (index > -1)
                            {
                                dt.Rows.InsertAt(dataRow, index);
                            }
                            else
                            {
                                dt.Rows.Add(dataRow);
                            }
                        }
                        // The selection is cleared after pasting, so no old row stays highlighted
                        // among the new ones.
                        dgQueryParams.SelectedItems.Clear();
                    }
                }
            }
            catch (Exception ex)
            {
                WpfCtrlUtils.ShowError(null, ex.Message);
            }
        }

        /// <summary>
        /// 显示中文字典窗口
        /// </summary>
        /// <param name="sender">源</param>
        /// <param name="e">事件</param>
        private void FillButton_Click(object sender, RoutedEventArgs e)
        {
            // The button sits inside a grid row, so its DataContext is that row's DataRowView. The
            // dialog edits the underlying DataRow and is opened with mode 1.
            Button button = sender as Button;
            DataRow dr = (button.DataContext as DataRowView).Row;
            // ShowDialog blocks until the dialog closes, so its changes are in the row before the
            // handler returns.
            new Tellera401_Content(1, dr).ShowDialog();
        }

        /// <summary>
        /// 显示树形SQL窗口
        /// </summary>
        /// <param name="sender">源</param>
        /// <param name="e">事件</param>
        private void TreeButton_Click(object sender, RoutedEventArgs e)
        {
            // Same as FillButton_Click, but the dialog is opened with mode 2 on the clicked row.
            Button button = sender as Button;
            DataRow dr = (button.DataContext as DataRowView).Row;
            new Tellera401_Content(2, dr).ShowDialog();
        }

        /// <summary>
        /// 控件选择改变事件
        /// </summary>
        /// <param name="sender">源</param>
        /// <param name="e">事件</param>
        private void dgQueryParams_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //需要首先更新，以确定当前行的变更状态一致
            var scriptBinding = edtChangedScript.GetBindingExpression(TextBox.TextProperty);
            // Pushing the script box's pending text before grdChangedScript gets the new row keeps
            // the edit on the row it was typed for.
            if (scriptBinding != null) { scriptBinding.UpdateSource(); };

            // currParam is null when the selection is cleared; the panels below are then unbound.
            DataRowView currParam = dgQueryParams.SelectedItem as DataRowView;
            // Control, input and button type changes of the shown row are followed by
            // Tellera401_DataPropertyChanged; the row shown before is let go.
            DataRowView lastParam = grdParamSets.DataContext as DataRowView;
            // Without removing the handler from the previous row, edits to that row could still
            // run the handler against whichever row is selected.
            if (lastParam != null) { lastParam.PropertyChanged -= Tellera401_DataPropertyChanged; }
            if (currParam != null) { currParam.PropertyChanged += Tellera401_DataPropertyChanged; }
            // The settings panel and the change-script panel share the selected row as their
            // DataContext.
            grdParamSets.DataContext = currParam;
            grdChangedScript.DataContext = currParam;
            // The script label is refreshed for the new row's button type, because that type only
            // changes the label through the property handler.
            SetButtonScriptText();

            // The pinyin checkbox and SQL bindings are pushed before grdPinyinCode's DataContext
            // changes, so their pending edits are saved to the previous row.
            var pinyinCodeBinding = cbTextIsPinyinCode.GetBindingExpression(CheckBox.IsCheckedProperty);
            if (pinyinCodeBinding != null) { pinyinCodeBinding.UpdateSource(); };
            var pinyinSqlBinding = edtPinyinCodeSql.GetBindingExpression(TextBox.TextProperty);
            if (pinyinSqlBinding != null) { pinyinSqlBinding.UpdateSource(); };

            grdPinyinCode.DataContext = currParam;
        }

        /// <summary>
        /// 字段/控件名称属性变更事件
        /// </summary>
        /// <param name="sender">源</param>
        /// <param name="e">事件</param>
        private void Tellera401_DataPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The handler works on dgQueryParams.SelectedItem, the row it was attached to in
            // dgQueryParams_SelectionChanged; with no selection there is nothing to adjust.
            if (dgQueryParams.SelectedItem == null) { return; }

            //在下拉更改时，立刻更新属性的其他值
            if (e.PropertyName == DataEntityConst.FIELD_CTRLTYPE)
            {
                DataRowView dr = dgQueryParams.SelectedItem as DataRowView;
                int uiType = (dr[DataEntityConst.FIELD_CTRLTYPE]).ToInt32(0);
                // Checkbox and radio controls get input type -1 and no parameter name, the same
                // values AddQueryParam gives to caption labels.
                if (uiType == (int)WhereControlType.CheckBox || uiType == (int)WhereControlType.RadioButton)
                {
                    //复选或单选不像其他控件，需要指定内容
                    dr[DataEntityConst.FIELD_INPUTTYPE] = -1;
                    dr[DataEntityConst.FIELD_PARAMNAME] = string.Empty;
                }
                // The date type follows the new control type: Month gives DateOnly, Tree gives
                // ComplexString, and checkbox or radio give SimpleString. Example: switching a
                // control to Tree sets DATATYPE to ComplexString, and switching to EditText leaves
                // the previous value.
                if (uiType == (int)WhereControlType.Month)
                { dr[DataEntityConst.FIELD_DATATYPE] = (int)WhereDateType.DateOnly; }
                else if (uiType == (int)WhereControlType.Tree)
                { dr[DataEntityConst.FIELD_DATATYPE] = (int)WhereDateType.ComplexString; }
                else if(uiType==(int)WhereControlType.CheckBox || uiType==(int)WhereControlType.RadioButton)
                { dr[DataEntityConst.FIELD_DATATYPE] = (int)WhereDateType.SimpleString; }
            }
            else if (e.PropertyName == DataEntityConst.FIELD_INPUTTYPE)
            {
                DataRowView dr = dgQueryParams.SelectedItem as DataRowView;
                int iType = (dr[DataEntityConst.FIELD_INPUTTYPE]).ToInt32(0);
                // Any input type other than Equal clears the operator. Example: a row built with
                // "=" loses it as soon as its input type is changed to anything but Equal.
                if (iType != (int)WhereInupytType.Equal)
                {
                    dr[DataEntityConst.FIELD_WHEREOPER] = string.Empty;
                }
            }
            else if (e.PropertyName == DataEntityConst.FIELD_BUTTONTYPE)
            {
                // A new button type changes the meaning of the script box, so its label is set
                // again.
                SetButtonScriptText();
            }
        }

        /// <summary>
        /// 根据按钮的种类设置脚本标签的文字
        /// </summary>
        private void SetButtonScriptText()
        {
            // With no selected condition the label keeps its previous text.
            DataRowView currParam = dgQueryParams.SelectedItem as DataRowView;
            if(currParam==null) { return; }
            int buttonType = (currParam[DataEntityConst.FIELD_BUTTONTYPE]).ToInt32(0);
            // Report, Excel, SubWindow and Service each get their own label; Method and any other
            // value get the generic label.
            switch (buttonType)
            {
                case (int)ButtonType.Report:
                    lblButtonScript.Text = "报表模板：";
                    break;
                case (int)ButtonType.Excel:
                    lblButtonScript.Text = "EXCEL模板：";
                    break;
                case (int)ButtonType.SubWindow:
                    lblButtonScript.Text = "子窗口路径：";
                    break;
                case (int)ButtonType.Service:
                    lblButtonScript.Text = "调用服务信息：";
                    break;
                default:
                    lblButtonScript.Text = "内容：";
                    break;
            }
        }
        #endregion

        #region 表格基本部分
        /// <summary>
        /// 设置数据实体的赋值
        /// </summary>
        /// <param name="entity">数据实体</param>
        /// <param name="isMain">主表还是子表</param>
        private void SetSchemeEntity(IDynamicEntity entity,bool isMain)
        {
            // Defaults for a new scheme come from the current tree node, which while adding is the
            // parent (a system node for a master, a master node for a sub-scheme).
            NodeData data = _currentNode.Tag as NodeData;
            entity[DataEntityConst.FIELD_SYS_ID] = data.SysID;
            entity[DataEntityConst.FIELD_MENU_ID] = data.MenuID;
            // SUB_ID starts at 0 for both kinds; for a sub-scheme the user must type it, and
            // btnSave rejects values of 0 or less.
            entity[DataEntityConst.FIELD_SUB_ID] = 0;

            //其他特殊赋值放在这里
            entity[DataEntityConst.FIELD_SHOWPARAMAREA] = isMain;
            entity[DataEntityConst.FIELD_PARAMPOS] = (int)WhereControlPos.None;
            entity[DataEntityConst.FIELD_SHOWDATAGRID] = true;
            entity[DataEntityConst.FIELD_DETAILSPOS] = (int)WhereControlPos.None;
            entity[DataEntityConst.FIELD_GRIDLINESTYLE] = (int)GridLineStyle.Dark;
            // The color pickers are reset directly; btnSave copies the pickers' values back into
            // ALTROWBG and GRIDLINECOLOR.
            edtAltRowBG.SelectedColor = Colors.White;
            edtGridLineColor.SelectedColor = Colors.Gray; 
        }

        /// <summary>
        /// 增加方案事件
        /// </summary>
        /// <param name="sender">源</param>
        /// <param name="e">事件</param>
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            // Only enabled on a system node by SetButtonEnabled; _currentNode stays on that node
            // during the add, and btnSave uses its node type to choose a master insert.
            if (_currentNode == null) { return; }
            NodeData data = _currentNode.Tag as NodeData;
            // The new entity is built from _currentTable, the main-record table kept by the last
            // GetDynamicSet, so it has the same columns as a stored scheme.
            DynamicEntity entity = (_currentTable.NewRow()).ToDynamicEntity<DynamicEntity>();
            SetSchemeEntity(entity, true);
            // The detail tables are cleared in place rather than replaced, so the same _dynamicSet
            // and table names are reused for the new scheme's rows.
            foreach(TelleraDataTable dt in _dynamicSet)
            { dt.Clear(); }
            // BindInterface stamps MENU_ID from the node; a system node carries MenuID 0, so the
            // user must type the id in edtMenuId, which is editable only in this state.
            BindInterface(data, entity, _dynamicSet);
            tabDesignArea.SelectedIndex = 0;

            // Add status locks the tree and enables Save and Cancel until the scheme is saved or
            // cancelled.
            SetButtonEnabled((int)OperStatus.Add);
        }

        /// <summary>
        /// 删除方案事件
        /// </summary>
        /// <param name="sender">源</param>
        /// <param name="e">事件</param>
        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            // Deleting is only possible in Normal status, so a scheme being added or edited can't
            // be deleted mid-way.
            if (_currentNode == null) { return; }
            if (_operStatus == (int)OperStatus.Normal)
            {
                if (ShowQuestion("您确认要删除当前方案项吗？如果有子方案项，也将一并删除。") == MessageBoxResult.No)
                { return; }
                IDynamicEntity entity = tabDesignArea.DataContext as IDynamicEntity;
                // The service delete runs inside the wait prompt; the second delegate updates the
                // tree once it returns.
                ShowWaitPromptAsync("", ee =>
                {
                    PlatformDesingerService.Tellera401_Delete(DbValueConvert.ToInt32(entity[DataEntityConst.FIELD_MENU_ID], 0));
                }, ee =>
                {
                    // The node is captured first because selecting the parent fires
                    // SelectedItemChanged, which replaces _currentNode and loads the parent's
                    // data.
                    TelleraTreeViewItem x = _currentNode;
                    tvSystem.SetSelectedItem(x.ParentItem);
                    // The node is removed after the parent is selected, so the tree never has the
                    // removed node selected.
                    x.ParentItem.Items.Remove(x);
                });
            }
        }

        /// <summary>
        /// 增加子方案按钮事件
        /// </summary>
        /// <param name="sender">源</param>
        /// <param name="e">事件</param>
        private void btnSubAdd_Click(object sender, RoutedEventArgs e)
        {
            // Only enabled on a master node; the new sub-scheme inherits that node's system and
            // menu ids through SetSchemeEntity and BindInterface.
            if (_currentNode == null) { return; }
            NodeData data = _currentNode.Tag as NodeData;
            DynamicEntity entity = (_currentTable.NewRow()).ToDynamicEntity<DynamicEntity>();
            // isMain false starts the sub-scheme without the parameter area.
            SetSchemeEntity(entity, false);
            foreach (TelleraDataTable dt in _dynamicSet)
            { dt.Clear(); }
            // MENU_ID comes from the master node, so only SUB_ID and the title must be entered
            // before saving.
            BindInterface(data, entity, _dynamicSet);
            tabDesignArea.SelectedIndex = 0;
            SetButtonEnabled((int)OperStatus.Add);
        }

        /// <summary>
        /// 删除子方案按钮事件
        /// </summary>
        /// <param name="sender">源</param>
        /// <param name="e">事件</param>
        private void btnSubDelete_Click(object sender, RoutedEventArgs e)
        {
            // Same flow as btnDelete_Click, but the service gets both MENU_ID and SUB_ID so only
            // that sub-scheme is addressed.
            if (_currentNode == null) { return; }
            if (_operStatus == (int)OperStatus.Normal)
            {
                if (ShowQuestion("您确认要删除当前子方案项吗？") == MessageBoxResult.No)
                { return; }
                IDynamicEntity entity = tabDesignArea.DataContext as IDynamicEntity;
                ShowWaitPromptAsync("", ee =>
                {
                    PlatformDesingerService.Tellera401_Save_btnSubDelete_Click(
                        DbValueConvert.ToInt32(entity[DataEntityConst.FIELD_MENU_ID], 0), 
                        DbValueConvert.ToInt32(entity[DataEntityConst.FIELD_SUB_ID], 0));
                }, ee =>
                {
                    // The node is captured before the parent is selected, because that selection
                    // replaces _currentNode.
                    TelleraTreeViewItem x = _currentNode;
                    tvSystem.SetSelectedItem(x.ParentItem);
                    x.ParentItem.Items.Remove(x);
                });
            }
        }

        /// <summary>
        /// 编辑方案按钮事件
        /// </summary>
        /// <param name="sender">源</param>
        /// <param name="e">事件</param>
        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            // Edit only unlocks the form; nothing is reloaded, so the bound entity and tables are
            // edited in place.
            if (_currentNode == null) { return; }
            SetButtonEnabled((int)OperStatus.Edit);
        }

        /// <summary>
        /// 增加方案数据参数
        /// </summary>
        /// <param name="entity">数据实体</param>
        /// <param name="ps">参数列表</param>
        private void AddSchemeParam(IDynamicEntity entity, List<EDbParameter> ps)
        {
            // These parameters are shared by all three save paths; master-only fields are added by
            // the callers. String sizes are passed with each parameter, such as 100 for SUB_TITLE
            // and CHECKBOX_FIELD.
            ps.Add(new EDbParameter("MENU_ID", GeneralDbType.Int32, 0, entity[DataEntityConst.FIELD_MENU_ID]));
            ps.Add(new EDbParameter("SUB_ID", GeneralDbType.Int32, 0, entity[DataEntityConst.FIELD_SUB_ID]));
            ps.Add(new EDbParameter("SUB_TITLE", GeneralDbType.String, 100, entity[DataEntityConst.FIELD_SUB_TITLE]));
            ps.Add(new EDbParameter("ISAUTOQUERY", GeneralDbType.Boolean, 0, entity[DataEntityConst.FIELD_ISAUTOQUERY]));
            // A null query SQL is sent as an empty string rather than as a null value.
            ps.Add(new EDbParameter("QUERYSQL", GeneralDbType.Text, 0, DbValueConvert.ToString(entity[DataEntityConst.FIELD_QUERYSQL], "")??string.Empty));
            ps.Add(new EDbParameter("ISPOPUP", GeneralDbType.Boolean, 0, entity[DataEntityConst.FIELD_ISPOPUP]));
            ps.Add(new EDbParameter("ISPOPUPMAX", GeneralDbType.Boolean, 0, entity[DataEntityConst.FIELD_ISPOPUPMAX]));
            ps.Add(new EDbParameter("POPUPWIDTH", GeneralDbType.Int32, 0, entity[DataEntityConst.FIELD_POPUPWIDTH]));
            ps.Add(new EDbParameter("POPUPHEIGHT", GeneralDbType.Int32, 0, entity[DataEntityConst.FIELD_POPUPHEIGHT]));
            ps.Add(new EDbParameter("CONNNO", GeneralDbType.Int32, 0, entity[DataEntityConst.FIELD_CONNNO]));
            ps.Add(new EDbParameter("SHOWPARAMAREA", GeneralDbType.Boolean, 0, entity[DataEntityConst.FIELD_SHOWPARAMAREA]));
            ps.Add(new EDbParameter("PARAMPOS", GeneralDbType.Int32, 0, entity[DataEntityConst.FIELD_PARAMPOS]));
            ps.Add(new EDbParameter("SHOWDATAGRID", GeneralDbType.Boolean, 0, entity[DataEntityConst.FIELD_SHOWDATAGRID]));
            ps.Add(new EDbParameter("FROZENCOL", GeneralDbType.Int32, 0, entity[DataEntityConst.FIELD_FROZENCOL]));
            ps.Add(new EDbParameter("ALTROWBG", GeneralDbType.Int32, 0, entity[DataEntityConst.FIELD_ALTROWBG]));
            ps.Add(new EDbParameter("HASCHECKBOX", GeneralDbType.Boolean, 0, entity[DataEntityConst.FIELD_HASCHECKBOX]));
            ps.Add(new EDbParameter("CHECKBOX_FIELD", GeneralDbType.String, 100, entity[DataEntityConst.FIELD_CHECKBOX_FIELD]));
            ps.Add(new EDbParameter("GRIDLINESTYLE", GeneralDbType.Int32, 0, entity[DataEntityConst.FIELD_GRIDLINESTYLE]));
            ps.Add(new EDbParameter("GRIDLINECOLOR", GeneralDbType.Int32, 0, entity[DataEntityConst.FIELD_GRIDLINECOLOR]));
            ps.Add(new EDbParameter("GRIDROWHEIGHT", GeneralDbType.Int32, 0, entity[DataEntityConst.FIELD_GRIDROWHEIGHT]));
            ps.Add(new EDbParameter("SHOWDETAILS", GeneralDbType.Boolean, 0, entity[DataEntityConst.FIELD_SHOWDETAILS]));
            ps.Add(new EDbParameter("DETAILSPOS", GeneralDbType.Int32, 0, entity[DataEntityConst.FIELD_DETAILSPOS]));
            ps.Add(new EDbParameter("SHOWSUBAREA", GeneralDbType.Boolean, 0, entity[DataEntityConst.FIELD_SHOWSUBAREA]));
            ps.Add(new EDbParameter("SUBAREAHEIGHT", GeneralDbType.Int32, 0, entity[DataEntityConst.FIELD_SUBAREAHEIGHT]));
            ps.Add(new EDbParameter("PREVWIDTH", GeneralDbType.Int32, 0, entity[DataEntityConst.FIELD_PREVWIDTH]));
            ps.Add(new EDbParameter("ISDATAFROMPARENT", GeneralDbType.Boolean, 0, entity[DataEntityConst.FIELD_ISDATAFROMPARENT]));
            ps.Add(new EDbParameter("DATAPARENTINDEX", GeneralDbType.Int32, 0, entity[DataEntityConst.FIELD_DATAPARENTINDEX]));
        }

        /// <summary>
        /// 保存增加查询方案主体数据
        /// </summary>
        /// <param name="entity">数据实体</param>
        private void SaveAddedSchemeData(IDynamicEntity entity)
        {
            // A master insert sends the shared parameters plus the system id and the menu fields
            // that only masters carry.
            List<EDbParameter> ps = new List<EDbParameter>();
            this.AddSchemeParam(entity, ps);
            ps.Add(new EDbParameter("SYS_ID", GeneralDbType.Int32, 0, entity[DataEntityConst.FIELD_SYS_ID]));
            ps.Add(new EDbParameter("MENU_SITE", GeneralDbType.String, 6, entity[DataEntityConst.FIELD_MENU_SITE]));
            ps.Add(new EDbParameter("MENU_NAME", GeneralDbType.String, 60, entity[DataEntityConst.FIELD_MENU_NAME]));
            ps.Add(new EDbParameter("DLL_NAME", GeneralDbType.String, 100, entity[DataEntityConst.FIELD_DLL_NAME]));
            ps.Add(new EDbParameter("URL_ADDRESS", GeneralDbType.String, 100, entity[DataEntityConst.FIELD_URL_ADDRESS]));

            // A non-empty message from the service means the insert failed; the status stays Add
            // so the user can correct the values and save again.
            string resultMsg = PlatformDesingerService.Tellera401_Save_SaveAddedSchemeData(ps);
            if (!string.IsNullOrWhiteSpace(resultMsg))
            {
                // _isSaving is reset on this path because btnSave set it before calling here and
                // nothing later would clear it.
                _isSaving = false;
                ShowWarning(resultMsg);
                return;
            }
            // On success a master node is added under the current system node, with TreeId set to
            // MENU_ID as ShowQuerySchemeNode does.
            TelleraTreeViewItem node = new TelleraTreeViewItem();
            NodeData data = new NodeData()
            {
                NodeType = (int)SchemeNodeType.MasterType,
                SysID = DbValueConvert.ToInt32(entity[DataEntityConst.FIELD_SYS_ID], 0),
                MenuID = DbValueConvert.ToInt32(entity[DataEntityConst.FIELD_MENU_ID], 0),
                SubID = 0
            };
            node.Tag = data;
            node.TreeId = (entity[DataEntityConst.FIELD_MENU_ID]).ToString();
            node.Header = (entity[DataEntityConst.FIELD_MENU_NAME]).ToString();
            _currentNode.Items.Add(node);
            _currentNode.IsExpanded = true;
            // The new node becomes _currentNode, so the later status update and a following edit
            // act on the new scheme.
            _currentNode = node;
            // The handler is detached while selecting the new node; otherwise SetSelectNode would
            // reload from the service and replace _dynamicSet before SaveAllDetailData saves the
            // detail rows.
            tvSystem.SelectedItemChanged -= tvSystem_SelectedItemChanged;
            tvSystem.SetSelectedItem(_currentNode);
            tvSystem.SelectedItemChanged += tvSystem_SelectedItemChanged;

            // The detail tables are saved only after the main record was accepted, keyed by its
            // MENU_ID and SUB_ID.
            SaveAllDetailData(entity);
        }

        /// <summary>
        /// 保存增加查询方案子体数据
        /// </summary>
        /// <param name="entity">数据实体</param>
        private void SaveAddedSubData(IDynamicEntity entity)
        {
            // A sub-scheme insert sends only the shared parameters, since menu fields belong to
            // the master.
            List<EDbParameter> ps = new List<EDbParameter>();
            this.AddSchemeParam(entity, ps);

            string resultMsg = PlatformDesingerService.Tellera401_Save_SaveAddedSubData(ps);

            // A non-empty message means failure; Add status is kept and _isSaving released so the
            // user can retry.
            if (!string.IsNullOrEmpty(resultMsg))
            {
                _isSaving = false;
                ShowWarning(resultMsg);
                return;
            }
            // The new sub-scheme node goes under the current master node and is selected with the
            // handler detached, for the same reason as in SaveAddedSchemeData.
            TelleraTreeViewItem node = new TelleraTreeViewItem();
            NodeData data = new NodeData()
            {
                NodeType = (int)SchemeNodeType.SubType,
                SysID = DbValueConvert.ToInt32(entity[DataEntityConst.FIELD_SYS_ID], 0),
                MenuID = DbValueConvert.ToInt32(entity[DataEntityConst.FIELD_MENU_ID], 0),
                SubID = DbValueConvert.ToInt32(entity[DataEntityConst.FIELD_SUB_ID], 0)
            };
            node.Tag = data;
            node.TreeId = (entity[DataEntityConst.FIELD_MENU_ID]).ToString();
            // The node header is the sub-scheme title, as in the tree built by
            // ShowQuerySchemeNode.
            node.Header = (entity[DataEntityConst.FIELD_SUB_TITLE]).ToString();
            _currentNode.Items.Add(node);
            _currentNode.IsExpanded = true;
            _currentNode = node;
            tvSystem.SelectedItemChanged -= tvSystem_SelectedItemChanged;
            tvSystem.SetSelectedItem(_currentNode);
            tvSystem.SelectedItemChanged += tvSystem_SelectedItemChanged; 

            // Detail rows are saved under the master's MENU_ID and the new SUB_ID.
            SaveAllDetailData(entity);
        }

        /// <summary>
        /// 保存编辑查询方案数据
        /// </summary>
        /// <param name="entity">数据实体</param>
        private void SaveEditData(IDynamicEntity entity)
        {
            // The node type tells the service which kind of record to update; master nodes also
            // send the menu fields.
            NodeData data = _currentNode.Tag as NodeData;
            List<EDbParameter> ps = new List<EDbParameter>();
            this.AddSchemeParam(entity, ps);
            if (data.NodeType == (int)SchemeNodeType.MasterType)
            {
                ps.Add(new EDbParameter("MENU_SITE", GeneralDbType.String, 6, entity[DataEntityConst.FIELD_MENU_SITE]));
                ps.Add(new EDbParameter("MENU_NAME", GeneralDbType.String, 60, entity[DataEntityConst.FIELD_MENU_NAME]));
                ps.Add(new EDbParameter("DLL_NAME", GeneralDbType.String, 100, entity[DataEntityConst.FIELD_DLL_NAME]));
                ps.Add(new EDbParameter("URL_ADDRESS", GeneralDbType.String, 100, entity[DataEntityConst.FIELD_URL_ADDRESS]));
            }

            // A non-empty message means the update failed; Edit status stays and _isSaving is
            // released.
            string resultMsg = PlatformDesingerService.Tellera401_Save_SaveEditData(data.NodeType, ps);
            if (!string.IsNullOrEmpty(resultMsg))
            {
                ShowWarning(resultMsg);
                _isSaving = false;
                return;
            }
            // On success the node header is refreshed from the saved name or title, since the tree
            // isn't reloaded.
            if (data.NodeType == (int)SchemeNodeType.MasterType)
            {
                _currentNode.Header = (entity[DataEntityConst.FIELD_MENU_NAME]).ToString();
            }
            else
            {
                _currentNode.Header = (entity[DataEntityConst.FIELD_SUB_TITLE]).ToString();
            }
            // Detail rows are saved after the main record, using the same SaveAllDetailData path
            // as the inserts.
            SaveAllDetailData(entity);
        }

        /// <summary>
        /// 统一更改主键值，以防不经意的更改
        /// </summary>
        /// <param name="masterEntity">主数据实体</param>
        /// <param name="childTable">子数据表</param>
        private void SetChildPrimaryKey(IDynamicEntity masterEntity,TelleraDataTable childTable)
        {
            // Example: a master scheme with MENU_ID 1203 gives every detail row the key (1203, 0,
            // n), and its sub-scheme 2 gives (1203, 2, n).
            int menuID = DbValueConvert.ToInt32(masterEntity[DataEntityConst.FIELD_MENU_ID], 0);
            int subID = DbValueConvert.ToInt32(masterEntity[DataEntityConst.FIELD_SUB_ID], 0);
            // ORDERNO is renumbered 1..n in the table's current row order. This is how moves done
            // with the up and down buttons reach the database. For example, stored orders 3, 7, 8
            // are saved as 1, 2, 3. MENU_ID and SUB_ID are copied from the master entity, so a
            // detail row can never point at another scheme.
            // Deleted rows keep their stored values, and the key is set once the rows are renumbered.
            int orderID = 1;
            foreach (DataRow dr in childTable.Rows)
            {
                if (dr.RowState == DataRowState.Deleted) { continue; }
                dr[DataEntityConst.FIELD_MENU_ID] = menuID;
                dr[DataEntityConst.FIELD_SUB_ID] = subID;
                dr[DataEntityConst.FIELD_ORDERNO] = orderID;
                orderID++;
            }
            childTable.SetPrimaryKey(DataEntityConst.FIELD_MENU_ID, DataEntityConst.FIELD_SUB_ID, DataEntityConst.FIELD_ORDERNO);
            childTable.InsertAsUpdate = true;
            childTable.KeyAllowZeroValue = true;
        }

        /// <summary>
        /// 保存所有明细数据
        /// </summary>
        /// <param name="entity">数据实体</param>
        private void SaveAllDetailData(IDynamicEntity entity)
        {
            try
            {
                // All four detail tables are renumbered and keyed before one SaveToRemoteDb call
                // stores the whole set.
                foreach (TelleraDataTable dt in _dynamicSet)
                { SetChildPrimaryKey(entity, dt); }

                _dynamicSet.SaveToRemoteDb();

                // After a successful detail save the page counts as unmodified and returns to
                // Normal status, which unlocks the tree.
                IsDataModified = false;
                SetButtonEnabled((int)OperStatus.Normal);
                _isSaving = false;
            }
            catch(Exception ex)
            {
                // On failure the status stays Add or Edit so the user can save again; the main
                // record was already accepted by the caller's service call, and in the add paths
                // the tree node was already added.
                ShowWarning(ex.Message);
                _isSaving= false;
            }
            finally
            {
                // The key serves the save only: rows moved, inserted or pasted afterwards may
                // share an ORDERNO until the next save renumbers them.
                foreach (TelleraDataTable dt in _dynamicSet)
                { dt.PrimaryKey = null; }
            }
        }

        /// <summary>
        /// 保存方案事件
        /// </summary>
        /// <param name="sender">源</param>
        /// <param name="e">事件</param>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            //主有关数据的简单校验，避免出一些不必要的错误
            if (_currentNode == null) { return; }
            // The checks below stop before _isSaving is set, so returning from them needs no flag
            // reset.
            NodeData data = _currentNode.Tag as NodeData;
            IDynamicEntity entity = tabDesignArea.DataContext as IDynamicEntity;

            // Every save needs a positive menu id; 0, a negative value or an empty field stops
            // here.
            int menuID = DbValueConvert.ToInt32(entity[DataEntityConst.FIELD_MENU_ID], 0);
            if (menuID <= 0)
            {
                ShowWarning("请输入菜单ID！");
                tabDesignArea.SelectedIndex = 0;
                edtMenuId.Focus();
                return;
            }
            // This condition covers the saves that store a master record: adding from a system
            // node or editing a master node. Only those need the menu site and name.
            if ((_operStatus == (int)OperStatus.Add && data.NodeType == (int)SchemeNodeType.SystemType)
                || (_operStatus == (int)OperStatus.Edit && data.NodeType == (int)SchemeNodeType.MasterType))
            {
                if(string.IsNullOrEmpty(DbValueConvert.ToString(entity[DataEntityConst.FIELD_MENU_SITE], "")))
                {
                    ShowWarning("请输入菜单位置！");
                    tabDesignArea.SelectedIndex = 0;
                    edtMenuSite.Focus();
                    return;
                }
                if(string.IsNullOrEmpty( DbValueConvert.ToString(entity[DataEntityConst.FIELD_MENU_NAME], "")))
                {
                    ShowWarning("请输入菜单名称！");
                    tabDesignArea.SelectedIndex = 0;
                    edtMenuCaption.Focus();
                    return;
                }
            }
            int subID = DbValueConvert.ToInt32(entity[DataEntityConst.FIELD_SUB_ID], 0);
            // These cases store a sub-scheme: adding from a master node or editing a sub-scheme
            // node. Any other case resets SUB_ID to 0 and clears the title, so master records
            // never carry a sub id.
            if ((_operStatus == (int)OperStatus.Add && data.NodeType == (int)SchemeNodeType.MasterType)
                || (_operStatus == (int)OperStatus.Edit && data.NodeType == (int)SchemeNodeType.SubType))
            {
                if (subID <= 0)
                {
                    ShowWarning("请输入方案子ID！");
                    tabDesignArea.SelectedIndex = 0;
                    edtSubID.Focus();
                    return;
                }
                if (string.IsNullOrEmpty(DbValueConvert.ToString(entity[DataEntityConst.FIELD_SUB_TITLE], "")))
                {
                    ShowWarning("请输入方案子标题！");
                    tabDesignArea.SelectedIndex = 0;
                    edtSubTitle.Focus();
                    return;
                }
            }
            else
            {
                entity[DataEntityConst.FIELD_SUB_ID] = 0;
                entity[DataEntityConst.FIELD_SUB_TITLE] = string.Empty; 
            }
            // The SQL editor isn't data-bound, so its text is copied into the entity just before
            // saving.
            entity[DataEntityConst.FIELD_QUERYSQL] = edtQuerySql.Text;
            // Colors are stored only when a picker has a value; a cleared picker leaves the
            // entity's previous value.
            if (edtAltRowBG.SelectedColor.HasValue)
            { entity[DataEntityConst.FIELD_ALTROWBG] = IntToColorConverter.ColorToInt(edtAltRowBG.SelectedColor.Value); }
            if (edtGridLineColor.SelectedColor.HasValue)
            { entity[DataEntityConst.FIELD_GRIDLINECOLOR] = IntToColorConverter.ColorToInt(edtGridLineColor.SelectedColor.Value); }

            // Sub-area rows are checked only when the sub area is shown. _dynamicSet[3] is the
            // SYS_QUERYSUBAREA table, and errors switch to tab 4 where those rows are edited.
            if (DbValueConvert.ToBoolean(entity[DataEntityConst.FIELD_SHOWSUBAREA], false))
            {
                foreach(DataRow dr in _dynamicSet[3].Rows)
                {
                    if (dr.RowState == DataRowState.Deleted) { continue; }
                    int subMenuID = DbValueConvert.ToInt32(dr[DataEntityConst.FIELD_SUB_MENUID], 0);
                    int subSubID = DbValueConvert.ToInt32(dr[DataEntityConst.FIELD_SUB_SUBID], 0);
                    if(subMenuID <=0)
                    {
                        ShowWarning("请输入子数据页签区中的方案菜单ID！");
                        tabDesignArea.SelectedIndex = 4;
                        return;
                    }
                    if (subSubID <= 0)
                    {
                        ShowWarning("请输入子数据页签区中的方案子ID！");
                        tabDesignArea.SelectedIndex = 4;
                        return;
                    }
                    // A tab may not show the scheme being saved. Example: scheme 1203 with sub id
                    // 0 rejects a tab row 1203/0 but accepts 1203/1.
                    if(subMenuID==menuID && subSubID == subID)
                    {
                        ShowWarning("子数据页签区中不能调用本方案(方案菜单ID和方案子ID不能与本方案的相同)！");
                        tabDesignArea.SelectedIndex = 4;
                        return;
                    }
                }
            }

            // _isSaving is set here and cleared by the save methods on both their success and
            // failure paths, so a second save call during a save returns at once.
            lock (btnSave)
            {
                if (_isSaving) { return; }
                _isSaving = true;
                if ((_operStatus == (int)OperStatus.Add && data.NodeType == (int)SchemeNodeType.SystemType)
                    || (_operStatus == (int)OperStatus.Edit && data.NodeType == (int)SchemeNodeType.MasterType))
                {
                    // Master schemes always open through this designer assembly. For example,
                    // MENU_ID 1203 with the popup option set gives
                    // "TelleraQueryWindow.xaml?MENU_ID=1203"; without the popup option it gives the
                    // page view.
                    entity[DataEntityConst.FIELD_DLL_NAME] = "Dorsavo.Platform.Designer";
                    // The URL is built only for master saves; sub-scheme saves don't send it.
                    var p = "?MENU_ID=" + entity[DataEntityConst.FIELD_MENU_ID].ToString();
                    if (DbValueConvert.ToBoolean(entity[DataEntityConst.FIELD_ISPOPUP], false))
                    {
                        entity[DataEntityConst.FIELD_URL_ADDRESS] = typeof(TelleraQueryWindow).Name
                            + ".xaml" + p;
                    }
                    else
                    {
                        entity[DataEntityConst.FIELD_URL_ADDRESS] = typeof(TelleraQueryPage).Name
                            + ".xaml" + p;
                    }
                }

                // Add on a system node inserts a master, Add on a master node inserts a
                // sub-scheme, and Edit updates whichever node is selected.
                if (_operStatus == (int)OperStatus.Add)
                {
                    if (data.NodeType == (int)SchemeNodeType.SystemType)
                    {
                        SaveAddedSchemeData(entity);
                    }
                    else
                    {
                        SaveAddedSubData(entity);
                    }
                }
                else
                {
                    SaveEditData(entity);
                }
            }
        }

        /// <summary>
        /// 取消所有编辑
        /// </summary>
        /// <param name="sender">源</param>
        /// <param name="e">事件</param>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // The question is asked only when BindInterface's change tracking saw an edit;
            // answering No keeps editing.
            if (IsDataModified && ShowQuestion("当前查询方案已有修改，是否放弃？") == MessageBoxResult.No)
            {
                return;
            }
            // The selection handler is called directly because it reads tvSystem.SelectedItem
            // rather than its arguments. It reloads the selected node from the service, which
            // during an add is the parent node, and sets Normal status.
            tvSystem_SelectedItemChanged(null, null);
        }

        /// <summary>
        /// 导出查询方案事件
        /// </summary>
        /// <param name="sender">源</param>
        /// <param name="e">事件</param>
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            if (_currentNode == null) { return; }
            // Only top-level nodes have no parent, so they are system nodes and export everything
            // under their system.
            bool isSysType = _currentNode.ParentItem == null;
            if (isSysType)
            {
                if (ShowQuestion("确定导出当前系统下的所有查询方案内容吗？") == MessageBoxResult.No)
                {
                    return;
                }
            }
            else if (ShowQuestion("确定导出当前查询方案内容吗？") == MessageBoxResult.No)
            {
                return;
            }
            Microsoft.Win32.SaveFileDialog fileDialog = new Microsoft.Win32.SaveFileDialog();
            fileDialog.Filter = "查询方案文件(*.eqp)|*.eqp|所有文件(*.*)|*.*";
            fileDialog.DefaultExt = ".eqp";
            // Cancelling the dialog returns before any file is opened.
            if (fileDialog.ShowDialog() != true)
            {
                return;
            }
            // SaveFileDialog.OpenFile creates or truncates the chosen file, so a failed export
            // still leaves that file behind.
            var writer = fileDialog.OpenFile();
            NodeData data = _currentNode.Tag as NodeData;
            int id;
            // A system node exports by SysID; any other node exports by MenuID, which a sub-scheme
            // node shares with its master.
            if (isSysType)
            {
                id = data.SysID;
            }
            else
            {
                id = data.MenuID;
            }
            try
            {
                TelleraDataSet exportSet = QueryProjectService.ExportSysProject(isSysType, id);

                StoreBase.ToStream(writer, exportSet, true);

                if (isSysType)
                {
                    ShowInformation("导出系统查询方案成功。");
                }
                else
                {
                    ShowInformation("导出当前查询方案成功。");
                }
            }
            catch (Exception ex)
            {
                ShowError("导出查询方案错误：" + ex.Message);
            }
            finally
            {
                // The stream is closed in finally, whether or not the export succeeded.
                writer.Close();
            }
        }

        /// <summary>
        /// 导入查询方案事件
        /// </summary>
        /// <param name="sender">源</param>
        /// <param name="e">事件</param>
        private void btnImport_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog ofd = new Microsoft.Win32.OpenFileDialog();
            ofd.Filter = "查询方案文件(*.eqp)|*.eqp|所有文件(*.*)|*.*";
            ofd.Multiselect = false;
            if (ofd.ShowDialog() != true)
            {
                return;
            }
            // The stream is closed in the finally below on every path, including a failed load.
            var stream = ofd.OpenFile();
            TelleraDataSet dataSet = null;
            try
            {
                dataSet = StoreBase.FromStream(stream) as TelleraDataSet;
                // A file that doesn't deserialize to a TelleraDataSet with exactly six tables is
                // rejected with an error, and nothing is imported.
                if (dataSet == null || dataSet.Count != 6)
                { throw new TelleraException("不是有效的查询方案文件！"); }
            }
            catch (Exception ex)
            {
                ShowError("加载查询方案文件错误：" + ex.Message);
                return;
            }
            finally
            {
                stream.Close();
            }
            // Changing the menu id is offered only when the file's first table holds exactly one
            // scheme.
            if (dataSet[0].Rows.Count == 1)
            {
                string p = string.Format("待导入查询方案文件中只有一个查询方案“{0}”，\n可更改查询方案菜单后导入，是否需要更改菜单ID？", dataSet[0].Rows[0]["MENU_NAME"]);
                if (ShowQuestion(p) == MessageBoxResult.Yes)
                {
                    string oldMenuId = DbValueConvert.ToString(dataSet[0].Rows[0]["MENU_ID"], "");

                    // The input box answers through a callback. The return below stops the import
                    // from also running here, so after this point the import happens only inside
                    // the callback and only when the user confirms.
                    WpfCtrlUtils.ShowInputBox(null, "更改待导入查询方案菜单ID",
                        "新菜单ID", oldMenuId, (ret, values) =>
                    {
                        if (ret)
                        {
                            // An unchanged id skips the rewrite and imports the data as it is.
                            if (oldMenuId != values)
                            {
                                // Sub-area rows that point at their own scheme are rewritten
                                // first, because the comparison needs the old MENU_ID. Example:
                                // changing 1203 to 1500 turns a row with MENU_ID 1203 and
                                // SUB_MENUID 1203 into 1500 and 1500, while SUB_MENUID 900 stays
                                // 900.
                                foreach (DataRow row in dataSet[5].Rows)
                                {
                                    if (DbValueConvert.ToString(row["SUB_MENUID"], "") == DbValueConvert.ToString(row["MENU_ID"], ""))
                                    { row["SUB_MENUID"] = values; }
                                }
                                // Every row in all six tables gets the new MENU_ID.
                                foreach (TelleraDataTable dt in dataSet)
                                {
                                    foreach (DataRow dr in dt.Rows)
                                    { dr["MENU_ID"] = values; }
                                }

                                // AcceptChanges makes the rewritten values the rows' current and
                                // original values, with all rows marked Unchanged.
                                dataSet.AcceptChanges();
                            }
                            ImportProjectScheme(dataSet);
                        }
                    });
                    return;
                }
            }
            ImportProjectScheme(dataSet);
        }

        /// <summary>
        /// 导入查询方案
        /// </summary>
        /// <param name="dataSet">数据集</param>
        private void ImportProjectScheme(TelleraDataSet dataSet)
        {
            // A failed import is shown as an error and the page is left as it was.
            try
            {
                // After a successful import PageLoaded runs again: the editor is reset, all
                // buttons are disabled, and the tree is rebuilt with the new schemes.
                QueryProjectService.ImportSysProject(dataSet);
                ShowInformation("查询方案文件导入成功，将重新刷新本页面以显示新内容。");
                //强制刷新本页面
                PageLoaded(null);
            }
            catch (Exception ex)
            {
                ShowError("查询方案文件导入错误：" + ex.Message);
            }
        }
        #endregion

        #region 通过服务读取数据
        /// <summary>
        /// 显示系统树
        /// </summary>
        private void ShowSysTree()
        {
            // The tree is rebuilt from scratch, so any earlier nodes and selection are lost.
            tvSystem.Items.Clear();
            //为了在这里条件加是否可用非常方便，所以这里特意写用OQL拼接的语句
            FromNode from = OQL.Select(OQL.AllProperty("SYS_SYSTEM")).From("SYS_SYSTEM");
            try
            {
                // Systems are read through a rights-aware query for the current user with the
                // Access right on scheme objects, so only the systems that user may reach appear.
                var dt = QueryService.DataQueryByRight((int)QueryObjType.Scheme, LoginUserInfo.Current.UserId, (int)QueryRightType.Access,
                    "SYS_ID", from, "SYS_ID");
                // Each system becomes a top-level node whose TreeId is its SYS_ID;
                // ShowQuerySchemeNode later parses that id back to attach schemes.
                foreach (DataRow dr in dt.Rows)
                {
                    TelleraTreeViewItem node = new TelleraTreeViewItem();
                    node.TreeId = dr["SYS_ID"].ToString();
                    node.Header = DbValueConvert.ToString(dr["SYS_NAME"], "");
                    NodeData data = new NodeData()
                    {
                        NodeType = (int)SchemeNodeType.SystemType,
                        SysID = DbValueConvert.ToInt32(dr["SYS_ID"], 0),
                        MenuID = 0,
                        SubID = 0
                    };
                    node.Tag = data;
                    tvSystem.Items.Add(node);
                }
                // Scheme nodes are added only after every system node exists.
                ShowQuerySchemeNode();
            }
            catch (Exception ex)
            {
                // If the systems can't be loaded, the whole page content is removed before the
                // error is shown.
                this.LayoutRoot.Children.Clear();
                ShowError(ex.Message);
            }
        }

        /// <summary>
        /// 获取子数据结构
        /// </summary>
        /// <returns>子查询方案结构表</returns>
        private TelleraDataTable GetSubSchemeTable()
        {
            // The table holds sub-scheme rows with at least MENU_ID, SUB_ID and SUB_TITLE, which
            // ShowQuerySchemeNode filters by menu id.
            return PlatformDesingerService.Tellera401_Show_GetSubSchemeTable();
        }

        /// <summary>
        /// 显示系统树节点和查询方案树节点
        /// </summary>
        private void ShowQuerySchemeNode()
        {
            //为了在这里条件加是否可用非常方便，所以这里特意写用OQL拼接的语句
            OrderByNode node = OQL.Select("SYS_ID", "MENU_ID", "MENU_NAME")
                .From("SYS_MENUS")
                .Where(OQL.Property("MENU_TYPE") == OQL.Constant(4))
                .OrderBy(new OrderByItem[] {
                new OrderByItem(OQL.Property("SYS_ID"), QuerySortType.Asc),
                new OrderByItem(OQL.Property("MENU_ID"), QuerySortType.Asc) });
            try
            {
                // Both lists are read once and filtered in memory for each node instead of being
                // queried per system.
                TelleraDataTable dt = QueryService.ExecuteSelect(node);
                TelleraDataTable dtSub = GetSubSchemeTable();
                for (int i = tvSystem.Items.Count - 1; i >= 0; i--)
                {
                    // The system id comes back from TreeId; a non-numeric id becomes 0 and matches
                    // no menus.
                    int sysId = DbValueConvert.ToInt32((tvSystem.Items[i] as TelleraTreeViewItem).TreeId, 0);
                    // DataTable.Select filters the menus of one system, for example "SYS_ID=5",
                    // keeping the SYS_ID and MENU_ID order of the query.
                    foreach (DataRow dr in dt.Select($"SYS_ID={sysId}"))
                    {
                        TelleraTreeViewItem node1 = new TelleraTreeViewItem();
                        NodeData data = new NodeData()
                        {
                            NodeType = (int)SchemeNodeType.MasterType,
                            SysID = DbValueConvert.ToInt32(dr["SYS_ID"], 0),
                            MenuID = DbValueConvert.ToInt32(dr["MENU_ID"], 0),
                            SubID = 0
                        };
                        node1.Tag = data;
                        node1.TreeId = dr["MENU_ID"].ToString();
                        node1.Header = dr["MENU_NAME"].ToString();
                        (tvSystem.Items[i] as TelleraTreeViewItem).Items.Add(node1);
                        // Each master node gets its sub-schemes as children, filtered by MENU_ID,
                        // for example "MENU_ID=1203"; their TreeId is the SUB_ID.
                        foreach (DataRow drSub in dtSub.Select($"MENU_ID={data.MenuID}"))
                        {
                            TelleraTreeViewItem node2 = new TelleraTreeViewItem();
                            NodeData data2 = new NodeData()
                            {
                                NodeType = (int)SchemeNodeType.SubType,
                                SysID = data.SysID,
                                MenuID = data.MenuID,
                                SubID = DbValueConvert.ToInt32(drSub["SUB_ID"], 0)
                            };
                            node2.Tag = data2;
                            node2.TreeId = drSub["SUB_ID"].ToString();
                            node2.Header = drSub["SUB_TITLE"].ToString();
                            node1.Items.Add(node2);
                        }
                    }
                }
                // The first system is selected, or its first scheme when it has one, and is
                // expanded. SetSelectedItem fires SelectedItemChanged, which loads that node's
                // data.
                if (tvSystem.Items.Count > 0)
                {
                    _currentNode = tvSystem.Items[0] as TelleraTreeViewItem;
                    if (_currentNode.Items.Count > 0)
                    {
                        _currentNode.IsExpanded = true;
                        _currentNode = _currentNode.Items[0] as TelleraTreeViewItem;
                    }
                    tvSystem.SetSelectedItem(_currentNode);
                }
            }
            catch (Exception ex)
            {
                ShowError("查询错误：" + ex.Message);
            }
        }

        /// <summary>
        /// 设置按钮状态
        /// </summary>
        /// <param name="operStatus">操作状态值</param>
        private void SetButtonEnabled(int operStatus)
        {
            // The status is kept for btnSave and the delete handlers. Node type 0 is used when
            // there is no current node, which disables every node-dependent button.
            _operStatus = operStatus;
            int operNodeType = 0;
            if (_currentNode != null)
            { operNodeType = ((_currentNode.Tag) as NodeData).NodeType; }

            // The tree is locked outside Normal status so the selection can't move away from a
            // scheme while it is being added or edited.
            tvSystem.IsEnabled = (operStatus == (int)OperStatus.Normal);
            // Add needs a system node; Delete, SubAdd and Edit need a master node; SubDelete needs
            // a sub-scheme node; Edit also works on a sub-scheme node.
            btnAdd.IsEnabled = (operStatus == (int)OperStatus.Normal && operNodeType == (int)SchemeNodeType.SystemType);
            btnDelete.IsEnabled = (operStatus == (int)OperStatus.Normal && operNodeType == (int)SchemeNodeType.MasterType);
            btnSubAdd.IsEnabled = (operStatus == (int)OperStatus.Normal && operNodeType == (int)SchemeNodeType.MasterType);
            btnSubDelete.IsEnabled = (operStatus == (int)OperStatus.Normal && operNodeType == (int)SchemeNodeType.SubType);
            btnEdit.IsEnabled = (operStatus == (int)OperStatus.Normal && (operNodeType == (int)SchemeNodeType.MasterType
                || operNodeType == (int)SchemeNodeType.SubType));
            btnSave.IsEnabled = (operStatus == (int)OperStatus.Add || operStatus == (int)OperStatus.Edit);
            btnCancel.IsEnabled = btnSave.IsEnabled;

            // The menu id can only be typed when adding a master from a system node, and the sub
            // id only when adding a sub-scheme from a master node; saved keys stay read-only.
            edtMenuId.IsReadOnly = !(operStatus == (int)OperStatus.Add && operNodeType == (int)SchemeNodeType.SystemType);
            edtSubID.IsReadOnly = !(operStatus == (int)OperStatus.Add && operNodeType == (int)SchemeNodeType.MasterType);
            edtQuerySql.IsReadOnly = !(operStatus == (int)OperStatus.Add || operStatus == (int)OperStatus.Edit);

            // Preview is offered only in Normal status on nodes whose type value is above
            // SystemType, which relies on the enum's numeric order.
            btnRefreshShow.IsEnabled = (operStatus == (int)OperStatus.Normal && operNodeType > (int)SchemeNodeType.SystemType);
        }

        /// <summary>
        /// 获取数据集
        /// </summary>
        /// <param name="data">树中的查询方案数据</param>
        /// <returns>数据实体集</returns>
        private TelleraDataSet GetDynamicSet(NodeData data)
        {
            // The service returns five tables: the main record first and then the four detail
            // tables.
            TelleraDataSet ds = PlatformDesingerService.Tellera401_Show_GetDynamicSet(data.MenuID, data.SubID);

            // The main table is kept in _currentTable so btnAdd_Click and btnSubAdd_Click can
            // create new rows with its schema.
            _currentTable = ds[0];
            IDynamicEntity entity;
            // No stored record, as for a system node, yields a new entity filled with master
            // defaults.
            if (_currentTable.Rows.Count == 0)
            {
                entity = (_currentTable.NewRow()).ToDynamicEntity<DynamicEntity>();
                SetSchemeEntity(entity, true);
            }
            else
            {
                entity = (_currentTable.Rows[0]).ToDynamicEntity<DynamicEntity>();
            }
            // After removing the main table the detail tables sit at 0 to 3, the indexes
            // BindInterface and SetSelectNode expect.
            ds.RemoveAt(0);
            BindInterface(data, entity, ds);
            return ds;
        }

        /// <summary>
        /// 将数据实体绑定到界面中
        /// </summary>
        /// <param name="data">方案树数据</param>
        /// <param name="entity">数据实体</param>
        /// <param name="dynamicSet">数据实体集</param>
        private void BindInterface(NodeData data, IDynamicEntity entity, TelleraDataSet dynamicSet)
        {
            // MENU_ID is always taken from the tree node, overriding whatever the entity held.
            entity[DataEntityConst.FIELD_MENU_ID] = data.MenuID;
            tabDesignArea.DataContext = entity;
            // The SQL editor is filled by hand because it isn't data-bound; btnSave copies it
            // back.
            edtQuerySql.Text = DbValueConvert.ToString(entity[DataEntityConst.FIELD_QUERYSQL], "");
            // A missing color field falls back to the default, a positive value is converted to a
            // color, and 0 or a negative value leaves the picker as it was. Example: GRIDLINECOLOR
            // 0 keeps the previous line color shown.
            if (entity[DataEntityConst.FIELD_GRIDLINECOLOR] != null)
            {
                int gridLineColor = DbValueConvert.ToInt32(entity[DataEntityConst.FIELD_GRIDLINECOLOR], 0);
                if (gridLineColor > 0)
                {
                    edtGridLineColor.SelectedColor = IntToColorConverter.IntToColor(gridLineColor);
                }
            }
            else
            { edtGridLineColor.SelectedColor = Colors.Gray; }
            if (entity[DataEntityConst.FIELD_ALTROWBG] != null)
            {
                int altRowBG = DbValueConvert.ToInt32(entity[DataEntityConst.FIELD_ALTROWBG], 0);
                if (altRowBG > 0)
                {
                    edtAltRowBG.SelectedColor = IntToColorConverter.IntToColor(altRowBG);
                }
            }
            else
            { edtAltRowBG.SelectedColor = Colors.White; }
            // Each grid shows its table's DefaultView, which hides Deleted rows, so the grids and
            // the Add methods see only live rows.
            dgQueryParams.ItemsSource = dynamicSet[0].DefaultView;
            dgQueryColumns.ItemsSource = dynamicSet[1].DefaultView;
            dgQueryDetails.ItemsSource = dynamicSet[2].DefaultView;
            dgQuerySubs.ItemsSource = dynamicSet[3].DefaultView;

            // The first row of each non-empty table is selected so the settings panels open with
            // content.
            if (dynamicSet[0].Rows.Count > 0)
            {
                dgQueryParams.SelectedIndex = 0;
            }
            if (dynamicSet[1].Rows.Count > 0)
            {
                dgQueryColumns.SelectedIndex = 0;
            }
            if (dynamicSet[2].Rows.Count > 0)
            {
                dgQueryDetails.SelectedIndex = 0;
            }
            if (dynamicSet[3].Rows.Count > 0)
            {
                dgQuerySubs.SelectedIndex = 0;
            }

            // Change tracking is attached after all the assignments above, so loading itself
            // doesn't mark the page modified.
            entity.PropertyChanged += entity_PropertyChanged;
            dynamicSet[0].DataStatusChanged += Tellera401_DataStatusChanged;
            dynamicSet[1].DataStatusChanged += Tellera401_DataStatusChanged;
            dynamicSet[2].DataStatusChanged += Tellera401_DataStatusChanged;
            dynamicSet[3].DataStatusChanged += Tellera401_DataStatusChanged;

            // Reset last, so loading and the first-row selections count as unmodified.
            IsDataModified = false;
        }

        /// <summary>
        /// Any change to the main record marks the page modified, which btnCancel_Click asks about
        /// before discarding.
        /// </summary>
        private void entity_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            IsDataModified = true;
        }

        /// <summary>
        /// Row changes in any of the four detail tables also mark the page modified.
        /// </summary>
        private void Tellera401_DataStatusChanged(object sender, EventArgs e)
        {
            IsDataModified = true;
        }
        /// <summary>
        /// 将数据绑定到显示界面中
        /// </summary>
        private void SetSelectNode()
        {
            NodeData data = _currentNode.Tag as NodeData;
            // The old preview controls are cleared so a preview of the previous scheme doesn't
            // stay next to the new one.
            this.grdPreview.Children.Clear();
            TelleraDataSet ds = GetDynamicSet(data);
            _dynamicSet = ds;
            // TableName is set on each detail table after loading; SaveToRemoteDb is later called
            // on this set with these names in place.
            _dynamicSet[0].TableName = "SYS_QUERYPARAMS";
            _dynamicSet[1].TableName = "SYS_QUERYCOLUMNS";
            _dynamicSet[2].TableName = "SYS_QUERYDETAILS";
            _dynamicSet[3].TableName = "SYS_QUERYSUBAREA";
            // Loading always ends in Normal status, which unlocks the tree and sets the buttons
            // for the node's type.
            SetButtonEnabled((int)OperStatus.Normal);
        }

        /// <summary>
        /// 节点选择事件
        /// </summary>
        /// <param name="sender">源</param>
        /// <param name="e">事件</param>
        private void tvSystem_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // The handler reads the tree's selection instead of its arguments, so btnCancel_Click
            // can call it with nulls.
            TelleraTreeViewItem item = tvSystem.SelectedItem;
            if (item == null)
            {
                // An empty selection keeps the previous node and its data.
                return;
            }
            _currentNode = item;

            SetSelectNode();
        }
        #endregion

        #region 查询从表配置
        /// <summary>
        /// 子方案数据从父方案取复选框选中事件
        /// </summary>
        /// <param name="sender">源</param>
        /// <param name="e">事件</param>
        private void cbIsDataFromParent_Click(object sender, RoutedEventArgs e)
        {
            // The warning is shown each time the box is ticked, and unticking shows nothing.
            if (cbIsDataFromParent.IsChecked == true)
            {
                ShowWarning("此选项只对子查询方案有效：\r\n1、如果勾选，必须指定父方案中查询返回的第几个结果表的索引；\r\n2、也就是说，此子方案中设置的查询语句将会被忽略。");
            }
        }

        /// <summary>
        /// 增加一个子方案定义
        /// </summary>
        /// <param name="header">页签标题</param>
        private void AddQuerySubArea(string header)
        {
            // Works like AddQueryColumn: MENU_ID and SUB_ID come from the design tab's entity, and
            // ORDERNO is the largest visible order plus one.
            IDynamicEntity entity = tabDesignArea.DataContext as IDynamicEntity;
            DataView dv = dgQuerySubs.ItemsSource as DataView;
            int maxOrder = 0;
            foreach (DataRowView dr in dv)
            {
                if (maxOrder < (dr[DataEntityConst.FIELD_ORDERNO]).ToInt32(0))
                {
                    maxOrder = (dr[DataEntityConst.FIELD_ORDERNO]).ToInt32(0);
                }
            }
            maxOrder++;

            DataRowView row = dv.AddNew();
            row[DataEntityConst.FIELD_MENU_ID] = entity[DataEntityConst.FIELD_MENU_ID];
            row[DataEntityConst.FIELD_SUB_ID] = entity[DataEntityConst.FIELD_SUB_ID];
            row[DataEntityConst.FIELD_ORDERNO] = maxOrder;
            row[DataEntityConst.FIELD_TABHEADER] = header;
            // The target scheme ids start at 0; btnSave rejects 0 while the sub area is shown, so
            // the user must fill both.
            row[DataEntityConst.FIELD_SUB_MENUID] = 0;
            row[DataEntityConst.FIELD_SUB_SUBID] = 0;
            row.EndEdit();
        }

        /// <summary>
        /// 增加一个子方案定义按钮事件
        /// </summary>
        /// <param name="sender">源</param>
        /// <param name="e">事件</param>
        private void btnAddSub_Click(object sender, RoutedEventArgs e)
        {
            // A tab with an empty header is appended at the end.
            AddQuerySubArea(string.Empty);
        }

        /// <summary>
        /// 删除子方案定义按钮事件
        /// </summary>
        /// <param name="sender">源</param>
        /// <param name="e">事件</param>
        private void btnDeleteSub_Click(object sender, RoutedEventArgs e)
        {
            // Only the single selected tab row is deleted.
            if (dgQuerySubs.SelectedIndex > -1)
            {
                (dgQuerySubs.SelectedItem as DataRowView).Delete();
            }
        }
        #endregion

        #region 窗体实现区
        /// <summary>
        /// 构造函数
        /// </summary>
        public Tellera401()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 初始化SQL编辑器，可以让多个文本框共用，减少初始化代码
        /// </summary>
        /// <param name="rtb">编辑器</param>
        private void InitEditor(ICSharpCode.TextEditor.TextEditorControl rtb)
        {
            //编辑器
            rtb.Document.HighlightingStrategy = ICSharpCode.TextEditor.Document.HighlightingStrategyFactory.CreateHighlightingStrategy("TSQL");
            // The SQL editor uses UTF-8 and starts empty; BindInterface fills it when a node is
            // loaded.
            rtb.Encoding = System.Text.Encoding.UTF8;
            // Resetting the text here means every PageLoaded run, including the one after an
            // import, shows an empty editor until a node loads.
            rtb.Document.TextContent = string.Empty;
            //不显示当前行边框
            rtb.LineViewerStyle = ICSharpCode.TextEditor.Document.LineViewerStyle.None;
            //使用Tab进制，否则会导致格式错误
            rtb.ConvertTabsToSpaces = false;
            //不显示左侧折叠栏
            rtb.IsIconBarVisible = false;
            //不显示行结尾符号
            rtb.ShowEOLMarkers = false;
            //不显示水平标尺
            rtb.ShowHRuler = false;
            //不显示无效行
            rtb.ShowInvalidLines = false;
            //显示行号
            rtb.ShowLineNumbers = true;
            //显示匹配括号
            rtb.ShowMatchingBracket = true;
            //不显示空格
            rtb.ShowSpaces = false;
            //不显示Tab
            rtb.ShowTabs = false;
            //不显示垂直标尺
            rtb.ShowVRuler = false;
        }

        /// <summary>
        /// 窗体显示事件
        /// </summary>
        /// <param name="e">参数</param>
        protected override void PageLoaded(RoutedEventArgs e)
        {
            // Order matters: the editor is prepared first, Invalid status disables every button
            // and locks the tree, then ShowSysTree selects a node whose load sets Normal status.
            InitEditor(edtQuerySql);
            SetButtonEnabled((int)OperStatus.Invalid);
            ShowSysTree();
        }

        /// <summary>
        /// 显示预览
        /// </summary>
        /// <param name="sender">源</param>
        /// <param name="e">事件</param>
        private void btnRefreshShow_Click(object sender, RoutedEventArgs e)
        {
            // The preview is shown only for scheme nodes; a system node does nothing.
            if (_currentNode == null) { return; }
            NodeData data = _currentNode.Tag as NodeData;
            if (data.NodeType > (int)SchemeNodeType.SystemType)
            {
                // NaN lets the preview border size itself; a positive PREVWIDTH fixes its width,
                // and a conversion error is ignored, leaving the automatic size.
                bdrPreview.Width = Double.NaN;
                IDynamicEntity entity = tabDesignArea.DataContext as IDynamicEntity;
                if (entity != null)
                {
                    try
                    {
                        double width = DbValueConvert.ToDouble(entity[DataEntityConst.FIELD_PREVWIDTH], 0);
                        if (width > 0)
                        {
                            bdrPreview.Width = width;
                        }
                    }
                    catch { }
                }
                // The request carries the node's stored menu and sub ids, whether to show the
                // query SQL, and a debug flag.
                TelleraContext request = new TelleraContext();
                request[DataEntityConst.FIELD_MENU_ID] = data.MenuID;
                request[DataEntityConst.FIELD_SUB_ID] = data.SubID;
                request[DataEntityConst.FIELD_SHOWQUERYSQL] = cbShowQuerySql.IsChecked;
                request[DataEntityConst.FIELD_ISDEBUG] = true;

                // The first preview creates the QueryCreator on grdPreview; later previews reuse
                // it and only refresh the layout with the new request.
                if (_queryCreator == null)
                {
                    _queryCreator = new QueryCreator(this.grdPreview, request);
                }
                else
                {
                    _queryCreator.RefreshLayout(request);
                }
            }
        }
        #endregion

        /// <summary>
        /// 方案树节点数据
        /// </summary>
        private class NodeData
        {
            /// <summary>
            /// 节点类型
            /// </summary>
            public int NodeType { get; set; }
            /// <summary>
            /// 系统ID
            /// </summary>
            public int SysID { get; set; }
            /// <summary>
            /// 菜单ID
            /// </summary>
            public int MenuID { get; set; }
            /// <summary>
            /// 子方案ID
            /// </summary>
            public int SubID { get; set; }
        }
    }
}
