/*
 * Builds a WPF query screen at runtime from a query scheme that a service loads by MENU_ID and
 * SUB_ID. The screen has a parameter area of input controls and buttons, and it can also have a
 * result grid, a read-only details area bound to the selected row, and tabs that each host a
 * nested QueryCreator for a sub-scheme. The constructor gathers login variables, loads the scheme
 * tables and lays out the root grid; CreateLayout then marks the layout Prepared and may run the
 * first query. A query reads each control into its ParamData, turns the values into a WHERE clause
 * that replaces "#SysWhere" in the scheme SQL, binds ":name" placeholders as "@name" parameters
 * and binds result table 0 to the grid. Selecting a row pushes that row and the context into every
 * child tab and refreshes it, while expression and script delegates are compiled once per text
 * into static caches that all instances share.
 */
using Dorsavo.AppService;
using Dorsavo.Business;
using Dorsavo.Collections;
using Dorsavo.Common;
using Dorsavo.Controls;
using Dorsavo.Converter;
using Dorsavo.DataEntity;
using Dorsavo.DataSource;
using Dorsavo.Platform.Designer;
using Dorsavo.Platform.Services;
using Dorsavo.Scripts;
using Dorsavo.Utils;
using Dorsavo.Windows;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;
using Xceed.Wpf.Toolkit;
using Microsoft.Win32;

namespace Dorsavo.Platform.Controls
{
    /// <summary>
    /// 查询脚本创建器，用于依据查询方案创建查询界面
    /// </summary>
    internal class QueryCreator : IDisposable
    {
        /// <summary>
        /// 参数前缀
        /// </summary>
        public static readonly char ParamPrefx = ':';

        /// <summary>
        /// Owner used for message boxes, focus lookup, closing, and for the title and size set in
        /// SetFormAttribute. It is a page, window or tab item, and it is null when the two-argument
        /// constructor is used.
        /// </summary>
        internal Control _parent;
        /// <summary>
        /// 内部系统变量集合
        /// </summary>
        private TelleraContext _internalVar;
        /// <summary>
        /// 应用程序上下文，存放参数等内容
        /// </summary>
        private TelleraContext _context;
        /// <summary>
        /// 布局根容器
        /// </summary>
        private Grid _layoutRoot;
        /// <summary>
        /// 查询方案
        /// </summary>
        private DataRow _queryScheme;
        /// <summary>
        /// 输入参数表
        /// </summary>
        private TelleraDataTable _queryParams;
        /// <summary>
        /// 输出字段表
        /// </summary>
        private TelleraDataTable _queryColumns;
        /// <summary>
        /// 明细参数表
        /// </summary>
        private TelleraDataTable _queryDetails;
        /// <summary>
        /// 子方案明细表
        /// </summary>
        private TelleraDataTable _querySubAreas;
        /// <summary>
        /// 参数区
        /// </summary>
        private Grid _pnlParamArea;
        /// <summary>
        /// 明细区
        /// </summary>
        private TelleraDataGrid _datagrid;
        /// <summary>
        /// 查询结果的明细区
        /// </summary>
        private Grid _detailsArea;
        /// <summary>
        /// 子方案的选项卡
        /// </summary>
        private TelleraTabControl _tabControl;

        /// <summary>
        /// One ParamData per registered parameter control, kept in creation order. Validation,
        /// WHERE building, SQL binding, the report and service dictionaries, and reset all read
        /// from this list. CreateParamArea and ReshowQueryScheme clear it before controls are
        /// rebuilt, and every ButtonData holds this same instance so button scripts can reach all
        /// parameters.
        /// </summary>
        private ParamDatas _paramControls = new ParamDatas();

        /// <summary>
        /// Button definitions from the parameter area. On Enter in a text box or date picker,
        /// ParamControl_KeyUp runs the change script of every button whose ButtonType is 1 before
        /// it runs the query.
        /// </summary>
        private List<ButtonData> _buttonControls = new List<ButtonData>();

        /// <summary>
        /// One script scope shared by every QueryCreator instance; both expression lambdas and
        /// change or button scripts are compiled in it.
        /// </summary>
        private static Scripts.TelleraScriptScope _scriptScope = TelleraScriptScope.Create();
        /// <summary>
        /// Cache of compiled expressions keyed by the expression text after full-width characters
        /// are folded to half width, so each distinct default-value expression is compiled once per
        /// process.
        /// </summary>
        private static Dictionary<string, CalcExprDelegate> _exprDelegates = new Dictionary<string, CalcExprDelegate>();
        /// <summary>
        /// Cache of compiled change scripts keyed by the raw script text. Parameter change scripts
        /// and button scripts share it, so the same text used in both places compiles once.
        /// </summary>
        private static Dictionary<string, ExecScriptDelegate> _scriptDelegates = new Dictionary<string, ExecScriptDelegate>();

        /// <summary>
        /// 查询的方案结果数据
        /// </summary>
        private TelleraDataSet _queryDataSet;

        /// <summary>
        /// 拼音码输入的浮动层
        /// </summary>
        private Canvas _pinyinCodeCanvas;
        /// <summary>
        /// The pinyin popup parts are built on the first GotFocus of a text box that has pinyin
        /// lookup enabled, and are then reused for every such box in this creator.
        /// </summary>
        private Border _pinyinCodeBorder;
        /// <summary>
        /// Input for the pinyin code; its Tag holds the lookup SQL of the parameter box currently
        /// being served.
        /// </summary>
        private TelleraTextBox _pinyinCodeText;
        /// <summary>
        /// List of lookup results; its Tag holds the parameter text box that receives the chosen
        /// entry.
        /// </summary>
        private ListBox _pinyinCodeList;

        /// <summary>
        /// Passes a null parent, so dialogs get no owner and SetFormAttribute changes no window,
        /// page or tab.
        /// </summary>
        public QueryCreator(Grid layoutRoot, TelleraContext context)
            : this(null, layoutRoot, context)
        {
        }

        public QueryCreator(Control parent, Grid layoutRoot, TelleraContext context)
        {
            // Starts as Unprepare because GetQueryScheme returns early only while the status is
            // Preparing; this lets the first load run.
            this.LayoutStatus = LayoutStatus.Unprepare;
            _parent = parent;
            _context = context;
            // Internal variables must exist before the scheme is read and the layout is built,
            // because building parameter controls replaces ":name" placeholders in their default
            // text with these values.
            GetInternalVariable();
            GetQueryScheme();
            // CreateLayout may run the first query right away when the scheme sets ISAUTOQUERY or
            // the context has an AutoQuery key, so the constructor can show query warnings or
            // throw.
            CreateLayout(layoutRoot);
        }

        /// <summary>
        /// 依据新的上下文重新读取方案并创建布局
        /// </summary>
        public void RefreshLayout(TelleraContext context)
        {
            _context = context;
            // Reloads the scheme for the new context and rebuilds into the same root grid. Because
            // _layoutRoot is already set, CreateLayout first clears its children, row and column
            // definitions before building again.
            GetQueryScheme();
            CreateLayout(_layoutRoot);
        }

        /// <summary>
        /// 合并上下文后刷新数据，布局未准备好时则等布局完成后查询
        /// </summary>
        public void RefreshData(TelleraContext context)
        {
            // Values from the caller are merged into this creator's own context before the query
            // reads them; for a child tab these are the parsed SUB_PARAM values, IsShowWait and
            // MASTER_DATASET from SetControlData.
            _context.Merge(context);
            // Before the layout is Prepared there are no parameter controls or grid to read or
            // fill, so the request is only remembered in IsRequireQuery and CreateLayout runs it
            // once layout completes.
            if (this.LayoutStatus == LayoutStatus.Prepared)
            {
                try
                {
                    // CONNNO falls back to 0 here; ExecuteSchemeQuery maps any value of 0 or less
                    // to connection 1, so this matches the other callers that use 1.
                    ExecuteSchemeQuery(DbValueConvert.ToInt32(_queryScheme["CONNNO"], 0));
                }
                catch (Exception ex)
                {
                    // Failures such as a TelleraException from ConvertParamValue for invalid
                    // numbers or dates are shown as a warning and not passed on to the caller.
                    WpfCtrlUtils.ShowWarning(_parent, ex.Message);
                }
            }
            else
            {
                this.IsRequireQuery = true;
            }
        }

        /// <summary>
        /// 布局完成后是否需要执行查询
        /// </summary>
        protected bool IsRequireQuery { get; set; }

        /// <summary>
        /// Unprepare until CreateLayout finishes, Preparing while GetQueryScheme loads, and
        /// Prepared once the areas are built. Load errors and layout errors set it back to
        /// Unprepare.
        /// </summary>
        public LayoutStatus LayoutStatus { get; private set; }

        /// <summary>
        /// 子方案的参数
        /// </summary>
        public object SubParam { get; set; }

        /// <summary>
        /// 是否已执行过查询
        /// </summary>
        private bool IsQueried { get; set; }

        #region 值输入API

        /// <summary>
        /// 根据表达式获取数据内容
        /// </summary>
        /// <param name="expr">脚本表达式</param>
        /// <returns>表达式替换成数据后的值</returns>
        internal static object CallCalcExpr(string expr)
        {
            // Full-width characters are folded to half width first, so the cache key and the
            // compiled text are both in the normalized form.
            expr = StringUtils.FullToHalfChar(expr);
            CalcExprDelegate calc;
            // Double-checked lookup: the first TryGetValue, without the lock, serves the common
            // cached case; the second, under the lock, keeps two threads from compiling and
            // storing the same expression twice.
            if (!_exprDelegates.TryGetValue(expr, out calc))
            {
                lock (_exprDelegates)
                {
                    if (!_exprDelegates.TryGetValue(expr, out calc))
                    {
                        calc = _scriptScope.CreateLambda<CalcExprDelegate>(expr);
                        _exprDelegates[expr] = calc;
                    }
                }
            }

            // Only compilation is cached; the delegate is evaluated on every call.
            return calc();
        }

        /// <summary>
        /// 绑定参数下拉框
        /// </summary>
        /// <param name="fillfixed">静态填充内容</param>
        /// <param name="ctrl">输入框</param>
        private void FixedToComboBox(string fillfixed, TelleraComboBox ctrl)
        {
            // The fixed fill string holds '|'-separated values read in pairs, and each pair is
            // passed to the TextValueItem constructor in order. For example "A|1|B|2" adds two
            // items, built from ("A","1") and ("B","2").
            if (string.IsNullOrEmpty(fillfixed))
            {
                return;
            }

            string[] items = fillfixed.Split(new char[] { '|' });
            // A null or empty string, or a string with no '|' at all, cannot form a pair, so the
            // combo is left without fixed items.
            if (items.Length <= 1)
            {
                return;
            }

            // Steps by two because each item uses two consecutive entries.
            for (int i = 0; i < items.Length; i += 2)
            {
                var item = new TextValueItem(items[i], items[i + 1]);
                ctrl.Items.Add(item);
            }
        }

        /// <summary>
        /// 绑定下拉框
        /// </summary>
        /// <param name="fillfixed">静态填充内容</param>
        /// <param name="ctrl">输入框</param>
        /// <param name="handler">填充后绑定数据回调方法</param>
        private void FixedToComboBox(string fillfixed, TelleraCheckedComboBox ctrl, Action handler)
        {
            if (string.IsNullOrEmpty(fillfixed))
            {
                return;
            }

            // Same pair format as the single-select overload, but items go to the checked combo's
            // inner ComboBox.
            string[] items = fillfixed.Split(new char[] { '|' });
            if (items.Length <= 1)
            {
                return;
            }

            for (int i = 0; i < items.Length; i += 2)
            {
                var item = new TextValueItem(items[i], items[i + 1]);
                // Each item's Tag starts as false, the same initial state the SQL-filled overload
                // gives its items.
                item.Tag = false;
                ctrl.ComboBox.Items.Add(item);
            }

            ///需要此方法是因为TextValueItem.IsChecked原本是绑定属性，后来改为非绑定属性的方法
            ///因性能原因。这样就需要在填充完数据后才能绑定当前初始值。
            handler();
        }

        /// <summary>
        /// 创建上下文的数据源
        /// </summary>
        /// <param name="sql">查询SQL</param>
        /// <param name="connNo">数据连接编号</param>
        /// <returns></returns>
        private DbRemoteExecutor CreateContextQuery(string sql, int connNo)
        {
            // A connection number of 0 or less falls back to connection 1.
            if (connNo <= 0)
            {
                connNo = 1;
            }

            var dbExecutor = new DbRemoteExecutor(connNo);
            // Lookup queries get a 120-second timeout, compared with 600 seconds for the main
            // scheme query.
            dbExecutor.CommandTimeout = 120;
            dbExecutor.BusinessType = BusinessType.SqlText;
            dbExecutor.RunType = RunType.Query;

            // The text sent to the database uses '@' markers, while placeholder names are still
            // scanned from the original ':' form below.
            string sqlText = sql.Replace(ParamPrefx, '@');
            dbExecutor.SqlText = sqlText;
            // Each distinct ":name" is bound once as a string parameter, without a size. For
            // example ":user_id" with no context entry binds the logged-in user id copied by
            // SetInternalVariable, and an unknown name binds null.
            foreach (Match item in GetContextParam(sql))
            {
                string name = item.Value.Substring(1);
                if (dbExecutor.InParams.IndexOf(name) == -1)
                {
                    GeneralDbType type = GeneralDbType.String;

                    object value = null;
                    if (_internalVar.List.Keys.Contains(name))
                    {
                        value = _internalVar[name];
                    }
                    // Checked after the internal variables so a context entry overrides an
                    // internal variable of the same name.
                    if (_context.List.Keys.Contains(name))
                    {
                        value = _context[name];
                    }

                    dbExecutor.InParams.Add(name, type, 0, value);
                }
            }

            return dbExecutor;
        }

        /// <summary>
        /// 填充下拉框
        /// </summary>
        /// <param name="sql">查询SQL</param>
        /// <param name="connNo">数据连接编号</param>
        /// <param name="ctrl">输入框</param>
        private void ExecuteContextQuery(string sql, int connNo, TelleraComboBox ctrl, string codeRule)
        {
            // The executor is disposed at the end of the block, so the result table is read into
            // the items before leaving it.
            using (var dbExecutor = CreateContextQuery(sql, connNo))
            {
                // A non-zero return from Execute is treated as failure; a warning is shown and the
                // combo keeps only what it already had.
                if (dbExecutor.Execute() != 0)
                {
                    WpfCtrlUtils.ShowWarning(_parent, "填充下拉框错误：" + "\r\n" + dbExecutor.LastErrorMsg);
                    return;
                }

                var dt = dbExecutor.DataTable;
                // Column 0 is always the key. With one column it is also the text column; with
                // two, column 1 is the text; with three or more, column 1 is the parent id and
                // column 2 the text, and the items are built as a code tree using codeRule and
                // "0".
                string ckey = dt.Columns[0].ColumnName;
                string cval = ckey;
                if (dt.Columns.Count > 2)
                {
                    string cparentid = dt.Columns[1].ColumnName;
                    cval = dt.Columns[2].ColumnName;
                    DbUtils.AddCodeTreeToItems(ctrl.Items, dt, codeRule, ckey, cparentid, cval, "0", false, "", true);
                }
                else
                {
                    if (dt.Columns.Count > 1)
                    {
                        cval = dt.Columns[1].ColumnName;
                    }
                    DbUtils.AddDictToItems(ctrl.Items, dt, cval, ckey);
                }
            }
        }

        /// <summary>
        /// Fills a multi-select combo from SQL, using the same column layout rules as the
        /// single-select overload.
        /// </summary>
        private void ExecuteContextQuery(string sql, int connNo, TelleraCheckedComboBox ctrl, string codeRule)
        {
            using (var dbExecutor = CreateContextQuery(sql, connNo))
            {
                if (dbExecutor.Execute() != 0)
                {
                    WpfCtrlUtils.ShowWarning(_parent, "填充下拉框错误：" + "\r\n" + dbExecutor.LastErrorMsg);
                    return;
                }

                var dt = dbExecutor.DataTable;
                string ckey = dt.Columns[0].ColumnName;
                string cval = ckey;
                if (dt.Columns.Count > 2)
                {
                    string cparentid = dt.Columns[1].ColumnName;
                    cval = dt.Columns[2].ColumnName;
                    DbUtils.AddCodeTreeToItems(ctrl.ComboBox.Items, dt, codeRule, ckey, cparentid, cval, "0", false, "", true);
                }
                else
                {
                    if (dt.Columns.Count > 1)
                    {
                        cval = dt.Columns[1].ColumnName;
                    }
                    DbUtils.AddDictToItems(ctrl.ComboBox.Items, dt, cval, ckey);
                }
                // After filling, every item's Tag is reset to false, matching the fixed-string
                // overload.
                foreach (TextValueItem item in ctrl.ComboBox.Items)
                {
                    item.Tag = false;
                }
            }
        }

        /// <summary>
        /// 创建树型控件
        /// </summary>
        /// <param name="sql">查询SQL</param>
        /// <param name="connNo">数据连接编号</param>
        /// <param name="ctrl">输入框</param>
        private void ExecuteContextQuery(
            string sql,
            int connNo,
            TelleraTreeView ctrl,
            string codeRule,
            BuildCodeTreeCallback buildNodeHandler = null)
        {
            // Fills a tree control from SQL; buildNodeHandler, when given, is passed to
            // DbUtils.BuildCodeTree.
            using (var dbExecutor = CreateContextQuery(sql, connNo))
            {
                if (dbExecutor.Execute() != 0)
                {
                    WpfCtrlUtils.ShowWarning(_parent, "构建树控件错误：" + "\r\n" + dbExecutor.LastErrorMsg);
                    return;
                }

                var dt = dbExecutor.DataTable;
                // With one column, key, parent and text all use column 0. With two, column 0 is
                // both key and parent and column 1 is the text. With three or more, the columns
                // are key, parent and text.
                string ckey = dt.Columns[0].ColumnName;
                string cparent = ckey;
                string cval = ckey;
                if (dt.Columns.Count > 1)
                {
                    cval = dt.Columns[1].ColumnName;
                }
                if (dt.Columns.Count > 2)
                {
                    cparent = dt.Columns[1].ColumnName;
                    cval = dt.Columns[2].ColumnName;
                }

                // MultiButton_Click passes a node callback here to check the nodes whose ids are
                // already in its text box.
                DbUtils.BuildCodeTree(ctrl, dt, codeRule, ckey, cparent, cval, "0", false, "", buildNodeHandler, true);
            }
        }

        #endregion

        /// <summary>
        /// Matches the prefix followed by one or more word characters; in "A=:dept OR B=:dept" both
        /// ":dept" matches are returned and callers skip the repeated name. A new Regex is built on
        /// every call.
        /// </summary>
        public static MatchCollection GetContextParam(string text)
        {
            Regex regex = new Regex("\\" + ParamPrefx + "\\w+", RegexOptions.Multiline);
            return regex.Matches(text);
        }

        /// <summary>
        /// Matches bracketed field names of word characters, such as "[ORDER_NO]"; a name with a
        /// space or other non-word character inside the brackets does not match.
        /// </summary>
        public static MatchCollection GetRowParam(string text)
        {
            Regex regex = new Regex("\\[\\w+\\]", RegexOptions.Multiline);
            return regex.Matches(text);
        }

        /// <summary>
        /// Uses the same pattern as GetContextParam; callers use it where placeholders are filled
        /// from query-time values.
        /// </summary>
        public static MatchCollection GetQueryParam(string text)
        {
            Regex regex = new Regex("\\" + ParamPrefx + "\\w+", RegexOptions.Multiline);
            return regex.Matches(text);
        }

        /// <summary>
        /// Runs SQL with each ":name" bound as a null string parameter. The handler is called
        /// inside the using block, so it must read results before the executor is disposed.
        /// Execute's return code is not checked here; the handler receives the executor either way.
        /// </summary>
        internal static void ExecuteQueryNoParam(string sql, int connNo, Action<DbExecutorBase> handler)
        {
            if (connNo <= 0)
            {
                connNo = 1;
            }

            using (var dbExecutor = new DbRemoteExecutor(connNo))
            {
                dbExecutor.CommandTimeout = 120;
                dbExecutor.BusinessType = BusinessType.SqlText;
                dbExecutor.RunType = RunType.Query;

                string sqlText = sql.Replace(ParamPrefx, '@');
                dbExecutor.SqlText = sqlText;
                foreach (Match item in GetQueryParam(sql))
                {
                    string name = item.Value.Substring(1);
                    if (dbExecutor.InParams.IndexOf(name) == -1)
                    {
                        dbExecutor.InParams.Add(name, GeneralDbType.String, 0, null);
                    }
                }

                dbExecutor.Execute();
                handler(dbExecutor);
            }
        }

