/*
 * Stores a WPF data grid's column layout (order, visibility, width) per layout id and user through
 * a client service, and adds context-menu commands to save it, restore the stored default, choose
 * visible columns and print the grid. GridLayoutHelper writes its columns after the
 * LayoutHelperBase data, and LoadFromDB and SaveToDB move the bytes from SaveToStream and
 * ReadFromStream through service calls keyed by LayoutId and the current user id. The stored
 * layout is applied once the grid first gets a data source, through a short one-shot timer that
 * passes the work back to the grid's dispatcher. Print settings belong to a DataGridPrinter that
 * is created on first use and stored under a hashed id built from the page frame and the grid
 * name. SearchInfo holds a single query condition.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Dorsavo.Common;
using Dorsavo.Controls;
using Dorsavo.DataSource;
using Dorsavo.Serializers;
using Dorsavo.Utils;

namespace Dorsavo.Business
{
    /// <summary>
    /// Links one TelleraDataGrid to a layout id. Dispose detaches it from the grid's
    /// DataSourceChanged event and drops its menu references.
    /// </summary>
    public class GridLayoutHelper : LayoutHelperBase, IDisposable
    {
        /// <summary>
        /// Created on the first read of GridPrinter and reused after that. The Printer_* handlers
        /// write through this field rather than their sender.
        /// </summary>
        private DataGridPrinter _gridPrinter;
        /// <summary>
        /// One-shot timer started by DataGrid_DataSourceChanged. LoadTimerCallback disposes it and
        /// sets it back to null when it fires.
        /// </summary>
        private Timer _loadTimer;
        private ContextMenu _contextMenu;
        /// <summary>
        /// Rebuilt on every CreateContextMenu call. Holds the controls that end up either directly
        /// in _contextMenu or under _gridLayoutMenuItem.
        /// </summary>
        private List<Control> _menuItemList;
        /// <summary>
        /// Set only when this helper appended the named separator to a context menu that the grid
        /// already had.
        /// </summary>
        private Separator _gridLayoutSeparator;
        private MenuItem _gridLayoutMenuItem;

        /// <summary>
        /// Applies the stored layout now if the grid already has items, otherwise waits for its
        /// first DataSourceChanged. The context menu is built with the column-select item always
        /// on.
        /// </summary>
        public GridLayoutHelper(string layoutId, TelleraDataGrid dataGrid, bool hasContextMenu = true, bool hasPrintMenuItem = true)
            : base(layoutId)
        {
            DataGrid = dataGrid;

            if (DataGrid.ItemsSource != null)
            {
                // The grid is passed as sender because the handler casts sender to TelleraDataGrid.
                DataGrid_DataSourceChanged(dataGrid, null);
            }
            else
            {
                // Removing the handler before adding it keeps this instance subscribed at most
                // once.
                DataGrid.DataSourceChanged -= DataGrid_DataSourceChanged;
                DataGrid.DataSourceChanged += DataGrid_DataSourceChanged;
            }

            // Starts empty. Whatever is added later is passed to the column selector dialog.
            SelectIgnoreColumns = new List<DataGridColumn>();

            if (hasContextMenu)
            {
                CreateContextMenu(true, hasPrintMenuItem);
            }
        }

        public TelleraDataGrid DataGrid { get; private set; }

        public List<DataGridColumn> SelectIgnoreColumns { get; private set; }

        public DataGridPrinter GridPrinter
        {
            get
            {
                // Defaults are applied before the handlers are attached and before the stored
                // settings are read, so the stored configuration is read on top of those defaults.
                if (_gridPrinter == null)
                {
                    _gridPrinter = new DataGridPrinter(DataGrid);
                    Printer_ResetSetting(_gridPrinter);
                    _gridPrinter.ResetSetting += Printer_ResetSetting;
                    _gridPrinter.SaveDefault += Printer_SaveDefault;
                    _gridPrinter.ApplySetting += Printer_ApplySetting;

                    _gridPrinter.ReadFromDatabase(GetPrintConfigId(), false);
                }
                return _gridPrinter;
            }
        }

        /// <summary>
        /// Base data is written first and the columns after it, in the order ReadFromStream
        /// expects. Each column writes its header text, DisplayIndex, a visible flag, the width
        /// unit type as an int and the width value. For example, a visible pixel column headed
        /// Amount at index 2 and 120 wide writes Amount, 2, true, (int)Pixel, 120.
        /// </summary>
        public override void SaveToStream(Stream stream)
        {
            base.SaveToStream(stream);

            WriteValue(stream, DataGrid.Columns.Count);
            foreach (DataGridColumn column in DataGrid.Columns)
            {
                WriteString(stream, DbValueConvert.ToString(column.Header, ""));
                WriteInt(stream, column.DisplayIndex);
                // Hidden and Collapsed both store false, so either one comes back as Collapsed.
                WriteBool(stream, column.Visibility == Visibility.Visible);
                WriteInt(stream, (int)column.Width.UnitType);
                WriteDouble(stream, column.Width.Value);
            }
        }

        public override void ReadFromStream(Stream stream)
        {
            base.ReadFromStream(stream);

            int columnCount = ReadValue(stream, DataGrid.Columns.Count);
            for (int i = 0; i < columnCount; i++)
            {
                // All five values are read even when no column matches, which keeps the stream
                // positioned at the next column record.
                string header = ReadString(stream);
                int displayIndex = ReadInt(stream);
                bool visibility = ReadBool(stream);
                DataGridLengthUnitType widthUnitType = (DataGridLengthUnitType)ReadInt(stream);
                double widthValue = ReadDouble(stream);

                // Columns are matched by header text rather than position, so a reordered column
                // set still restores. When headers repeat, the first matching column is used, and
                // records with no match are skipped.
                DataGridColumn findColumn = null;
                foreach (DataGridColumn column in DataGrid.Columns)
                {
                    if (DbValueConvert.ToString(column.Header, "") == header)
                    {
                        findColumn = column;
                        break;
                    }
                }

                if (findColumn != null)
                {
                    try
                    {
                        // A negative stored index is not applied. Any exception from setting the
                        // index, visibility or width is swallowed, so one bad record does not stop
                        // the rest.
                        if (displayIndex >= 0) { findColumn.DisplayIndex = displayIndex; }
                        if (visibility) { findColumn.Visibility = Visibility.Visible; }
                        else { findColumn.Visibility = Visibility.Collapsed; }
                        findColumn.Width = new DataGridLength(widthValue, widthUnitType);
                    }
                    catch { /*ignore error*/ }
                }
            }
        }

        /// <summary>
        /// Detaches itself before anything else, so it acts on at most one DataSourceChanged per
        /// subscription. If that change leaves ItemsSource null, nothing is loaded. The sender cast
        /// is why the constructor passes the grid.
        /// </summary>
        private void DataGrid_DataSourceChanged(object sender, EventArgs e)
        {
            TelleraDataGrid grid = (TelleraDataGrid)sender;
            grid.DataSourceChanged -= DataGrid_DataSourceChanged;

            // Otherwise a System.Threading.Timer fires once after 200 ms, because a zero period
            // means it does not repeat, and the layout load happens in its callback rather than
            // inside this event.
            if (grid.ItemsSource == null) { return; }

            //更新设置
            _loadTimer = new Timer(LoadTimerCallback, this, TimeSpan.FromMilliseconds(200), TimeSpan.FromMilliseconds(0));
        }

        /// <summary>
        /// Runs on a thread-pool thread, so the load of the user's own (non-default) layout is sent
        /// to the grid's dispatcher with a blocking Invoke. Any exception from disposing the timer
        /// or from loading is swallowed.
        /// </summary>
        private static void LoadTimerCallback(object state)
        {
            GridLayoutHelper helper = (GridLayoutHelper)state;
            try
            {
                helper._loadTimer.Dispose();
                helper._loadTimer = null;
                helper.DataGrid.Dispatcher.Invoke(new Action(delegate()
                {
                    helper.LoadFromDB(false);
                }));
            }
            catch { /*ignore error*/ }
        }

        /// <summary>
        /// Builds new menu items on each call. If the grid has no context menu, or already uses
        /// this helper's menu, the items go straight into it. Otherwise they are placed under a
        /// named submenu that is appended, after a named separator, to the grid's existing menu, so
        /// that menu's own items are kept.
        /// </summary>
        public void CreateContextMenu(bool hasColumnSelectItem, bool hasPrintMenuItem)
        {
            if (_contextMenu == null)
            {
                _contextMenu = new ContextMenu();
            }
            _contextMenu.Items.Clear();

            if (_menuItemList == null)
            {
                _menuItemList = new List<Control>();
            }
            _menuItemList.Clear();

            MenuItem item;
            item = new MenuItem() { Header = "保存当前布局" };
            item.Click += ItemSaveLayout_Click;
            _menuItemList.Add(item);

            item = new MenuItem() { Header = "恢复缺省布局" };
            item.Click += ItemLoadDefault_Click;
            _menuItemList.Add(item);

            if (hasColumnSelectItem)
            {
                item = new MenuItem() { Header = "显示/隐藏列..." };
                item.Click += ItemShowHideColumn_Click;
                _menuItemList.Add(item);
            }

            if (hasPrintMenuItem)
            {
                _menuItemList.Add(new Separator());

                item = new MenuItem() { Header = "打印表格" };
                item.Click += ItemPrintGrid_Click;
                _menuItemList.Add(item);
            }

            if (DataGrid.ContextMenu == null || DataGrid.ContextMenu == _contextMenu)
            {
                foreach (Control menuItem in _menuItemList) { _contextMenu.Items.Add(menuItem); }
                DataGrid.ContextMenu = _contextMenu;
            }
            else
            {
                ContextMenu cm = DataGrid.ContextMenu;
                // Looking up by Name means repeated calls reuse the separator and the submenu
                // instead of appending duplicates.
                if (GetContainName(cm.Items, "DataGrid_LayoutSeparator") == null)
                {
                    _gridLayoutSeparator = new Separator();
                    _gridLayoutSeparator.Name = "DataGrid_LayoutSeparator";
                    cm.Items.Add(_gridLayoutSeparator);
                }

                Control gmd = GetContainName(cm.Items, "DataGrid_LayoutMenuItem");
                if (gmd == null)
                {
                    _gridLayoutMenuItem = new MenuItem() { Header = "表格布局" };
                    _gridLayoutMenuItem.Name = "DataGrid_LayoutMenuItem";
                    cm.Items.Add(_gridLayoutMenuItem);
                }
                else { _gridLayoutMenuItem = (MenuItem)gmd; }

                // The submenu is emptied first so that items from an earlier call are replaced,
                // not added to.
                _gridLayoutMenuItem.Items.Clear();
                foreach (Control menuItem in _menuItemList) { _gridLayoutMenuItem.Items.Add(menuItem); }
            }
        }

        /// <summary>
        /// Returns the first item whose Name matches, or null. Each item is cast to Control, so the
        /// collection is expected to hold only controls.
        /// </summary>
        private Control GetContainName(ItemCollection items, string name)
        {
            foreach (Control item in items)
            {
                if (item.Name == name) { return item; }
            }
            return null;
        }

        /// <summary>
        /// Saves the current layout as the user's own (non-default) layout and shows the page's
        /// wait prompt when the grid sits inside a page frame. Errors become a warning, and the
        /// finally block closes the prompt even on failure.
        /// </summary>
        private void ItemSaveLayout_Click(object sender, RoutedEventArgs e)
        {
            IPageBaseIntf frame = WpfCtrlUtils.GetParentPageFrame(DataGrid);

            try
            {
                if (frame != null)
                {
                    frame.ShowWaitPrompt("正在保存当前布局...");
                }

                SaveToDB(false);
            }
            catch (Exception ex)
            {
                WpfCtrlUtils.ShowWarning(null, ex.Message, "", MessageBoxButton.OK);
            }
            finally
            {
                if (frame != null)
                {
                    frame.CloseWaitPrompt();
                }
            }
        }

        /// <summary>
        /// Follows the same pattern as saving but loads the stored default layout. If no default
        /// exists, LoadFromDB stores the current layout as the default.
        /// </summary>
        private void ItemLoadDefault_Click(object sender, EventArgs e)
        {
            IPageBaseIntf frame = WpfCtrlUtils.GetParentPageFrame(DataGrid);
            try
            {
                if (frame != null)
                {
                    frame.ShowWaitPrompt("正在恢复缺省布局...");
                }

                LoadFromDB(true);
            }
            catch (Exception ex)
            {
                WpfCtrlUtils.ShowWarning(null, ex.Message, "", MessageBoxButton.OK);
            }
            finally
            {
                if (frame != null)
                {
                    frame.CloseWaitPrompt();
                }
            }
        }

        private void ItemShowHideColumn_Click(object sender, EventArgs e)
        {
            ShowColumnSelecter();
        }

        /// <summary>
        /// The parent frame is used as the dialog owner only when it is a Window; otherwise null is
        /// passed. A true result from the dialog leads to saving the user's layout, and any save
        /// error is ignored.
        /// </summary>
        public void ShowColumnSelecter()
        {
            Window parentWindow = WpfCtrlUtils.GetParentPageFrame(DataGrid) as Window;
            if (WindowGridColumnSelecter.Show(parentWindow, DataGrid, SelectIgnoreColumns))
            {
                try
                {
                    SaveToDB(false);
                }
                catch { /*ignore error*/ }
            }
        }

        /// <summary>
        /// Printing works only for DataView sources; any other source gets a warning. The first
        /// print creates GridPrinter and reads its stored settings.
        /// </summary>
        private void ItemPrintGrid_Click(object sender, EventArgs e)
        {
            if (!(DataGrid.ItemsSource is DataView))
            {
                WpfCtrlUtils.ShowWarning(DataGrid, "数据源为 DataView 才能打印！", "", MessageBoxButton.OK);
                return;
            }

            GridPrinter.Preview();
        }

        /// <summary>
        /// The key is the frame type's full name plus the grid name or, outside a frame, the user's
        /// last menu id plus the grid name, and it is then MD5-digested. For example, a grid named
        /// gridOrders on page type App.OrderPage gives the digest of App.OrderPage_gridOrders, so
        /// grids with the same name on the same page type share print settings.
        /// </summary>
        private string GetPrintConfigId()
        {
            IPageBaseIntf frame = WpfCtrlUtils.GetParentPageFrame(DataGrid);
            string configId;
            if (frame != null)
            {
                configId = String.Format("{0}_{1}", frame.GetType().FullName, DataGrid.Name);
            }
            else
            {
                configId = String.Format("{0}_{1}", LoginUserInfo.Current.LastMenuId, DataGrid.Name);
            }
            configId = Algorism.MD5Digest(configId);

            return configId;
        }

        /// <summary>
        /// Sets up the default print layout when the printer is created and whenever it raises
        /// ResetSetting. The title is 10 mm high and uses the page frame's title when there is one.
        /// The footer is 6 mm high and holds three bottom-aligned expression labels for print time,
        /// user and page n of m, with the second centred and the third right-aligned.
        /// </summary>
        private void Printer_ResetSetting(DataGridPrinter sender)
        {
            sender.TitleHeight = DataGridPrinter.MMToYPixel(10);
            IPageBaseIntf frame = WpfCtrlUtils.GetParentPageFrame(DataGrid);
            if (frame != null)
            {
                sender.TitleBlock.Text = frame.Title;
            }
            else
            {
                sender.TitleBlock.Text = "<数据打印标题>";
            }
            sender.TitleBlock.FontSize = 16;
            sender.TitleBlock.VerticalAlignment = VerticalAlignment.Top;

            sender.FooterHeight = DataGridPrinter.MMToYPixel(6);

            GridTextLabel item = sender.FooterBlocks.Add();
            item.Text = "打印时间：[DateTime]";
            item.IsExpression = true;
            item.VerticalAlignment = VerticalAlignment.Bottom;

            item = sender.FooterBlocks.Add();
            item.Text = "打印人：[UserName]";
            item.IsExpression = true;
            item.HorizontalAlignment = HorizontalAlignment.Center;
            item.VerticalAlignment = VerticalAlignment.Bottom;

            item = sender.FooterBlocks.Add();
            item.Text = "第 [PageNo] 页，共 [PageCount] 页";
            item.IsExpression = true;
            item.HorizontalAlignment = HorizontalAlignment.Right;
            item.VerticalAlignment = VerticalAlignment.Bottom;
        }

        /// <summary>
        /// Asks for confirmation and, unless the user declines, stores the printer's current
        /// settings under the same id as the default configuration.
        /// </summary>
        private void Printer_SaveDefault(DataGridPrinter sender)
        {
            if (WpfCtrlUtils.ShowQuestion(DataGrid, "确定保存当前配置为缺省配置吗？", "", MessageBoxButton.YesNo) == MessageBoxResult.No)
            {
                return;
            }

            _gridPrinter.WriteToDatabase(GetPrintConfigId(), true);
            WpfCtrlUtils.ShowInformation(DataGrid, "保存成功。", "", MessageBoxButton.OK);
        }

        /// <summary>
        /// Stores the applied settings under the same id as non-default settings, without asking.
        /// </summary>
        private void Printer_ApplySetting(object sender, EventArgs e)
        {
            _gridPrinter.WriteToDatabase(GetPrintConfigId(), false);
        }

        #region IDisposable Members

        /// <summary>
        /// Only the helper's own context menu has its items emptied. A submenu placed in the grid's
        /// existing menu keeps its items, and only this helper's reference to it is dropped.
        /// </summary>
        public void Dispose()
        {
            if (DataGrid != null)
            {
                DataGrid.DataSourceChanged -= DataGrid_DataSourceChanged;
            }

            if (_contextMenu != null)
            {
                _contextMenu.Items.Clear();
                _contextMenu = null;
            }

            if (_menuItemList != null)
            {
                _menuItemList.Clear();
                _menuItemList = null;
            }

            if (_gridLayoutSeparator != null)
            {
                _gridLayoutSeparator = null;
            }

            if (_gridLayoutMenuItem != null)
            {
                _gridLayoutMenuItem = null;
            }
        }

        #endregion
    }

    /// <summary>
    /// Links a StoreBase stream format to the layout service. Subclasses extend SaveToStream and
    /// ReadFromStream and call the base first, while LoadFromDB and SaveToDB move the bytes for
    /// LayoutId and the current user.
    /// </summary>
    public abstract class LayoutHelperBase : StoreBase
    {
        public LayoutHelperBase(string layoutId)
        {
            LayoutId = layoutId;
            LayoutDesc = String.Empty;
        }

        public string LayoutId { get; protected set; }

        public string LayoutDesc { get; set; }

        /// <summary>
        /// On a restore that is not a create, the stored default layout is loaded after the base
        /// reset.
        /// </summary>
        protected override void RestoreDefault(bool isCreate)
        {
            base.RestoreDefault(isCreate);
            if (!isCreate)
            {
                LoadFromDB(true);
            }
        }

        public override void ReadFromStream(Stream stream)
        {
            base.ReadFromStream(stream);
        }

        public override void SaveToStream(Stream stream)
        {
            base.SaveToStream(stream);
        }

        /// <summary>
        /// Returns true when a stored layout, either the default or the user's depending on
        /// isDefault, was applied. When the service returns null, the current in-memory layout is
        /// saved as the default and false is returned.
        /// </summary>
        public bool LoadFromDB(bool isDefault)
        {
            byte[] data = AppService.ClientLibraryServices.LayoutHelperBase_LoadFromDB(LayoutId, LoginUserInfo.Current.UserId, isDefault);

            if (data != null)
            {
                using (MemoryStream stream = new MemoryStream(data))
                {
                    ReadFromStream(stream);
                }

                return true;
            }
            else
            {
                SaveToDB(true);
            }
            return false;
        }

        /// <summary>
        /// Serializes through the overridden SaveToStream into a byte array, sends it together with
        /// LayoutDesc and returns the service's result unchanged.
        /// </summary>
        public bool SaveToDB(bool isDefault)
        {
            byte[] data;
            using (MemoryStream stream = new MemoryStream())
            {
                SaveToStream(stream);
                data = stream.ToArray();
            }

            return AppService.ClientLibraryServices.LayoutHelperBase_SaveToDB(LayoutId, LoginUserInfo.Current.UserId, isDefault, data, LayoutDesc);
        }
    }

    /// <summary>
    /// 查询信息
    /// </summary>
    public class SearchInfo
    {
        private string fieldName;

        private object fieldValue;

        private SqlOperator sqlOperator;

        /// <summary>
        /// 当值为空时，是否过滤本条件(默认为过滤)
        /// </summary>
        private bool excludeIfEmpty = true;

        private string groupName;

        /// <summary>
        /// Leaves every field at its default value, except excludeIfEmpty, which stays true because
        /// of its initializer.
        /// </summary>
        public SearchInfo()
        {
        }

        /// <summary>
        /// The shorter overloads pass to the five-argument constructor with excludeIfEmpty set to
        /// true and groupName set to null.
        /// </summary>
        public SearchInfo(string fieldName, object fieldValue, SqlOperator sqlOperator)
            : this(fieldName, fieldValue, sqlOperator, true) { }

        public SearchInfo(string fieldName, object fieldValue, SqlOperator sqlOperator, bool excludeIfEmpty)
            : this(fieldName, fieldValue, sqlOperator, excludeIfEmpty, null) { }

        public SearchInfo(string fieldName, object fieldValue, SqlOperator sqlOperator, bool excludeIfEmpty, string groupName)
        {
            this.fieldName = fieldName;
            this.fieldValue = fieldValue;
            this.sqlOperator = sqlOperator;
            this.excludeIfEmpty = excludeIfEmpty;
            this.groupName = groupName;
        }

        /// <summary>
        /// 组名
        /// </summary>
        public string GroupName
        {
            get { return groupName; }
            set { groupName = value; }
        }

        public string FieldName
        {
            get { return fieldName; }
            set { fieldName = value; }
        }

        public object FieldValue
        {
            get { return fieldValue; }
            set { fieldValue = value; }
        }

        public SqlOperator SqlOperator
        {
            get { return sqlOperator; }
            set { sqlOperator = value; }
        }

        public bool ExcludeIfEmpty
        {
            get { return excludeIfEmpty; }
            set { excludeIfEmpty = value; }
        }
    }
}
