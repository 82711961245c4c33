/*
 * Base class for the application's windows. It sets up a borderless WindowChrome frame and wires
 * title, caption buttons and margins from named template parts. Wait prompts, permission checks,
 * change tracking and saving are delegated to a PageFrame built in OnApplyTemplate. On load it
 * resolves PageMenuID from the context or the class name and logs it. On closing it asks before
 * discarding modified data. On closing and when no owner is passed, it falls back to the static
 * MainWindow. MainWindow and MainThread must be assigned before windows are created.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using Dorsavo.AppService;
using Dorsavo.Controls;
using Dorsavo.DataEntity;
using Dorsavo.DataSource;
using Dorsavo.Skins;
using System.Windows.Shell;

namespace Dorsavo.Windows
{
    /// <summary>
    /// 窗口基础类
    /// </summary>
    public class WindowBase : Window, IPageBaseIntf
    {
        /// <summary>
        /// Created only in SelfInit; CaptionHeight and GlassThickness read and write it directly.
        /// </summary>
        private WindowChrome _windowChrome;                //无边框处理外壳

        /// <summary>
        /// These flags take effect on the template parts only once OnApplyTemplate has found them;
        /// setters called earlier just store the value.
        /// </summary>
        private bool _hasTitle = true;                    //是否显示标题
        private bool _hasMaximize = true;                 //是否允许放大
        private bool _hasMinimize = false;                //是否允许最小化

        /// <summary>
        /// Cached by Handle. It stays Zero until the native window exists, so each read retries
        /// until a real handle is found.
        /// </summary>
        private IntPtr _handle = IntPtr.Zero;

        /// <summary>
        /// Default owner in the constructor and in Show or ShowDialog with a null owner, and the
        /// focus target on close when there is no owner.
        /// </summary>
        internal static Window MainWindow;
        /// <summary>
        /// Compared by IsMainThreadCall and by PageFrame.DataSaves, so it must be assigned before
        /// either runs.
        /// </summary>
        internal static Thread MainThread;

        /// <summary>
        /// 判断当前线程是否是主Ware线程
        /// </summary>
        /// <returns>判定结果</returns>
        public static bool IsMainThreadCall()
        {
            return Thread.CurrentThread.ManagedThreadId == MainThread.ManagedThreadId;
        }

        /// <summary>
        /// 是否允许回车键切换控件的焦点（默认为是）
        /// </summary>
        public bool IsEnterToTab { get; set; } = true;

        /// <summary>
        /// Overriding the default style key makes WPF look up the style keyed by WindowBase, whose
        /// template supplies the named parts used in OnApplyTemplate.
        /// </summary>
        static WindowBase()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(WindowBase), new FrameworkPropertyMetadata(typeof(WindowBase)));
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        public WindowBase()
        {
            // In the designer none of the setup below runs, so _windowChrome stays null and no
            // owner or Loaded handler is set.
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;     //仅仅是为了便于设计界面，运行时不作处理
            }
            SelfInit();
            Loaded += PageBase_Loaded;
            // The owner starts as MainWindow; Show(owner) and ShowDialog(owner) replace it when
            // opened.
            Owner = MainWindow;
            PageBase.OnInternalInit(this);
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        public WindowBase(TelleraContext telleraContext)
            : this()
        {
            // The chained parameterless constructor runs first, so the supplied entries are merged
            // into a fresh, lazily created context.
            TelleraContext.Merge(telleraContext);
        }

        /// <summary>
        /// 自身初始化
        /// </summary>
        private void SelfInit()
        {
            ShowInTaskbar = false;
            // CenterOwner centers the window on the owner assigned in the constructor.
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            _windowChrome = new WindowChrome();
            _windowChrome.ResizeBorderThickness = new Thickness(4);
            _windowChrome.CornerRadius = new CornerRadius(5);
            // A glass thickness of -1 makes WindowChrome extend the frame over the whole window.
            _windowChrome.GlassFrameThickness = new Thickness(-1);
            WindowChrome.SetWindowChrome(this, _windowChrome);
            MinWidth = 200;
            MinHeight = 150;
            // Caps the height at the primary screen height less the system menu height.
            MaxHeight = SystemParameters.PrimaryScreenHeight - SystemParameters.MenuHeight;
        }

        private RowDefinition _topRow;                    //顶部行
        private void SetTopRowShow()                    //显示相应的内容
        {
            if (_topRow != null)
            {
                // With the title shown the top row is 31 pixels high. With it hidden, the title
                // border is collapsed and the row gets height 0.
                _topRow.Height = HidePartOfWindow(_topTitle, _hasTitle) ? new GridLength(0) : new GridLength(31);
            }
        }

        /// <summary>
        /// 隐藏WIN的有关元素
        /// </summary>
        /// <param name="element">控件对象</param>
        /// <param name="isVisible">状态变化</param>
        /// <returns>是否确实处理了状态</returns>
        protected bool HidePartOfWindow(FrameworkElement element, bool isVisible)
        {
            // Only hides; when isVisible is true the element is left as it is and false is
            // returned.
            if (!isVisible)
            {
                element.Visibility = Visibility.Collapsed;
                return true;
            }
            return false;
        }

        #region 常用UI模板部件
        private Grid _grdMain;

        internal Grid GridMain
        {
            get
            {
                return _grdMain;
            }
        }

        private Border _topTitle;

        private CaptionButtons _captionButtons;

        private WindowIcon _winIcon;

        private Thickness TitleBorder
        {
            get
            {
                if (CommonUtils.IsWindowsVistaOrNewer)
                {
                    // Only a maximized window gets a title inset, 6 pixels on Vista or newer and 1
                    // otherwise; a normal window gets 0.
                    return WindowState != WindowState.Maximized ? new Thickness(0, 0, 0, 0) : new Thickness(6, 6, 6, 0);
                }
                return WindowState != WindowState.Maximized ? new Thickness(0, 0, 0, 0) : new Thickness(1, 1, 1, 0);
            }
        }
        private Thickness IconMargin
        {
            get
            {
                // The icon margin's left inset shrinks from 4 to 2 when maximized, and its bottom
                // is always -1.
                return WindowState != WindowState.Maximized ? new Thickness(4, 0, 0, -1) : new Thickness(2, 0, 0, -1);
            }
        }

        /// <summary>
        /// Serves both as the wait container handed to PageFrame and as the element whose margin
        /// follows the window state.
        /// </summary>
        private WpfWaitHelper _grdContent;

        /// <summary>
        /// 内容部分的Margin
        /// </summary>
        protected virtual Thickness ContentMargin
        {
            get
            {
                if (CommonUtils.IsWindowsVistaOrNewer)
                {
                    // For example, maximized on Vista or newer with a title gives (6,0,6,3), and
                    // without a title (6,6,6,3). A normal window gets (1,0,1,0).
                    return WindowState != WindowState.Maximized ? new Thickness(1, 0, 1, 0) : new Thickness(6, _hasTitle ? 0 : 6, 6, 3);
                }
                return WindowState != WindowState.Maximized ? new Thickness(1, 0, 1, 0) : new Thickness(2, _hasTitle ? 0 : 3, 2, 3);
            }
        }
        #endregion

        #region 外观部分
        /// <summary>
        /// 获取或设置是否显示标题
        /// </summary>
        public bool HasTitle
        {
            get { return _hasTitle; }
            set
            {
                _hasTitle = value;
                // Reapplies the top row height at once if the template is already applied,
                // otherwise OnApplyTemplate does it later.
                SetTopRowShow();
            }
        }

        /// <summary>
        /// 获取或设置是否允许放大
        /// </summary>
        public bool HasMaximize
        {
            get { return _hasMaximize; }
            set
            {
                _hasMaximize = value;
                // Caption buttons exist only after the template is applied; OnApplyTemplate copies
                // the stored value across.
                if (_captionButtons != null)
                {
                    _captionButtons.HasMaximize = value;
                }
            }
        }

        /// <summary>
        /// 获取或设置是否允许最小化
        /// </summary>
        public bool HasMinimize
        {
            get { return _hasMinimize; }
            set
            {
                _hasMinimize = value;
                if (_captionButtons != null)
                {
                    _captionButtons.HasMinimize = value;
                }
            }
        }

        private PageFrame _pageFrame;
        /// <summary>
        /// 获取本界面的帧处理
        /// </summary>
        internal PageFrame PageFrame
        {
            get
            {
                // If the template hasn't been applied yet, ApplyTemplate triggers OnApplyTemplate,
                // which constructs the frame. This lets forwarding members work before the window
                // is shown.
                if (_pageFrame == null)
                {
                    this.ApplyTemplate();
                }
                return _pageFrame;
            }
        }

        /// <summary>
        /// 获取或设置标题高度
        /// </summary>
        public double CaptionHeight { get { return _windowChrome.CaptionHeight; } set { _windowChrome.CaptionHeight = value; } }

        /// <summary>
        /// 获取或设置边缘外圈厚度
        /// </summary>
        public Thickness GlassThickness { get { return _windowChrome.GlassFrameThickness; } set { _windowChrome.GlassFrameThickness = value; } }
        #endregion

        #region 额外的参数设置,负责操作权限的复核，以及额外参数的其他处理
        private TelleraContext _telleraContext;

        /// <summary>
        /// 获取额外的参数
        /// </summary>
        public TelleraContext TelleraContext
        {
            get
            {
                // Created on first access, so the constructor's Merge and the MENU_ID lookup
                // always find a context.
                if (_telleraContext == null)
                {
                    _telleraContext = new TelleraContext();
                }
                return _telleraContext;
            }
        }

        /// <summary>
        /// 界面与菜单唯一对应的编号
        /// </summary>
        protected int PageMenuID { get; set; }
        #endregion

        /// <summary>
        /// 无论数据是否更改都立即关闭
        /// </summary>
        protected internal bool IsForceClose { get; internal set; }

        /// <summary>
        /// 界面帮助信息文件
        /// </summary>
        public string HelpFile { get; set; }

        /// <summary>
        /// 界面在帮助文件中的位置
        /// </summary>
        public string HelpId { get; set; }

        /// <summary>
        /// 当前窗口的句柄
        /// </summary>
        public IntPtr Handle
        {
            get
            {
                // Before the native window exists the helper returns Zero, which isn't cached, so
                // a later read tries again.
                if (_handle == IntPtr.Zero)
                {
                    WindowInteropHelper helper = new WindowInteropHelper(this);
                    _handle = helper.Handle;
                }
                return _handle;
            }
        }

        #region IPageBaseIntf 额外接口实现定义
        /// <summary>
        /// 获取是否禁止最大化
        /// </summary>
        public bool IsForbidMax { get { return false; } }

        /// <summary>
        /// 判断是否可以关闭界面
        /// </summary>
        /// <returns>返回一个布尔型的对象</returns>
        /// <remarks>
        /// 判断在IsDataModified的标识，如果其为true的话表示内容已改变，该函数将会提示是否直接关闭，
        /// 否则则将的IsDataModified值改为false，以表示不保存并关闭
        /// </remarks>
        public bool IsCanClose()
        {
            // Asks only when data is modified and the close isn't forced. No keeps the window
            // open; Yes rolls back entity and table changes and allows the close.
            if (!IsForceClose && IsDataModified)
            {
                string message = String.Format(PageFrame.CloseModifiedPrompt, Title);
                if (MessageWindow.Show(this, message, Title, MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No)
                {
                    return false;
                }
                this.DataRejectChanges();	//指定不保存的情况下进行数据状态的重置
            }
            return true;
        }

        /// <summary>
        /// 显示没有权限的提示
        /// </summary>
        /// <param name="rightMessage">显示的文字提示</param>
        public void ShowRightPrompt(string rightMessage)
        {
            PageFrame.ShowRightPrompt(rightMessage);
        }

        /// <summary>
        /// 复核权限，如果没有权限则在当前界面提示
        /// </summary>
        /// <param name="menuId">权限编号</param>
        public void ReviewRight(int menuId)
        {
            PageFrame.ReviewRight(menuId);
        }

        /// <summary>
        /// 复核权限，如果没有权限则在当前界面提示
        /// </summary>
        /// <param name="menuId">权限编号</param>
        /// <param name="rightMessage">没有权限时候的提示信息</param>
        public void ReviewRight(int menuId, string rightMessage)
        {
            PageFrame.ReviewRight(menuId, rightMessage);
        }

        /// <summary>
        /// 获取或设置是否显示处理中
        /// </summary>
        public bool IsShowWait
        {
            get
            {
                // Passes straight through to the frame, forcing the template if needed.
                return PageFrame.IsShowWait;
            }
            set
            {
                PageFrame.IsShowWait = value;
            }
        }

        /// <summary>
        /// 显示等待提示（见外部接口文档）
        /// </summary>
        /// <param name="promptText">等待提示文字</param>
        public void ShowWaitPrompt(string promptText = "")
        {
            PageFrame.ShowWaitPrompt(promptText);
        }

        /// <summary>
        /// 显示等待提示（见外部接口文档）
        /// </summary>
        /// <param name="promptText">等待提示文字</param>
        /// <param name="callback">当控件真正显示等待提示后执行的相应内容</param>
        /// <param name="errorCallback">执行callBack出现异常时执行的处理内容，如果为空则用对话消息提示异常</param>
        public void ShowWaitPrompt(string promptText, Action callback, Action<Exception> errorCallback = null)
        {
            PageFrame.ShowWaitPrompt(promptText, callback, errorCallback);
        }

        /// <summary>
        /// 异步线程的等待处理执行（见接口文档）
        /// </summary>
        /// <param name="promptText">等待提示文字</param>
        /// <param name="workCallback">处理线程</param>
        /// <param name="completedCallback">处理完成后的回调函数</param>
        /// <param name="errorCallback">处理线程异常时回调函数</param>
        public void ShowWaitPromptAsync(
            string promptText, Action<DoWorkEventArgs> workCallback,
            Action<RunWorkerCompletedEventArgs> completedCallback = null, Action<Exception> errorCallback = null)
        {
            PageFrame.ShowWaitPromptAsync(promptText, workCallback, completedCallback, errorCallback);
        }

        /// <summary>
        /// 关闭等待提示
        /// </summary>
        public void CloseWaitPrompt()
        {
            PageFrame.CloseWaitPrompt();
        }

        /// <summary>
        /// 显示一般信息提示窗口(其作用类似Window.ShowMessage，效果一致)
        /// </summary>
        /// <param name="text">提示的内容</param>
        /// <param name="title">窗口的标题。注意为了和WPF内置MessageBoxResult值类型不同，本函数中标题默认为空字符串</param>
        /// <param name="buttons">对话框上显示的按钮组合</param>
        /// <returns>返回显示对话框的结果</returns>
        public MessageBoxResult ShowInformation(string text, string title = "", MessageBoxButton buttons = MessageBoxButton.OK)
        {
            return WpfCtrlUtils.ShowInformation(this, text, title, buttons);
        }

        /// <summary>
        /// 显示提示确定、取消对话框的方法
        /// </summary>
        /// <param name="text">对话框上显示的文本</param>
        /// <param name="title">对话框的标题。注意为了和WPF内置MessageBoxResult值类型不同，本函数中标题默认为空字符串</param>
        /// <param name="buttons">对话框上显示的按钮组合</param>
        /// <returns>返回显示对话框的结果</returns>
        public MessageBoxResult ShowQuestion(string text, string title = "", MessageBoxButton buttons = MessageBoxButton.YesNo)
        {
            return WpfCtrlUtils.ShowQuestion(this, text, title, buttons);
        }

        /// <summary>
        /// 显示警告消息提示框
        /// </summary>
        /// <param name="text">提示框上显示的消息</param>
        /// <param name="title">提示框上的标题。注意为了和WPF内置MessageBoxResult值类型不同，本函数中标题默认为空字符串</param>
        /// <param name="buttons">提示框上显示的按钮组合</param>
        /// <returns>点击按钮后返回的值</returns>
        public MessageBoxResult ShowWarning(string text, string title = "", MessageBoxButton buttons = MessageBoxButton.OK)
        {
            return WpfCtrlUtils.ShowWarning(this, text, title, buttons);
        }

        /// <summary>
        /// 显示错误消息提示框
        /// </summary>
        /// <param name="text">提示框上显示的消息</param>
        /// <param name="title">提示框上的标题。注意为了和WPF内置MessageBoxResult值类型不同，本函数中标题默认为空字符串</param>
        /// <param name="buttons">提示框上显示的按钮组合</param>
        /// <returns>点击按钮后返回的值</returns>
        public MessageBoxResult ShowError(string text, string title = "", MessageBoxButton buttons = MessageBoxButton.OK)
        {
            return WpfCtrlUtils.ShowError(this, text, title, buttons);
        }

        /// <summary>
        /// 标明是否数据已更改过，此属性被修改时界面自动进行数据修改处理
        /// </summary>
        public virtual bool IsDataModified
        {
            get
            {
                return PageFrame.IsDataModified;
            }
            set
            {
                // The event fires on every set with the value just assigned, even if unchanged.
                // Changes detected only through entity or table state never raise it.
                PageFrame.IsDataModified = value;
                DataChanged?.Invoke(value);
            }
        }

        /// <summary>
        /// 数据发生变化事件（IsDataModifid改变后发生）
        /// </summary>
        public event Action<Boolean> DataChanged;

        /// <summary>
        /// 获取对象的数据集合
        /// </summary>
        public List<DynamicData> DataEntities
        {
            get
            {
                return PageFrame.DataEntities;
            }
        }

        /// <summary>
        /// 获取对象的数据集合
        /// </summary>
        public TelleraDataSet DataTables
        {
            get
            {
                return PageFrame.DataTables;
            }
        }

        /// <summary>
        /// 将数组从改变的状态更新成原始状态
        /// </summary>
        public void DataRejectChanges()
        {
            PageFrame.DataRejectChanges();
        }

        /// <summary>
        /// 保存数据，将当前数据的修改内容传导到数据库
        /// </summary>
        /// <param name="connNo">数据连接的编号</param>
        /// <param name="beforeSql">保存数据前需要执行的SQL语句</param>
        /// <param name="afterSql">数据保存后需要执行的SQL语句（执行顺序是先保存动态对象，接着保存表数据，最后执行本SQL）</param>
        /// <param name="sqlParameters">执行SQL语句的参数，适用于beforeSql和afterSql两种</param>
        /// <returns>是否存储成功</returns>
        public bool DataSaves(int connNo = 0, string beforeSql = "", string afterSql = "", List<EDbParameter> sqlParameters = null)
        {
            return PageFrame.DataSaves(connNo, beforeSql, afterSql, sqlParameters);
        }

        /// <summary>
        /// 保存数据，将当前数据的修改内容传导到数据库
        /// </summary>
        /// <param name="connNo">数据连接的编号</param>
        /// <param name="beforeSql">保存数据前需要执行的SQL语句</param>
        /// <param name="afterSql">数据保存后需要执行的SQL语句（执行顺序是先保存动态对象，接着保存表数据，最后执行本SQL）</param>
        /// <param name="sqlParameters">执行SQL语句的参数，适用于beforeSql和afterSql两种</param>
        public void DataSaveWithWait(int connNo = 0, string beforeSql = "", string afterSql = "", List<EDbParameter> sqlParameters = null)
        {
            PageFrame.DataSaveWithWait(connNo, beforeSql, afterSql, sqlParameters);
        }

        /// <summary>
        /// 关闭界面
        /// </summary>
        void IPageBaseIntf.Close()
        {
            // Routes through Window.Close, so OnClosing and the modified-data prompt still apply.
            Close();
        }
        #endregion

        /// <summary>
        /// 皮肤改变函数
        /// </summary>
        /// <param name="skin">新皮肤</param>
        public virtual void OnSkinChanged(ISkinIntf skin)
        {
        }

        /// <summary>
        /// 处理界面控件模板
        /// </summary>
        public override void OnApplyTemplate()
        {
            // Parts are looked up with as, so a missing part yields null; btnCaption is used
            // without a check and must exist in the template.
            base.OnApplyTemplate();
            _grdMain = Template.FindName("grdMain", this) as Grid;
            _grdContent = Template.FindName("grdContent", this) as WpfWaitHelper;
            ScaleTransform contentScaler = Template.FindName("ContentScaler", this) as ScaleTransform;
            // A new frame is created each time the template is applied, with a fresh wait count
            // and empty data collections.
            _pageFrame = new PageFrame(this, _grdContent, contentScaler);

            _topRow = Template.FindName("TopRow", this) as RowDefinition;
            _topTitle = Template.FindName("TopTitle", this) as Border;
            // Applies title visibility that may have been set before the template existed.
            SetTopRowShow();

            _captionButtons = Template.FindName("btnCaption", this) as CaptionButtons;
            _captionButtons.HasMaximize = HasMaximize;
            _captionButtons.HasMinimize = HasMinimize;
            _winIcon = Template.FindName("WinIcon", this) as WindowIcon;
            // Passing null applies the state-dependent margins without calling the base handler,
            // so no StateChanged event is raised.
            OnStateChanged(null);
        }

        /// <summary>
        /// Loaded can fire more than once in WPF, so the handler removes itself and runs only once.
        /// </summary>
        private void PageBase_Loaded(object sender, RoutedEventArgs e)
        {
            Loaded -= PageBase_Loaded;
            try
            {
                InternalSet();
                // This is the only call to OnSkinChanged in this class, made once at load with the
                // current skin before PageLoaded.
                OnSkinChanged(SkinManager.CurrentSkin);
                PageLoaded(e);
            }
            finally
            {
                // PageBase is notified even if InternalSet, OnSkinChanged or PageLoaded throws;
                // the exception still propagates.
                PageBase.OnInternalLoaded(this);
            }
        }

        /// <summary>
        /// 集中赋值管理处理
        /// </summary>
        private void InternalSet()
        {
            // PageMenuID is resolved in order: a value already set, then the context's MENU_ID,
            // then the class name. MENU_ID may be a number or a numeric string, since it is parsed
            // from its ToString.
            if (PageMenuID <= 0)
            {
                object objId = TelleraContext["MENU_ID"];
                int pageMenuID;
                if (objId != null && Int32.TryParse(objId.ToString(), out pageMenuID))
                {
                    PageMenuID = pageMenuID;
                }
            }
            if (PageMenuID <= 0)
            {
                // The first "Tellera" plus digits in the class name gives the id. For example,
                // Tellera1203Edit gives 1203, the digits after "Tellera".
                Regex reg = new Regex(@"Tellera\d+");
                // GetType gives the runtime subclass, so the derived window's own class name is
                // searched, not WindowBase.
                Match resultMath = reg.Match(GetType().Name);
                if (resultMath.Success)
                {
                    PageMenuID = int.Parse(resultMath.Value.Substring("Tellera".Length));
                }
            }
            if (String.IsNullOrEmpty(Title))
            {
                Title = PageFrame.SDefaultPageTitle;
            }
            if (PageMenuID > 0)
            {
                // The menu log is written only when a positive id was resolved.
                GlobalService.WriteMenuLog(PageMenuID); //记录菜单日志
            }
        }

        /// <summary>
        /// 附加的界面加载完成后需要做的操作
        /// </summary>
        /// <param name="e">路由事件参数</param>
        protected virtual void PageLoaded(RoutedEventArgs e)
        {
        }

        #region override内部虚函数
        /// <summary>
        /// 以非对话框形式打开的处理
        /// </summary>
        /// <param name="owner">父窗口</param>
        public void Show(Window owner)
        {
            // A null owner falls back to MainWindow, so the window stays owned.
            if (owner == null)
            {
                owner = MainWindow;
            }
            this.Owner = owner;
            base.Show();
        }

        /// <summary>
        /// 以对话框形式打开的处理
        /// </summary>
        /// <param name="owner">父窗口</param>
        public bool ShowDialog(Window owner)
        {
            if (owner == null)
            {
                owner = MainWindow;
            }
            Owner = owner;
            // ShowDialog returns a nullable bool; only true counts, so both false and null give
            // false.
            return base.ShowDialog() == true;
        }

        /// <summary>
        /// 关闭前判断数据
        /// </summary>
        /// <param name="e">取消关闭参数</param>
        protected override void OnClosing(CancelEventArgs e)
        {
            if (!IsCanClose())
            {
                // On cancel the base handler isn't called, so Closing subscribers never see that
                // attempt.
                e.Cancel = true;
            }
            else
            {
                base.OnClosing(e);
            }
        }

        /// <summary>
        /// 关闭后将焦点交还父窗口
        /// </summary>
        /// <param name="e">事件参数</param>
        protected override void OnClosed(EventArgs e)
        {
            // The owner is refocused first, then PageBase is notified, then base raises Closed, so
            // Closed handlers run last.
            if (Owner != null)
            {
                Owner.Focus();
            }
            else
            {
                MainWindow.Focus();
            }
            PageBase.OnInternalClosed(this);
            base.OnClosed(e);
        }

        /// <summary>
        /// 状态改变时的虚函数
        /// </summary>
        /// <param name="e">事件参数</param>
        protected override void OnStateChanged(EventArgs e)
        {
            // A null argument comes from OnApplyTemplate; only a real state change passes through
            // to the base handler.
            if (e != null)
            {
                base.OnStateChanged(e);
            }
            // _topTitle stands in for "template applied"; _winIcon and _grdContent are then used
            // without their own checks.
            if (_topTitle != null)
            {
                _topTitle.Margin = TitleBorder;
                _winIcon.Margin = IconMargin;

                _grdContent.Margin = ContentMargin;
            }
        }

        /// <summary>
        /// 键盘事件处理
        /// </summary>
        /// <param name="e">参数</param>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            // The base handler and PageBase see the key before Enter-to-tab handling; marking it
            // handled keeps it from other handlers.
            PageBase.MainHelp_KeyDown(this, e);
            if (IsEnterToTab && Dorsavo.Controls.WpfCtrlUtils.IsCanSelectNext(e))
            {
                e.Handled = true;
                Dorsavo.Controls.WpfCtrlUtils.SelectNextControl();
            }
        }

        #endregion

        /// <summary>
        /// 工具函数，快速以对话框方式打开指定的窗口
        /// </summary>
        /// <typeparam name="T">窗口类型</typeparam>
        /// <param name="owner">该窗口父窗口</param>
        /// <param name="args">窗口构造函数的参数</param>
        /// <returns>是否确认打开界面处理数据</returns>
        public static bool ShowDialog<T>(Window owner, params object[] args) where T : WindowBase
        {
            // Activator picks the constructor that matches args. For example, passing one
            // TelleraContext selects a subclass constructor taking an TelleraContext.
            return ((T)Activator.CreateInstance(typeof(T), args)).ShowDialog(owner);
        }

        /// <summary>
        /// 工具函数，快速打开指定的窗口
        /// </summary>
        /// <typeparam name="T">窗口类型</typeparam>
        /// <param name="owner">该窗口父窗口</param>
        /// <param name="closedCallback">关闭后回调函数</param>
        /// <param name="args">窗口构造函数的参数</param>
        public static void Show<T>(Window owner, Action<T> closedCallback, params object[] args) where T : WindowBase
        {
            Type TType = typeof(T);
            // Activator needs a public constructor matching args, otherwise it throws before any
            // window is shown.
            T win = (T)Activator.CreateInstance(TType, args);
            if (closedCallback != null)
            {
                // The callback is subscribed before showing, so it fires from Closed with the
                // window instance.
                win.Closed += (sender, e) =>
                {
                    closedCallback(win);
                };
            }
            // ShowDialog makes this modal despite the method's name. The call returns only after
            // the window closes, and by then closedCallback has already run.
            win.ShowDialog(owner);
        }
    }
}