        /// <summary>
        /// 添加参数控件的定义信息
        /// </summary>
        /// <param name="row">参数定义行</param>
        /// <param name="ctrl">参数控件</param>
        /// <param name="initValue">控件初始值</param>
        private void AddParamControl(DataRow row, FrameworkElement ctrl, object initValue)
        {
            // Copies the parameter definition row into a new ParamData that refers back to the
            // shared list. Every column read here must exist in the parameter table, since the
            // DataRow indexer throws for an unknown column name.
            ParamData data = new ParamData(_paramControls);
            data.CtrlId = DbValueConvert.ToString(row["CTRL_ID"], string.Empty);
            // A null INPUTTYPE becomes -1, which leaves the control out of WHERE building and SQL
            // binding.
            data.InputType = DbValueConvert.ToInt32(row["INPUTTYPE"], -1);
            data.WhereOper = DbValueConvert.ToString(row["WHEREOPER"], string.Empty);
            data.ParamName = DbValueConvert.ToString(row["PARAMNAME"], string.Empty);
            data.DataType = DbValueConvert.ToInt32(row["DATATYPE"], 0);
            data.Control = ctrl;
            data.CtrlType = DbValueConvert.ToInt32(row["CTRLTYPE"], 0);
            data.IsRequire = DbValueConvert.ToBoolean(row["ISREQUIRE"], false);
            data.RequirePrompt = DbValueConvert.ToString(row["REQUIREPROMPT"], string.Empty);
            data.InitValue = initValue;
            data.PinyinCodeSql = DbValueConvert.ToString(row["PINYINCODESQL"], string.Empty);
            data.TreeSql = DbValueConvert.ToString(row["TREESQL"], string.Empty);
            data.TreeCodeRule = DbValueConvert.ToString(row["TREE_CODERULE"], string.Empty) ?? string.Empty;

            if (string.IsNullOrEmpty(data.RequirePrompt))
            {
                // Builds the default prompt from PARAMNAME, so a parameter named "dept" gets a
                // prompt that quotes "dept".
                data.RequirePrompt = string.Format("请输入参数\"{0}\"值！", DbValueConvert.ToString(row["PARAMNAME"], string.Empty));
            }

            // Every change handler, the pinyin popup and the multi-value button find this
            // ParamData through the control's Tag, so Tag must be set before those events can
            // fire.
            data.Control.Tag = data;
            // Change handlers are hooked only when CHANGEDSCRIPT is not blank.
            TrySetValueChangedEvent(row, data);
            _paramControls.Add(data);
        }

        /// <summary>
        /// 用内部变量及上下文的值替换文本中的参数
        /// </summary>
        private string ReplaceContextParam(string text)
        {
            // Values are inserted as plain text with no quoting, and a name found in neither
            // source becomes an empty string. For example "Org :organ_id" with organ_id 12 gives
            // "Org 12".
            string r = text;
            MatchCollection matches = GetContextParam(text);
            List<string> names = new List<string>();
            foreach (Match item in matches)
            {
                string name = item.Value.Substring(1);
                // String.Replace already replaced every copy of the placeholder on its first
                // match, so a repeated name is skipped.
                if (names.Contains(name))
                {
                    continue;
                }
                names.Add(name);

                object value = null;
                if (_internalVar.List.Keys.Contains(name))
                {
                    value = _internalVar[name];
                }
                if (_context.List.Keys.Contains(name))
                {
                    value = _context[name];
                }

                r = r.Replace(item.Value, (value ?? string.Empty).ToString());
            }
            return r;
        }

        /// <summary>
        /// 用当前行的字段值替换文本中“[字段名]”形式的参数
        /// </summary>
        /// <returns>字段不存在时返回null</returns>
        private string ReplaceRowParam(DynamicEntity row, string text)
        {
            string r = text;
            MatchCollection matches = GetRowParam(text);
            List<string> names = new List<string>();
            foreach (Match item in matches)
            {
                // Strips the brackets, so "[ORDER_NO]" gives "ORDER_NO".
                string name = item.Value.Substring(1, item.Value.Length - 2);
                if (names.Contains(name))
                {
                    continue;
                }
                names.Add(name);

                try
                {
                    // With a null row every bracketed name becomes an empty string, which is how
                    // child tabs are refreshed when no row is selected.
                    object value = row != null ? row[name] : string.Empty;
                    r = r.Replace(item.Value, (value ?? string.Empty).ToString());
                }
                catch
                {
                    // Any exception while reading or converting a field shows a design-time error
                    // and returns null; every caller treats null as a signal to stop.
                    WpfCtrlUtils.ShowError(_parent, string.Format("设计时错误：字段“{0}”在查询列中不存在！", name));
                    return null;
                }
            }
            return r;
        }

        /// <summary>
        /// 获取参数控件的值
        /// </summary>
        private object GetControlValue(ParamData data)
        {
            // A value set by a script in QueryValue wins over whatever the control shows.
            object value = null;
            //脚本设置的查询值优先
            if (data.QueryValue != null)
            {
                return data.QueryValue;
            }

            // CtrlType 1 is a TextBlock, 2 and 9 a TelleraTextBox (for 9, the inner box of the
            // multi-value control), 3 a date picker, 4 a combo, 5 a tree and 8 a check box. Any
            // other type yields null.
            if (data.CtrlType == 1) //文本类型
            {
                value = (data.Control as TextBlock).Text;
            }
            else if (data.CtrlType == 2 || data.CtrlType == 9) //单行文本
            {
                value = (data.Control as TelleraTextBox).Text;
            }
            else if (data.CtrlType == 3) //日期型
            {
                var datePicker = data.Control as TelleraDatePicker;
                if (datePicker.Value.HasValue)
                {
                    // Only the date part is used, so a picked time of day is dropped.
                    value = datePicker.Value.Value.Date;
                }
            }
            else if (data.CtrlType == 4) //下拉框
            {
                if (data.Control is TelleraCheckedComboBox)
                {
                    // A multi-select combo passes its SelectedValues as a whole; ConvertParamValue
                    // and the WHERE builder split it on ',' or ';'.
                    value = (data.Control as TelleraCheckedComboBox).SelectedValues;
                }
                else if ((data.Control as TelleraComboBox).SelectedItem != null)
                {
                    value = ((data.Control as TelleraComboBox).SelectedItem as TextValueItem).Value;
                }
            }
            else if (data.CtrlType == 5) //树型
            {
                var treeView = data.Control as TelleraTreeView;
                if (treeView.SelectedItem != null)
                {
                    // The tree's value is the TreeId of the selected node, or null when nothing is
                    // selected.
                    value = treeView.SelectedItem.TreeId;
                }
            }
            else if (data.CtrlType == 8) //复选框
            {
                var checkBox = data.Control as TelleraCheckBox;
                if (checkBox.IsChecked.HasValue)
                {
                    // Checked becomes 1 and unchecked 0; an indeterminate state stays null and
                    // counts as not entered.
                    value = checkBox.IsChecked.Value ? 1 : 0;
                }
            }

            // May throw TelleraException for invalid numbers or dates, which stops the caller's
            // query, validation or dictionary build.
            value = ConvertParamValue(data, value);
            return value;
        }

        /// <summary>
        /// 按参数的数据类型检查输入值
        /// </summary>
        private object ConvertParamValue(ParamData data, object value)
        {
            // Only InputType 0 and 1 are validated; output parameters (2) and excluded controls
            // (-1) pass through unchanged.
            if (data.InputType != 0 && data.InputType != 1)
            {
                return value;
            }

            if (value == null || value == DBNull.Value)
            {
                return null;
            }

