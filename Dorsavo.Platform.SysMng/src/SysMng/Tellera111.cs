/*
 * Shows the configuration parameters of each system the user may see, and lets the user edit them
 * one at a time. PageLoaded fills tvSystem with one node per system. Selecting a node loads that
 * system's SYS_CONFIG rows into _configTable, which backs dgConfig, is filtered by the find box
 * and is passed to the edit dialog. Each loaded row gets a _TAG value holding the display text of
 * its value, and the edit button recomputes it after a submitted edit. For non-admin users the
 * enterprise code limits both the system list and the config rows, and the page's function right
 * string decides whether editing is allowed.
 */
namespace Dorsavo.Platform.SysMng
{
    using Dorsavo.AppService;
    using Dorsavo.Business;
    using Dorsavo.Common;
    using Dorsavo.Controls;
    using Dorsavo.DataEntity;
    using Dorsavo.DataSource;
    using Dorsavo.Platform.SysMng.Services;
    using Dorsavo.Query;
    using Dorsavo.Utils;
    using Dorsavo.Windows;
    using System;
    using System.CodeDom.Compiler;
    using System.Collections.Generic;
    using System.Data;
    using System.Diagnostics;
    using System.Runtime.CompilerServices;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Ink;
    using System.Windows.Input;
    using System.Windows.Markup;
    using System.Windows.Media.Animation;
    using Xceed.Wpf.Toolkit;

    public partial class Tellera111 : Dorsavo.Windows.PageBase
    {
        /// <summary>
        /// Config rows of the currently selected system. It stays null until the first system
        /// loads, and while it is null the find button does nothing.
        /// </summary>
        private DataTable _configTable;
        /// <summary>
        /// Tree node whose config is currently loaded, so a selection event for that same node does
        /// not reload it.
        /// </summary>
        private TelleraTreeViewItem _lastSysItem;
        /// <summary>
        /// Right string for this page. It is fetched on the first edit by a non-admin and reused
        /// afterwards, and its first character must be '1' to allow editing.
        /// </summary>
        private string _rightStr;

        public Tellera111()
        {
            this.InitializeComponent();
            this.SelfInit();
        }

        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            // Nothing happens when no grid row is selected. Admins skip the right check entirely.
            DataRowView selectedItem = this.dgConfig.SelectedItem as DataRowView;
            if (selectedItem != null)
            {
                if (!LoginUserInfo.Current.IsAdmin)
                {
                    if (this._rightStr == null)
                    {
                        List<string> funcRight = GlobalService.GetFuncRight(base.PageMenuID);
                        this._rightStr = funcRight[0];
                    }
                    // An empty right string, or one whose first character is not '1', blocks
                    // editing; for example "10" allows it and "01" does not.
                    if ((this._rightStr.Length == 0) || (this._rightStr[0] != '1'))
                    {
                        base.ShowWarning("没有参数修改的权限！", "", MessageBoxButton.OK);
                        return;
                    }
                }
                // Rows with MANAGE_FLAG above 1 are refused. A missing flag counts as 0, so that
                // row stays editable.
                if (DbValueConvert.ToInt32(selectedItem["MANAGE_FLAG"], 0) > 1)
                {
                    base.ShowWarning("当前参数值不可修改！", "", MessageBoxButton.OK);
                }
                else if (Tellera111_Edit.ShowForm(selectedItem.ToDynamicEntity<DynamicData>(), this._configTable))
                {
                    // Only a submitted dialog refreshes the row's display text, so a cancelled
                    // edit leaves _TAG as it was.
                    this.SetConfigValueTag(selectedItem.Row);
                }
            }
        }

