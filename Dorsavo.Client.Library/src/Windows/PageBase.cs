/*
 * Provides the base class for pages hosted as tabs in a FabTabControl, plus the static routines
 * that open, reload, maximize and close those tabs. Most per-page work (wait prompts, data state,
 * saving, rights) is passed on to a PageFrame that is built when the control template is applied,
 * so members that touch PageFrame force ApplyTemplate on first use. Static events let the hosting
 * shell hook page creation, loading, closing and navigation; when the navigation hooks have no
 * subscriber, the public navigation methods show a warning instead. Opening a page resolves a type
 * by name and reuses an existing tab whose stored URL matches; otherwise it creates the page,
 * merges the supplied TelleraContext into it and adds a new tab with a header context menu.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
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
using Dorsavo.Skins;
using Dorsavo.Utils;

namespace Dorsavo.Windows
{
    /// <summary>
    /// Each instance tracks its own tab item, frame and maximized window, while the static members
    /// act on a whole tab control.
    /// </summary>
    public class PageBase : ContentControl, IPageBaseIntf, IDataRefreshIntf
    {
        /// <summary>
        /// Points the default style key at PageBase so the style for this type supplies the
        /// template with the grdContent and ContentScaler parts that OnApplyTemplate looks up.
        /// </summary>
        static PageBase()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(PageBase), new FrameworkPropertyMetadata(typeof(PageBase)));
        }

        /// <summary>
        /// When true, OnKeyDown moves focus to the next control for keys that
        /// WpfCtrlUtils.IsCanSelectNext accepts and marks the key as handled.
        /// </summary>
        public bool IsEnterToTab { get; set; } = true;
        public PageBase()
        {
            // In the designer nothing is wired up, so neither the Loaded handler nor the
            // InternalInit hook runs there.
            if (DesignerProperties.GetIsInDesignMode(this)) { return;}
            Loaded += (PageBase_Loaded);
            // Raised from the base constructor, so InternalInit subscribers see the page before
            // any derived constructor body has run.
            OnInternalInit(this);
        }
        public PageBase(TelleraContext telleraContext) : this()
        {
            // The parameterless constructor runs first; the lazily created context then receives
            // the entries of the passed context.
            TelleraContext.Merge(telleraContext);
        }
        /// <summary>
        /// Static hooks shared by all pages; each subscriber is called with the page that was
        /// initialized, loaded or closed.
        /// </summary>
        internal static event Action<IPageBaseIntf> InternalInit;
        internal static void OnInternalInit(IPageBaseIntf page)
        {
            if (InternalInit != null) { InternalInit(page); }
        }
        internal static event Action<IPageBaseIntf> InternalLoaded;
        internal static void OnInternalLoaded(IPageBaseIntf page)
        {
            if (InternalLoaded != null) { InternalLoaded(page); }
        }
        internal static event Action<IPageBaseIntf> InternalClosed;
        internal static void OnInternalClosed(IPageBaseIntf page)
        {
            if (InternalClosed != null) { InternalClosed(page); }
        }
        private String _title;
        /// <summary>
        /// The tab hosting this page; ShowTabPage and PageReload set it, and a successful Close
        /// clears it.
        /// </summary>
        private FabTabItem _parentTabItem;
        public virtual String Title
        {
            get { return _title; }
            // Keeps the tab header in step with the title once the page sits in a tab; before that
            // only the field changes, and ShowTabPage copies the title to the header itself.
            set
            {
                _title = value;
                if (_parentTabItem != null)
                {
                    _parentTabItem.Header = value;
                }
            }
        }

        public Int32 PageMenuID { get; set; }
        protected Boolean IsForbidClose { get; set; }
        /// <summary>
        /// Skips the unsaved-data prompt in IsCanClose; CloseAllPages sets it from its argument,
        /// and IsCanClose sets it after the user accepts discarding changes.
        /// </summary>
        internal Boolean IsForceClose { get; set; }
        public String HelpFile { get; set; }
        public String HelpId { get; set; }

        private IntPtr _handle = IntPtr.Zero;
        /// <summary>
        /// Returns the handle of the main window, not of the page, read once and cached; while that
        /// handle is still zero it is read again on the next access.
        /// </summary>
        public IntPtr Handle
        {
            get
            {
                if (_handle == IntPtr.Zero)
                {
                    System.Windows.Interop.WindowInteropHelper iw = new System.Windows.Interop.WindowInteropHelper(WindowBase.MainWindow);
                    _handle = iw.Handle;
                }
                return _handle;
            }
        }

        private PageFrame _pageFrame;
        /// <summary>
        /// The frame is only created in OnApplyTemplate, so the first access calls ApplyTemplate;
        /// if no template is applied this still returns null.
        /// </summary>
        internal PageFrame PageFrame
        {
            get
            {
                if (_pageFrame == null)
                {
                    ApplyTemplate();
                }
                return _pageFrame;
            }
        }

        private TelleraContext _telleraContext;

        /// <summary>
        /// Created on first access, so Merge calls from constructors, ShowTabPage and PageReload
        /// always have a target.
        /// </summary>
        public TelleraContext TelleraContext
        {
            get
            {
                if (_telleraContext == null)
                {
                    _telleraContext = new TelleraContext();
                }
                return _telleraContext;
            }
        }
        /// <summary>
        /// When true, the maximize entry of the tab's context menu is disabled; only derived
        /// classes can set it.
        /// </summary>
        public Boolean IsForbidMax { get; protected set; }

        /// <summary>
        /// Asks only when data is modified and the page is not being force-closed. Answering No
        /// keeps the page open; any other answer rejects the changes and sets IsForceClose, so
        /// later checks on the same page skip the prompt.
        /// </summary>
        public virtual bool IsCanClose()
        {
            if (!IsForceClose && IsDataModified)
            {
                // The prompt is the frame's format string with the page title as argument {0}.
                String str = String.Format(PageFrame.CloseModifiedPrompt, Title);
                if (MessageWindow.Show(WindowBase.MainWindow, str, Title, System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Warning) == System.Windows.MessageBoxResult.No)
                {
                    return false;
                }
                DataRejectChanges();
                IsForceClose = true;
            }
            return true;
        }

        public void ShowRightPrompt(String rightMessage)
        {
            PageFrame.ShowRightPrompt(rightMessage);
        }
        public void ReviewRight(Int32 menuId)
        {
            PageFrame.ReviewRight(menuId);
        }
        public void ReviewRight(Int32 menuId, String rightMessage)
        {
            PageFrame.ReviewRight(menuId, rightMessage);
        }

        public Boolean IsShowWait
        {
            get { return PageFrame.IsShowWait; }
            set { PageFrame.IsShowWait = value; }
        }

        /// <summary>
        /// The wait and message members forward to PageFrame, or to WpfCtrlUtils with this page as
        /// owner, and add no logic of their own.
        /// </summary>
        public void ShowWaitPrompt(String promptText = "")
        {
            PageFrame.ShowWaitPrompt(promptText);
        }
        public void ShowWaitPrompt(String promptText, Action callback, Action<Exception> errorCallback = null)
        {
            PageFrame.ShowWaitPrompt(promptText, callback, errorCallback);
        }

        /// <summary>
        /// The work callback receives BackgroundWorker DoWorkEventArgs and completedCallback its
        /// RunWorkerCompletedEventArgs; how they are scheduled is up to PageFrame.
        /// </summary>
        public void ShowWaitPromptAsync(String promptText, Action<DoWorkEventArgs> workCallback, Action<RunWorkerCompletedEventArgs> completedCallback = null, Action<Exception> errorCallback = null)
        {
            PageFrame.ShowWaitPromptAsync(promptText, workCallback, completedCallback, errorCallback);
        }

        public void CloseWaitPrompt()
        {
            PageFrame.CloseWaitPrompt();
        }

        public MessageBoxResult ShowInformation(String text, String title = "", MessageBoxButton buttons = MessageBoxButton.OK)
        {
            return WpfCtrlUtils.ShowInformation(this, text, title, buttons);
        }
        public MessageBoxResult ShowQuestion(String text, String title = "", MessageBoxButton buttons = MessageBoxButton.YesNo)
        {
            return WpfCtrlUtils.ShowQuestion(this, text, title, buttons);
        }
        public MessageBoxResult ShowWarning(String text, String title = "", MessageBoxButton buttons = MessageBoxButton.OK)
        {
            return WpfCtrlUtils.ShowWarning(this, text, title, buttons);
        }
        public MessageBoxResult ShowError(String text, String title = "", MessageBoxButton buttons = MessageBoxButton.OK)
        {
            return WpfCtrlUtils.ShowError(this, text, title, buttons);
        }

        /// <summary>
        /// The setter stores the flag in PageFrame and then raises DataChanged with the new value,
        /// even when the value did not change.
        /// </summary>
        public virtual Boolean IsDataModified
        {
            get { return PageFrame.IsDataModified; }
            set
            {
                PageFrame.IsDataModified = value;
                if (DataChanged != null) DataChanged(value);
            }
        }
        public event Action<Boolean> DataChanged;

        public List<DynamicData> DataEntities
        {
            get { return PageFrame.DataEntities; }
        }
        public Dorsavo.DataEntity.TelleraDataSet DataTables
        {
            get { return PageFrame.DataTables; }
        }

        public virtual void DataRejectChanges()
        {
            PageFrame.DataRejectChanges();
        }
        /// <summary>
        /// The defaults mean connection 0, no extra SQL before or after, and no parameters; the
        /// returned flag comes from PageFrame.
        /// </summary>
        public Boolean DataSaves(Int32 connNo = 0, String beforeSql = "", String afterSql = "", List<EDbParameter> sqlParameters = null)
        {
            return PageFrame.DataSaves(connNo, beforeSql, afterSql, sqlParameters);
        }
        /// <summary>
        /// Takes the same arguments as DataSaves but returns nothing, so callers do not see whether
        /// the save succeeded.
        /// </summary>
        public void DataSaveWithWait(Int32 connNo = 0, String beforeSql = "", String afterSql = "", List<EDbParameter> sqlParameters = null)
        {
            PageFrame.DataSaveWithWait(connNo, beforeSql, afterSql, sqlParameters);
        }

        /// <summary>
        /// Called once from the Loaded handler with the current skin, before PageLoaded; the base
        /// does nothing.
        /// </summary>
        public virtual void OnSkinChanged(ISkinIntf skin)
        {
            
        }
        /// <summary>
        /// The base only merges the new context into the page's own context.
        /// </summary>
        public virtual void DataRefresh(TelleraContext context)
        {
            TelleraContext.Merge(context);
        }
        /// <summary>
        /// Builds a new PageFrame each time the template is applied; if a named part is missing or
        /// of another type, the frame receives null for it.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            WpfWaitHelper grdContent = Template.FindName("grdContent", this) as WpfWaitHelper;
            var contentScaler = Template.FindName("ContentScaler", this) as ScaleTransform;
            _pageFrame = new PageFrame(this, grdContent, contentScaler);
        }

        private void PageBase_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribes first, so this setup runs only once even if the page raises Loaded
            // again later.
            Loaded -= (PageBase_Loaded);
            try
            {
                // Order matters: menu ID and title are settled before the skin and PageLoaded run,
                // and the finally block raises InternalLoaded even if one of them throws.
                InternalSet();
                OnSkinChanged(SkinManager.CurrentSkin);
                PageLoaded(e);
            }
            finally
            {
                OnInternalLoaded(this);
            }

        }
        /// <summary>
        /// An ID from the context's MENU_ID is used first. Failing that, the class name is tried,
        /// e.g. "Tellera1203Page" gives "Tellera1203", whose digits after "Tellera" give 1203. A digit
        /// run beyond Int32 range makes Int32.Parse throw.
        /// </summary>
        private void InternalSet()
        {
            #region 设置菜单ID
            // An ID set explicitly on the page takes precedence; the context value is read only
            // while PageMenuID is zero or negative, and a value that does not parse as Int32 is
            // ignored.
            if (PageMenuID <= 0)
            {
                object menuId = TelleraContext["MENU_ID"];
                if (menuId != null)
                {
                    Int32 int32;
                    if (Int32.TryParse(menuId.ToString(), out int32))
                    {
                        PageMenuID = int32;
                    }
                }
            }
            // The match may sit anywhere in the type name and ignores case, so a type named
            // "MyTELLERA7Form" gives 7.
            if (PageMenuID <= 0)
            {
                Regex regex = new Regex(@"Tellera\d+", RegexOptions.IgnoreCase);
                Match match = regex.Match(GetType().Name);
                if (match.Success)
                {
                    PageMenuID = Int32.Parse(match.Value.Substring("Tellera".Length));
                }
            }
            #endregion
            #region 页面标题
            // A blank title falls back to the frame's default, which also updates the tab header
            // through the Title setter.
            if (String.IsNullOrWhiteSpace(Title))
            {
                Title = PageFrame.SDefaultPageTitle;
            }
            #endregion
            #region 添加菜单计数
            // The menu log is written once per load, and only for pages with a positive ID.
            if (PageMenuID > 0)
            {
                GlobalService.WriteMenuLog(PageMenuID);
            }
            #endregion
        }
        /// <summary>
        /// Override point for page setup; it runs after the menu ID, title and skin are set.
        /// </summary>
        protected virtual void PageLoaded(RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Returns true only when the hosting tab closed; a forbidden close, a declined prompt, a
        /// page without a tab or a tab that refuses all give false. After success the tab link is
        /// cleared, so the Title setter no longer touches that tab.
        /// </summary>
        public virtual Boolean Close()
        {
            if (IsForbidClose || !IsCanClose())
            {
                return false;
            }
            if (_parentTabItem != null && _parentTabItem.Close())
            {
                _parentTabItem = null;
                return true;
            }
            return false;
        }

        /// <summary>
        /// The explicit interface member discards the result of Close.
        /// </summary>
        void IPageBaseIntf.Close()
        {
            Close();
        }
        /// <summary>
        /// Handled closing events are skipped; otherwise InternalClosed is raised with the event
        /// source, which is null when the source is not a PageBase.
        /// </summary>
        private static void TabItem_TabClosing(object sender, RoutedEventArgs e)
        {
            if (e.Handled) { return;}
            OnInternalClosed(e.Source as PageBase);
        }
        /// <summary>
        /// Base handling runs first, then F1 help, then the Enter-to-tab move.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            MainHelp_KeyDown(this, e);
            if (IsEnterToTab && WpfCtrlUtils.IsCanSelectNext(e))
            {
                e.Handled = true;
                WpfCtrlUtils.SelectNextControl();
            }
        }
        /// <summary>
        /// Passing null for e opens help without a key press. Help settings come from a PageBase or
        /// WindowBase sender, defaulting to index.html and an empty topic. For example HelpFile
        /// "a.html" and HelpId "x" give StartDir/Help/a.html#!x with backslashes turned into
        /// forward slashes. A failed process start, or any other exception, is shown as a warning
        /// instead of being thrown.
        /// </summary>
        internal static void MainHelp_KeyDown(object sender, KeyEventArgs e)
        {
            if (e == null || (!e.Handled && e.Key == Key.F1))
            {
                try
                {
                    if (e != null)
                    {
                        e.Handled = true;
                    }
                    String helpFile = "";
                    String helpId = "";
                    if (sender is PageBase)
                    {
                        var page = (PageBase)sender;
                        helpFile = page.HelpFile;
                        helpId = page.HelpId;
                    }
                    else if (sender is WindowBase)
                    {
                        WindowBase win = (WindowBase)sender;
                        helpFile = win.HelpFile;
                        helpId = win.HelpId;
                    }
                    if (String.IsNullOrWhiteSpace(helpFile))
                    {
                        helpFile = "index.html";
                    }
                    if (String.IsNullOrWhiteSpace(helpId))
                    {
                        helpId = String.Empty;
                    }
                    // The "#!" prefix is added even for an empty topic, giving "index.html#!".
                    helpId = "#!" + helpId;
                    String fullFile = StringUtils.PathCombine(StringUtils.PathCombine(ClientEntry.StartDir, "Help"), helpFile + helpId).Replace('\\', '/');

                    String sMsg = "";
                    if (!FileUtils.StartProcess(fullFile, "", false, ref sMsg))
                    {
                        throw new TelleraException(sMsg);
                    }
                }
                catch(Exception ex)
                {
                    WpfCtrlUtils.ShowWarning(null, ex.Message, "", MessageBoxButton.OK);
                }
            }
        }

        /// <summary>
        /// Any old menu is detached first so handlers are not attached twice. Each item carries the
        /// tab in Tag and an action key in CommandParameter that MenuItem_Click switches on; the
        /// item order is fixed because ContextMenu_Opened enables items by index.
        /// </summary>
        static void CreateHeaderContextMenu(FabTabItem tab)
        {
            RemoveHeaderContextMenu(tab);
            System.Windows.Controls.ContextMenu contextMenu = new System.Windows.Controls.ContextMenu();
            contextMenu.Tag = tab;
            contextMenu.Opened += (ContextMenu_Opened);
            System.Windows.Controls.MenuItem menuItem = new System.Windows.Controls.MenuItem();
            menuItem.Tag = tab;
            menuItem.Header = "最大化";
            menuItem.CommandParameter = "page_max";
            menuItem.Click += (MenuItem_Click);
            contextMenu.Items.Add(menuItem);

            menuItem = new System.Windows.Controls.MenuItem();
            menuItem.Tag = tab;
            menuItem.Header = "重新载入";
            menuItem.CommandParameter = "page_reload";
            menuItem.Click += (MenuItem_Click);
            contextMenu.Items.Add(menuItem);

            System.Windows.Controls.Separator separator = new System.Windows.Controls.Separator();
            contextMenu.Items.Add(separator);

            menuItem = new System.Windows.Controls.MenuItem();
            menuItem.Tag = tab;
            menuItem.Header = "关闭";
            menuItem.CommandParameter = "close_self";
            menuItem.Click += (MenuItem_Click);
            contextMenu.Items.Add(menuItem);

            menuItem = new System.Windows.Controls.MenuItem();
            menuItem.Tag = tab;
            menuItem.Header = "关闭其它";
            menuItem.CommandParameter = "close_other";
            menuItem.Click += (MenuItem_Click);
            contextMenu.Items.Add(menuItem);

            menuItem = new System.Windows.Controls.MenuItem();
            menuItem.Tag = tab;
            menuItem.Header = "关闭右侧";
            menuItem.CommandParameter = "close_right";
            menuItem.Click += (MenuItem_Click);
            contextMenu.Items.Add(menuItem);

            menuItem = new System.Windows.Controls.MenuItem();
            menuItem.Tag = tab;
            menuItem.Header = "关闭全部";
            menuItem.CommandParameter = "close_all";
            menuItem.Click += (MenuItem_Click);
            contextMenu.Items.Add(menuItem);
            System.Windows.Controls.ContextMenuService.SetContextMenu(tab, contextMenu);
        }
        /// <summary>
        /// Opening the menu also selects its tab. Indexes follow the build order, with 2 the
        /// separator: 0 maximize, 1 reload, 3 close, 4 close others, 5 close right, 6 close all.
        /// Close right is enabled only when the tab is not the last one; with three tabs it is
        /// enabled for the tabs at index 0 and 1.
        /// </summary>
        static void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            var contextMenu = sender as System.Windows.Controls.ContextMenu;
            var tab = contextMenu.Tag as FabTabItem;
            var tabControl = tab.Parent as FabTabControl;
            tabControl.SelectedItem = tab;
            (contextMenu.Items[0]as System.Windows.Controls.MenuItem).IsEnabled = tabControl.Items.Count > 0 && !(tab.Content as PageBase).IsForbidMax;
            (contextMenu.Items[1] as System.Windows.Controls.MenuItem).IsEnabled = tabControl.Items.Count > 0;

            (contextMenu.Items[3] as System.Windows.Controls.MenuItem).IsEnabled = (tabControl.Items.Count > 0 && !(tab.Content as PageBase).IsForbidClose);
            (contextMenu.Items[4] as System.Windows.Controls.MenuItem).IsEnabled = tabControl.Items.Count > 1;
            (contextMenu.Items[5] as System.Windows.Controls.MenuItem).IsEnabled = (tabControl.Items.Count > 1 && tabControl.Items.IndexOf(tab) < (tabControl.Items.Count -1));
            (contextMenu.Items[6] as System.Windows.Controls.MenuItem).IsEnabled = tabControl.Items.Count > 1;

        }

        /// <summary>
        /// Unhooks the Opened and Click handlers before clearing, so a discarded menu no longer
        /// calls the static handlers; a null tab or a tab without a menu is left alone.
        /// </summary>
        static void RemoveHeaderContextMenu(FabTabItem tab)
        {
            if (tab == null) { return; }
            var contextMenu = System.Windows.Controls.ContextMenuService.GetContextMenu(tab);
            if (contextMenu == null) { return; }
            contextMenu.Opened -= (ContextMenu_Opened);
            foreach (var subItem in contextMenu.Items)
            {
                var menu = subItem as System.Windows.Controls.MenuItem;
                if (menu != null)
                {
                    menu.Click -= MenuItem_Click;
                }
            }
            contextMenu.Items.Clear();
            System.Windows.Controls.ContextMenuService.SetContextMenu(tab, null);
        }
        /// <summary>
        /// Resolves the tab and its page from the item's Tag; an unknown command key does nothing.
        /// </summary>
        static void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            var menuItem = sender as System.Windows.Controls.MenuItem;
            var tab = menuItem.Tag as FabTabItem;
            var tabControl = tab.Parent as FabTabControl;
            PageBase page = tab.Content as PageBase;
            switch ((String)menuItem.CommandParameter)
            {
                case "page_max":
                    {
                        page.FullScreenShow();
                    }
                    break;
                case "page_reload":
                    {
                        PageReload(tab);
                    }
                    break;
                case "close_self":
                    {
                        page.Close();
                    }
                    break;
                case "close_other":
                    {
                        CloseOtherPages(tabControl, page);
                    }
                    break;
                case "close_right":
                    {
                        CloseRightPages(tabControl, tab);
                    }
                    break;
                case "close_all":
                    {
                        CloseAllPages(tabControl);
                    }
                    break;
            }
        }

        #region FullScreenShow
        /// <summary>
        /// These hold the page's content and horizontal scale while the page is shown maximized;
        /// _maxWin is non-null for exactly that time.
        /// </summary>
        private MaxShowWindow _maxWin;
        private Object _pageContent;
        private Double _pageScaleX;
        public Boolean IsFullScreen
        {
            get { return _maxWin != null; }
        }
        /// <summary>
        /// Acts as a toggle: when already maximized it closes the window, and MaxWindow_Closed puts
        /// everything back. Otherwise the content is moved out of the page into a MaxShowWindow,
        /// because a WPF element can have only one logical parent, and the scale is reset to 1; a
        /// ScaleX of 0.8, for example, is saved and restored on close.
        /// </summary>
        public void FullScreenShow()
        {
            if (_maxWin != null)
            {
                _maxWin.Close();
                return;
            }
            _pageContent = this.Content;
            _pageScaleX = PageFrame.ContentScaler.ScaleX;
            PageFrame.ContentScaler.ScaleX = 1;
            this.Content = null;
            _maxWin = new MaxShowWindow(Title, _pageContent);
            _maxWin.Closed += MaxWindow_Closed;
            _maxWin.Owner = MainWindow as Window;
            _maxWin.Show();
        }
        /// <summary>
        /// Restores the content and scale saved by FullScreenShow; clearing _maxWin makes
        /// IsFullScreen false again.
        /// </summary>
        void MaxWindow_Closed(object sender, EventArgs e)
        {
            Content = _pageContent;
            PageFrame.ContentScaler.ScaleX = _pageScaleX;
            _maxWin = null;
        }
        #endregion
        #region SetDefaultTabAttributes

        /// <summary>
        /// Set internally by the shell; FullScreenShow uses it as owner of the maximized window,
        /// and the "as Window" cast gives a null owner if it is not a Window.
        /// </summary>
        private static IMainWindow _mainWindow;
        public static IMainWindow MainWindow
        {
            get { return PageBase._mainWindow; }
            internal set { PageBase._mainWindow = value; }
        }

        /// <summary>
        /// Replaces the page in the same tab with a fresh instance of the same type, created
        /// through its parameterless constructor, so the tab key and position stay. The context,
        /// the close restriction and the title carry over; if the old page refuses to close,
        /// nothing changes.
        /// </summary>
        static void PageReload(FabTabItem tab)
        {
            PageBase oldPage = tab.Content as PageBase;
            if (!oldPage.IsCanClose())
            {
                return;
            }
            PageBase newPage = (PageBase)Activator.CreateInstance(oldPage.GetType());
            newPage.TelleraContext.Merge(oldPage.TelleraContext);
            newPage._parentTabItem = tab;
            newPage.IsForbidClose = oldPage.IsForbidClose;
            newPage.Title = oldPage.Title;
            tab.Content = newPage;
        }
        /// <summary>
        /// Copies the items to an array first because closing tabs changes the Items collection.
        /// Each other page goes through its own Close, so forbidden or declined closes leave those
        /// tabs open.
        /// </summary>
        public static void CloseOtherPages(FabTabControl parent, PageBase currPage)
        {
            var itemArray = new System.Windows.Controls.ContentControl[parent.Items.Count];
            parent.Items.CopyTo(itemArray, 0);
            foreach (var item in itemArray)
            {
                FabTabItem pageItem = item as FabTabItem;
                if (pageItem != null && pageItem.Content != currPage)
                {
                    PageBase page = pageItem.Content as PageBase;
                    page.Close();
                }
            }
        }
        /// <summary>
        /// Walks back from the last tab and stops at currTab; with tabs A, B, C, D and currTab B, D
        /// is closed and then C.
        /// </summary>
        public static void CloseRightPages(FabTabControl parent, FabTabItem currTab)
        {
            var itemArray = new System.Windows.Controls.ContentControl[parent.Items.Count];
            parent.Items.CopyTo(itemArray, 0);
            for (Int32 i = itemArray.Length - 1; i > 0; i--)
            {
                FabTabItem pageItem = itemArray[i] as FabTabItem;
                if (pageItem == currTab)
                {
                    break;
                }
                if (pageItem != null)
                {
                    PageBase page = pageItem.Content as PageBase;
                    page.Close();
                }
            }
        }
        /// <summary>
        /// The flag is written to each page before Close, so true skips the unsaved-data prompts
        /// and false clears any earlier force; forbidden pages stay open because Close checks
        /// IsForbidClose first.
        /// </summary>
        public static void CloseAllPages(FabTabControl parent, Boolean isForceClose = false)
        {
            var itemArray = new System.Windows.Controls.ContentControl[parent.Items.Count];
            parent.Items.CopyTo(itemArray, 0);
            foreach (var item in itemArray)
            {
                FabTabItem pageItem = item as FabTabItem;
                if (pageItem != null)
                {
                    PageBase page = pageItem.Content as PageBase;
                    page.IsForceClose = isForceClose;
                    page.Close();
                }
            }
        }
        #endregion

        #region ShowPage

        /// <summary>
        /// Set by the shell; NavigateToXaml raises it, and without a subscriber navigation only
        /// shows a warning.
        /// </summary>
        internal static event Action<RedirectXamlEventArgs> OnNavigateToXaml;
        /// <summary>
        /// Resolves a page URL to a type in the given assembly and shows it as a tab or as a modal
        /// window. For example "Sub/Tellera1203.xaml?a=1&amp;b" gives the type name "Tellera1203", the tab
        /// key "Tellera1203.xaml?a=1&amp;b", and context entries a="1" and b=null.
        /// </summary>
        internal static void ShowXamlPage(FabTabControl parent, Assembly assembly, String pageUrl, TelleraContext context, Type defaultPageType)
        {
            // Only the text before the first '?' names the page; a part after a second '?' is
            // dropped from both the key and the parameters.
            var items = pageUrl.Split(new Char[] { '?' }, StringSplitOptions.RemoveEmptyEntries);
            // Slashes become backslashes so Path.GetFileNameWithoutExtension strips folders; the
            // rebuilt URL drops the folder and forces the .xaml extension.
            String pageName = Path.GetFileNameWithoutExtension(items[0].Replace("/", "\\"));
            pageUrl = pageName + ".xaml";
            if (context == null)
            {
                context = new TelleraContext();
            }
            if (items.Length > 1)
            {
                pageUrl = pageUrl + "?" + items[1];
                foreach (var param in items[1].Split(new Char[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    var values = param.Split(new Char[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
                    // A parameter with no value, or an empty one such as "k=", is stored as null;
                    // a repeated key keeps its last value.
                    context[values[0]] = values.Length >= 2 ? values[1] : null;
                }
            }
            Type pageType = null;
            // Matching ignores case and checks both the simple and the full type name; the first
            // match wins.
            foreach (var type in assembly.GetTypes())
            {
                if (String.Compare(type.Name, pageName, true) == 0 || String.Compare(type.FullName, pageName, true) == 0)
                {
                    pageType = type;
                    break;
                }
            }
            if (pageType == null)
            {
                throw new PageNotImplementedException(string.Format("在程序集\"{0}\"中不存在界面\"{1}\"！", assembly.FullName.Split(new Char[] { ',' })[0], items[0]));
            }
            // Pages open as tabs keyed by the rebuilt URL; windows open modally with the context
            // merged in and MENU_NAME, when set, as their title.
            if (typeof(PageBase).IsAssignableFrom(pageType))
            {
                ShowTabPage(parent, pageType, pageUrl, context, defaultPageType);
            }
            else if (typeof(WindowBase).IsAssignableFrom(pageType))
            {
                var win = (WindowBase)Activator.CreateInstance(pageType);
                win.TelleraContext.Merge(context);
                if (!String.IsNullOrWhiteSpace((String)context["MENU_NAME"]))
                {
                    win.Title = (String)context["MENU_NAME"];
                }
                win.ShowDialog(WindowBase.MainWindow);
            }
            else
            {
                throw new PageNotImplementedException(String.Format("页面\"{0}\"必须继承自 PageBase 或 WindowBase！", items[0]));
            }
        }
        /// <summary>
        /// Unlike ShowXamlPage, the type is given directly, and the full URL is stored under "Url"
        /// and used unchanged as the tab key, so the same address reopens the same tab while a
        /// different query string opens a separate one.
        /// </summary>
        internal static void ShowHtmlPage(FabTabControl parent, Type pageType, String htmlUrl, TelleraContext context, Type defaultPageType)
        {
            if (context == null)
            {
                context = new TelleraContext();
            }
            context["Url"] = htmlUrl;
            var items = htmlUrl.Split(new Char[] { '?' }, StringSplitOptions.RemoveEmptyEntries);
            if (items.Length > 1)
            {
                foreach (var param in items[1].Split(new Char[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    var values = param.Split(new Char[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
                    context[values[0]] = values.Length >= 2 ? values[1] : null;
                }
            }
            if (typeof(PageBase).IsAssignableFrom(pageType))
            {
                ShowTabPage(parent, pageType, htmlUrl, context, defaultPageType);
            }
            else if (typeof(WindowBase).IsAssignableFrom(pageType))
            {
                var win = (WindowBase)Activator.CreateInstance(pageType);
                win.TelleraContext.Merge(context);
                if (!String.IsNullOrWhiteSpace((String)context["MENU_NAME"]))
                {
                    win.Title = (String)context["MENU_NAME"];
                }
                win.ShowDialog(WindowBase.MainWindow);
            }
            else
            {
                throw new PageNotImplementedException(String.Format("页面\"{0}\"必须继承自 PageBase 或 WindowBase！", items[0]));
            }
        }

        /// <summary>
        /// Works in three steps: reuse a tab whose TagStr matches pageUrl ignoring case, making it
        /// visible and selected; otherwise take over the first tab that holds defaultPageType,
        /// removing it so it can be refilled; otherwise, in single-page mode, close the closable
        /// pages before adding a new tab.
        /// </summary>
        internal static IPageBaseIntf ShowTabPage(FabTabControl parent, Type pageType, String pageUrl, TelleraContext context, Type defaultPageType)
        {
            // Without a URL the key defaults to the type name plus ".xaml", for example
            // "Tellera1203.xaml".
            if(String.IsNullOrEmpty(pageUrl)) {
                pageUrl = String.Format("{0}.xaml", pageType.Name);
            }
            var itemArray = new System.Windows.Controls.ContentControl[parent.Items.Count];
            parent.Items.CopyTo(itemArray, 0);
            foreach (var item in itemArray)
            {
                FabTabItem pageItem = item as FabTabItem;
                if (pageItem != null && String.Compare(pageItem.TagStr, pageUrl, StringComparison.CurrentCultureIgnoreCase) == 0)
                {
                    if (pageItem.Visibility == Visibility.Collapsed)
                    {
                        pageItem.Visibility = Visibility.Visible;
                    }
                    if (parent.SelectedItem != pageItem)
                    {
                        parent.SelectedItem = pageItem;
                    }
                    // A reused tab returns its current page, and the context passed in is not
                    // merged into it.
                    return (PageBase)pageItem.Content;
                }
            }
            itemArray = new System.Windows.Controls.ContentControl[parent.Items.Count];
            parent.Items.CopyTo(itemArray, 0);
            FabTabItem defaultTab = null;
            foreach(var item in itemArray)
            {
                FabTabItem tabItem = item as FabTabItem;
                // The default page's tab is removed and then reused, so its page is replaced
                // instead of staying beside the new one.
                if (tabItem != null && tabItem.Content.GetType() == defaultPageType)
                {
                    defaultTab = tabItem;
                    parent.Items.Remove(defaultTab);
                    break;
                }
            }

            if (defaultTab == null)
            {
                // When the user does not allow several pages, each closable page is closed; the
                // first one that refuses is selected and returned, and the new page is not opened.
                // Pages with IsForbidClose stay open.
                if (!ClientStorage.UserIsMultiPage && parent.Items.Count > 0)
                {
                    itemArray = new System.Windows.Controls.ContentControl[parent.Items.Count];
                    parent.Items.CopyTo(itemArray, 0);
                    foreach (var item in itemArray)
                    {
                        FabTabItem fabTab = item as FabTabItem;
                        if (fabTab != null)
                        {
                            PageBase page = (PageBase)fabTab.Content;
                            if (!page.IsForbidClose && !page.Close())
                            {
                                parent.SelectedItem = fabTab;
                                return (PageBase)fabTab.Content;
                            }
                        }
                    }
                }
                defaultTab = new FabTabItem();
                defaultTab.Margin = new Thickness(0);
                defaultTab.Padding = new Thickness(0);
            }
            // The parameterless constructor runs first, so InternalInit fires before the context
            // is merged; MENU_NAME, when present, sets the title before the merge.
            PageBase page2 = (PageBase)Activator.CreateInstance(pageType);
            if (!String.IsNullOrWhiteSpace((String)context["MENU_NAME"]))
            {
                page2.Title = (String)context["MENU_NAME"];
            }
            page2.TelleraContext.Merge(context);
            page2._parentTabItem = defaultTab;
            defaultTab.TagStr = pageUrl;
            defaultTab.Header = page2.Title;
            defaultTab.Content = page2;
            // The close button is shown only for pages that allow closing.
            defaultTab.ShowCloseButton = page2.IsForbidClose ? Visibility.Collapsed : Visibility.Visible;
            PageBase.CreateHeaderContextMenu(defaultTab);
            parent.Items.Add(defaultTab);
            // Removing before adding keeps exactly one TabClosing subscription, even on a reused
            // default tab.
            defaultTab.TabClosing -= PageBase.TabItem_TabClosing;
            defaultTab.TabClosing += PageBase.TabItem_TabClosing;
            if (parent.SelectedItem != defaultTab)
            {
                parent.SelectedItem = defaultTab;
            }
            return page2;
        }

        /// <summary>
        /// Builds the page name from the menu number, e.g. 1203 gives "Tellera1203.xaml". MENU_ID is
        /// stored so InternalSet picks it up once the page loads.
        /// </summary>
        public static void NavigateToXaml(String assemblyName, int menuId, TelleraContext context = null)
        {
            String pageUrl = String.Format("Tellera{0}.xaml", menuId);
            if (context == null)
            {
                context = new TelleraContext();
            }
            context["MENU_ID"] = menuId;
            // Any MENU_ID already in the supplied context is overwritten by menuId.
            NavigateToXaml(assemblyName, pageUrl, context);
        }
        /// <summary>
        /// Only raises OnNavigateToXaml; resolving the assembly and the page is left to the
        /// subscriber.
        /// </summary>
        public static void NavigateToXaml(String assemblyName, String pageUrl, TelleraContext context = null)
        {
            if (OnNavigateToXaml != null)
            {
                RedirectXamlEventArgs e = new RedirectXamlEventArgs(assemblyName, pageUrl, context);
                OnNavigateToXaml(e);
            }
            else
            {
                WpfCtrlUtils.ShowWarning(null, "当前调用不可用！");
            }
        }
        internal static event Action<RedirectHtmlEventArgs> OnNavigateToHtml;
        /// <summary>
        /// Without a subscriber the URL is handed to FileUtils.StartProcess, and a failure message
        /// is shown as a warning.
        /// </summary>
        public static void NavigateToHtml(bool isWindowShow, String htmlUrl, TelleraContext context = null)
        {
            if (OnNavigateToHtml != null)
            {
                RedirectHtmlEventArgs e = new RedirectHtmlEventArgs(isWindowShow, htmlUrl, context);
                OnNavigateToHtml(e);
            }
            else
            {
                String sMsg = "";
                if (!FileUtils.StartProcess(htmlUrl, "", false, ref sMsg))
                {
                    WpfCtrlUtils.ShowWarning(null, sMsg);
                }
            }
        }


        /// <summary>
        /// These lookups depend on a shell subscriber; without one they warn and return null or 0.
        /// </summary>
        internal static event Func<int, TelleraTreeViewItem> OnGetNodeByMenuId;
        public static TelleraTreeViewItem GetNodeByMenuId(int menuId)
        {
            if (OnGetNodeByMenuId != null)
            {
                return OnGetNodeByMenuId(menuId);
            }
            WpfCtrlUtils.ShowWarning(null, "当前调用不可用！");
            return null;
        }
        internal static event Func<TelleraTreeViewItem, int> OnGetMenuNodeType;
        public static int GetMenuNodeType(TelleraTreeViewItem node)
        {
            if (OnGetMenuNodeType != null)
            {
                return OnGetMenuNodeType(node);
            }
            WpfCtrlUtils.ShowWarning(null, "当前调用不可用！");
            return 0;
        }
        internal static event Action<TelleraTreeViewItem, TelleraContext> OnShowMenuPage;
        public static void ShowMenuPage(TelleraTreeViewItem node, TelleraContext context = null)
        {
            if (OnShowMenuPage != null)
            {
                OnShowMenuPage(node, context);
            }
            else
            {
                WpfCtrlUtils.ShowWarning(null, "当前调用不可用！");
            }
        }
        #endregion
    }

    /// <summary>
    /// Carries the NavigateToXaml arguments to the OnNavigateToXaml subscriber; the two-argument
    /// constructor leaves Context null.
    /// </summary>
    public sealed class RedirectXamlEventArgs : EventArgs
    {
        public RedirectXamlEventArgs(String assemblyName, String pageUrl)
            : this(assemblyName, pageUrl, null)
        { }
        public RedirectXamlEventArgs(String assemblyName, String pageUrl, TelleraContext context)
        {
            AssemblyName = assemblyName;
            PageUrl = pageUrl;
            Context = context;
        }
        public String AssemblyName { get; private set; }
        public String PageUrl { get; private set; }
        public TelleraContext Context { get; private set; }
    }

    /// <summary>
    /// Carries the NavigateToHtml arguments; IsWindowShow is passed through unchanged for the
    /// subscriber to act on.
    /// </summary>
    public sealed class RedirectHtmlEventArgs : EventArgs
    {
        public RedirectHtmlEventArgs(bool isWindowShow, string htmlUrl, TelleraContext context) 
        {
            IsWindowShow = isWindowShow;
            HtmlUrl = htmlUrl;
            Context = context;
        }
        public bool IsWindowShow { get; private set; }
        public string HtmlUrl { get; private set; }
        public TelleraContext Context { get; private set; }
    }

}