            // Values are checked, not converted: the original value is returned once every part
            // parses.
            string text = value.ToString();
            switch (data.DataType)
            {
                case 2: //数值型
                    if (string.IsNullOrWhiteSpace(text))
                    {
                        return null;
                    }
                    // Each ',' or ';' separated part must parse as a decimal; for example "1,2;x"
                    // throws on "x", while an empty part such as "1,,2" is skipped.
                    foreach (string item in text.Split(new char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        decimal number;
                        if (!decimal.TryParse(item, out number))
                        {
                            throw new TelleraException(string.Format("“{0}”为无效的数字值！", item));
                        }
                    }
                    return value;

                case 3: //日期型
                    if (string.IsNullOrWhiteSpace(text))
                    {
                        // A non-null but blank value of date type becomes DateUtils.DbMinValue
                        // rather than null, so it counts as entered in the required check and in
                        // WHERE building. This happens for an empty text box typed as a date,
                        // since an empty date picker already yields null.
                        return DateUtils.DbMinValue;
                    }
                    foreach (string item in text.Split(new char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        DateTime date;
                        if (!DateTime.TryParse(item, out date))
                        {
                            throw new TelleraException(string.Format("“{0}”为无效的日期值！", item));
                        }
                    }
                    return value;

                case 4: //整数型
                    if (string.IsNullOrWhiteSpace(text))
                    {
                        return null;
                    }
                    // Integer parts are checked with long.TryParse; for example "12;3.5" throws on
                    // "3.5".
                    foreach (string item in text.Split(new char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        long number;
                        if (!long.TryParse(item, out number))
                        {
                            throw new TelleraException(string.Format("“{0}”为无效的整数值！", item));
                        }
                    }
                    return value;

                default:
                    return value;
            }
        }

        /// <summary>
        /// 检查必填参数是否都已输入
        /// </summary>
        private bool ParamCheckPass()
        {
            // Stops at the first required parameter without a value, shows its prompt and moves
            // focus to it; the caller then skips the query.
            foreach (var item in _paramControls)
            {
                if (!item.IsRequire)
                {
                    continue;
                }

                var value = GetControlValue(item);
                // Only null and an exact empty string count as missing. Whitespace-only text
                // counts as given, as does 0 from an unchecked check box.
                if (value == null || (value is string && (string)value == string.Empty))
                {
                    WpfCtrlUtils.ShowWarning(_parent, item.RequirePrompt);
                    // A plain Control takes focus directly; a checked combo that is not itself a
                    // Control is focused through its inner ComboBox.
                    if (item.Control is Control)
                    {
                        ((Control)item.Control).Focus();
                    }
                    else if (item.Control is TelleraCheckedComboBox)
                    {
                        ((TelleraCheckedComboBox)item.Control).ComboBox.Focus();
                    }
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 用内部变量、上下文及查询产生的参数值替换文本中的参数
        /// </summary>
        private string ReplaceQueryParam(string text)
        {
            // Like ReplaceContextParam, but values come from GetQueryParamValue, so a matching
            // parameter's value from the last successful query wins. Values are inserted without
            // quoting.
            string r = text;
            MatchCollection matches = GetQueryParam(text);
            List<string> names = new List<string>();
            foreach (Match item in matches)
            {
                string name = item.Value.Substring(1);
                if (names.Contains(name))
                {
                    continue;
                }
                names.Add(name);

                object value = GetQueryParamValue(name);

                r = r.Replace(item.Value, (value ?? string.Empty).ToString());
            }
            return r;
        }

        /// <summary>
        /// 用内部变量、上下文及查询产生的参数值以SQL常量形式替换SQL中的参数
        /// </summary>
        private string ReplaceQueryParamAsSqlLiteral(string sql)
        {
            // Each match is replaced in one Regex.Replace pass, so inserted text is not scanned
            // again. For example ":dept" holding "3,5" becomes 3,5 and ":name" holding O'Neil
            // becomes 'O''Neil'.
            Regex regex = new Regex("\\" + ParamPrefx + "\\w+", RegexOptions.Multiline);
            return regex.Replace(sql, m => ToSqlLiteral(GetQueryParamValue(m.Value.Substring(1))));
        }

        /// <summary>
        /// 获取参数的值(内部变量、上下文及查询产生的参数值)
        /// </summary>
        private object GetQueryParamValue(string name)
        {
            // Sources are applied in order, and the last one found wins: internal variables, then
            // context, then the first parameter control whose ParamName matches the name ignoring
            // case.
            object value = null;
            if (_internalVar.List.Keys.Contains(name))
            {
                value = _internalVar[name];
            }
            if (_context.List.Keys.Contains(name))
            {
                value = _context[name];
            }
            // ResultValue is set only after a successful query, so before that a matching control
            // yields null even when the context holds a value of the same name.
            foreach (var data in _paramControls)
            {
                if (string.Compare(data.ParamName, name, true) == 0)
                {
                    value = data.ResultValue;
                    break;
                }
            }
            return value;
        }

        /// <summary>
        /// 将值转换为SQL常量：数值(或以逗号分隔的数值)原样输出，其它按文本加引号
        /// </summary>
        private static string ToSqlLiteral(object value)
        {
            // Null and DBNull become the SQL keyword NULL without quotes.
            if (value == null || value == DBNull.Value)
            {
                return "NULL";
            }
            if (value is bool)
            {
                return (bool)value ? "1" : "0";
            }
            if (value is DateTime)
            {
                // Dates use a fixed invariant "yyyy-MM-dd HH:mm:ss" form in quotes, whatever the
                // user's culture.
                return "'" + ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "'";
            }

            string text = Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty;
            // A comma list counts as numeric only if every part parses as an invariant decimal.
            // "1,2.5" stays unquoted, "1,a" becomes '1,a', and an empty string has no parts and
            // becomes ''.
            string[] items = text.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            bool isNumber = items.Length > 0;
            foreach (string item in items)
            {
                decimal number;
                if (!decimal.TryParse(item, NumberStyles.Number, CultureInfo.InvariantCulture, out number))
                {
                    isNumber = false;
                    break;
                }
            }
            if (isNumber)
            {
                return text;
            }
            // Non-numeric text is wrapped in single quotes with each embedded quote doubled.
            return "'" + text.Replace("'", "''") + "'";
        }

        /// <summary>
        /// 获取勾选行的关联字段值，以逗号分隔
        /// </summary>
        private string GetSelectedValues()
        {
            List<string> values = new List<string>();
            // Returns an empty string when the scheme has no checkbox column.
            if (DbValueConvert.ToBoolean(_queryScheme["HASCHECKBOX"], false))
            {
                string fieldName = DbValueConvert.ToString(_queryScheme["CHECKBOX_FIELD"], string.Empty);
                if (string.IsNullOrWhiteSpace(fieldName))
                {
                    // A scheme that shows check boxes must name the field whose values are
                    // collected.
                    throw new ArgumentNullException("选择框关联字段为空！");
                }

                // Each row's Tag is its check flag; BindDataGridSource sets it to true for every
                // row and the select column binds to it two-way.
                foreach (IDynamicEntity item in _datagrid.ItemsSource)
                {
                    if (DbValueConvert.ToBoolean(item.Tag, false))
                    {
                        // Values are collected in grid order without repeats; for example checked
                        // rows with values 7, 9, 7 give "7,9".
                        string value = DbValueConvert.ToString(item[fieldName], string.Empty) ?? string.Empty;
                        if (!values.Contains(value))
                        {
                            values.Add(value);
                        }
                    }
                }
            }

            if (values.Count > 0)
            {
                return string.Join(",", values.ToArray());
            }
            return string.Empty;
        }

        private string GetWhereConditionSql(DbRemoteExecutor executor, out bool hasParamValue)
        {
            hasParamValue = false;
            string sqlWhere = string.Empty;
            // Parameter names are numbered across all conditions; two single-value controls give
            // _ParamName1 and _ParamName2, and a three-part list uses three numbers.
            int seq = 1;
            foreach (var item in this._paramControls)
            {
                if (item.InputType < 0)
                {
                    continue;
                }

                var value = GetControlValue(item);
                if (value == null ||
                    (value is string && (string)value == string.Empty))
                {
                    continue;
                }

                hasParamValue = true;
                // Only InputType 0 with a ParamName adds a condition. ParamName is the column
                // expression on the left of the operator; other input types reach the SQL only
                // through ":name" placeholders.
                if (item.InputType != 0 || string.IsNullOrEmpty(item.ParamName))
                {
                    continue;
                }

                if (sqlWhere != string.Empty)
                {
                    sqlWhere += " AND ";
                }

                string paramName = "_ParamName" + (seq++);

                string whereOper = item.WhereOper;
                // A blank operator means equality.
                if (string.IsNullOrWhiteSpace(whereOper))
                {
                    whereOper = "=";
                }
                // DataType 2 binds as Decimal, 3 as DateTime and 4 as Int32; any other type binds
                // as a string.
                GeneralDbType dataType = GeneralDbType.String;
                if (item.DataType == 2)
                {
                    dataType = GeneralDbType.Decimal;
                }
                else if (item.DataType == 3)
                {
                    dataType = GeneralDbType.DateTime;
                }
                else if (item.DataType == 4)
                {
                    dataType = GeneralDbType.Int32;
                }

                string stringValue = value.ToString();
                // Splits on ',' or ';'. More than one part OR-joins one condition per part inside
                // parentheses; for example column CODE, operator "=", input "1,>5" gives ((CODE =
                // @_ParamName1) OR (CODE > @_ParamName2)).
                string[] strList = stringValue.Split(new char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
                if (strList.Length > 1)
                {
                    sqlWhere += "(";
                    string lastWhereOper = string.Empty;
                    for (int i = 0; i < strList.Length; i++)
                    {
                        var itemWhereOper = whereOper;
                        var strValue = strList[i];
                        // A part with its own operator prefix uses that operator, and the first
                        // such prefix is remembered for later parts that have none. For example
                        // input ">5,7" gives ((CODE > @_ParamName1) OR (CODE > @_ParamName2)),
                        // while parts before any prefix keep the configured operator.
                        if (SetStringValueWhere(ref itemWhereOper, ref strValue))
                        {
                            if (lastWhereOper == string.Empty)
                            {
                                lastWhereOper = itemWhereOper;
                            }
                        }
                        else if (lastWhereOper != string.Empty)
                        {
                            itemWhereOper = lastWhereOper;
                        }

                        if (executor != null)
                        {
                            sqlWhere += string.Format("({0} {1} @{2})", item.ParamName, itemWhereOper, paramName);
                            // The bound value is the part with its operator prefix removed, typed
                            // by the parameter's DataType.
                            executor.InParams.Add(paramName, dataType, 0, strValue);
                        }
                        else
                        {
                            if (dataType == GeneralDbType.DateTime ||
                                dataType == GeneralDbType.String)//日期型或文本型
                            {
                                // Inline string and date values are wrapped in quotes with
                                // embedded quotes doubled; numbers are inserted as typed.
                                strValue = "'" + strValue.Replace("'", "''") + "'";
                            }
                            sqlWhere += string.Format("({0} {1} {2})", item.ParamName, itemWhereOper, strValue);
                        }
                        // A fresh parameter name is taken before each further part, so every part
                        // has its own bound value.
                        if (i < strList.Length - 1)
                        {
                            paramName = "_ParamName" + (seq++);
                            sqlWhere += " OR ";
                        }
                    }
                    sqlWhere += ")";
                }
                else
                {
                    // For a single value the same prefix rules apply, so input ">=10" turns the
                    // operator into ">=" and the value into "10".
                    SetStringValueWhere(ref whereOper, ref stringValue);

                    value = stringValue;
                    // For check boxes the condition ignores the operator and the prefix rules:
                    // unchecked matches 0 or NULL, checked matches exactly 1. With an executor the
                    // value bound below is the "0" or "1" text, typed Boolean.
                    if (item.CtrlType == 8) //是否型
                    {
                        dataType = GeneralDbType.Boolean;
                        if ((item.Control as CheckBox).IsChecked != true)
                        {
                            if (executor != null)
                            {
                                sqlWhere += string.Format("({0} = @{1} OR {0} IS NULL)", item.ParamName, paramName);
                            }
                            else
                            {
                                sqlWhere += string.Format("({0} = {1} OR {0} IS NULL)", item.ParamName, 0);
                            }
                        }
                        else
                        {
                            if (executor != null)
                            {
                                sqlWhere += string.Format("({0} = @{1})", item.ParamName, paramName);
                            }
                            else
                            {
                                sqlWhere += string.Format("({0} = {1})", item.ParamName, 1);
                            }
                        }
                    }
                    else
                    {
                        if (executor != null)
                        {
                            sqlWhere += string.Format("({0} {1} @{2})", item.ParamName, whereOper, paramName);
                        }
                        else
                        {
                            if (dataType == GeneralDbType.DateTime ||
                                dataType == GeneralDbType.String)//日期型或文本型
                            {
                                stringValue = "'" + stringValue.Replace("'", "''") + "'";
                            }
                            sqlWhere += string.Format("({0} {1} {2})", item.ParamName, whereOper, stringValue);
                        }
                    }
                    if (executor != null)
                    {
                        // Added for every single-value condition with an executor, including the
                        // check box case.
                        executor.InParams.Add(paramName, dataType, 0, stringValue);
                    }
                }
            }

            if (sqlWhere == string.Empty)
            {
                // "(1 = 1)" keeps "#SysWhere" a valid predicate when nothing was entered; for
                // example "WHERE #SysWhere" becomes "WHERE (1 = 1)".
                sqlWhere = "(1 = 1)";
            }

            return sqlWhere;
        }

        /// <summary>
        /// 处理输入值 可以输入<、>、=、%之类的，如果前面有<、>、=、%的，替换成相应的字符
        /// 如果没有<、>、=、%的，根据原先whereOper的值进行判断
        /// </summary>
        /// <param name="whereOper">原先的whereOper值</param>
        /// <param name="strValue">原先的strValue值</param>
        /// <returns>返回是否从strValue中截取了whereOper字符</returns>
        private static bool SetStringValueWhere(ref string whereOper, ref string strValue)
        {
            // Callers pass non-empty text, since strValue[0] needs at least one character.
            // Overlapping prefixes are tried longest first where it matters: ">=" before ">", and
            // "<=" and "<>" before "<". Full-width forms are accepted, so "＞＝10" also gives ">="
            // and "10".
            if (strValue[0] == '=' || strValue[0] == '＝')
            {
                whereOper = "=";
                strValue = strValue.Substring(1);
                return true;
            }
            if (strValue.Length > 1)
            {
                if (strValue.Substring(0, 2) == ">=" || strValue.Substring(0, 2) == "＞＝")
                {
                    whereOper = ">=";
                    strValue = strValue.Substring(2);
                    return true;
                }
            }
            if (strValue[0] == '>' || strValue[0] == '＞')
            {
                whereOper = ">";
                strValue = strValue.Substring(1);
                return true;
            }
            if (strValue.Length > 1)
            {
                if (strValue.Substring(0, 2) == "<=" || strValue.Substring(0, 2) == "＜＝")
                {
                    whereOper = "<=";
                    strValue = strValue.Substring(2);
                    return true;
                }
            }
            if (strValue.Length > 1)
            {
                if (strValue.Substring(0, 2) == "<>" || strValue.Substring(0, 2) == "＜＞")
                {
                    whereOper = "<>";
                    strValue = strValue.Substring(2);
                    return true;
                }
            }
            if (strValue[0] == '<' || strValue[0] == '＜')
            {
                whereOper = "<";
                strValue = strValue.Substring(1);
                return true;
            }
            // A leading '%' switches to like and keeps the '%', adding a trailing one if missing,
            // so "%abc" becomes "%abc%".
            if (strValue[0] == '%' || strValue[0] == '％')
            {
                whereOper = "like";
                if (strValue[strValue.Length - 1] != '%')
                    strValue = strValue + "%";
                return true;
            }
            else
            {
                // Without a prefix, a configured "like" wraps both ends ("abc" becomes "%abc%")
                // and "left" only appends ("abc" becomes "abc%", a starts-with match). Both then
                // use the like operator. This branch returns false, so in a list it does not set
                // the remembered operator.
                if (whereOper == "left" || whereOper == "like")
                {
                    if (whereOper == "like")
                    {
                        strValue = "%" + strValue;
                    }
                    if (strValue[strValue.Length - 1] != '%')
                        strValue = strValue + "%";
                    whereOper = "like";
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// 执行查询方案查询
        /// </summary>
        /// <param name="connNo">数据连接编号</param>
        private void ExecuteSchemeQuery(int connNo)
        {
            // A SUB_ID above 0 marks this creator as a sub-scheme.
            int subId = DbValueConvert.ToInt32(_context["SUB_ID"]);
            //子方案并且来源于父方案，则复用主方案数据不再连接数据库查询
            if (subId > 0 && DbValueConvert.ToBoolean(_queryScheme["ISDATAFROMPARENT"]) == true)
            {
                // DATAPARENTINDEX picks a table from the parent's dataset, which SetControlData
                // stores in MASTER_DATASET; 0 is rejected, so it always points past the table the
                // parent grid shows.
                int parentIndex = DbValueConvert.ToInt32(_queryScheme["DATAPARENTINDEX"]);
                if (parentIndex <= 0)
                {
                    WpfCtrlUtils.ShowWarning(_parent, "子方案中设置了数据表来源于主方案，但没有指定是主方案数据集中的第几个数据表！");
                    return;
                }

                // Counts as queried without checking parameters or contacting the database.
                this.IsQueried = true;
                var masterDataSet = _context["MASTER_DATASET"] as TelleraDataSet;
                BindDataGridSource(masterDataSet, parentIndex);
                return;
            }

            //执行查询前先检查参数是否合法
            if (ParamCheckPass() == false)
            {
                return;
            }

            // Kept in ':' form so placeholder names can be scanned from it after the '@' copy is
            // made.
            string sqlText = (string)_queryScheme["QUERYSQL"];
            //执行方案查询
            if (connNo <= 0)
            {
                connNo = 1;
            }
            using (var dbExecutor = new DbRemoteExecutor(connNo))
            {
                // The main query gets 600 seconds, compared with 120 seconds for lookup queries.
                dbExecutor.CommandTimeout = 600;
                dbExecutor.BusinessType = BusinessType.SqlText;
                dbExecutor.RunType = RunType.Query;

                string sqlText2 = sqlText.Replace(ParamPrefx, '@');
                bool hasParamValue;
                // The WHERE builder adds its @_ParamNameN parameters to this executor first, so
                // the placeholder loop below skips those names.
                string todayWhere = GetWhereConditionSql(dbExecutor, out hasParamValue);
                //如果没有选择任何参数查询，弹出询问框(这个是为了防止主表数据量较大，查询速度较慢)
                if (!hasParamValue && subId == 0 && this._paramControls.Count > 0)
                {
                    if (WpfCtrlUtils.ShowWarning(_parent, "没有输入查询条件，查询会较慢可能超时。\r\n确定需要继续执行查询吗？", string.Empty, MessageBoxButton.YesNo)
                        == MessageBoxResult.No)
                    {
                        return;
                    }
                }
                // Every occurrence of "#SysWhere" is replaced; the match is case-sensitive.
                sqlText2 = sqlText2.Replace("#SysWhere", todayWhere);
                dbExecutor.SqlText = sqlText2;

                //补全方案SQL中参数的内容
                foreach (Match item in GetQueryParam(sqlText))
                {
                    string name = item.Value.Substring(1); //去掉前面的参数前缀(一般是“:”)
                    if (dbExecutor.InParams.IndexOf(name) == -1) //检查是否定义参数
                    {
                        GeneralDbType type = GeneralDbType.String;
                        // Unmatched names bind as strings of size 8000, with their value from the
                        // context, else from the internal variables, else null.
                        int size = 8000;

                        object value = null;
                        if (_internalVar.List.Keys.Contains(name))
                        {
                            value = _internalVar[name];
                        }
                        if (_context.List.Keys.Contains(name))
                        {
                            value = _context[name];
                        }


                        ParamDir dir = ParamDir.Input;

                        //需要参数的值
                        foreach (var data in this._paramControls)
                        {
                            // An InputType 0 control matches by CtrlId, since its ParamName is the
                            // column used in the WHERE clause; types 1 and 2 match by ParamName,
                            // and negative types never match. For example a type 0 control with
                            // CTRL_ID "dept" also fills ":dept".
                            string paramName = data.ParamName;
                            if (data.InputType >= 0)
                            {
                                if (data.InputType == 0)
                                {
                                    paramName = data.CtrlId;
                                }
                                if (string.IsNullOrWhiteSpace(paramName))
                                {
                                    continue;
                                }

                                // Only the matching output input sets dir to Out.
                                if (data.InputType == 2 && string.Compare(paramName, name, true) == 0)
                                {
                                    dir = ParamDir.Output;
                                }

                                //找到参数
                                if (string.Compare(paramName, name, true) == 0)
                                {
                                    value = GetControlValue(data);
                                    // The first matching control sets the type: Decimal with size
                                    // 38, DateTime or Int64 with size 0, otherwise a string of
                                    // size 8000; the loop then stops.
                                    if (data.DataType == 2)
                                    {
                                        type = GeneralDbType.Decimal;
                                        size = 38;
                                        break;
                                    }
                                    else if (data.DataType == 3)
                                    {
                                        type = GeneralDbType.DateTime;
                                        size = 0;
                                        break;
                                    }
                                    else if (data.DataType == 4)
                                    {
                                        type = GeneralDbType.Int64;
                                        size = 0;
                                        break;
                                    }
                                    break;
                                }
                            }
                        }

                        dbExecutor.InParams.Add(name, type, size, value, dir);
                    }
                }

                // Execute's return code is not used; success is judged by LastErrorNo below.
                dbExecutor.Execute();

                // The dataset is kept even after a failure, so binding and child tabs see whatever
                // came back.
                _queryDataSet = dbExecutor.DataSet;
                if (dbExecutor.LastErrorNo == 0)
                {
                    this.IsQueried = true;

                    // Each output parameter is offered to every InputType 2 control. SetOutputText
                    // writes only when the names match exactly, so case matters here, unlike the
                    // binding loop above.
                    foreach (var param in dbExecutor.OutParams)
                    {
                        foreach (var data in this._paramControls)
                        {
                            if (data.InputType == 2)
                            {
                                SetOutputText(param, data);
                            }
                        }
                    }

                    //设置查询产生的参数实际值
                    foreach (var data in this._paramControls)
                    {
                        data.ResultValue = GetControlValue(data);
                    }

                    // Only table 0 feeds the main grid; sub-schemes can reuse later tables through
                    // DATAPARENTINDEX.
                    BindDataGridSource(_queryDataSet, 0);
                    // SHOWQUERYSQL shows the final SQL and its parameters after a successful
                    // query.
                    var isDebug = DbValueConvert.ToBoolean(_context["SHOWQUERYSQL"], false);
                    if (isDebug)
                    {
                        var sqlAndParams = GetQuerySqlAndParams(dbExecutor);
                        WpfCtrlUtils.ShowWarning(_parent, sqlAndParams);
                    }
                }
                else
                {
                    // On failure the grid is still rebound; when no table came back the grid keeps
                    // its old items and the details area and tabs get a null row. ISDEBUG adds the
                    // SQL and parameters to the error text.
                    BindDataGridSource(_queryDataSet, 0);
                    string errMsg = dbExecutor.LastErrorMsg;
                    if (DbValueConvert.ToBoolean(_context["ISDEBUG"], false)) //加内部版本判断
                    {
                        errMsg += "\r\n\r\n";
                        errMsg += GetQuerySqlAndParams(dbExecutor);
                    }
                    WpfCtrlUtils.ShowWarning(_parent, errMsg);
                }
            }
        }

        private void BindDataGridSource(TelleraDataSet dataSet, int index)
        {
            DataTable dataTable = null;
            // A null dataset or an index past its last table gives no table.
            if (dataSet != null && dataSet.Count > index)
            {
                dataTable = dataSet[index];
            }
            if (_datagrid != null)
            {
                if (dataTable != null)
                {
                    TelleraObservableCollection<DynamicEntity> items = dataTable.ToObservableCollection<DynamicEntity>();
                    // The source DataTable rides along in items.Tag; export without a script reads
                    // the table back from there.
                    items.Tag = dataTable;

                    ///用于实现DataGrid显示选择框的
                    foreach (var item in items)
                    {
                        // Every row starts with its check flag set, so after a query all rows
                        // count as selected.
                        item.Tag = true;
                    }

                    _datagrid.ItemsSource = items;
                }
                if (dataTable != null && dataTable.Rows.Count > 0)
                {
                    // Selecting the first row lets the SelectionChanged handler, when CreateLayout
                    // hooked it, fill the details area and child tabs for that row.
                    _datagrid.SelectedIndex = 0;
                }
                else
                {
                    // With no rows, the details area and tabs get a null row, and child tabs
                    // replace "[field]" names with empty strings.
                    SetControlData(null);
                }
            }
            else
            {
                // Without a grid, child tabs are still refreshed once, with a null row.
                SetControlData(null);
            }
        }

        /// <summary>
        /// 获取SQL脚本及参数属性（打印出来用于调试）
        /// </summary>
        /// <param name="executor">SQL执行器</param>
        /// <returns></returns>
        private string GetQuerySqlAndParams(DbRemoteExecutor executor)
        {
            // The text starts with a header line and the SQL. Each parameter is listed on its own
            // line with an '@' name, its type and its value.
            string r = "SQL执行语句：\r\n" + executor.SqlText;

            if (executor.InParams.Count > 0)
            {
                // A blank line is kept between the SQL and the parameter list whether or not the
                // SQL ended with a line break.
                if (r[r.Length - 1] != '\n')
                {
                    r += "\r\n";
                }
                r += "\r\nSQL参数属性：";
                foreach (var item in executor.InParams)
                {
                    string name = "@" + item.Name;
                    object value = item.Value;
                    // Boolean parameters print as 0 or 1, and a null Boolean prints as 0.
                    if (item.DbType == GeneralDbType.Boolean || item.Value is bool)
                    {
                        value = (item.Value == null || (bool)item.Value == false) ? "0" : "1";
                    }

                    r += string.Format("\r\n名称：{0}；类型：{1}；值：{2}", name, item.DbType, value);
                }
            }

            return r;
        }

        /// <summary>
        /// 设置输出数据
        /// </summary>
        /// <param name="p">参数</param>
        /// <param name="d">参数的控件集合</param>
        private void SetOutputText(EDbParameter p, ParamData d)
        {
            //当参数名在参数控件中找到
            if (p.Name == d.ParamName)
            {
                // Output values are taken as string; any other value type gives null text.
                if (d.CtrlType == 1) //文本类型
                {
                    ((System.Windows.Controls.TextBlock)d.Control).Text = p.Value as string;
                }
                else if (d.CtrlType == 2 || d.CtrlType == 9) //单行文本
                {
                    ((d.Control as TelleraTextBox)).Text = p.Value as string;
                }
                else if (d.CtrlType == 3) //日期型
                {
                    DateTime dt;
                    // An unparseable value leaves dt at DateTime.MinValue, which is then shown in
                    // the picker.
                    DateTime.TryParse(p.Value as string, out dt);
                    ((d.Control as TelleraDatePicker)).Value = dt;
                }
                else if (d.CtrlType == 4) //下拉框
                {
                    if ((d.Control is TelleraCheckedComboBox))
                    {
                        (d.Control as TelleraCheckedComboBox).SelectedValues = p.Value as string;
                    }
                    else
                    {
                        (d.Control as TelleraComboBox).SelectedValue = p.Value as string;
                    }

                }
                else if (d.CtrlType == 8)
                {
                    bool check;
                    // bool.TryParse accepts only "True" or "False", ignoring case, so "1" leaves
                    // the box unchecked.
                    bool.TryParse(p.Value as string, out check);
                    (d.Control as TelleraCheckBox).IsChecked = check;
                }
            }
        }

        /// <summary>
        /// 依据当前主表行数据对当前查询结果生成的明细区设置数据
        /// </summary>
        /// <param name="row">主表当前行</param>
        private void SetControlData(DynamicEntity row)
        {
            //设置详细信息区
            if (_detailsArea != null)
            {
                // The details controls bind to field names, so setting DataContext to the row
                // updates them all; a null row clears them.
                _detailsArea.DataContext = row;
            }

            //设置子选项区
            if (_tabControl != null)
            {
                // Each tab's child creator takes its SUB_PARAM template, fills ":name" from
                // context and internal variables and "[FIELD]" from the row, then parses it into a
                // new context. For example "org=:organ_id&no=[ORDER_NO]" with organ_id 3 and
                // ORDER_NO "A1" gives org=3 and no=A1.
                foreach (TelleraTabItem item in _tabControl.Items)
                {
                    QueryCreator child = item.Tag as QueryCreator;
                    string param = (child.SubParam ?? string.Empty).ToString();
                    param = ReplaceContextParam(param);
                    param = ReplaceRowParam(row, param);
                    // Null means a field could not be read; that tab is skipped and the rest are
                    // still refreshed.
                    if (param != null)
                    {
                        var context = ParamToContext(param);
                        context["IsShowWait"] = false;
                        // The child can take its data from this dataset when its scheme sets
                        // ISDATAFROMPARENT.
                        context["MASTER_DATASET"] = this._queryDataSet;
                        // A child whose layout is not Prepared yet only records the request and
                        // queries after its layout finishes.
                        child.RefreshData(context);
                    }
                }
            }
        }

        /// <summary>
        /// Hooked on parameter text boxes and date pickers, so Enter in either runs the query.
        /// </summary>
        private void ParamControl_KeyUp(object sender, KeyEventArgs e)
        {
            //回车键执行查询
            if (e.Key == Key.Return)
            {
                try
                {
                    // Scripts of ButtonType 1 buttons run before the query, so they can set
                    // QueryValue on parameters first.
                    foreach (var item in _buttonControls)
                    {
                        if (item.ButtonType == 1)
                        {
                            CallExecScript(item);
                        }
                    }
                    // The same connection fallback as the query button applies.
                    ExecuteSchemeQuery(DbValueConvert.ToInt32(_queryScheme["CONNNO"], 1));
                }
                catch (Exception ex)
                {
                    WpfCtrlUtils.ShowWarning(_parent, ex.Message);
                }
            }
        }

        /// <summary>
        /// 将URI风格的参数字符串转换为EmsContext对象，参数用“&”分隔，KEY值用“=”分隔
        /// </summary>
        /// <param name="paramStr"></param>
        /// <returns></returns>
        private TelleraContext ParamToContext(string paramStr)
        {
            // Splits on '&' into items and each item on '='; a leading '?' is dropped. "a=1&b"
            // gives a="1" and b=null, and values are not unescaped.
            TelleraContext context = new TelleraContext();
            if (!string.IsNullOrEmpty(paramStr))
            {
                if (paramStr.StartsWith("?"))
                {
                    paramStr = paramStr.Substring(1);
                }
                string[] paramItems = paramStr.Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var item in paramItems)
                {
                    var vals = item.Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
                    // Because empty parts are removed, "a==1" gives a="1", and "a=x=y" keeps only
                    // "x".
                    context[vals[0]] = vals.Length < 2 ? null : vals[1];
                }
            }
            return context;
        }

        /// <summary>
        /// 将内部变量、上下文参数及用户输入参数合并为字典
        /// </summary>
        /// <param name="isIncludeSelectedKeys">参数中是否包含选择的记录</param>
        /// <returns></returns>
        private Dictionary<string, object> QueryParamToDictionary(bool isIncludeSelectedKeys)
        {
            // Later sources overwrite earlier ones with the same key: internal variables, then
            // context, then parameter controls.
            Dictionary<string, object> r = new Dictionary<string, object>();

            //放入内部变量
            foreach (KeyValuePair<string, object> item in _internalVar.List)
            {
                r[item.Key] = item.Value;
            }

            //放入参数
            foreach (var item in _context.List)
            {
                r[item.Key] = item.Value;
            }

            //放入用户输入参数
            foreach (var item in _paramControls)
            {
                // Only InputType 1 and 2 controls are added, under their ParamName; InputType 0
                // controls feed the WHERE clause instead.
                if (item.InputType <= 0)
                {
                    continue;
                }

                // Reads the live control value, not the ResultValue of the last query.
                var value = GetControlValue(item);
                r[item.ParamName] = value;
            }

            if (isIncludeSelectedKeys)
            {
                // SelectedKeys holds the comma-joined values of checked rows, or an empty string.
                r["SelectedKeys"] = GetSelectedValues();
            }

            return r;
        }

        /// <summary>
        /// 销毁资源
        /// </summary>
        public void Dispose()
        {
            // The four scheme tables are assigned together with the scheme row in GetQueryScheme,
            // so a loaded scheme row means they are set.
            if (_queryScheme != null)
            {
                _queryParams.Dispose();
                _queryColumns.Dispose();
                _queryDetails.Dispose();
                _querySubAreas.Dispose();
            }

            // Clears the grid's items so the rows are released along with the creator.
            var list = _datagrid == null ? null : _datagrid.ItemsSource as System.Collections.IList;
            if (list != null)
            {
                list.Clear();
            }
        }

        #region 按钮处理

        private void SetButtonAttribute(DataRow row, Button ctrl)
        {
            // The button shares _paramControls, so its script can read parameters and set their
            // QueryValue.
            ButtonData data = new ButtonData(_paramControls);
            data.ButtonType = DbValueConvert.ToInt32(row["BUTTONTYPE"]);
            data.ButtonScript = (string)row["BUTTONSCRIPT"];
            data.ButtonQuestion = (string)row["BUTTONQUESTION"];
            // CHANGEDSCRIPT runs on every click, and for ButtonType 1 also on Enter. BUTTONSCRIPT
            // is the type-specific argument: a report for print, a register for export, a path for
            // a window, or "Class;Method" for a service.
            data.ChangedScript = (string)row["CHANGEDSCRIPT"];

            ctrl.Tag = data;
            ctrl.Click += Button_Click;

            this._buttonControls.Add(data);
        }

        /// <summary>
        /// 参数中的按钮
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Button ctrl = sender as Button;
            var data = ctrl.Tag as ButtonData;
            // A configured question must be confirmed; answering No cancels the click.
            if (!string.IsNullOrEmpty(data.ButtonQuestion))
            {
                if (WpfCtrlUtils.ShowQuestion(_parent, data.ButtonQuestion) == MessageBoxResult.No)
                {
                    return;
                }
            }

            try
            {
                //执行事件响应脚本
                CallExecScript(data);

                // ButtonType 0, 1 and any unlisted value run the query.
                switch (data.ButtonType)
                {
                    case 2: //打印
                        ButtonPrint_Click(data);
                        break;
                    case 3: //导出
                        ButtonExport_Click(data);
                        break;

                    case 4: //弹出窗体
                        ButtonWindow_Click(data);
                        break;

                    case 5: //调用服务
                        ButtonService_Click(data);
                        break;

                    case 6: //关闭本窗口
                        ButtonClose_Click(data);
                        break;

                    case 7: //全/反选
                        ButtonSelectAll_Click(data);
                        break;

                    case 8: //重置参数
                        ButtonReset_Click(data);
                        break;

                    case 0: //查询
                    default:
                        ButtonQuery_Click(data);
                        break;
                }
            }
            catch (Exception ex)
            {
                // Any exception from the script or the action is shown as an error.
                WpfCtrlUtils.ShowError(_parent, ex.Message);
            }

        }

        private void ButtonPrint_Click(ButtonData data)
        {
            // Print, export, child windows and services all need a query to have run first.
            if (this.IsQueried == false)
            {
                WpfCtrlUtils.ShowWarning(_parent, "请先查询数据再操作！");
                return;
            }

            if (string.IsNullOrEmpty(data.ButtonScript))
            {
                // Without a report definition the grid itself is previewed, which needs a grid.
                if (_datagrid == null)
                {
                    WpfCtrlUtils.ShowWarning(_parent, "没有主数据区(DataGrid)，不能执行打印操作！");
                    return;
                }

                //默认打印DataGrid
                _datagrid.LayoutHelper.GridPrinter.Preview();
            }
            else
            {
                //需要选择记录则提示信息
                if (DbValueConvert.ToBoolean(_queryScheme["HASCHECKBOX"]) &&
                    string.IsNullOrEmpty(GetSelectedValues()))//选中的值
                {
                    // When rows can be checked, at least one must be checked before the report is
                    // printed.
                    WpfCtrlUtils.ShowWarning(_parent, "请先勾选要打印行再操作！");
                    return;
                }

                //打印方案定义时定义好打印报表
                Dictionary<string, object> param = QueryParamToDictionary(true);
                // The report receives every internal, context and input parameter plus
                // SelectedKeys.
                int connNo = DbValueConvert.ToInt32(_queryScheme["CONNNO"], 1);
                ReportPrinter.PreviewReport(null, (string)_queryScheme["MENU_NAME"],
                    connNo, data.ButtonScript, param);
            }
        }

        private void ButtonExport_Click(ButtonData data)
        {
            if (this.IsQueried == false)
            {
                WpfCtrlUtils.ShowWarning(_parent, "请先查询数据再操作！");
                return;
            }

            if (string.IsNullOrEmpty(data.ButtonScript))
            {
                if (_datagrid == null)
                {
                    WpfCtrlUtils.ShowWarning(_parent, "没有主数据区(DataGrid)，不能执行导出操作！");
                    return;
                }

                //默认导出DataGrid
                DataTable dt = (_datagrid.ItemsSource as TelleraObservableCollection<DynamicEntity>).Tag as DataTable;
                // Export without a script reads the DataTable kept in the grid items' Tag.
                var exporter = new DataTableExporter(dt);
                // Only bound columns whose binding path names a table column are exported, in grid
                // order; select and template columns, which are not bound columns, are skipped.
                // The header text is written into the column Caption of the shared DataTable.
                foreach (var column in _datagrid.Columns)
                {
                    var boundColumn = column as DataGridBoundColumn;
                    if (boundColumn != null && boundColumn.Binding != null)
                    {
                        string colName = (boundColumn.Binding as Binding).Path.Path;
                        if (dt.Columns.IndexOf(colName) > -1)
                        {
                            exporter.ExportColumns.Add(dt.Columns[colName]);
                            dt.Columns[colName].Caption = DbValueConvert.ToString(column.Header);
                        }
                    }
                }

                SaveFileDialog dlg = new SaveFileDialog();
                dlg.Filter = "所有文件(*.xls)|*.xls";
                bool? dlgRt = dlg.ShowDialog();
                if (dlgRt != true)
                {
                    return;
                }
                // OpenFile creates or truncates the chosen file, and the returned stream is closed
                // at once.
                dlg.OpenFile().Dispose();

                // Writes the export to the path chosen in the dialog.
                exporter.Export(dlg.FileName, ExportFileType.Excel);
            }
            else
            {
                ///从数据库导出EXCEL
                string sql = (string)_queryScheme["QUERYSQL"];
                // Scheme placeholders are filled as SQL literals before "#SysWhere" is inserted,
                // so ':' inside the inserted WHERE values is not read as a placeholder. Values
                // come from the last successful query, then context and internal variables.
                sql = ReplaceQueryParamAsSqlLiteral(sql);
                bool hasParamValue;
                // With no executor the WHERE values are inlined. They come from the live controls,
                // not from the last query's ResultValue.
                string todayWhere = GetWhereConditionSql(null, out hasParamValue);
                sql = sql.Replace("#SysWhere", todayWhere);
                // Only the text before the first "--#--" marker is sent; because empty parts are
                // removed, SQL that starts with the marker would send the segment after it.
                sql = sql.Split(new string[] { "--#--" }, StringSplitOptions.RemoveEmptyEntries)[0];
                Dictionary<string, object> param = this.QueryParamToDictionary(false);

                int connNo = DbValueConvert.ToInt32(_queryScheme["CONNNO"], 1);

                var dlg = new Microsoft.Win32.SaveFileDialog();
                dlg.Title = "导出为 EXCEL 文件";
                dlg.DefaultExt = ".xls";
                dlg.Filter = "Excel 文件(*.xls)|*.xls";
                bool? dlgRt = dlg.ShowDialog();
                if (dlgRt == true)
                {
                    string register = data.ButtonScript;
                    Dictionary<string, string> paramOfString = new Dictionary<string, string>();
                    foreach (var p in param)
                    {
                        // The service takes string values; null becomes an empty string.
                        paramOfString[p.Key] = p.Value == null ? string.Empty : p.Value.ToString();
                    }

                    // Passes the inlined SQL, the register text from BUTTONSCRIPT and the string
                    // parameters; the returned bytes are written as the file unchanged.
                    byte[] excelBuffer = ExportServices.QueryFillExcel(connNo, sql, register, 0, 1, 0, paramOfString);

                    System.IO.File.WriteAllBytes(dlg.FileName, excelBuffer);

                    WpfCtrlUtils.ShowInformation(_parent, "保存成功。");
                }
            }
        }

        //打开指定路径的子窗口
        private void ShowChildWindow(string assemblyStr)
        {
            if (this.IsQueried == false)
            {
                WpfCtrlUtils.ShowWarning(_parent, "请先查询数据再操作！");
                return;
            }
            if (string.IsNullOrEmpty(assemblyStr))
            {
                WpfCtrlUtils.ShowWarning(_parent, "没有设置页面路径，请先设置！");
                return;
            }

            // The path has up to three ';' parts, and the third holds the page path and an
            // optional query. One part is taken as the page with a built-in default assembly name;
            // two parts as assembly and page. For example "Orders;Views/Order.xaml?id=:order_id"
            // becomes {Orders, Orders, Views/Order.xaml?id=:order_id}, and the middle entry is not
            // read afterwards.
            string[] strList = assemblyStr.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            if (strList.Length < 3)
            {
                if (strList.Length == 1)
                {
                    strList = new string[] { "Dorsavo.Platform.Designer", "Dorsavo.Platform.Designer", strList[0] };
                }
                else
                {
                    strList = new string[] { strList[0], strList[0], strList[1] };
                }
            }

            var paramList = strList[2].Split(new char[] { '?' }, StringSplitOptions.RemoveEmptyEntries);
            // Only the file name of the page path is kept, so "Views/Order.xaml" becomes
            // "Order.xaml".
            paramList[0] = System.IO.Path.GetFileName(paramList[0].Replace('/', '\\'));
            TelleraContext param;
            if (paramList.Length > 1)
            {
                // The query part has ":name" filled from query values and is then parsed as
                // "a=1&b=2"; text after a second '?' is ignored.
                paramList[1] = ReplaceQueryParam(paramList[1]);
                param = ParamToContext(paramList[1]);
            }
            else
            {
                param = new TelleraContext();
            }

            //从参数中获取选择的行
            if (!param.List.ContainsKey("SelectedKeys"))
            {
                param["SelectedKeys"] = GetSelectedValues();
            }

            //从参数中获取当前记录
            if (DbValueConvert.ToBoolean(_queryScheme["SHOWDATAGRID"], false) && _datagrid != null)
            {
                // When the grid is shown, the child also receives the selected row's DataRow as
                // CurrentRow.
                DynamicEntity currRow = _datagrid.SelectedItem as DynamicEntity;
                param["CurrentRow"] = currRow.DataRow;
            }

            PageBase.NavigateToXaml(strList[0], paramList[0], param);
        }

        private void ButtonWindow_Click(ButtonData data)
        {
            // "[FIELD]" names in the path are filled from the selected row only when the grid is
            // shown; ":name" placeholders are filled later, and only in the query part.
            string assemblyStr = data.ButtonScript;
            if (DbValueConvert.ToBoolean(_queryScheme["SHOWDATAGRID"], false) && _datagrid != null)
            {
                DynamicEntity currRow = _datagrid.SelectedItem as DynamicEntity;
                assemblyStr = ReplaceRowParam(currRow, assemblyStr);
                if (assemblyStr == null)
                {
                    // Null means a field name could not be read; the error was already shown.
                    return;
                }
            }
            ShowChildWindow(assemblyStr);
        }

        private void ButtonService_Click(ButtonData data)
        {
            if (this.IsQueried == false)
            {
                WpfCtrlUtils.ShowWarning(_parent, "请先查询数据再操作！");
                return;
            }
            if (string.IsNullOrEmpty(data.ButtonScript))
            {
                WpfCtrlUtils.ShowWarning(_parent, "没有调用服务信息，请先设置！");
                return;
            }

            // The first entry is the service class and the second the method; further entries are
            // ignored.
            string[] strList = data.ButtonScript.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            if (strList.Length < 2)
            {
                WpfCtrlUtils.ShowWarning(_parent, "调用服务信息需以分号分隔服务类名和服务方法名！");
                return;
            }
            Dictionary<string, object> param = QueryParamToDictionary(true);
            // The service is called with one Dictionary<string, object> argument, passed along
            // with its full type name, and must return a bool.
            ConnectorBase serverConnector = ConnectorBase.GetConnector();
            try
            {
                if (serverConnector.Invoke<bool>(string.Empty, strList[0], strList[1],
                    new string[] { typeof(Dictionary<string, object>).FullName },
                    new object[] { param }))
                {
                    // A true result runs the scheme query again so the grid shows what the service
                    // changed. Query errors are caught here so they are not reported as service
                    // errors.
                    try
                    {
                        ExecuteSchemeQuery(DbValueConvert.ToInt32(_queryScheme["CONNNO"], 1));
                    }
                    catch (Exception ex)
                    {
                        WpfCtrlUtils.ShowWarning(_parent, ex.Message);
                    }
                }
                else
                {
                    WpfCtrlUtils.ShowWarning(_parent, "执行服务返回失败！");
                }
            }
            catch (Exception ex)
            {
                WpfCtrlUtils.ShowWarning(_parent, "执行服务错误：" + "\r\n" + ex.Message);
            }
        }

        private void ButtonClose_Click(ButtonData data)
        {
            // Closes the owner only when it is a page or window that supports closing; otherwise
            // nothing happens.
            if (_parent is IPageBaseIntf)
            {
                ((IPageBaseIntf)_parent).Close();
            }
        }

        private void ButtonSelectAll_Click(ButtonData data)
        {
            if (DbValueConvert.ToBoolean(_queryScheme["HASCHECKBOX"]) && _datagrid != null)
            {
                System.Collections.IList list = _datagrid.ItemsSource as System.Collections.IList;
                if (list != null)
                {
                    foreach (IDynamicEntity item in list)
                    {
                        // Each row's flag is inverted on its own, so mixed selections swap rather
                        // than all becoming checked; since a query checks every row, the first
                        // click right after a query unchecks them all.
                        item.Tag = !DbValueConvert.ToBoolean(item.Tag);
                    }
                }
            }
        }

        private void ButtonReset_Click(ButtonData data)
        {
            // Restores the InitValue recorded when each control was created. Text defaults come
            // from expressions evaluated at that time, so reset does not evaluate them again.
            // Buttons and lines are not in this list and are untouched.
            foreach (var item in this._paramControls)
            {
                if (item.CtrlType == 1)
                {
                    ((item.Control as TextBlock)).Text = (string)item.InitValue;
                }
                else if (item.CtrlType == 2 || item.CtrlType == 9)
                {
                    ((item.Control as TelleraTextBox)).Text = (string)item.InitValue;
                }
                else if (item.CtrlType == 3)
                {
                    ((item.Control as TelleraDatePicker)).Value = (DateTime?)item.InitValue;
                }
                else if (item.CtrlType == 4)
                {
                    // A multi-select combo restores its value string; a single combo restores the
                    // SelectedIndex recorded at creation.
                    if (item.Control is TelleraCheckedComboBox)
                    {
                        (item.Control as TelleraCheckedComboBox).SelectedValues = DbValueConvert.ToString(item.InitValue);
                    }
                    else
                    {
                        (item.Control as TelleraComboBox).SelectedIndex = (int)item.InitValue;
                    }
                }
                else if (item.CtrlType == 5)
                {
                    (item.Control as TelleraTreeView).SetSelectedItem((TelleraTreeViewItem)item.InitValue);
                    // The restored tree node is expanded so the selection is visible.
                    if ((item.Control as TelleraTreeView).SelectedItem != null)
                    {
                        (item.Control as TelleraTreeView).SelectedItem.IsExpanded = true;
                    }
                }
                else if (item.CtrlType == 8)
                {
                    (item.Control as TelleraCheckBox).IsChecked = (bool)item.InitValue;
                }
            }
        }

        private void ButtonQuery_Click(ButtonData data)
        {
            try
            {
                // Warnings from the query are shown here rather than by the generic error handler
                // in Button_Click.
                ExecuteSchemeQuery(DbValueConvert.ToInt32(_queryScheme["CONNNO"], 1));
            }
            catch (Exception ex)
            {
                WpfCtrlUtils.ShowWarning(_parent, ex.Message);
            }
        }

        #endregion

        #region 使用明细区

        /// <summary>
        /// 创建明细页面
        /// </summary>
        /// <param name="gridCol">Grid列位置</param>
        /// <param name="gridRow">Grid行位置</param>
        /// <returns></returns>
        private TelleraDataGrid CreateDataGrid(int gridCol, int gridRow)
        {
            // The hyperlink list is an instance field that a rebuilt layout uses again, so entries
            // from the previous grid are removed first.
            _hyperlinkColumns.Clear();

            TelleraDataGrid r = new TelleraDataGrid();
            Grid.SetColumn(r, gridCol);
            Grid.SetRow(r, gridRow);

            r.CanUserSortColumns = true;
            r.BorderThickness = new Thickness(1.0, 0.0, 1.0, 1.0);
            // The grid is read-only; check flags change only through the select column template
            // and select-all.
            r.IsReadOnly = true;
            r.CanUserResizeColumns = true;
            r.CanUserReorderColumns = true;
            r.AutoGenerateColumns = false;
            // FROZENCOL columns stay fixed at the left; the select column counts among them when
            // present.
            r.FrozenColumnCount = DbValueConvert.ToInt32(_queryScheme["FROZENCOL"], 0);

            int color = DbValueConvert.ToInt32(_queryScheme["ALTROWBG"], 0);
            r.AlternatingRowBackground = new SolidColorBrush(IntToColorConverter.IntToColor(color));
            // GRIDLINESTYLE is unboxed straight to the enum, so the column must hold a boxed int
            // or the enum itself.
            r.GridLinesVisibility = (DataGridGridLinesVisibility)_queryScheme["GRIDLINESTYLE"];
            color = DbValueConvert.ToInt32(_queryScheme["GRIDLINECOLOR"], 0);
            r.HorizontalGridLinesBrush = new SolidColorBrush(IntToColorConverter.IntToColor(color));
            r.VerticalGridLinesBrush = new SolidColorBrush(IntToColorConverter.IntToColor(color));

            // A positive GRIDROWHEIGHT fixes every row's height; otherwise a row style with a NaN
            // height lets rows size to their content.
            int gridRowHeight = DbValueConvert.ToInt32(_queryScheme["GRIDROWHEIGHT"], 0);
            if (gridRowHeight > 0)
            {
                r.RowHeight = gridRowHeight;
            }
            else
            {
                Style tmp = new Style(typeof(DataGridRow));
                tmp.Setters.Add(new Setter(FrameworkElement.HeightProperty, double.NaN));
                r.RowStyle = tmp;
                r.RowHeight = double.NaN;
            }

            //添加选择框
            if (DbValueConvert.ToBoolean(_queryScheme["HASCHECKBOX"]))
            {
                // The select column comes first, 30 wide, ahead of the data columns.
                var selectColumn = CreateSelectColumn();
                selectColumn.Width = new DataGridLength(30);
                r.Columns.Add(selectColumn);
            }

            //添加数据列
            foreach (TelleraDataRow item in _queryColumns.Rows)
            {
                DataGridColumn col;
                // CELLTYPE 2 is a date column, 3 a link, 4 a check box, 5 a XAML template, and any
                // other value plain text.
                switch (DbValueConvert.ToInt32(item["CELLTYPE"]))
                {
                    case 2: //日期型
                        col = CreateDateColumn(item);
                        break;
                    case 3: //超链接
                        col = CreateHyperlinkColumn(item);
                        break;
                    case 4: //逻辑型
                        col = CreateCheckBoxColumn(item);
                        break;
                    case 5: //模板
                        col = CreateTemplateColumn(item);
                        break;
                    default:
                        col = CreateTextColumn(item);
                        break;
                }
                // Storing the column object on its definition row lets the double-click handler
                // map the current column back to its DBLCLK_BUSIURL.
                item.LocalTag = col;

                col.Header = item["CAPTION"];
                col.Width = DataGridLength.Auto;

                //设置列宽
                try
                {
                    // SHOWWIDTH accepts DataGridLength text such as "120", "*", "2*" or "Auto";
                    // text that fails to parse keeps Auto.
                    string strFixed = DbValueConvert.ToString(item["SHOWWIDTH"]);
                    if (!string.IsNullOrWhiteSpace(strFixed))
                    {
                        col.Width = (DataGridLength)_DataGridLengthConverter.ConvertFromString(strFixed);
                    }
                }
                catch//解析错误则不生效
                {
                }

                r.Columns.Add(col);
            }

            //添加超链接列事件
            if (_hyperlinkColumns.Count > 0)
            {
                // Removing before adding keeps one subscription if this runs more than once for
                // the same grid.
                r.LoadingRow -= DataGrid_LoadingRow_Hyperlink;
                r.LoadingRow += DataGrid_LoadingRow_Hyperlink;
            }

            //添加双击事件
            r.MouseDoubleClick += QueryCreator_DoubleClick;

            return r;
        }

        private void QueryCreator_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Nothing happens unless a row and a current column are set and that column has a
                // navigation target.
                DynamicEntity currRow = _datagrid.SelectedItem as DynamicEntity;
                if (currRow == null)
                {
                    return;
                }

                var column = _datagrid.CurrentColumn;
                if (column == null)
                {
                    return;
                }

                TelleraDataRow queryColumn = null;
                foreach (TelleraDataRow item in _queryColumns.Rows)
                {
                    if (item.LocalTag == column)
                    {
                        queryColumn = item;
                        break;
                    }
                }

                if (queryColumn == null)
                {
                    return;
                }

                // DBLCLK_BUSIURL names the page to open for this column.
                string strBusiInfo = DbValueConvert.ToString(queryColumn["DBLCLK_BUSIURL"]);
                if (string.IsNullOrWhiteSpace(strBusiInfo))
                {
                    return;
                }

                string proName = string.Empty;
                //仅支持TextColumn的属性获取
                if (column is DataGridTextColumn)
                {
                    // PROPERTYNAME is filled only for text and date columns, which are both
                    // DataGridTextColumn; other columns pass an empty string.
                    proName = ((column as DataGridTextColumn).Binding as Binding).Path.Path;
                }

                TelleraContext param = new TelleraContext();
                // MENU_ID is copied from the owner's context when the owner is a page or window.
                if (_parent is PageBase)
                {
                    param["MENU_ID"] = ((PageBase)_parent).TelleraContext["MENU_ID"];
                }
                else if (_parent is WindowBase)
                {
                    param["MENU_ID"] = ((WindowBase)_parent).TelleraContext["MENU_ID"];
                }
                param["DATAROW"] = currRow.DataRow;
                param["PROPERTYNAME"] = proName;

                // A single entry navigates with an empty assembly name; two or more pass the first
                // as assembly and the second as page, and later entries are ignored.
                string[] strBusiItems = strBusiInfo.Split(new char[] { ';' });
                if (strBusiItems.Length == 1)
                {
                    PageBase.NavigateToXaml(string.Empty, strBusiItems[0], param);
                }
                else if (strBusiItems.Length > 1)
                {
                    PageBase.NavigateToXaml(strBusiItems[0], strBusiItems[1], param);
                }
            }
            catch (Exception ex)
            {
                WpfCtrlUtils.ShowWarning(_parent, ex.Message);
            }
        }
        private DataGridTemplateColumn CreateSelectColumn()
        {
            // The check box binds two-way to the row's Tag, the flag that GetSelectedValues reads
            // and select-all inverts.
            var template = (DataTemplate)XamlReader.Parse(
@"<DataTemplate xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation""
    xmlns:ctrl=""http://www.dorsavo.net/ctrl"">
<ctrl:TelleraCheckBox IsChecked=""{Binding Tag, Mode=TwoWay}"" HorizontalAlignment=""Center"" VerticalAlignment=""Center"" />
</DataTemplate>");
            return new DataGridTemplateColumn() { CellTemplate = template };
        }

        private DataGridTextColumn CreateTextColumn(DataRow row)
        {
            var col = new DataGridTextColumn();
            // FIELDNAME serves as both the binding path and the sort member.
            col.Binding = new Binding(DbValueConvert.ToString(row["FIELDNAME"]));
            col.CanUserSort = true;
            col.SortMemberPath = DbValueConvert.ToString(row["FIELDNAME"]);
            return col;
        }

        private DataGridTextColumn CreateDateColumn(DataRow row)
        {
            var col = new DataGridTextColumn();
            var binding = new Binding(DbValueConvert.ToString(row["FIELDNAME"]));
            // DATATYPE goes to the converter as a string parameter.
            binding.Converter = new DateToStrConverter();
            binding.ConverterParameter = DbValueConvert.ToInt32(row["DATETYPE"], 0).ToString();
            col.Binding = binding;
            col.CanUserSort = true;
            col.SortMemberPath = DbValueConvert.ToString(row["FIELDNAME"]);
            return col;
        }

        /// <summary>
        /// Pairs a link column with its HYPERLINK text so LoadingRow can hand that text to each
        /// cell.
        /// </summary>
        private class HyperlinkData
        {
            public DataGridTemplateColumn Column { get; set; }

            public string Hyperlink { get; set; }
        }

        private List<HyperlinkData> _hyperlinkColumns = new List<HyperlinkData>();

        private DataGridTemplateColumn CreateHyperlinkColumn(DataRow row)
        {
            // FIELDNAME is placed into the XAML as the binding path; the doubled braces keep
            // string.Format from treating the binding braces as format items.
            var template = (DataTemplate)XamlReader.Parse(
string.Format(
@"<DataTemplate xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation""
    xmlns:ctrl=""http://www.dorsavo.net/ctrl"">
<ctrl:TelleraLinkLabel Content=""{{Binding {0}}}"" VerticalAlignment=""Center"" LinkLabelBehavior=""HoverUnderline"" />
</DataTemplate>", DbValueConvert.ToString(row["FIELDNAME"])));
            var col = new DataGridTemplateColumn();
            col.CellTemplate = template;
            // Registering the column here is what makes CreateDataGrid hook LoadingRow.
            this._hyperlinkColumns.Add(new HyperlinkData()
            {
                Column = col,
                Hyperlink = DbValueConvert.ToString(row["HYPERLINK"])
            });

            col.CanUserSort = true;
            col.SortMemberPath = DbValueConvert.ToString(row["FIELDNAME"]);

            return col;
        }

        private DataGridCheckBoxColumn CreateCheckBoxColumn(DataRow row)
        {
            var col = new DataGridCheckBoxColumn();
            col.Binding = new Binding(DbValueConvert.ToString(row["FIELDNAME"]));
            col.CanUserSort = true;
            col.SortMemberPath = DbValueConvert.ToString(row["FIELDNAME"]);
            return col;
        }

        private DataGridTemplateColumn CreateTemplateColumn(DataRow row)
        {
            // The "template" column supplies raw XAML for the cell, parsed inside a DataTemplate
            // with the presentation, x and ctrl namespaces declared. Malformed XAML makes
            // XamlReader.Parse throw, and the exception leaves CreateLayout after the status is
            // reset.
            var template = (DataTemplate)XamlReader.Parse(
@"<DataTemplate
    xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation""
    xmlns:x=""http://schemas.microsoft.com/winfx/2006/xaml""
    xmlns:ctrl=""http://www.dorsavo.net/ctrl"">
" + DbValueConvert.ToString(row["template"]) + @"
</DataTemplate>");
            return new DataGridTemplateColumn() { CellTemplate = template };
        }

        /// <summary>
        /// One converter instance parses grid, details and parameter width text.
        /// </summary>
        private DataGridLengthConverter _DataGridLengthConverter = new DataGridLengthConverter();

        private void DataGrid_LoadingRow_Hyperlink(object sender, DataGridRowEventArgs e)
        {
            foreach (HyperlinkData item in _hyperlinkColumns)
            {
                // GetCellContent returns null for cells not yet realized, and those are skipped.
                // The handler is removed before it is added, so recycled rows do not stack it.
                TelleraLinkLabel ctrl = item.Column.GetCellContent(e.Row) as TelleraLinkLabel;
                if (ctrl == null)
                {
                    continue;
                }
                // The cell keeps the raw HYPERLINK text; placeholders are filled when it is
                // clicked, using the row at that moment.
                ctrl.Tag = item.Hyperlink;
                ctrl.Click -= HyperlinkButton_Click;
                ctrl.Click += HyperlinkButton_Click;
            }
        }

        private void HyperlinkButton_Click(object sender, RoutedEventArgs e)
        {
            FrameworkElement ctrl = sender as TelleraLinkLabel;
            // The link's DataContext is the row entity the cell is bound to.
            DynamicEntity currRow = ctrl.DataContext as DynamicEntity;

            string assemblyStr = ctrl.Tag.ToString();
            // Context placeholders are filled before row fields; ShowChildWindow then fills any
            // remaining ":name" in the query part from query values.
            assemblyStr = ReplaceContextParam(assemblyStr);
            assemblyStr = ReplaceRowParam(currRow, assemblyStr);
            if (assemblyStr == null)
            {
                return;
            }

            ShowChildWindow(assemblyStr);
        }

        private void DataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            // Hooked only when a details area or child tabs exist; a null selection clears them.
            DynamicEntity currRow = (sender as DataGrid).SelectedItem as DynamicEntity;
            SetControlData(currRow);
        }

        #region 详细使用区

        /// <summary>
        /// 创建详细信息区
        /// </summary>
        /// <param name="gridCol">Grid列位置</param>
        /// <param name="gridRow">Grid行位置</param>
        /// <returns></returns>
        private Grid CreateDetailsArea(int gridCol, int gridRow)
        {
            Grid r = new Grid();
            r.Background = new SolidColorBrush(Color.FromArgb(0xff, 0xff, 0x80, 0xff));
            Grid.SetColumn(r, gridCol);
            Grid.SetRow(r, gridRow);

            //计算行数
            List<int> rowPoses = new List<int>();
            // Distinct ROWPOS values in first-seen order, not sorted; ROWPOS values 2, 1, 2 give a
            // row for 2 and then a row for 1.
            for (int i = 0; i < _queryDetails.Rows.Count; i++)
            {
                int pos = DbValueConvert.ToInt32(_queryDetails.Rows[i]["ROWPOS"]);
                if (!rowPoses.Contains(pos))
                {
                    rowPoses.Add(pos);
                }
            }

            //创建各行
            for (int i = 0; i < rowPoses.Count; i++)
            {
                Grid pnlRowArea = new Grid();
                pnlRowArea.Margin = new System.Windows.Thickness(2, 1, 2, 1);

                // Controls sharing a ROWPOS go left to right in table order, each in its own
                // column of that row's grid.
                foreach (var item in _queryDetails.Select(string.Format("ROWPOS={0}", rowPoses[i])))
                {
                    CreateDetailsControl(item, pnlRowArea);
                }

                r.RowDefinitions.Add(new System.Windows.Controls.RowDefinition());
                Grid.SetRow(pnlRowArea, r.RowDefinitions.Count - 1);
                r.Children.Add(pnlRowArea);
            }

            return r;
        }


        /// <summary>
        /// 依据明细定义添加详细信息区内的控件
        /// </summary>
        private void CreateDetailsControl(DataRow row, System.Windows.Controls.Grid pnlRowArea)
        {
            // CTRLTYPE 2 is a text box, 3 a date, 4 a combo, 5 a check box and 6 a line; any other
            // value gives a text block. These codes differ from the parameter area, where 5 is a
            // tree.
            int ctrlType = DbValueConvert.ToInt32(row["CTRLTYPE"]);
            FrameworkElement ctrl;
            switch (ctrlType)
            {
                case 2: //单行文本
                    ctrl = CreateDetailsTextBox(row);
                    break;
                case 3: //日期型
                    ctrl = CreateDetailsDatePicker(row);
                    break;
                case 4: //下拉框
                    ctrl = CreateDetailsComboBox(row);
                    break;
                case 5: //复选框
                    ctrl = CreateDetailsCheckBox(row);
                    break;
                case 6: //线型
                    ctrl = CreateDetailsBorderLine(row);
                    break;
                default: //文本
                    ctrl = CreateDetailsTextBlock(row);
                    break;
            }

            #region 设置边距
            // Commas separate the values if any comma is present, otherwise spaces do. One value
            // applies to all sides; missing sides take the first value, so "4,2" gives Left 4, Top
            // 2, Right 4, Bottom 4. double.Parse uses the current culture and throws on bad text.
            string strMargin = (string)row["CTRLMARGIN"];
            if (!string.IsNullOrWhiteSpace(strMargin))
            {
                string[] marginStr;
                if (strMargin.Contains(","))
                {
                    marginStr = strMargin.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                }
                else
                {
                    marginStr = strMargin.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                }
                Thickness margin = new Thickness();
                margin.Left = double.Parse(marginStr[0].Trim());
                if (marginStr.Length > 1)
                {
                    margin.Top = double.Parse(marginStr[1].Trim());
                }
                else
                {
                    margin.Top = double.Parse(marginStr[0].Trim());
                }
                if (marginStr.Length > 2)
                {
                    margin.Right = double.Parse(marginStr[2].Trim());
                }
                else
                {
                    margin.Right = double.Parse(marginStr[0].Trim());
                }
                if (marginStr.Length > 3)
                {
                    margin.Bottom = double.Parse(marginStr[3].Trim());
                }
                else
                {
                    margin.Bottom = double.Parse(marginStr[0].Trim());
                }
                ctrl.Margin = margin;
            }
            #endregion

            ctrl.VerticalAlignment = VerticalAlignment.Center;

            int fixedHeight;
            // CTRLHEIGHT must be a non-negative integer; anything else leaves the height
            // automatic.
            if (int.TryParse((string)row["CTRLHEIGHT"], out fixedHeight) && fixedHeight >= 0)
            {
                ctrl.Height = fixedHeight;
            }

            //设置宽度为自动调整
            ctrl.Width = double.NaN;

            ///设置列宽
            ColumnDefinition colDef = new ColumnDefinition();
            // Each control gets its own column: "100" gives a 100-pixel column and "2*" a star
            // column, while "Auto", other kinds or bad text stay Auto.
            colDef.Width = GridLength.Auto;
            try
            {
                string strFixed = (string)row["CTRLWIDTH"];
                if (!string.IsNullOrWhiteSpace(strFixed))
                {
                    var gridLength = (DataGridLength)_DataGridLengthConverter.ConvertFromString(strFixed);
                    if (gridLength.IsAbsolute)
                    {
                        colDef.Width = new GridLength(gridLength.Value, GridUnitType.Pixel);
                    }
                    else if (gridLength.IsStar)
                    {
                        colDef.Width = new GridLength(gridLength.Value, GridUnitType.Star);
                    }
                }
            }
            catch//解析错误则不生效
            {
            }
            pnlRowArea.ColumnDefinitions.Add(colDef);
            Grid.SetColumn(ctrl, pnlRowArea.ColumnDefinitions.Count - 1);

            pnlRowArea.Children.Add(ctrl);
        }

        /// <summary>
        /// 创建文本控件
        /// </summary>
        /// <param name="row"></param>
        private FrameworkElement CreateDetailsTextBlock(DataRow row)
        {
            TextBlock r = new TextBlock();
            // Right-aligned so label text sits next to the control that follows it.
            r.TextAlignment = TextAlignment.Right;

            string strFixed = (string)row["TEXTVALUE"];
            string boundFiled = (string)row["FIELDNAME"];

            ///若绑定字段则按字段取
            if (!string.IsNullOrEmpty(boundFiled))
            {
                // A bound field takes precedence over the fixed TEXTVALUE.
                r.SetBinding(TextBlock.TextProperty, new Binding(boundFiled));
            }
            else
            {
                r.Text = strFixed;
            }

            return r;
        }

        /// <summary>
        /// 创建文本框控件
        /// </summary>
        /// <param name="row"></param>
        private FrameworkElement CreateDetailsTextBox(DataRow row)
        {
            TelleraTextBox r = new TelleraTextBox();

            string strFixed = (string)row["TEXTVALUE"];
            string boundFiled = (string)row["FIELDNAME"];

            ///若绑定字段则按字段取
            if (!string.IsNullOrEmpty(boundFiled))
            {
                r.SetBinding(TelleraTextBox.TextProperty, new Binding(boundFiled));
            }
            else
            {
                r.Text = strFixed;
            }

            // Details controls only display values and cannot be edited.
            r.IsReadOnly = true;

            return r;
        }

        /// <summary>
        /// 创建日期选择控件
        /// </summary>
        /// <param name="row"></param>
        private FrameworkElement CreateDetailsDatePicker(DataRow row)
        {
            TelleraDatePicker r = new TelleraDatePicker();

            string strFixed = (string)row["TEXTVALUE"];
            string boundFiled = (string)row["FIELDNAME"];

            ///若绑定字段则按字段取
            if (!string.IsNullOrEmpty(boundFiled))
            {
                r.SetBinding(TelleraDatePicker.ValueProperty, new Binding(boundFiled));
            }
            else
            {
                DateTime dt;
                // A TEXTVALUE that does not parse leaves DateTime.MinValue in the picker.
                DateTime.TryParse(strFixed, out dt);
                r.Value = dt;
            }

            r.IsEnabled = false;

            return r;
        }

        /// <summary>
        /// 创建下拉选择
        /// </summary>
        /// <param name="row"></param>
        private FrameworkElement CreateDetailsComboBox(DataRow row)
        {
            TelleraComboBox r = new TelleraComboBox();
            r.MaxDropDownHeight = 300;

            string strText = (string)row["TEXTVALUE"];
            string boundFiled = (string)row["FIELDNAME"];

            int fillType = DbValueConvert.ToInt32(row["FILLTYPE"]);
            // FILLTYPE 0 or 1 fills from the fixed string; higher values run FILLSQL.
            if (fillType <= 1)
            {
                string fillFixed = (string)row["FILLFIXED"];
                FixedToComboBox(fillFixed, r);

                ///若绑定字段则按字段取
                if (!string.IsNullOrEmpty(boundFiled))
                {
                    // Selection follows the bound field through each TextValueItem's Value
                    // property.
                    r.SelectedValuePath = "Value";
                    r.SetBinding(TelleraComboBox.SelectedValueProperty, new Binding(boundFiled));
                }
                else
                {
                    SetComboBoxValue(r, strText);
                }
            }
            else
            {
                string strFillSql = (string)row["FILLSQL"];
                string codeRule = string.Empty;
                // The fill SQL runs once, when the area is built, with context values; it does not
                // run again for each selected row.
                ExecuteContextQuery(strFillSql, DbValueConvert.ToInt32(_queryScheme["CONNNO"], 1), r, codeRule);
                ///若绑定字段则按字段取
                if (!string.IsNullOrEmpty(boundFiled))
                {
                    r.SelectedValuePath = "Value";
                    r.SetBinding(TelleraComboBox.SelectedValueProperty, new Binding(boundFiled));
                }
                else
                {
                    SetComboBoxValue(r, strText);
                }
            }

            r.IsEnabled = false;

            return r;
        }

        /// <summary>
        /// 创建复选行控件
        /// </summary>
        /// <param name="row"></param>
        private FrameworkElement CreateDetailsCheckBox(DataRow row)
        {
            TelleraCheckBox r = new TelleraCheckBox();
            r.Content = (string)row["TEXTVALUE"];

            string boundFiled = (string)row["FIELDNAME"];

            ///若绑定字段则按字段取
            if (!string.IsNullOrEmpty(boundFiled))
            {
                r.SetBinding(TelleraCheckBox.IsCheckedProperty, new Binding(boundFiled));
            }
            else
            {
                // Without a bound field the box shows unchecked.
                r.IsChecked = false;
            }

            r.IsEnabled = false;

            return r;
        }

        /// <summary>
        /// 创建线性分隔线
        /// </summary>
        /// <param name="row"></param>
        private FrameworkElement CreateDetailsBorderLine(DataRow row)
        {
            var r = new System.Windows.Controls.Border();
            // A 1-pixel bordered strip drawn as a separator line.
            r.Height = 1;
            r.BorderBrush = new SolidColorBrush(Colors.LightGray);
            r.BorderThickness = new Thickness(1);
            return r;
        }

        #endregion

        #endregion

        /// <summary>
        /// 创建窗口查询区域
        /// </summary>
        internal void CreateLayout(Grid layoutRoot)
        {
            // On a rebuild, old children and definitions are removed and the area references
            // dropped, so nothing keeps using grids from the old layout.
            if (_layoutRoot != null)
            {
                _layoutRoot.Children.Clear();
                _layoutRoot.RowDefinitions.Clear();
                _layoutRoot.ColumnDefinitions.Clear();
                _datagrid = null;
                _detailsArea = null;
                _tabControl = null;
            }

            _layoutRoot = layoutRoot;

            // With no scheme loaded the root stays empty and the status is not set to Prepared.
            if (_queryScheme == null)
            {
                return;
            }

            // PARAMPOS 0 or 1 puts the parameter area on top; any higher value puts it on the
            // left.
            int paramPos = DbValueConvert.ToInt32(_queryScheme["PARAMPOS"]);
            try
            {
                //1、横向显示
                if (paramPos <= 1)
                {
                    CreateHorizontalLayout();
                }
                else //2、纵向显示
                {
                    CreateVerticaLayout();
                }

                //添加选中结果表的行选择事件
                if (_datagrid != null)
                {
                    // Row selection is hooked only when something depends on the selected row.
                    if (_detailsArea != null || _tabControl != null)
                    {
                        _datagrid.SelectionChanged += DataGrid_SelectionChanged;
                    }
                }

                // From here on RefreshData queries directly instead of deferring.
                this.LayoutStatus = LayoutStatus.Prepared;

                bool isAutoQuery =
                    DbValueConvert.ToBoolean(_queryScheme["ISAUTOQUERY"]);
                bool isContextAutoQuery =
                    _context.List.ContainsKey("AutoQuery");
                // Three triggers: a deferred RefreshData, the scheme's ISAUTOQUERY flag, or an
                // AutoQuery key in the context, whatever its value. The flag is cleared before
                // querying so a failing query is not retried on the next build.
                if (this.IsRequireQuery || isAutoQuery || isContextAutoQuery)
                {
                    this.IsRequireQuery = false;
                    ExecuteSchemeQuery(DbValueConvert.ToInt32(_queryScheme["CONNNO"], 1));
                }
            }
            catch
            {
                // Any exception, including a failed auto query, puts the status back to Unprepare
                // before it goes to the caller.
                this.LayoutStatus = LayoutStatus.Unprepare;
                throw;
            }
        }

        /// <summary>
        /// 创建横向布局
        /// </summary>
        private void CreateHorizontalLayout()
        {
            GridSplitter splitter = null;
            int currCol = 0;
            int currRow = 0;
            int colSpan = 1;

            //添加参数区
            _layoutRoot.RowDefinitions.Add(new RowDefinition());
            // A hidden parameter area still has its controls built, so their default values still
            // feed queries.
            if (DbValueConvert.ToBoolean(_queryScheme["SHOWPARAMAREA"], false))
            {
                _layoutRoot.RowDefinitions[0].SetValue(RowDefinition.HeightProperty, GridLength.Auto);
            }
            else
            {
                _layoutRoot.RowDefinitions[0].SetValue(RowDefinition.HeightProperty, new GridLength(0));
            }
            _pnlParamArea = CreateParamArea(currCol, currRow);
            _layoutRoot.Children.Add(_pnlParamArea);

            //添加明细页面(详细区与数据明细区)
            var isShowDetails = DbValueConvert.ToBoolean(_queryScheme["SHOWDETAILS"]);
            var isShowDataGrid = DbValueConvert.ToBoolean(_queryScheme["SHOWDATAGRID"]);
            // DETAILSPOS 1 places details above the grid, 3 below, 2 to the right and 4 to the
            // left; 2 and 4 apply only when both the details area and the grid are shown.
            var detailsPos = DbValueConvert.ToInt32(_queryScheme["DETAILSPOS"]);

            ///添加详细区与明细区
            if (isShowDetails && isShowDataGrid)
            {
                #region 添加主数据区

                ///详细区与明细区左右对齐
                if (detailsPos == 2 || detailsPos == 4)
                {
                    ///填充宽度
                    _layoutRoot.RowDefinitions.Add(new RowDefinition());
                    // The side-by-side layout uses two content columns, and the parameter area and
                    // its splitter span both.
                    _layoutRoot.ColumnDefinitions.Add(new ColumnDefinition());
                    _layoutRoot.ColumnDefinitions.Add(new ColumnDefinition());
                    colSpan = 2;
                    Grid.SetColumnSpan(_pnlParamArea, colSpan);
                    _pnlParamArea.Margin = new Thickness(0, 0, 0, 3);

                    splitter = CreateHorzGridSplitter(currCol, currRow);
                    Grid.SetColumnSpan(splitter, colSpan);
                    _layoutRoot.Children.Add(splitter);

                    //添加详细区与明细区
                    currRow += 1;
                    // For DETAILSPOS 4 the details area takes column 0, a splitter sits on its
                    // right edge, and the grid moves to column 1.
                    if (detailsPos == 4)
                    {
                        _detailsArea = CreateDetailsArea(currCol, currRow);
                        _detailsArea.Margin = new Thickness(0, 0, 3, 0);
                        _layoutRoot.Children.Add(_detailsArea);

                        _layoutRoot.Children.Add(CreateVertGridSplitter(currCol, currRow));
                        currCol = currCol + 1;
                    }

                    _datagrid = CreateDataGrid(currCol, currRow);
                    _layoutRoot.Children.Add(_datagrid);

                    // For DETAILSPOS 2 the grid takes column 0 and the details area column 1.
                    if (detailsPos == 2)
                    {
                        _datagrid.Margin = new Thickness(0, 0, 3, 0);
                        _layoutRoot.Children.Add(CreateVertGridSplitter(currCol, currRow));
                        currCol = currCol + 1;

                        _detailsArea = CreateDetailsArea(currCol, currRow);
                        _layoutRoot.Children.Add(_detailsArea);
                    }

                    // Returns to column 0 so the tab area starts there and spans both columns; the
                    // row index moves past the content row.
                    currCol = currCol - 1;
                    currRow += 1;

                    // Skips the stacked arrangement below.
                    goto LAB_CONTINUE;
                }
                #endregion
            }

            // When anything follows the parameter area it gets a bottom gap and a splitter at the
            // bottom of its row.
            if (isShowDetails || isShowDataGrid)
            {
                _pnlParamArea.Margin = new Thickness(0, 0, 0, 3);

                splitter = CreateHorzGridSplitter(currCol, currRow);
                _layoutRoot.Children.Add(splitter);
            }

            currRow += 1;
            if (isShowDetails)
            {
                //详细区在上(默认放置在参数区的下面)
                if (detailsPos == 1)
                {
                    // The details row sizes to its content above the grid.
                    _layoutRoot.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                    _detailsArea = CreateDetailsArea(currCol, currRow);
                    _layoutRoot.Children.Add(_detailsArea);

                    //产生分隔区
                    if (isShowDataGrid)
                    {
                        _detailsArea.Margin = new Thickness(0, 0, 0, 3);

                        // The splitter sits at the bottom of the details row so it can resize the
                        // details area against the grid.
                        _layoutRoot.Children.Add(CreateHorzGridSplitter(currCol, currRow));
                    }
                    currRow += 1;
                }
            }

            if (isShowDataGrid)
            {
                #region 添加主数据区
                // The grid row is a star row and takes the remaining height.
                _layoutRoot.RowDefinitions.Add(new RowDefinition());
                _datagrid = CreateDataGrid(currCol, currRow);
                _layoutRoot.Children.Add(_datagrid);
                currRow += 1;

                #endregion
            }

            if (isShowDetails)
            {
                //详细区在下
                if (detailsPos == 3)
                {
                    //产生分隔区
                    if (isShowDataGrid)
                    {
                        // The splitter goes on the grid's row (currRow - 1), since currRow already
                        // points past it.
                        _datagrid.Margin = new Thickness(0, 0, 0, 3);
                        _layoutRoot.Children.Add(CreateHorzGridSplitter(currCol, currRow - 1));
                    }

                    // With details shown but DETAILSPOS not 1 or 3 in this stacked case, no
                    // details area is built.
                    _layoutRoot.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                    _detailsArea = CreateDetailsArea(currCol, currRow);
                    _layoutRoot.Children.Add(_detailsArea);
                    currRow += 1;
                }
            }

        LAB_CONTINUE:

            //添加子方案页面
            if (DbValueConvert.ToBoolean(_queryScheme["SHOWSUBAREA"], false)
                && _querySubAreas.Rows.Count > 0)
            {
                ///添加高度
                int subAreaHeight = DbValueConvert.ToInt32(_queryScheme["SUBAREAHEIGHT"], -1);
                if (subAreaHeight >= 0)
                {
                    _layoutRoot.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(subAreaHeight) });
                }
                else
                {
                    _layoutRoot.RowDefinitions.Add(new RowDefinition());
                }

                //添加横向分格线(必须与主数据区数同列)
                splitter = CreateHorzGridSplitter(currCol, currRow, VerticalAlignment.Top);
                Grid.SetColumnSpan(splitter, colSpan);
                _layoutRoot.Children.Add(splitter);

                _tabControl = CreateTabControl(currCol, currRow);
                // The top margin leaves room for the splitter above the tabs.
                _tabControl.Margin = new Thickness(0, 3, 0, 0);
                Grid.SetColumnSpan(_tabControl, colSpan);
                _layoutRoot.Children.Add(_tabControl);
            }
        }

        /// <summary>
        /// 创建纵向布局
        /// </summary>
        private void CreateVerticaLayout()
        {
            GridSplitter splitter = null;
            int currCol = 0;
            int currRow = 0;
            int colSpan = 2;

            //添加参数区
            _layoutRoot.ColumnDefinitions.Add(new ColumnDefinition());
            // The parameter column sizes to content, or is collapsed to 0 width when the area is
            // hidden; its controls are still built.
            if (DbValueConvert.ToBoolean(_queryScheme["SHOWPARAMAREA"], false))
            {
                _layoutRoot.ColumnDefinitions[0].SetValue(ColumnDefinition.WidthProperty, GridLength.Auto);
            }
            else
            {
                _layoutRoot.ColumnDefinitions[0].SetValue(ColumnDefinition.WidthProperty, new GridLength(0));
            }
            _pnlParamArea = CreateParamArea(currCol, currRow);
            _layoutRoot.Children.Add(_pnlParamArea);
            // Content starts in column 1, to the right of the parameters.
            currCol += 1;

            //添加明细页面(详细区与数据明细区)
            var isShowDetails = DbValueConvert.ToBoolean(_queryScheme["SHOWDETAILS"], false);
            var isShowDataGrid = DbValueConvert.ToBoolean(_queryScheme["SHOWDATAGRID"], false);
            var detailsPos = DbValueConvert.ToInt32(_queryScheme["DETAILSPOS"], 0);

            ///添加详细区与明细区
            if (isShowDetails && isShowDataGrid)
            {
                ///详细区与明细区左右对齐
                if (detailsPos == 2 || detailsPos == 4)
                {
                    colSpan = 2;
                    // This column plus the one SetVerticalLayout adds for row 0 gives columns 1
                    // and 2 for the details area and the grid.
                    _layoutRoot.ColumnDefinitions.Add(new ColumnDefinition());

                    _layoutRoot.RowDefinitions.Add(new RowDefinition());
                    // The first call adds the vertical splitter right of the parameter column and
                    // stretches the parameter area over the rows so far.
                    SetVerticalLayout(currCol, currRow, _pnlParamArea, ref splitter, colSpan);

                    if (detailsPos == 4)
                    {
                        _detailsArea = CreateDetailsArea(currCol, currRow);
                        _layoutRoot.Children.Add(_detailsArea);

                        _layoutRoot.Children.Add(CreateVertGridSplitter(currCol, currRow));
                        currCol = currCol + 1;
                    }

                    _datagrid = CreateDataGrid(currCol, currRow);
                    _layoutRoot.Children.Add(_datagrid);

                    if (detailsPos == 2)
                    {
                        _layoutRoot.Children.Add(CreateVertGridSplitter(currCol, currRow));
                        currCol = currCol + 1;

                        _detailsArea = CreateDetailsArea(currCol, currRow);
                        _layoutRoot.Children.Add(_detailsArea);
                    }

                    // Returns to column 1 so the tabs start under the content and span both
                    // content columns.
                    currCol = currCol - 1;
                    currRow += 1;

                    goto LAB_CONTINUE;
                }
            }

            if (isShowDetails)
            {
                //详细区在上
                if (detailsPos == 1)
                {
                    _layoutRoot.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                    // Each content row calls SetVerticalLayout after adding its row definition, so
                    // the parameter area and splitter span every row so far.
                    SetVerticalLayout(currCol, currRow, _pnlParamArea, ref splitter, colSpan);

                    _detailsArea = CreateDetailsArea(currCol, currRow);
                    _layoutRoot.Children.Add(_detailsArea);

                    currRow += 1;
                }
            }

            if (isShowDataGrid)
            {
                _layoutRoot.RowDefinitions.Add(new RowDefinition());
                SetVerticalLayout(currCol, currRow, _pnlParamArea, ref splitter, colSpan);

                _datagrid = CreateDataGrid(currCol, currRow);
                _layoutRoot.Children.Add(_datagrid);
                currRow += 1;
            }

            if (isShowDetails)
            {
                //详细区在下
                if (detailsPos == 3)
                {
                    _layoutRoot.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                    SetVerticalLayout(currCol, currRow, _pnlParamArea, ref splitter, colSpan);

                    _detailsArea = CreateDetailsArea(currCol, currRow);
                    _layoutRoot.Children.Add(_detailsArea);
                    currRow += 1;
                }
            }

        LAB_CONTINUE:

            //添加子方案页面
            if (DbValueConvert.ToBoolean(_queryScheme["SHOWSUBAREA"], false)
                && _querySubAreas.Rows.Count > 0)
            {
                ///添加高度
                int width = DbValueConvert.ToInt32(_queryScheme["SUBAREAHEIGHT"], -1);
                if (width >= 0)
                {
                    _layoutRoot.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(width) });
                }
                else
                {
                    _layoutRoot.RowDefinitions.Add(new RowDefinition());
                }

                // The tab row is added before this call, so the parameter area and splitter also
                // span it.
                SetVerticalLayout(currCol, currRow, _pnlParamArea, ref splitter, colSpan);

                _tabControl = CreateTabControl(currCol, currRow);
                Grid.SetColumnSpan(_tabControl, colSpan);
                _layoutRoot.Children.Add(_tabControl);
            }
        }

        /// <summary>
        /// The first call, for row 0, adds a content column and a vertical splitter at the right
        /// edge of the parameter column. Later calls add a horizontal splitter at the bottom of the
        /// previous row, spanning colSpan. Every call stretches the parameter area and the stored
        /// vertical splitter over all rows defined so far, so the row must be added first.
        /// </summary>
        private void SetVerticalLayout(int gridCol, int gridRow, Grid areaPanel, ref GridSplitter splitter, int colSpan)
        {
            if (gridRow == 0)
            {
                areaPanel.Margin = new Thickness(0, 0, 3, 0);
                _layoutRoot.ColumnDefinitions.Add(new ColumnDefinition());

                splitter = CreateVertGridSplitter(gridCol - 1, gridRow);
                _layoutRoot.Children.Add(splitter);
            }
            else
            {
                areaPanel.Margin = new Thickness(0, 0, 0, 3);
                var horzSplitter = CreateHorzGridSplitter(gridCol, gridRow - 1);
                Grid.SetColumnSpan(horzSplitter, colSpan);
                _layoutRoot.Children.Add(horzSplitter);
            }

            Grid.SetRowSpan(areaPanel, _layoutRoot.RowDefinitions.Count);
            Grid.SetRowSpan(splitter, _layoutRoot.RowDefinitions.Count);
        }

        private GridSplitter CreateHorzGridSplitter(int gridCol, int gridRow, VerticalAlignment verticalAlignment = VerticalAlignment.Bottom)
        {
            GridSplitter r = new GridSplitter();
            Grid.SetColumn(r, gridCol);
            Grid.SetRow(r, gridRow);

            // A ZIndex of 1 keeps the splitter above the areas it overlaps at the row edge.
            Panel.SetZIndex(r, 1);

            r.Background = new SolidColorBrush(Colors.DarkGray);
            r.HorizontalAlignment = HorizontalAlignment.Stretch;
            r.VerticalAlignment = verticalAlignment;
            r.IsTabStop = false;
            // Splitters show a drag preview everywhere except inside WindowBase windows.
            if (!(this._parent is WindowBase))
            {
                r.ShowsPreview = true;
            }
            // A 2-pixel bar at the bottom edge of its row by default; the 3-pixel margins on the
            // areas leave room for it.
            r.Height = 2;

            return r;
        }

        private GridSplitter CreateVertGridSplitter(int gridCol, int gridRow)
        {
            GridSplitter r = new GridSplitter();
            Grid.SetColumn(r, gridCol);
            Grid.SetRow(r, gridRow);

            Panel.SetZIndex(r, 1);

            r.Background = new SolidColorBrush(Colors.DarkGray);
            r.VerticalAlignment = VerticalAlignment.Stretch;
            // A 2-pixel bar at the right edge of its column, stretched over the row height.
            r.HorizontalAlignment = HorizontalAlignment.Right;
            r.IsTabStop = false;
            r.Width = 2;

            return r;
        }

        /// <summary>
        /// 创建查询区
        /// </summary>
        /// <param name="gridCol">Grid列位置</param>
        /// <param name="gridRow">Grid行位置</param>
        /// <returns></returns>
        private Grid CreateParamArea(int gridCol, int gridRow)
        {
            // Every rebuild creates new controls, so the old ParamData and ButtonData entries are
            // dropped; otherwise stale controls would feed queries.
            this._paramControls.Clear();
            this._buttonControls.Clear();
            Grid r = new Grid();
            r.Background = new SolidColorBrush(Color.FromRgb(0xff, 0x80, 0xff));
            Grid.SetColumn(r, gridCol);
            Grid.SetRow(r, gridRow);

            CreateParamControls(r);

            return r;
        }

        /// <summary>
        /// 重新显示查询方案区域(若改变上下文再触发查询则用此方法)
        /// </summary>
        internal void ReshowQueryScheme(TelleraContext context)
        {
            // The context is updated and the login variables copied again before any rebuild uses
            // them.
            _context.Merge(context);
            SetInternalVariable();

            // Only with an AutoQuery key are the parameter controls rebuilt, so their defaults are
            // evaluated again against the new context, and the query rerun. Otherwise only the
            // context and variables change.
            if (_context.List.ContainsKey("AutoQuery"))
            {
                _paramControls.Clear();
                _buttonControls.Clear();
                this._pnlParamArea.Children.Clear();
                this._pnlParamArea.RowDefinitions.Clear();
                this._pnlParamArea.ColumnDefinitions.Clear();
                CreateParamControls(this._pnlParamArea);
                RefreshData(null);
            }
        }

        /// <summary>
        /// 创建参数控件
        /// </summary>
        private void CreateParamControls(Grid pnlParamArea)
        {
            // Groups the parameter rows by distinct ROWPOS in first-seen order, in the same way as
            // the details area.
            List<int> rowPoses = new List<int>();
            //输入参数表
            for (int i = 0; i < _queryParams.Rows.Count; i++)
            {
                int pos = DbValueConvert.ToInt32(_queryParams.Rows[i]["ROWPOS"]);
                if (!rowPoses.Contains(pos))
                {
                    rowPoses.Add(pos);
                }
            }

            for (int i = 0; i < rowPoses.Count; i++)
            {
                Grid pnlRowArea = new Grid();
                pnlRowArea.Margin = new System.Windows.Thickness(2, 1, 2, 1);

                foreach (var item in _queryParams.Select(string.Format("ROWPOS={0}", rowPoses[i])))
                {
                    CreateParamControl(item, pnlRowArea);
                }

                pnlParamArea.RowDefinitions.Add(new RowDefinition());
                Grid.SetRow(pnlRowArea, pnlParamArea.RowDefinitions.Count - 1);
                pnlParamArea.Children.Add(pnlRowArea);
            }
        }

        /// <summary>
        /// 依据参数定义添加参数区内的控件
        /// </summary>
        private void CreateParamControl(DataRow row, System.Windows.Controls.Grid pnlRowArea)
        {
            // CTRLTYPE 2 is a text box, 3 a date, 4 a combo, 5 a tree, 6 a button, 7 a line, 8 a
            // check box and 9 a multi-value box; other values give a text block. Buttons register
            // in _buttonControls, lines register nowhere, and every other type is added to
            // _paramControls.
            int ctrlType = DbValueConvert.ToInt32(row["CTRLTYPE"], 0);
            FrameworkElement ctrl;
            switch (ctrlType)
            {
                case 2: //单行文本
                    ctrl = CreateParamTextBox(row);
                    break;
                case 3: //日期型
                    ctrl = CreateParamDatePicker(row);
                    break;
                case 4: //下拉框
                    bool isMultiple = false;
                    try
                    {
                        // A table without a FILLMULTI column makes the DataRow indexer throw; the
                        // catch then keeps a single-select combo.
                        isMultiple = DbValueConvert.ToBoolean(row["FILLMULTI"], false);
                    }
                    catch
                    { }
                    if (isMultiple)
                    {
                        ctrl = CreateParamCheckedComboBox(row);
                    }
                    else
                    {
                        ctrl = CreateParamComboBox(row);
                    }
                    break;
                case 5: //树型
                    ctrl = CreateParamTreeView(row);
                    break;
                case 6: //按钮
                    ctrl = CreateParamButton(row);
                    break;
                case 7: //线型
                    ctrl = CreateParamBorderLine(row);
                    break;
                case 8: //复选框
                    ctrl = CreateParamCheckBox(row);
                    break;
                case 9: //多值列表框
                    ctrl = CreateParamMultiValues(row);
                    break;
                default: //文本
                    ctrl = CreateParamTextBlock(row);
                    break;
            }

            #region 设置边距
            // Margin text follows the rules of the details area: "1 2 3 4" gives Left 1, Top 2,
            // Right 3, Bottom 4, and "1,2,3" gives a Bottom of 1, the first value.
            string strMargin = (string)row["CTRLMARGIN"];
            if (!string.IsNullOrWhiteSpace(strMargin))
            {
                string[] marginStr;
                if (strMargin.Contains(","))
                {
                    marginStr = strMargin.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                }
                else
                {
                    marginStr = strMargin.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                }
                Thickness margin = new Thickness();
                margin.Left = double.Parse(marginStr[0].Trim());
                if (marginStr.Length > 1)
                {
                    margin.Top = double.Parse(marginStr[1].Trim());
                }
                else
                {
                    margin.Top = double.Parse(marginStr[0].Trim());
                }
                if (marginStr.Length > 2)
                {
                    margin.Right = double.Parse(marginStr[2].Trim());
                }
                else
                {
                    margin.Right = double.Parse(marginStr[0].Trim());
                }
                if (marginStr.Length > 3)
                {
                    margin.Bottom = double.Parse(marginStr[3].Trim());
                }
                else
                {
                    margin.Bottom = double.Parse(marginStr[0].Trim());
                }
                ctrl.Margin = margin;
            }
            #endregion

            ctrl.VerticalAlignment = VerticalAlignment.Center;

            int fixedHeight;
            // CTRLHEIGHT must be a non-negative integer; anything else leaves the height
            // automatic.
            if (int.TryParse((string)row["CTRLHEIGHT"], out fixedHeight) && fixedHeight >= 0)
            {
                ctrl.Height = fixedHeight;
            }

            //设置宽度为自动调整
            ctrl.Width = double.NaN;

            ///设置列宽
            ColumnDefinition colDef = new ColumnDefinition();
            // Each control gets its own column: a pixel value or a star value from CTRLWIDTH,
            // otherwise Auto.
            colDef.Width = GridLength.Auto;
            try
            {
                string strFixed = (string)row["CTRLWIDTH"];
                if (!string.IsNullOrWhiteSpace(strFixed))
                {
                    var gridLength = (DataGridLength)_DataGridLengthConverter.ConvertFromString(strFixed);
                    if (gridLength.IsAbsolute)
                    {
                        colDef.Width = new GridLength(gridLength.Value, GridUnitType.Pixel);
                    }
                    else if (gridLength.IsStar)
                    {
                        colDef.Width = new GridLength(gridLength.Value, GridUnitType.Star);
                    }
                }
            }
            catch//解析错误则不生效
            {
            }
            pnlRowArea.ColumnDefinitions.Add(colDef);
            Grid.SetColumn(ctrl, pnlRowArea.ColumnDefinitions.Count - 1);

            // For a multi-value control the element placed here is the outer grid, so margin and
            // height apply to it rather than to the registered text box.
            pnlRowArea.Children.Add(ctrl);
        }

        /// <summary>
        /// 生成文本型参数
        /// </summary>
        private FrameworkElement CreateParamTextBlock(DataRow row)
        {
            TextBlock r = new TextBlock();
            r.TextAlignment = TextAlignment.Right;
            // TEXTVALUE has ":name" replaced by context and internal values as plain text, then
            // the result is compiled and evaluated by CallCalcExpr and its string form is shown.
            string strText = ReplaceContextParam((string)row["TEXTVALUE"]);
            if (!string.IsNullOrWhiteSpace(strText))
            {
                r.Text = DbValueConvert.ToString(CallCalcExpr(strText)) ?? string.Empty;
            }

            // The computed text is recorded as the InitValue that reset restores.
            this.AddParamControl(row, r, r.Text);
            return r;

        }

        /// <summary>
        /// 生成文本框型参数
        /// </summary>
        private FrameworkElement CreateParamTextBox(DataRow row)
        {
            TelleraTextBox r = new TelleraTextBox();
            // Full-width digits typed here are turned into half-width ones.
            r.IsFullToHalfNumber = true;
            r.AcceptsReturn = true;
            // ',' matches the separator that WHERE building and validation split multiple values
            // on.
            r.EnterReplaceStr = ",";

            // Enter in the box runs the query.
            r.KeyUp += ParamControl_KeyUp;

            string strText = ReplaceContextParam((string)row["TEXTVALUE"]);
            if (!string.IsNullOrWhiteSpace(strText))
            {
                r.Text = DbValueConvert.ToString(CallCalcExpr(strText)) ?? string.Empty;
            }

            // Only boxes with TEXTISPINYINCODE set open the pinyin popup on focus.
            if (DbValueConvert.ToBoolean(row["TEXTISPINYINCODE"] ?? false, false))
            {
                r.GotFocus += ParamTextBox_GotFocus;
            }

            AddParamControl(row, r, r.Text);
            return r;
        }

        private void ParamTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            var ctrl = sender as TelleraTextBox;
            var data = ctrl.Tag as ParamData;
            // A box without lookup SQL never opens the popup.
            if (string.IsNullOrWhiteSpace(data.PinyinCodeSql))
            {
                return;
            }

            ///拼音集合绘制
            if (_pinyinCodeCanvas == null)
            {
                // The popup canvas is added to the root grid, spans all its rows and columns, and
                // sits at ZIndex 1000, above the splitters at 1.
                _pinyinCodeCanvas = new Canvas();
                _layoutRoot.Children.Add(_pinyinCodeCanvas);

                if (_layoutRoot.RowDefinitions.Count > 0)
                {
                    Grid.SetRowSpan(_pinyinCodeCanvas, _layoutRoot.RowDefinitions.Count);
                }

                if (_layoutRoot.ColumnDefinitions.Count > 0)
                {
                    Grid.SetColumnSpan(_pinyinCodeCanvas, _layoutRoot.ColumnDefinitions.Count);
                }

                Panel.SetZIndex(_pinyinCodeCanvas, 1000);

                _pinyinCodeBorder = new Border();
                _pinyinCodeCanvas.Children.Add(_pinyinCodeBorder);

                _pinyinCodeBorder.BorderThickness = new Thickness(1);
                _pinyinCodeBorder.BorderBrush = new SolidColorBrush(Colors.Gray);

                var stackPanel = new Grid();
                _pinyinCodeBorder.Child = stackPanel;

                // The code input row sizes to content and the result list takes the rest, up to
                // 220 high.
                stackPanel.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                stackPanel.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });

                _pinyinCodeText = new TelleraTextBox();
                _pinyinCodeText.Background = new SolidColorBrush(Color.FromRgb(0xf1, 0xf3, 0xf6));
                stackPanel.Children.Add(_pinyinCodeText);
                ToolTipService.SetToolTip(_pinyinCodeText, "输入拼音码");
                _pinyinCodeText.KeyUp += PinyinCodeBox_KeyUp;
                _pinyinCodeText.LostFocus += PinyinCodeBox_LostFocus;

                _pinyinCodeList = new ListBox();
                stackPanel.Children.Add(_pinyinCodeList);
                _pinyinCodeList.MaxHeight = 220;
                Grid.SetRow(_pinyinCodeList, 1);
                _pinyinCodeList.Background = _pinyinCodeText.Background;

                _pinyinCodeList.SelectionChanged += PinyinCodeList_SelectionChanged;
            }

            // The popup is 200 wide, or as wide as the target box if that is wider.
            _pinyinCodeBorder.Width = 200;
            if (_pinyinCodeBorder.Width < ctrl.ActualWidth)
            {
                _pinyinCodeBorder.Width = ctrl.ActualWidth;
            }

            // Positioned just below the target box, in root grid coordinates.
            var point = ctrl.TransformToVisual(_layoutRoot).Transform(new Point(0, 0));
            Canvas.SetLeft(_pinyinCodeBorder, point.X);
            Canvas.SetTop(_pinyinCodeBorder, point.Y + ctrl.ActualHeight);

            // Switching to a different box clears the old code and results. SelectionChanged is
            // detached while clearing because clearing changes the selection, and the handler
            // would write an empty string into the target box.
            if (_pinyinCodeList.Tag != ctrl)
            {
                _pinyinCodeText.Text = string.Empty;
                _pinyinCodeList.SelectionChanged -= PinyinCodeList_SelectionChanged;
                _pinyinCodeList.Items.Clear();
                _pinyinCodeList.SelectionChanged += PinyinCodeList_SelectionChanged;
            }

            // Tags are refreshed on each focus so the code input and the list always serve the box
            // that opened the popup.
            _pinyinCodeText.Tag = data.PinyinCodeSql;
            _pinyinCodeList.Tag = ctrl;
            _pinyinCodeCanvas.Visibility = Visibility.Visible;
            // Focus moves into the popup's code input.
            _pinyinCodeText.Focus();
        }

        private void PinyinCodeBox_KeyUp(object sender, KeyEventArgs e)
        {
            var ctrl = sender as TelleraTextBox;
            var strCode = ctrl.Text.Trim();
            if (strCode == string.Empty)
            {
                _pinyinCodeList.Items.Clear();
                return;
            }

            // Enter closes the popup; the target box already holds the last chosen entry.
            if (e.Key == Key.Return)
            {
                _pinyinCodeCanvas.Visibility = Visibility.Collapsed;
                return;
            }
            else if (e.Key == Key.Down)
            {
                // Down moves to the next entry and wraps to the first; from no selection it goes
                // to the first.
                if (_pinyinCodeList.Items.Count == 0)
                {
                    return;
                }
                if (_pinyinCodeList.SelectedIndex < _pinyinCodeList.Items.Count - 1)
                {
                    _pinyinCodeList.SelectedIndex++;
                }
                else
                {
                    _pinyinCodeList.SelectedIndex = 0;
                }
                return;
            }
            else if (e.Key == Key.Up)
            {
                // Up moves to the previous entry and wraps to the last.
                if (_pinyinCodeList.Items.Count == 0)
                {
                    return;
                }
                if (_pinyinCodeList.SelectedIndex > 0)
                {
                    _pinyinCodeList.SelectedIndex--;
                }
                else
                {
                    _pinyinCodeList.SelectedIndex = _pinyinCodeList.Items.Count - 1;
                }
                return;
            }

            // Any other key runs the lookup again on connection 1 with the trimmed code bound to
            // @PinyinCode.
            using (var econn = new DbRemoteExecutor(1))
            {
                econn.BusinessType = BusinessType.SqlText;
                econn.RunType = RunType.Query;
                econn.SqlText = (string)ctrl.Tag;
                econn.InParams.Add("@PinyinCode", GeneralDbType.String, 8000, strCode);
                if (econn.Execute() != 0)
                {
                    WpfCtrlUtils.ShowWarning(_parent, "拼音码查询汉字错误：" + econn.LastErrorMsg);
                    return;
                }
                if (econn.DataTable == null)
                {
                    WpfCtrlUtils.ShowWarning(_parent, "拼音码查询汉字错误：返回表为空！");
                    return;
                }

                _pinyinCodeList.Items.Clear();
                // Only the first result column is listed.
                string key = econn.DataTable.Columns[0].ColumnName;
                foreach (DataRow item in econn.DataTable.Rows)
                {
                    _pinyinCodeList.Items.Add(item[key]);
                }
            }
        }

        private void PinyinCodeBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // The popup stays open while focus is on its own code input and closes otherwise.
            var focusCtrl = FocusManager.GetFocusedElement(this._parent);
            if (focusCtrl != _pinyinCodeText)
            {
                _pinyinCodeCanvas.Visibility = Visibility.Collapsed;
            }
        }