        private void btnFind_Click(object sender, EventArgs e)
        {
            // The search is ignored when there is no table or the table is empty. An empty search
            // text clears the filter and shows every row.
            if ((this._configTable != null) && (this._configTable.Rows.Count != 0))
            {
                string findText = this.edtFindName.Text.Trim();
                if (findText == string.Empty)
                {
                    this._configTable.DefaultView.RowFilter = "";
                    this.dgConfig.ItemsSource = this._configTable.DefaultView;
                }
                else
                {
                    base.Cursor = Cursors.Wait;
                    try
                    {
                        // Text that is not a number leaves result at 0, so the filter still
                        // compares CONFIG_ID with 0. For example, "timeout" gives "CONFIG_ID = 0
                        // OR CONFIG_NAME LIKE '%timeout%'", while "105" matches ID 105 or any name
                        // containing 105.
                        long result = 0L;
                        long.TryParse(findText, out result);
                        string filter = $"CONFIG_ID = {result} OR CONFIG_NAME LIKE '%{EscapeLikeValue(findText)}%'";
                        this._configTable.DefaultView.RowFilter = filter;
                        this.dgConfig.ItemsSource = this._configTable.DefaultView;
                    }
                    finally
                    {
                        base.Cursor = Cursors.Arrow;
                    }
                }
            }
        }

        /// <summary>
        /// Makes text usable inside a quoted DataView LIKE pattern. '*', '%' and brackets are
        /// wrapped in brackets so they match literally, and single quotes are doubled so the string
        /// literal does not end early; for example "50%" becomes "50[%]" and "a'b" becomes "a''b".
        /// </summary>
        private static string EscapeLikeValue(string value)
        {
            StringBuilder builder = new StringBuilder(value.Length);
            foreach (char c in value)
            {
                if ((c == '*') || (c == '%') || (c == '[') || (c == ']'))
                {
                    builder.Append('[').Append(c).Append(']');
                }
                else if (c == '\'')
                {
                    builder.Append("''");
                }
                else
                {
                    builder.Append(c);
                }
            }
            return builder.ToString();
        }

