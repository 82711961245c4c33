/*
 * Previews print pages one at a time in a maximized window and sends all of them to a PrintDialog
 * on request. Callers fill AllPrintPages, and GoFirst, which also runs on load, shows the first
 * page in ccContent. The navigation buttons move _previewIndex within the list, and
 * ShowPageContent redraws the page and the counter. Print raises the cancellable Printing event,
 * can show the dialog first, prints every page with PrintVisual, then always restores the preview
 * and raises Printed with any caught exception. The adjust button toggles a hidden DataGrid and
 * raises internal begin and end events, disabling printing and navigation while adjusting.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Dorsavo.Windows;

namespace Dorsavo.Controls
{
    /// <summary>
    /// 打印预览窗口
    /// </summary>
    public partial class VisualPrintViewer : WindowBase
    {
        /// <summary>
        /// One dialog is reused for every print, so choices made in ShowDialog carry over to later
        /// prints from this window.
        /// </summary>
        private PrintDialog _printDialog;
        /// <summary>
        /// 当前预览页码
        /// </summary>
        private int _previewIndex;
        /// <summary>
        /// 页面页边距
        /// </summary>
        private Thickness _pageMargins;
        private bool _isShowSetting;
        private bool _isShowAdjust;
        private string _documentName;
        private bool _isPrinting;

        /// <summary>
        /// 建立一个打印预览窗口
        /// </summary>
        /// <param name="printDialog"></param>
        internal VisualPrintViewer(PrintDialog printDialog)
        {
            InitializeComponent();
            SelfInit(printDialog);
        }

        /// <summary>
        /// 建立一个打印预览窗口
        /// </summary>
        public VisualPrintViewer()
            : this(new PrintDialog())
        { }

        /// <summary>
        /// Sets defaults through the property setters so the content padding, button visibility and
        /// window title update at once. It runs after InitializeComponent because those setters
        /// touch named controls.
        /// </summary>
        private void SelfInit(PrintDialog printDialog)
        {
            WindowState = WindowState.Maximized;
            HasMinimize = false;
            dgDataTemplate.Visibility = Visibility.Collapsed;

            PageMargins = new Thickness(25);
            IsShowSetting = false;
            IsShowAdjust = false;
            _printDialog = printDialog;
            DocumentName = "示例文档打印";
            AllPrintPages = new List<FrameworkElement>();
        }

        #region 事件

        /// <summary>
        ///  打印是发生
        /// </summary>
        public event EventHandler<CancelEventArgs> Printing;
        /// <summary>
        ///  打印后发生
        /// </summary>
        public event EventHandler<ExceptionEventArgs> Printed;
        /// <summary>
        /// 打印设置
        /// </summary>
        public event Action<VisualPrintViewer> PrintSetting;
        /// <summary>
        /// 调整表格列开始
        /// </summary>
        internal event Action<VisualPrintViewer, DataGrid> AdjustGridBegining;
        /// <summary>
        /// 调整表格列结束
        /// </summary>
        internal event Action<VisualPrintViewer, DataGrid> AdjustGridEnded;

        #endregion

        /// <summary>
        /// 页边距
        /// </summary>
        protected Thickness PageMargins
        {
            // The margin is applied as padding on the content host, so previews show each page
            // inset, by 25 by default.
            get => _pageMargins;
            set
            {
                _pageMargins = value;
                ccContent.Padding = value;
            }
        }

        /// <summary>
        /// 是否显示打印设置按钮
        /// </summary>
        public bool IsShowSetting
        {
            get => _isShowSetting;
            set
            {
                _isShowSetting = value;
                if (value)
                {
                    btnSet.Visibility = Visibility.Visible;
                }
                else
                {
                    btnSet.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// 是否显示调整数据按钮
        /// </summary>
        internal bool IsShowAdjust
        {
            get => _isShowAdjust;
            set
            {
                _isShowAdjust = value;
                if (value)
                {
                    btnAdjust.Visibility = Visibility.Visible;
                }
                else
                {
                    btnAdjust.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Document的名称
        /// </summary>
        public string DocumentName
        {
            get => _documentName;
            set
            {
                _documentName = value;
                // A blank or whitespace name gives the bare title. The name is also passed to
                // PrintVisual as the job description.
                if (!string.IsNullOrWhiteSpace(value))
                {
                    Title = "打印预览 - " + value;
                }
                else
                {
                    Title = "打印预览";
                }
            }
        }

        /// <summary>
        /// 所有要打印的页面内容
        /// </summary>
        public List<FrameworkElement> AllPrintPages { get; private set; }

        /// <summary>
        /// 是否正在打印
        /// </summary>
        public bool IsPrinting
        {
            get => _isPrinting;
            // The setter is internal; OnClosing reads the flag to keep the window open while
            // printing.
            internal set
            {
                _isPrinting = value;
                if (value)
                {
                    txtPrompt.Text = "正在打印，请等待。。。";
                }
                else
                {
                    txtPrompt.Text = string.Empty;
                }
            }
        }

        /// <summary>
        /// 打印
        /// </summary>
        /// <param name="isShowDialog">打印之前是否显示打印设置</param>
        public void Print(bool isShowDialog = false)
        {
            // The checks run in order: an empty list warns and stops, a Printing handler can
            // cancel, and a declined dialog stops the print. All three happen before any state
            // changes.
            if (AllPrintPages.Count == 0)
            {
                ShowWarning("没有可打印的内容！");
                return;
            }
            if (Printing != null)
            {
                CancelEventArgs e1 = new CancelEventArgs();
                Printing(this, e1);
                if (e1.Cancel) return;
            }
            if (isShowDialog)
            {
                if (_printDialog.ShowDialog() != true)
                    return;
            }
            // Holds any exception from printing so it can be handed to Printed instead of
            // propagating.
            object ex = null;
            IsPrinting = true;
            btnPrint.IsEnabled = false;
            ShowWaitPrompt("正准备打印, 请等待...");
            try
            {
                // 清除是为了防止打印的时候卡死
                ccContent.Content = null;
                // Each page goes through its own PrintVisual call, so N pages make N jobs named
                // DocumentName. The prompt shows, for example, 2/5 while the second of five pages
                // prints.
                for (int i = 0; i < AllPrintPages.Count; i++)
                {
                    txtPrompt.Text = $"正在打印{i + 1}/{AllPrintPages.Count}, 请等待...";
                    ShowWaitPrompt(txtPrompt.Text);
                    _printDialog.PrintVisual(AllPrintPages[i], DocumentName);
                }
            }
            catch (System.Exception ex2)
            {
                ex = ex2;
            }
            finally
            {
                CloseWaitPrompt();
                // Puts back the page that was on screen before it was cleared above; this runs
                // even after a failure.
                ccContent.Content = AllPrintPages[_previewIndex];
                btnPrint.IsEnabled = true;
                IsPrinting = false;
                if (Printed != null)
                {
                    // Printed receives null when every page printed, or the exception that stopped
                    // the loop.
                    ExceptionEventArgs printedEvent = new ExceptionEventArgs(ex);
                    Printed(this, printedEvent);
                }
            }
        }

        /// <summary>
        /// 页面加载完成之后，开始显示第一页打印内容
        /// </summary>
        public void GoFirst()
        {
            // Resets to page 0 even when the list is empty, but shows content only when pages
            // exist, so ShowPageContent never indexes an empty list.
            _previewIndex = 0;
            if (AllPrintPages.Count > 0)
                ShowPageContent();
        }

        protected override void PageLoaded(RoutedEventArgs e)
        {
            GoFirst();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            if (IsPrinting)
            {
                e.Cancel = true;
                return;
            }
            base.OnClosing(e);
        }

        #region 页码控制

        /// <summary>
        /// 打印
        /// </summary>
        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            Print(true);
        }

        /// <summary>
        /// 打印设置
        /// </summary>
        private void btnSet_Click(object sender, RoutedEventArgs e)
        {
            PrintSetting?.Invoke(this);
        }

        /// <summary>
        /// 调整表格数据
        /// </summary>
        private void btnAdjust_Click(object sender, RoutedEventArgs e)
        {
            // The button's Tag holds the mode: null or 0 means not adjusting and 1 means
            // adjusting. A Tag of 0 therefore disables the print, settings and navigation buttons
            // while the template grid is shown, and the next click enables them again.
            var tagVal = Dorsavo.DataSource.DbValueConvert.ToInt32(btnAdjust.Tag ?? 0, 0);
            btnPrint.IsEnabled = tagVal != 0;
            btnSet.IsEnabled = btnPrint.IsEnabled;
            btnFirst.IsEnabled = btnPrint.IsEnabled;
            btnPrev.IsEnabled = btnPrint.IsEnabled;
            btnNext.IsEnabled = btnPrint.IsEnabled;
            btnLast.IsEnabled = btnPrint.IsEnabled;
            if (tagVal == 0)
            {
                btnAdjust.Tag = 1;
                btnAdjust.Content = "结束调整";
                dgDataTemplate.Visibility = Visibility.Visible;
                // Handlers receive the template DataGrid that has just become visible.
                AdjustGridBegining?.Invoke(this, dgDataTemplate);
            }
            else
            {
                btnAdjust.Tag = 0;
                btnAdjust.Content = "调整列宽";
                dgDataTemplate.Visibility = Visibility.Collapsed;
                AdjustGridEnded?.Invoke(this, dgDataTemplate);
            }
        }

        private void btnFirst_Click(object sender, RoutedEventArgs e)
        {
            if (AllPrintPages.Count > 0)
            {
                _previewIndex = 0;
                ShowPageContent();
            }
        }

        private void btnPrev_Click(object sender, RoutedEventArgs e)
        {
            if (_previewIndex > 0)
            {
                _previewIndex--;
                ShowPageContent();
            }
        }

        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            // Stops at the last page; with 3 pages and index 2, 3 < 3 is false and nothing
            // changes.
            if (_previewIndex + 1 < AllPrintPages.Count)
            {
                _previewIndex++;
                ShowPageContent();
            }
        }

        private void btnLast_Click(object sender, RoutedEventArgs e)
        {
            if (AllPrintPages.Count > 0)
            {
                _previewIndex = AllPrintPages.Count - 1;
                ShowPageContent();
            }
        }

        /// <summary>
        ///  显示当前页内容
        /// </summary>
        private void ShowPageContent()
        {
            // Shows the page at _previewIndex with a one-based counter; index 0 of 4 pages gives
            // 1/4. Callers must make sure the list is not empty.
            ccContent.Content = AllPrintPages[_previewIndex];
            txtPages.Text = $"{_previewIndex + 1}/{AllPrintPages.Count}";
        }

        #endregion

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }

    /// <summary>
    /// 打印异常事件的事件数据
    /// </summary>
    public class ExceptionEventArgs : EventArgs
    {
        /// <summary>
        /// Exception is typed as object and is null when Print finished without an error.
        /// </summary>
        public ExceptionEventArgs(object exception)
        {
            this.Exception = exception;
        }

        /// <summary>
        /// 异常信息对象
        /// </summary>
        public object Exception { get; private set; }
    }
}