        private void PinyinCodeList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var listBox = sender as ListBox;
            // The list's Tag is the target box; the chosen entry goes into it at once and focus
            // returns to the code input so the arrow keys keep working.
            var ctrl = listBox.Tag as TextBox;
            string pinyinCode = listBox.SelectedItem as string;

            ctrl.Text = pinyinCode ?? string.Empty;
            _pinyinCodeText.Focus();
        }

        /// <summary>
        /// 生成日期型参数
        /// </summary>
        private FrameworkElement CreateParamDatePicker(DataRow row)
        {
            TelleraDatePicker r = new TelleraDatePicker();
            // Enter in the picker runs the query.
            r.KeyUp += ParamControl_KeyUp;
            string strText = ReplaceContextParam((string)row["TEXTVALUE"]);
            if (!string.IsNullOrWhiteSpace(strText))
            {
                strText = DbValueConvert.ToString(CallCalcExpr(strText) ?? string.Empty);
            }
            DateTime dt;
            // An empty or unparseable default leaves the picker empty, and that null becomes its
            // InitValue.
            if (DateTime.TryParse(strText, out dt))
            {
                r.Value = dt;
            }
            else
            {
                r.Value = null;
            }

            this.AddParamControl(row, r, r.Value);
            return r;
        }

        /// <summary>
        /// 生成下拉框型参数
        /// </summary>
        private FrameworkElement CreateParamComboBox(DataRow row)
        {
            TelleraComboBox r = new TelleraComboBox();
            r.MaxDropDownHeight = 200;
            string text = ReplaceContextParam((string)row["TEXTVALUE"]);
            if (!string.IsNullOrWhiteSpace(text))
            {
                text = DbValueConvert.ToString(CallCalcExpr(text) ?? string.Empty);
            }

            // FILLTYPE 0 or 1 fills from FILLFIXED; higher values run FILLSQL, with TREE_CODERULE
            // used for three-column results.
            int fillType = DbValueConvert.ToInt32(row["FILLTYPE"]);
            if (fillType <= 1)
            {
                string fillFixed = (string)row["FILLFIXED"];
                FixedToComboBox(fillFixed, r);
                // Selects the item whose Value equals the default text, or the first item.
                SetComboBoxValue(r, text);
                // The resulting SelectedIndex is recorded as the InitValue used by reset.
                this.AddParamControl(row, r, r.SelectedIndex);
            }
            else
            {
                string strFillSql = (string)row["FILLSQL"];
                string codeRule = DbValueConvert.ToString(row["TREE_CODERULE"] ?? string.Empty);
                this.ExecuteContextQuery(strFillSql, DbValueConvert.ToInt32(_queryScheme["CONNNO"], 1), r, codeRule);
                SetComboBoxValue(r, text);
                this.AddParamControl(row, r, r.SelectedIndex);
            }

            return r;
        }