        private void edtFindName_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Marks Enter as handled so routing stops there, then runs the same search as the
                // find button.
                e.Handled = true;
                this.btnFind_Click(sender, e);
            }
        }

        protected override void PageLoaded(RoutedEventArgs e)
        {
            // Admins use an empty enterprise code and see the global column. Everyone else is
            // limited to their own enterprise code.
            string entCode = LoginUserInfo.Current.IsAdmin ? "" : LoginUserInfo.Current.EntCode;
            this.dgtcIsGlobal.Visibility = LoginUserInfo.Current.IsAdmin ? Visibility.Visible : Visibility.Collapsed;
            // The inner query gives the SYS_IDs that have config rows for the enterprise code, and
            // the outer query selects those systems. DataQueryByRight then applies the user's
            // rights on SYS_ID.
            WhereNode condition = OQL.Select(true, new QueryProperty[] { OQL.Property("SYS_ID") }).From("SYS_CONFIG").Where((OQL.Property("ENT_CODE") == entCode));
            WhereNode sysQuery = OQL.Select(new QueryProperty[] { OQL.AllProperty("SYS_SYSTEM") }).From("SYS_SYSTEM").Where(OQL.Property("SYS_ID").In(condition));
            try
            {
                DataTable table = QueryService.DataQueryByRight(1, LoginUserInfo.Current.UserId, 1, "SYS_ID", sysQuery, "SYS_ID");
                TelleraTreeViewItem item = null;
                foreach (DataRow row in table.Rows)
                {
                    TelleraTreeViewItem sysItem = new TelleraTreeViewItem(string.Format("{0}({1})", row["SYS_NAME"], row["SYS_ID"])) {
                        TreeId = DbValueConvert.ToString(row["SYS_ID"], ""),
                        TelleraTag = row
                    };
                    this.tvSystem.Items.Add(sysItem);
                    // The first system is remembered so it can be selected once the tree is built.
                    if (item == null)
                    {
                        item = sysItem;
                    }
                }
                // The handler is attached before the first system is selected, so that selection
                // loads its config table right away.
                this.tvSystem.SelectedItemChanged += new RoutedPropertyChangedEventHandler<object>(this.TvDictTypes_SelectedItemChanged);
                if (item != null)
                {
                    this.tvSystem.SetSelectedItem(item.TreeId);
                }
                // With more than one system the tree column is widened to 200 so the list can be
                // browsed. With a single system the column keeps its declared width.
                if (this.tvSystem.Items.Count > 1)
                {
                    this.LayoutRoot.ColumnDefinitions[0].Width = new GridLength(200.0);
                }
            }
            catch (Exception exception)
            {
                // A failed query shows its message, and any nodes added before the failure stay in
                // the tree.
                WpfCtrlUtils.ShowWarning(null, exception.Message, "", MessageBoxButton.OK);
            }
        }

        private void SelfInit()
        {
            this.tvSystem.Items.Clear();
        }

        /// <summary>
        /// Computes a row's display text into _TAG. For MANAGE_TYPE 1 the value is looked up in
        /// VALUE_RANGE and replaced by the entry at the same position in VALUE_DESC. In every other
        /// case, including no match or an empty range, _TAG shows the raw CONFIG_VALUE.
        /// </summary>
        private void SetConfigValueTag(DataRow row)
        {
            int manageType = DbValueConvert.ToInt32(row["MANAGE_TYPE"], 0);
            string configValue = DbValueConvert.ToString(row["CONFIG_VALUE"], "");
            if (manageType == 1)
            {
                string valueRange = DbValueConvert.ToString(row["VALUE_RANGE"], "");
                if (!string.IsNullOrWhiteSpace(valueRange))
                {
                    // Both lists split on ';' or ',' and drop empty entries, so positions count
                    // only non-empty items. Example: with VALUE_RANGE "0;1;2" and VALUE_DESC
                    // "Off;On", CONFIG_VALUE "1" gives _TAG "On" and "2" gives "2".
                    string[] values = valueRange.Split(new char[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries);
                    string[] descs = DbValueConvert.ToString(row["VALUE_DESC"], "").Split(new char[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries);
                    for (int i = 0; i < values.Length; i++)
                    {
                        if (values[i] == configValue)
                        {
                            // A missing description falls back to the value itself.
                            row["_TAG"] = i < descs.Length ? descs[i] : values[i];
                            return;
                        }
                    }
                }
            }
            row["_TAG"] = configValue;
        }

        private void TvDictTypes_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            TelleraTreeViewItem selectedItem = this.tvSystem.SelectedItem;
            // Skips the event when nothing is selected, when the node's TreeId is "0", and when
            // the node is already loaded.
            if (((selectedItem != null) && (selectedItem.TreeId != "0")) && (selectedItem != this._lastSysItem))
            {
                DataRow telleraTag = selectedItem.TelleraTag as DataRow;
                try
                {
                    int sysId = DbValueConvert.ToInt32(telleraTag["SYS_ID"], 0);
                    string entCode = LoginUserInfo.Current.IsAdmin ? "" : LoginUserInfo.Current.EntCode;
                    this._configTable = SysMngMiscService.Tellera111_TvDictTypes_SelectedItemChanged(sysId, entCode);
                    // The table is named SYS_CONFIG and keyed on CONFIG_ID plus ENT_CODE before
                    // any row is touched or shown.
                    this._configTable.TableName = "SYS_CONFIG";
                    this._configTable.SetPrimaryKey(new string[] { "CONFIG_ID", "ENT_CODE" });
                    foreach (DataRow row in this._configTable.Rows)
                    {
                        this.SetConfigValueTag(row);
                    }
                    // Accepting changes after filling _TAG leaves every row unmodified, so only
                    // later edits show as changes.
                    this._configTable.AcceptChanges();
                    this.dgConfig.ItemsSource = this._configTable.DefaultView;
                    // Set only after a successful load, so a failed load is never treated as the
                    // current one.
                    this._lastSysItem = selectedItem;
                }
                catch (Exception exception)
                {
                    base.ShowWarning(exception.Message, "", MessageBoxButton.OK);
                }
            }
        }
    }
}
