/*
 * Lists enterprise records from SYS_ENTERPRISEINFO in a paged grid and lets admins narrow them by
 * enterprise type or by city from the left tabs, plus a license-type combo. Every selection change
 * calls pcEnterprise.ExecuteQuery, which raises OnGetQuerySql to build the query and then
 * OnExecuteQueryed to bind the result into _currentTable. The find, edit and change-city actions
 * all work on that table. Tellera105_City receives a comma-joined list of enterprise codes, shows
 * those rows and sets all of them to one chosen CITY_ID. Tellera105_Edit hosts a
 * Tellera105_Control and forwards the load and submit calls to it.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Dorsavo.AppService;
using Dorsavo.Common;
using Dorsavo.Controls;
using Dorsavo.Converter;
using Dorsavo.DataEntity;
using Dorsavo.DataSource;
using Dorsavo.Query;
using Dorsavo.Utils;
using Dorsavo.Windows;

namespace Dorsavo.Platform.SysMng
{
    public partial class Tellera105 : PageBase
    {
        /// <summary>
        /// Read from the "_agent_admin" context entry and otherwise false. It counts like IsAdmin
        /// for showing the left panel, the city list and the city tree, but not when building the
        /// query.
        /// </summary>
        private bool _isAgentAdmin;
        /// <summary>
        /// Loaded once in PageLoaded and shared by the grid's city converter and the lazily built
        /// city tree.
        /// </summary>
        private TelleraDataTable _cityTable;
        /// <summary>
        /// The last query result bound to the grid. It is null before the first query and after an
        /// empty city tree clears it, and btnFind_Click and btnChangeCity_Click check for that.
        /// </summary>
        private TelleraDataTable _currentTable;

        public Tellera105()
        {
            InitializeComponent();
        }

        protected override void PageLoaded(RoutedEventArgs e)
        {
            // The key may be absent, in which case the flag keeps its default of false.
            if (TelleraContext.List.ContainsKey("_agent_admin"))
            {
                this._isAgentAdmin = DbValueConvert.ToBoolean(TelleraContext["_agent_admin"], false);
            }

            bool isAdmin = LoginUserInfo.Current.IsAdmin || this._isAgentAdmin;
            if (!isAdmin)
            {
                // Collapses the first grid column to zero width, hiding the left tabs from
                // non-admins.
                this.grdMain.ColumnDefinitions[0].Width = new GridLength(0);
            }

            // Admins pass an empty user id; everyone else passes their own user id.
            string adminUserId = isAdmin ? "" : LoginUserInfo.Current.UserId;
            this._cityTable = GlobalService.GetCityTable("DORSAVO", adminUserId);
            // 初始化转换器
            IdToNameConverter idToNameConverter = this.dgEnterprise.Resources["CityConverter"] as IdToNameConverter;
            // Lets the grid show city names in place of CITY_ID values, using the same city table
            // as the tree.
            idToNameConverter.DataTable = this._cityTable;
            idToNameConverter.IdField = "CITY_ID";
            idToNameConverter.NameField = "CITY_NAME";

            // 类别
            this.cmbLicType.Items.Add(new TextValueItem("<所有使用单位>", "-1"));
            // "-1" means any license type: OnGetQuerySql adds a LIC_TYPE condition only when the
            // value is 0 or more.
            this.cmbLicType.Items.Add(new TextValueItem("试用单位", "0"));
            this.cmbLicType.Items.Add(new TextValueItem("正式单位", "10"));
            this.cmbLicType.SelectedValuePath = "Value";
            this.cmbLicType.DisplayMemberPath = "Text";
            this.cmbLicType.SelectedIndex = 0;
            // Attached after SelectedIndex is set, so the initial selection does not start a
            // query.
            this.cmbLicType.SelectionChanged += new SelectionChangedEventHandler(this.CmbLicType_SelectionChanged);

            this.tabLeft.SelectedIndex = 0;
            // 单位类型
            TelleraDataTable entTable = DictIdToNameConverter.GetDictTable(7);
            DbUtils.AddDictToItems(this.lbTypeList.Items, entTable, "DICT_NAME", "DICT_ID");
            // Value "0" matches enterprises whose ENT_TYPE is null, because the query compares
            // IsNull(ENT_TYPE, 0).
            this.lbTypeList.Items.Add(new TextValueItem("<无>", "0"));
            this.lbTypeList.SelectedIndex = 0;

            // These handlers are attached only after the initial selections are made, so setup
            // fires no queries; the explicit call at the end runs the first one.
            this.tabLeft.SelectionChanged += new SelectionChangedEventHandler(this.tabLeft_SelectionChanged);
            this.lbTypeList.SelectionChanged += new SelectionChangedEventHandler(this.lbTypeList_SelectionChanged);
            this.tvCityTree.SelectedItemChanged += new RoutedPropertyChangedEventHandler<object>(this.tvCityTree_SelectedItemChanged);

            // The pager asks for its query through OnGetQuerySql and hands back each result
            // through OnExecuteQueryed.
            this.pcEnterprise.OnGetQuerySql += new Action<GetQuerySqlEventArgs>(this.PcEnterprise_OnGetQuerySql);
            this.pcEnterprise.OnExecuteQueryed += new Action<DataTable>(this.PcEnterprise_OnExecuteQueryed);

            // Tab 0 is selected, so this reaches lbTypeList_SelectionChanged and runs the first
            // query.
            this.tabLeft_SelectionChanged(null, null);
        }

        private void PcEnterprise_OnGetQuerySql(GetQuerySqlEventArgs args)
        {
            // Leaves QueryNode unset when nothing usable is selected: no type on tab 0, or no node
            // or the node with TreeId "0" on tab 1.
            if ((this.tabLeft.SelectedIndex == 0 && this.lbTypeList.SelectedIndex == -1) ||
                (this.tabLeft.SelectedIndex == 1 && (this.tvCityTree.SelectedItem == null || this.tvCityTree.SelectedItem.TreeId == "0")))
            {
                return;
            }

            int tabIndex = this.tabLeft.SelectedIndex;
            // A value that cannot be converted becomes 0, the trial license type.
            int licType = DbValueConvert.ToInt32(this.cmbLicType.SelectedValue, 0);
            int selectedItemId = 0;
            if (this.tabLeft.SelectedIndex == 0)
            {
                selectedItemId = int.Parse((this.lbTypeList.SelectedItem as TextValueItem).Value);
            }
            else
            {
                selectedItemId = int.Parse(this.tvCityTree.SelectedItem.TreeId);
            }

            // Only IsAdmin picks the tab-based filters; agent admins fall to the ENT_CODE branch.
            // For example, on tab 1 with city 12 and license "10", the query is CITY_ID (null read
            // as 0) = 12 AND LIC_TYPE = 10.
            if (LoginUserInfo.Current.IsAdmin)
            {
                if (tabIndex == 0)
                {
                    if (licType >= 0)
                    {
                        args.QueryNode = OQL.Select(OQL.AllProperty("SYS_ENTERPRISEINFO"))
                            .From("SYS_ENTERPRISEINFO")
                            .Where(
                                Formulas.IsNull(OQL.Property("ENT_TYPE"), 0) == OQL.Constant(selectedItemId)
                                & OQL.Property("LIC_TYPE") == OQL.Constant(licType)
                            );
                    }
                    else
                    {
                        args.QueryNode = OQL.Select(OQL.AllProperty("SYS_ENTERPRISEINFO"))
                            .From("SYS_ENTERPRISEINFO")
                            .Where(
                                Formulas.IsNull(OQL.Property("ENT_TYPE"), 0) == OQL.Constant(selectedItemId)
                            );
                    }
                }
                else
                {
                    if (licType >= 0)
                    {
                        args.QueryNode = OQL.Select(OQL.AllProperty("SYS_ENTERPRISEINFO"))
                            .From("SYS_ENTERPRISEINFO")
                            .Where(
                                Formulas.IsNull(OQL.Property("CITY_ID"), 0) == OQL.Constant(selectedItemId)
                                & OQL.Property("LIC_TYPE") == OQL.Constant(licType)
                            );
                    }
                    else
                    {
                        args.QueryNode = OQL.Select(OQL.AllProperty("SYS_ENTERPRISEINFO"))
                            .From("SYS_ENTERPRISEINFO")
                            .Where(
                                Formulas.IsNull(OQL.Property("CITY_ID"), 0) == OQL.Constant(selectedItemId)
                            );
                    }
                }
            }
            else
            {
                args.QueryNode = OQL.Select(OQL.AllProperty("SYS_ENTERPRISEINFO"))
                    .From("SYS_ENTERPRISEINFO")
                    .Where(OQL.Property("ENT_CODE") == OQL.Constant(LoginUserInfo.Current.EntCode));
            }
            // ENT_CODE is the pager's key and CREATETIME its sort column for every branch.
            args.PrimaryKey = "ENT_CODE";
            args.OrderStr = "CREATETIME";
        }

        private void PcEnterprise_OnExecuteQueryed(DataTable table)
        {
            // Adds a client-side checkbox column used to mark rows for a city change.
            // btnChangeCity_Click reads it with a false default.
            table.Columns.Add("ISSELECT", typeof(bool)).DefaultValue = false;
            // Assumes the pager hands back an TelleraDataTable; any other DataTable makes
            // _currentTable null and the next line throws.
            this._currentTable = table as TelleraDataTable;
            // Names the table and its ENT_CODE key, and lists the grid-only ISSELECT column in
            // IgnoreColumns.
            this._currentTable.TableName = "SYS_ENTERPRISEINFO";
            this._currentTable.SetPrimaryKey("ENT_CODE");
            this._currentTable.IgnoreColumns = new string[] { "ISSELECT" };

            this.dgEnterprise.ItemsSource = this._currentTable.DefaultView;
            if (this._currentTable.Rows.Count > 0)
            {
                // Preselects the first row so edit and change-city have a target without a click.
                this.dgEnterprise.SelectedIndex = 0;
            }
        }

        private void CmbLicType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.pcEnterprise.ExecuteQuery();
        }

        private void tabLeft_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.tabLeft.SelectedIndex == 1)
            {
                // Tag marks whether the tree has been built, so it is filled from _cityTable only
                // the first time tab 1 is shown.
                if (this.tvCityTree.Tag == null)
                {
                    bool isAdmin = LoginUserInfo.Current.IsAdmin || this._isAgentAdmin;
                    DbUtils.ShowCityTree(this.tvCityTree, this._cityTable, 0, isAdmin);

                    if (this.tvCityTree.Items.Count > 0)
                    {
                        TelleraTreeViewItem firstItem = (this.tvCityTree.Items[0] as TelleraTreeViewItem);
                        firstItem.IsExpanded = true;
                        this.tvCityTree.SetSelectedItem(firstItem);
                    }
                    else
                    {
                        // An empty tree leaves nothing to query, so the grid and table are
                        // cleared; find and change-city then do nothing.
                        this._currentTable = null;
                        this.dgEnterprise.ItemsSource = null;
                    }

                    this.tvCityTree.Tag = 1;
                }
                else
                {
                    // The tree already exists, so the query for its current node is rerun
                    // directly.
                    this.tvCityTree_SelectedItemChanged(this.tvCityTree, null);
                }
            }
            else
            {
                // Switching back to tab 0 reruns the query for the selected type.
                this.lbTypeList_SelectionChanged(this.lbTypeList, null);
            }
        }

        private void lbTypeList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.lbTypeList.SelectedIndex == -1)
            {
                return;
            }
            this.pcEnterprise.ExecuteQuery();
        }

        private void tvCityTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (this.tvCityTree.SelectedItem == null)
            {
                return;
            }
            this.pcEnterprise.ExecuteQuery();
        }

        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            DataRowView row = this.dgEnterprise.SelectedItem as DataRowView;
            if (row == null)
            {
                return;
            }

            Tellera105_Edit win = new Tellera105_Edit(2, row.Row);
            if(win.ShowDialog() == true)
            {
                // Marks the edited row unchanged, so it no longer reports as modified in
                // _currentTable.
                row.Row.AcceptChanges();
            }
        }

        private void btnChangeCity_Click(object sender, RoutedEventArgs e)
        {
            // Codes are built as ",A1,B2" from the checked rows; the leading comma is dropped by
            // Substring(1) when the dialog is opened.
            System.Text.StringBuilder entCodes = new System.Text.StringBuilder();
            if (this._currentTable != null)
            {
                foreach (DataRow row in this._currentTable.Rows)
                {
                    if (DbValueConvert.ToBoolean(row["ISSELECT"], false))
                    {
                        entCodes.Append("," + row["ENT_CODE"].ToString());
                    }
                }
            }

            // With no checked rows, the grid's selected row is used alone; with neither, a warning
            // is shown and nothing opens.
            if (entCodes.Length == 0)
            {
                if (this.dgEnterprise.SelectedDataRow == null)
                {
                    this.ShowWarning("请勾选要修改所属区域的单位！");
                    return;
                }

                entCodes.Append("," + this.dgEnterprise.SelectedDataRow["ENT_CODE"]);
            }

            // The callback requeries only when the dialog closes with DialogResult true, so the
            // new cities show in the grid.
            WindowBase.Show<Tellera105_City>(null, (win) =>
            {
                if (win.DialogResult == true)
                {
                    this.pcEnterprise.ExecuteQuery();
                }
            }, entCodes.ToString().Substring(1));
        }

        private void edtFilterEnt_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.F3)
            {
                // Marks Enter or F3 handled and runs the same filter as the Find button.
                e.Handled = true;
                this.btnFind_Click(sender, e);
            }
        }

        private void btnFind_Click(object sender, RoutedEventArgs e)
        {
            if (this._currentTable == null || this._currentTable.Rows.Count == 0)
            {
                return;
            }

            string filterText = this.edtFilterEnt.Text.Trim();
            if (filterText == string.Empty)
            {
                // Empty text removes any earlier filter and shows all rows of the current page
                // again.
                this._currentTable.DefaultView.RowFilter = "";
                this.dgEnterprise.ItemsSource = this._currentTable.DefaultView;

                return;
            }

            this.Cursor = Cursors.Wait;
            try
            {
                // Matches an exact code or a name containing the text. For input a'b% the filter
                // is ENT_CODE = 'a''b%' OR ENT_NAME LIKE '%a''b[%]%'.
                string filterCondition = string.Format("ENT_CODE = '{0}' OR ENT_NAME LIKE '%{1}%'", filterText.Replace("'", "''"), EscapeLikeValue(filterText));
                this._currentTable.DefaultView.RowFilter = filterCondition;
                this.dgEnterprise.ItemsSource = this._currentTable.DefaultView;
            }
            finally
            {
                this.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Makes text literal inside a DataView LIKE pattern: it wraps the wildcards * and % and
        /// the brackets in [ ], and doubles single quotes. For example, "50%" becomes "50[%]".
        /// </summary>
        private static string EscapeLikeValue(string value)
        {
            System.Text.StringBuilder escaped = new System.Text.StringBuilder(value.Length);
            foreach (char c in value)
            {
                if (c == '*' || c == '%' || c == '[' || c == ']')
                {
                    escaped.Append('[').Append(c).Append(']');
                }
                else if (c == '\'')
                {
                    escaped.Append("''");
                }
                else
                {
                    escaped.Append(c);
                }
            }
            return escaped.ToString();
        }
    }

    public partial class Tellera105_City : DialogWindow
    {
        /// <summary>
        /// Comma-joined enterprise codes with no leading comma, as passed by btnChangeCity_Click.
        /// </summary>
        private string EntCodes;

        public Tellera105_City(string entCodes)
        {
            InitializeComponent();
            this.EntCodes = entCodes;
        }

        protected override void PageLoaded(RoutedEventArgs e)
        {
            string[] entCodeArr = this.EntCodes.Split(new char[] { ',' });
            // Lists the chosen enterprises with their current city names, sorted by CITY_ID and
            // then CREATETIME, both descending.
            TelleraDataTable entTable = QueryService.ExecuteSelect(
                OQL.Select(
                    OQL.AllProperty("a"),
                    OQL.Property("b.CITY_NAME")
                )
                .From("SYS_ENTERPRISEINFO", "a")
                .LeftJoin("SYS_CITYCODE", "b")
                .On(OQL.Property("b.CITY_ID") == OQL.Property("a.CITY_ID"))
                .Where(
                    OQL.Property("a.ENT_CODE").In(entCodeArr)
                )
                .OrderBy(
                    new OrderByItem("a.CITY_ID", QuerySortType.Desc),
                    new OrderByItem("a.CREATETIME", QuerySortType.Desc)
                )
            );
            this.dgEnterprises.ItemsSource = entTable.DefaultView;

            string adminUserId = LoginUserInfo.Current.IsAdmin ? "" : LoginUserInfo.Current.UserId;
            // Fetches the cities for the user's own enterprise code, not the fixed "DORSAVO" the
            // page uses.
            TelleraDataTable cityTable = GlobalService.GetCityTable(LoginUserInfo.Current.EntCode, adminUserId);
            DbUtils.AddCityTreeToItems(this.cmbCity.Items, cityTable, 0L, false);
            // The placeholder at index 0 has value "0", and btnSubmitClick rejects index 0.
            this.cmbCity.Items.Insert(0, new TextValueItem("<请选择区域>", "0"));
            this.cmbCity.SelectedIndex = 0;
        }

        protected override void btnSubmitClick()
        {
            if (this.cmbCity.SelectedIndex == 0)
            {
                this.ShowWarning("请选择要更改的区域！");
                return;
            }
            // Read before the async call, so the background work does not touch the combo.
            long newCityId = long.Parse((this.cmbCity.SelectedItem as TextValueItem).Value);
            string[] entCodeArr = this.EntCodes.Split(new char[] { ',' });
            this.ShowWaitPromptAsync("", (ee) =>
            {
                // One UPDATE sets CITY_ID for every listed code.
                QueryService.ExecuteNonQuery(
                    OQL.Update("SYS_ENTERPRISEINFO", new SetItem(OQL.Property("CITY_ID"), OQL.Constant(newCityId)))
                    .Where(OQL.Property("ENT_CODE").In(entCodeArr))
                );
            }, (ee) =>
            {
                this.ShowInformation("更改所有单位所属区域成功。");
                // Runs after the update finishes; setting DialogResult closes the dialog and
                // triggers the page's requery.
                this.DialogResult = true;
            });
        }

        protected override void btnCnacelClick()
        {
            this.DialogResult = false;
        }
    }

    public partial class Tellera105_Edit : DialogWindow
    {
        /// <summary>
        /// The editor that holds the form fields and the save logic; this window only hosts it.
        /// </summary>
        private Tellera105_Control _control;

        public Tellera105_Edit()
        {
            InitializeComponent();

            // Without an operation or row, the control is built with its own defaults and the
            // title comes from the XAML.
            this._control = new Tellera105_Control();
            this.Content = this._control;
        }

        /// <summary>
        /// operType 1 means add and 2 means edit; any other value keeps the title from the XAML.
        /// The control counts 0 add, 1 modify, 2 view, so it gets operType - 1.
        /// </summary>
        public Tellera105_Edit(int operType, DataRow currentRow)
        {
            InitializeComponent();
            this._control = new Tellera105_Control(operType - 1, currentRow);
            this.Content = this._control;

            switch (operType)
            {
                case 1:
                    this.Title = "单位信息 - [增加]";
                    break;
                case 2:
                    this.Title = "单位信息 - [修改]";
                    break;
            }
        }

        protected override void PageLoaded(RoutedEventArgs e)
        {
            // Passes this window so the control can act on its host while loading.
            this._control.PageLoaded(this);
        }

        protected override void btnSubmitClick()
        {
            // The control runs the save and calls back when it succeeds, so DialogResult becomes
            // true only then.
            this._control.btnSubmitClick(this, () =>
            {
                this.DialogResult = true;
            });
        }

        protected override void btnCnacelClick()
        {
            // A false result tells btnEdit_Click not to call AcceptChanges on the row.
            this.DialogResult = false;
        }
    }
}