        /// <summary>
        /// 生成复选的下拉框型参数
        /// </summary>
        private FrameworkElement CreateParamCheckedComboBox(DataRow row)
        {
            TelleraCheckedComboBox r = new TelleraCheckedComboBox();
            r.ComboBox.MaxDropDownHeight = 200;
            string value = ReplaceContextParam((string)row["TEXTVALUE"]);
            if (!string.IsNullOrWhiteSpace(value))
            {
                value = DbValueConvert.ToString(CallCalcExpr(value) ?? string.Empty);
            }

            int fillType = DbValueConvert.ToInt32(row["FILLTYPE"]);
            if (fillType <= 1)
            {
                string fillFixed = (string)row["FILLFIXED"];
                // For the fixed fill, the selection and registration run in the callback, after
                // the items exist, so SelectedValues can match them.
                FixedToComboBox(fillFixed, r, () =>
                {
                    r.SelectedValues = value;
                    AddParamControl(row, r, r.SelectedValues);
                });
            }
            else
            {
                string strFillSql = (string)row["FILLSQL"];
                string codeRule = DbValueConvert.ToString(row["TREE_CODERULE"], string.Empty) ?? string.Empty;
                this.ExecuteContextQuery(strFillSql, DbValueConvert.ToInt32(_queryScheme["CONNNO"], 1), r, codeRule);
                // For the SQL fill, selection and registration run after the query has filled the
                // items.
                r.SelectedValues = value;
                AddParamControl(row, r, r.SelectedValues);
            }

            return r;
        }

        private void SetComboBoxValue(ComboBox ctrl, string value)
        {
            // Exact string match on each item's Value, and the first match wins.
            foreach (TextValueItem item in ctrl.Items)
            {
                if (item.Value == value)
                {
                    ctrl.SelectedItem = item;
                    break;
                }
            }
            // With no match the first item is selected, so a filled combo always starts with a
            // selection.
            if (ctrl.SelectedIndex == -1 && ctrl.Items.Count > 0)
            {
                ctrl.SelectedIndex = 0;
            }
        }

        private FrameworkElement CreateParamTreeView(DataRow row)
        {
            TelleraTreeView r = new TelleraTreeView();
            string text = ReplaceContextParam((string)row["TEXTVALUE"]);
            if (!string.IsNullOrWhiteSpace(text))
            {
                text = DbValueConvert.ToString(CallCalcExpr(text) ?? string.Empty);
            }

            string strFillSql = (string)row["TREESQL"];
            string codeRule = DbValueConvert.ToString(row["TREE_CODERULE"], string.Empty) ?? string.Empty;
            // TREESQL fills the nodes; see the tree overload of ExecuteContextQuery for the column
            // rules.
            this.ExecuteContextQuery(strFillSql, DbValueConvert.ToInt32(_queryScheme["CONNNO"], 1), r, codeRule);
            if (r.Items.Count > 0)
            {
                // The default text is taken as a TreeId; a matching node is expanded and selected.
                var currItem = r.GetNodeByTreeId(text);
                if (currItem != null)
                {
                    currItem.IsExpanded = true;
                    r.SetSelectedItem(currItem);
                }
            }
            // The selected node, possibly null, becomes the InitValue used by reset.
            this.AddParamControl(row, r, r.SelectedItem);
            return r;
        }

        /// <summary>
        /// 生成按钮型参数
        /// </summary>
        private FrameworkElement CreateParamButton(DataRow row)
        {
            Button r = new TelleraButton();

            // The caption comes from TEXTVALUE after placeholder and expression evaluation; a
            // blank caption falls back to a default for the button type.
            string strText = ReplaceContextParam((string)row["TEXTVALUE"]);
            if (!string.IsNullOrWhiteSpace(strText))
            {
                strText = DbValueConvert.ToString(CallCalcExpr(strText) ?? string.Empty);
            }
            r.Content = strText;

            switch (DbValueConvert.ToInt32(row["BUTTONTYPE"]))
            {
                case 2: //打印
                    if (r.Content == null || (string)r.Content == string.Empty)
                    {
                        r.Content = "打印";
                    }
                    break;
                case 3: //导出
                    if (r.Content == null || (string)r.Content == string.Empty)
                    {
                        r.Content = "导出EXCEL";
                    }
                    break;
                case 4: //弹出窗体
                    if (r.Content == null || (string)r.Content == string.Empty)
                    {
                        r.Content = "显示子窗口";
                    }
                    break;
                case 5: //调用服务
                    if (r.Content == null || (string)r.Content == string.Empty)
                    {
                        r.Content = "调用服务";
                    }
                    break;

                case 6: //关闭本窗口
                    if (r.Content == null || (string)r.Content == string.Empty)
                    {
                        r.Content = "关闭本窗口";
                    }
                    break;

                case 7: //全/反选
                    if (r.Content == null || (string)r.Content == string.Empty)
                    {
                        r.Content = "全/反选";
                    }
                    break;

                case 8: //重置参数
                    if (r.Content == null || (string)r.Content == string.Empty)
                    {
                        r.Content = "清除条件";
                    }
                    break;

                case 0: //查询
                default:
                    if (r.Content == null || (string)r.Content == string.Empty)
                    {
                        r.Content = "查询";
                    }
                    break;
            }

            // Registers the button and hooks Button_Click.
            SetButtonAttribute(row, r);
            return r;
        }

        /// <summary>
        /// 生成线型分隔线
        /// </summary>
        private FrameworkElement CreateParamBorderLine(DataRow row)
        {
            // A 1-pixel separator; it carries no value and is not registered.
            var r = new System.Windows.Controls.Border();
            r.Height = 1;
            r.BorderBrush = new SolidColorBrush(Colors.LightGray);
            r.BorderThickness = new Thickness(1);
            return r;
        }

        /// <summary>
        /// 生成复选型参数
        /// </summary>
        private FrameworkElement CreateParamCheckBox(DataRow row)
        {
            // TEXTVALUE becomes the caption, not the initial state; the box always starts
            // unchecked.
            CheckBox r = new TelleraCheckBox();
            string strText = ReplaceContextParam((string)row["TEXTVALUE"]);
            if (!string.IsNullOrWhiteSpace(strText))
            {
                strText = DbValueConvert.ToString(CallCalcExpr(strText) ?? string.Empty);
            }

            r.Content = strText;
            r.IsChecked = false;
            AddParamControl(row, r, r.IsChecked);
            return r;
        }

        /// <summary>
        /// 生成多值列表框型参数
        /// </summary>
        private FrameworkElement CreateParamMultiValues(DataRow row)
        {
            // A read-only text box holding comma-separated ids, with a "..." button that opens the
            // selection dialog.
            Grid pnlMulti = new Grid();
            pnlMulti.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            pnlMulti.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            pnlMulti.MinWidth = 120;

            TelleraTextBox multiControl = new TelleraTextBox();
            string strText = ReplaceContextParam((string)row["TEXTVALUE"]);
            if (!string.IsNullOrWhiteSpace(strText))
            {
                multiControl.Text = DbValueConvert.ToString(CallCalcExpr(strText) ?? string.Empty);
            }
            multiControl.IsReadOnly = true;
            multiControl.HorizontalAlignment = HorizontalAlignment.Stretch;
            // The inner text box is what gets registered, which is why GetControlValue reads
            // CtrlType 9 as a TelleraTextBox.
            AddParamControl(row, multiControl, multiControl.Text);

            pnlMulti.Children.Add(multiControl);

            //添加按钮
            TelleraButton btnMulti = new TelleraButton();
            btnMulti.Content = "...";
            btnMulti.Width = 20;
            btnMulti.VerticalAlignment = VerticalAlignment.Stretch;
            // The button reaches the text box, and through its Tag the ParamData, without any
            // lookup.
            btnMulti.Tag = multiControl;
            Grid.SetColumn(btnMulti, 1);
            btnMulti.Click += MultiButton_Click;
            pnlMulti.Children.Add(btnMulti);

            return pnlMulti;
        }
        private void MultiButton_Click(object sender, RoutedEventArgs e)
        {
            TextBox multiControl = (sender as Button).Tag as TextBox;

            var data = multiControl.Tag as ParamData;
            // TreeSql (the TREESQL column) fills the dialog's tree, using TreeCodeRule for
            // three-column results.
            var fillSql = data.TreeSql;
            var connNo = DbValueConvert.ToInt32(_queryScheme["CONNNO"], 1);
            // The ids already in the box, split on ','.
            var itemIds = multiControl.Text.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            Tellera401_MultiSelectTree dlg = new Tellera401_MultiSelectTree(multiControl);

            // Nodes whose TreeId equals one of those ids, compared exactly, are checked while the
            // tree is built, so reopening shows the earlier choice.
            this.ExecuteContextQuery(fillSql, connNo, dlg.tvItemTree, data.TreeCodeRule, (TelleraTreeViewItem node, DataRow row) =>
            {
                foreach (string id in itemIds)
                {
                    if (node.TreeId == id)
                    {
                        node.IsChecked = true;
                    }
                }
            });

            // Shown as a modal dialog.
            dlg.ShowDialog();
        }

        #region 公共方法

        internal void SetFormAttribute(int sub_id)
        {
            // A sub-scheme uses SUB_TITLE instead of MENU_NAME.
            string menuName = DbValueConvert.ToString(_queryScheme["MENU_NAME"]);
            if (sub_id > 0)
            {
                menuName = DbValueConvert.ToString(_queryScheme["SUB_TITLE"]);
            }

            if (_parent is WindowBase)
            {
                // When POPUPWIDTH and POPUPHEIGHT are both positive they become the minimum size;
                // otherwise the minimum is 640 by 480.
                int width = DbValueConvert.ToInt32(_queryScheme["POPUPWIDTH"]);
                int height = DbValueConvert.ToInt32(_queryScheme["POPUPHEIGHT"]);
                if (width > 0 && height > 0)
                {
                    _parent.MinWidth = width;
                    _parent.MinHeight = height;
                }
                else
                {
                    _parent.MinWidth = 640;
                    _parent.MinHeight = 480;
                }
                WindowBase wind = _parent as WindowBase;
                // A title already set by the caller is kept.
                if (wind.Title == null || wind.Title.ToString() == string.Empty)
                {
                    wind.Title = menuName;
                }
                wind.HasMaximize = true;
                // ISPOPUPMAX opens the window maximized.
                wind.WindowState = DbValueConvert.ToBoolean(_queryScheme["ISPOPUPMAX"], false) ?
                    WindowState.Maximized : WindowState.Normal;
            }
            else if (_parent is PageBase)
            {
                PageBase page = _parent as PageBase;
                if (string.IsNullOrWhiteSpace(page.Title))
                {
                    page.Title = menuName;
                }
            }
            else if (_parent is TelleraTabItem)
            {
                TelleraTabItem tabItem = _parent as TelleraTabItem;
                // A tab header set by CreateTabControl from TABHEADER wins; the scheme title is
                // used only when that header is empty.
                if (tabItem.Header == null || tabItem.Header.ToString() == string.Empty)
                {
                    tabItem.Header = menuName;
                }
            }
        }

        /// <summary>
        /// 获取上下文内部参数
        /// </summary>
        private void GetInternalVariable()
        {
            _internalVar = new TelleraContext();
            // When no user is logged in, GlobalService.GetUserInfo is called before the values are
            // copied.
            if (!LoginUserInfo.Current.IsLogin)
            {
                GlobalService.GetUserInfo(false);
            }

            SetInternalVariable();
        }

        private void SetInternalVariable()
        {
            // Copies five values of the current login; placeholders such as ":user_id" resolve to
            // them unless the context has the same name.
            _internalVar["ent_code"] = LoginUserInfo.Current.EntCode;
            _internalVar["user_id"] = LoginUserInfo.Current.UserId;
            _internalVar["user_name"] = LoginUserInfo.Current.UserName;
            _internalVar["organ_id"] = LoginUserInfo.Current.OrganId;
            _internalVar["role_id"] = LoginUserInfo.Current.RoleId;
        }

        /// <summary>
        /// 获取查询方案
        /// </summary>
        private void GetQueryScheme()
        {
            //查询方案内部存在控件查询或取值功能，这些行为不允许在view.MainControl.Loaded方法中执行，执行会报“未定义控件”错误。
            if (LayoutStatus == LayoutStatus.Preparing)
            {
                // A call that arrives while loading returns without changing anything.
                return;
            }
            LayoutStatus = LayoutStatus.Preparing;

            // A missing MENU_ID is thrown before the try block, so it reaches the caller instead
            // of being shown.
            if (!_context.List.ContainsKey("MENU_ID"))
            {
                throw new ArgumentNullException("MENU_ID");
            }

            int menuId = DbValueConvert.ToInt32(_context["MENU_ID"]);
            int subId = DbValueConvert.ToInt32(_context["SUB_ID"]);
            try
            {
                // Table 0 holds the scheme row, and tables 1 to 4 hold the parameters, output
                // columns, details and sub-areas.
                TelleraDataSet dataSet = PlatformDesingerService.QueryCreator_Scheme_GetQueryScheme(menuId, subId);
                TelleraDataTable exec_Msg = dataSet[0];
                // A null first table leaves the scheme unchanged and shows nothing.
                if (exec_Msg == null)
                {
                    LayoutStatus = LayoutStatus.Unprepare;
                    return;
                }

                if (exec_Msg.Rows.Count == 0)
                {
                    LayoutStatus = LayoutStatus.Unprepare;
                    // This exception is caught by the handler below and shown rather than passed
                    // on.
                    throw new TelleraException("查询方案不存在！");
                }
                _queryScheme = exec_Msg.Rows[0];
                // Runs before the other tables are assigned, since it reads only the scheme row.
                SetFormAttribute(DbValueConvert.ToInt32(subId));

                _queryParams = dataSet[1];
                _queryColumns = dataSet[2];
                _queryDetails = dataSet[3];
                _querySubAreas = dataSet[4];
            }
            catch (Exception ex)
            {
                // Errors are shown rather than rethrown. CreateLayout then builds nothing while
                // _queryScheme is null, or uses an earlier value it still holds.
                LayoutStatus = LayoutStatus.Unprepare;
                WpfCtrlUtils.ShowError(_parent, ex.Message);
            }
        }



        /// <summary>
        /// Static, so it uses only the row and the ParamData. It hooks a change event only when
        /// CHANGEDSCRIPT is not blank, and removes each handler before adding it so no handler is
        /// added twice.
        /// </summary>
        private static void TrySetValueChangedEvent(System.Data.DataRow row, ParamData data)
        {
            string script = (string)row["CHANGEDSCRIPT"];
            if (string.IsNullOrWhiteSpace(script))
            {
                return;
            }

            data.ChangedScript = script;
            // Text (1), button (6) and line (7) types get no change event.
            switch (data.CtrlType)
            {
                case 2: //单行文本
                case 9: //多值列表框
                    // For type 9 this is the inner text box of the multi-value control.
                    var ctrl2 = ((TelleraTextBox)data.Control);
                    ctrl2.TextChanged -= QueryCreator_TextChanged;
                    ctrl2.TextChanged += QueryCreator_TextChanged;
                    break;

                case 3: //日期控件
                    var ctrl3 = ((TelleraDatePicker)data.Control);
                    ctrl3.ValueChanged -= QueryCreator_SelectedDateChanged;
                    ctrl3.ValueChanged += QueryCreator_SelectedDateChanged;
                    break;

                case 4: //下拉框
                    if (data.Control is TelleraCheckedComboBox)
                    {
                        var ctrl4 = ((TelleraCheckedComboBox)data.Control);
                        ctrl4.SelectedChanged -= QueryCreator_SelectedChanged;
                        ctrl4.SelectedChanged += QueryCreator_SelectedChanged;
                    }
                    else
                    {
                        var ctrl4 = ((TelleraComboBox)data.Control);
                        ctrl4.SelectionChanged -= QueryCreator_SelectionChanged;
                        ctrl4.SelectionChanged += QueryCreator_SelectionChanged;
                    }
                    break;

                case 5: //树型
                    var ctrl5 = ((TelleraTreeView)data.Control);
                    ctrl5.SelectedItemChanged -= QueryCreator_SelectedItemChanged;
                    ctrl5.SelectedItemChanged += QueryCreator_SelectedItemChanged;
                    break;

                case 6: //按钮
                case 7: //线型
                    break;

                case 8: //复选框
                    var ctrl8 = ((TelleraCheckBox)data.Control);
                    ctrl8.Click -= QueryCreator_Click;
                    ctrl8.Click += QueryCreator_Click;
                    break;
                default:
                    break;
            }
        }


        /// <summary>
        /// The handlers are static and hold no instance; each finds its ParamData, and through
        /// Parent the whole parameter list, from the sender's Tag.
        /// </summary>
        private static void QueryCreator_TextChanged(object sender, TextChangedEventArgs e)
        {
            var ctrl = sender as TelleraTextBox;
            var data = ctrl.Tag as ParamData;
            CallExecScript(data);
        }

        private static void QueryCreator_SelectedDateChanged(object sender, EventArgs e)
        {
            var ctrl = sender as TelleraDatePicker;
            var data = ctrl.Tag as ParamData;
            CallExecScript(data);
        }

        private static void QueryCreator_SelectedChanged(object sender, EventArgs e)
        {
            var ctrl = sender as TelleraCheckedComboBox;
            var data = ctrl.Tag as ParamData;
            CallExecScript(data);
        }
        private static void QueryCreator_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var ctrl = sender as ComboBox;
            var data = ctrl.Tag as ParamData;
            CallExecScript(data);
        }
        private static void QueryCreator_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            var ctrl = sender as TreeView;
            var data = ctrl.Tag as ParamData;
            CallExecScript(data);
        }
        private static void QueryCreator_Click(object sender, RoutedEventArgs e)
        {
            var ctrl = sender as CheckBox;
            var data = ctrl.Tag as ParamData;
            CallExecScript(data);
        }

        private static void CallExecScript(ParamData data)
        {
            ExecScriptDelegate action;
            // Same double-checked cache as CallCalcExpr, keyed by the script text.
            if (!_scriptDelegates.TryGetValue(data.ChangedScript, out action))
            {
                lock (_scriptDelegates)
                {
                    if (!_scriptDelegates.TryGetValue(data.ChangedScript, out action))
                    {
                        action = _scriptScope.CreateCallScript<ExecScriptDelegate>(data.ChangedScript);
                        _scriptDelegates[data.ChangedScript] = action;
                    }
                }
            }

            // The script receives the changed parameter and the full list, so it can set other
            // parameters' QueryValue. These scripts do not clear QueryValue first.
            action(data, data.Parent);
        }

        private static void CallExecScript(ButtonData data)
        {
            // A button without a script does nothing here, and the action still runs.
            if (string.IsNullOrWhiteSpace(data.ChangedScript))
                return;

            ExecScriptDelegate action;

            //先遍历参数，重置其查询产生的值(避免重复执行脚本报错)
            foreach (var item in data.Params)
            {
                // Cleared so values left from a previous click cannot carry into this one;
                // controls are read live again unless the script sets them.
                item.QueryValue = null;
            }

            if (!_scriptDelegates.TryGetValue(data.ChangedScript, out action))
            {
                lock (_scriptDelegates)
                {
                    if (!_scriptDelegates.TryGetValue(data.ChangedScript, out action))
                    {
                        action = _scriptScope.CreateCallScript<ExecScriptDelegate>(data.ChangedScript);
                        _scriptDelegates[data.ChangedScript] = action;
                    }
                }
            }

            // The script receives the button data and the full parameter list.
            action(data, data.Params);
        }

        #endregion

        #region 子选项卡页面
        /// <summary>
        /// 创建多选项卡
        /// </summary>
        /// <param name="gridCol">Grid列位置</param>
        /// <param name="gridRow">Grid行位置</param>
        /// <returns></returns>
        private TelleraTabControl CreateTabControl(int gridCol, int gridRow)
        {
            TelleraTabControl r = new TelleraTabControl();
            r.Padding = new Thickness(1);
            Grid.SetColumn(r, gridCol);
            Grid.SetRow(r, gridRow);

            //添加子方案选项卡
            foreach (DataRow item in _querySubAreas.Rows)
            {
                // Each sub-area becomes a tab whose content grid hosts a nested creator.
                Grid grid = new Grid();
                TelleraTabItem ti = new TelleraTabItem();
                ti.Header = DbValueConvert.ToString(item["TABHEADER"]) ?? "未定标题";
                ti.Content = grid;

                TelleraContext ctx = new TelleraContext();
                // SUB_MENUID and SUB_SUBID choose the child's scheme; a SUB_ID above 0 marks it as
                // a sub-scheme.
                ctx["MENU_ID"] = DbValueConvert.ToInt32(item["SUB_MENUID"]);
                ctx["SUB_ID"] = DbValueConvert.ToInt32(item["SUB_SUBID"]);
                // The child is built at once, so it loads its scheme and may auto-query. Its owner
                // is the tab item, which gets the scheme title only when TABHEADER left the header
                // empty.
                QueryCreator cre = new QueryCreator(ti, grid, ctx);
                // SUB_PARAM stays a template; SetControlData fills it each time the parent's
                // selected row changes.
                cre.SubParam = DbValueConvert.ToString(item["SUB_PARAM"]) ?? string.Empty;
                // SetControlData finds the child creator through the tab's Tag.
                ti.Tag = cre;

                r.Items.Add(ti);
            }
            return r;
        }

        #endregion 子选项卡页面

        #region 参数数据定义

        /// <summary>
        /// 参数控件集合
        /// </summary>
        public class ParamDatas : List<ParamData>
        {
            /// <summary>
            /// 按控件编号获取参数(不区分大小写)
            /// </summary>
            public ParamData this[string ctrlId]
            {
                // Adds a lookup by CtrlId beside the inherited integer indexer: a linear,
                // case-insensitive search where the first match wins and no match gives null.
                get
                {
                    foreach (ParamData item in this)
                    {
                        if (string.Compare(ctrlId, item.CtrlId, true) == 0)
                        {
                            return item;
                        }
                    }
                    return null;
                }
            }
        }

        /// <summary>
        /// 参数控件信息
        /// </summary>
        public class ParamData
        {
            /// <summary>
            /// Each parameter refers back to the shared list so change scripts receive every
            /// parameter.
            /// </summary>
            public ParamData(ParamDatas parent)
            {
                Parent = parent;
            }

            internal ParamDatas Parent { get; set; }

            public string CtrlId { get; internal set; }

            /// <summary>
            /// Same control type codes as CTRLTYPE in the parameter table.
            /// </summary>
            public int CtrlType { get; internal set; }

            public string ChangedScript { get; internal set; }

            /// <summary>
            /// -1 (the value when null) is excluded from WHERE building and binding. 0 adds a WHERE
            /// condition on ParamName and also fills ":CtrlId". 1 fills ":ParamName" and is
            /// included in report and service dictionaries. 2 does the same but as an output
            /// parameter whose returned value is written back.
            /// </summary>
            public int InputType { get; set; }

            /// <summary>
            /// Blank means equality; "like" and "left" change how values are wrapped with '%'.
            /// </summary>
            public string WhereOper { get; set; }

            /// <summary>
            /// For InputType 0 it is the column expression in the WHERE clause; for other types it
            /// is the placeholder name and dictionary key.
            /// </summary>
            public string ParamName { get; set; }

            /// <summary>
            /// 2 is decimal, 3 date and 4 integer; any other value is text.
            /// </summary>
            public int DataType { get; set; }

            public bool IsRequire { get; set; }

            public string RequirePrompt { get; set; }

            public FrameworkElement Control { get; internal set; }

            /// <summary>
            /// Text for types 1, 2 and 9; a nullable date; SelectedIndex or SelectedValues for
            /// combos; the selected node for trees; a nullable bool for check boxes.
            /// </summary>
            public object InitValue { get; internal set; }

            /// <summary>
            /// The value read after the last successful query; null until then.
            /// </summary>
            public object ResultValue { get; internal set; }

            /// <summary>
            /// Set by scripts to override the control's value; the query does not clear it, but a
            /// button script run does.
            /// </summary>
            public object QueryValue { get; set; }

            public string PinyinCodeSql { get; internal set; }

            /// <summary>
            /// Used only by the multi-value dialog; tree parameters read TREESQL from their row
            /// directly.
            /// </summary>
            public string TreeSql { get; internal set; }

            public string TreeCodeRule { get; internal set; }
        }

        /// <summary>
        /// 按钮信息
        /// </summary>
        private class ButtonData
        {
            /// <summary>
            /// Shares the creator's parameter list so button scripts can reach every parameter.
            /// </summary>
            public ButtonData(ParamDatas paramDatas)
            {
                Params = paramDatas;
            }

            internal ParamDatas Params { get; set; }

            /// <summary>
            /// 2 print, 3 export, 4 window, 5 service, 6 close, 7 select all, 8 reset; 0, 1 and any
            /// other value query.
            /// </summary>
            public int ButtonType { get; set; }

            /// <summary>
            /// The report, export register, window path or "Class;Method" string, depending on
            /// ButtonType.
            /// </summary>
            public string ButtonScript { get; set; }

            /// <summary>
            /// When set, the user must confirm before the click does anything.
            /// </summary>
            public string ButtonQuestion { get; set; }

            /// <summary>
            /// Runs on every click before the action, and on Enter for ButtonType 1.
            /// </summary>
            public string ChangedScript { get; internal set; }
        }

        #endregion

    }
}
