/*
 * Page navigator with first, previous, next and last buttons and a page-number box. User
 * navigation goes through the PageIndex setter, which raises PageChanged with the new and old page
 * and PageSize. SetEnabled then refreshes the controls from the new values. Lowering PageCount
 * clamps the index directly without raising the event. Typing in the box keeps only digits, and
 * Enter tries to jump to the typed page.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Dorsavo.Controls
{
    /// <summary>
    /// 定义一个数据分页控件；
    /// 可以响应键盘事件，输入相应页数后，回车进行页面转换；
    /// 点击按钮进行页面转换；
    /// </summary>
    public partial class TelleraDataPager : UserControl
    {
        #region Fields

        /// <summary>
        /// Page numbers start at 1; 0 means no page has been chosen yet.
        /// </summary>
        private int _pageIndex;
        /// <summary>
        /// Starts at -1 so that SelfInit's PageCount = 0 differs from it, which makes the setter
        /// fill in the labels and button states.
        /// </summary>
        private int _pageCount = -1;
        private int _pageSize = 1;

        #endregion

        #region Ctor

        /// <summary>
        /// 构造类的实例；
        /// 初始化缓冲类对象；
        /// </summary>
        public TelleraDataPager()
        {
            this.InitializeComponent();
            SelfInit();
        }
        /// <summary>
        /// 初始化本类对象
        /// </summary>
        private void SelfInit()
        {
            this.edtPageIndex.IsEnabled = false;
            this.btnFirst.IsEnabled = false;
            this.btnPrev.IsEnabled = false;
            this.btnNext.IsEnabled = false;
            this.btnLast.IsEnabled = false;

            this.PageCount = 0;

            this.btnFirst.Click += (sender) =>
            {
                if (_pageCount > 0)
                {
                    this.PageIndex = 1;     // 此时应该跳转到第1页
                }
            };
            this.btnPrev.Click += (sender) =>
            {
                if (_pageCount > 1 && _pageIndex > 1)
                {
                    // 到此，当前页应该只能是>1
                    this.PageIndex = _pageIndex - 1;
                }
            };
            this.btnNext.Click += (sender) =>
            {
                if (_pageCount > 1 && _pageIndex < _pageCount)
                {
                    // 到此，当前页应该只能是<PageCount
                    this.PageIndex = _pageIndex + 1;
                }
            };
            this.btnLast.Click += (sender) =>
            {
                if (_pageCount > 0)
                {
                    this.PageIndex = _pageCount;
                }
            };
        }

        #endregion

        #region Props

        /// <summary>
        /// 总页数
        /// </summary>
        public int PageCount
        {
            get { return _pageCount; }
            set
            {
                // Negative and unchanged counts are ignored. The index is clamped without raising
                // PageChanged: with page 5 shown, setting 3 moves to page 3 silently. Raising the
                // count leaves the index where it is, so after a change from 0 to 10 the index
                // stays 0, with Next and Last enabled and First disabled.
                if (_pageCount != value && value >= 0)
                {
                    _pageCount = value;
                    if (_pageIndex > value)
                        _pageIndex = value;
                    this.edtPageIndex.Text = _pageIndex.ToString();
                    this.lblPageCount.Text = string.Format("页/共{0}页", _pageCount);
                    SetEnabled();
                }
            }
        }
        /// <summary>
        /// 当前页码。
        /// </summary>
        public int PageIndex
        {
            get { return _pageIndex; }
            set
            {
                // Accepts only 1..PageCount and raises PageChanged even when value equals the
                // current page, as happens when First is clicked on page 1.
                if (value > 0 && value <= _pageCount)
                {
                    int oldPageIndex = _pageIndex;
                    _pageIndex = value;
                    this.edtPageIndex.Text = _pageIndex.ToString();
                    // 触发页码变化事件
                    if (PageChanged != null)
                    {
                        PageChanged(this, new PageChangedEventArgs(_pageIndex, oldPageIndex, _pageSize));
                    }
                    SetEnabled();
                }
            }
        }
        /// <summary>
        /// 每页记录数
        /// </summary>
        public int PageSize
        {
            get { return _pageSize; }
            set
            {
                // Only positive values are kept; the size is used here only to pass it on in
                // PageChanged.
                if (_pageSize != value && value > 0)
                {
                    _pageSize = value;
                }
            }
        }
        /// <summary>
        /// Also paints the inner border, which otherwise covers the control's own background. This
        /// applies only through references typed as TelleraDataPager.
        /// </summary>
        public new Brush Background
        {
            get { return base.Background; }
            set
            {
                if (base.Background != value)
                {
                    base.Background = value;
                    this.LayoutRoot.Background = value;
                }
            }
        }
        public new Brush BorderBrush
        {
            // Border brush and thickness go to the inner LayoutRoot border only, leaving the
            // control's own border properties untouched.
            get { return this.LayoutRoot.BorderBrush; }
            set { this.LayoutRoot.BorderBrush = value; }
        }
        public new Thickness BorderThickness
        {
            get { return this.LayoutRoot.BorderThickness; }
            set { this.LayoutRoot.BorderThickness = value; }
        }

        /// <summary>
        /// First is enabled whenever a page is chosen, Previous from page 2 on, and Next and Last
        /// while the index is below the count; the box is usable once any page exists.
        /// </summary>
        private void SetEnabled()
        {
            this.edtPageIndex.IsEnabled = _pageCount > 0;
            this.btnFirst.IsEnabled = _pageIndex > 0;
            this.btnPrev.IsEnabled = _pageIndex > 1;
            this.btnNext.IsEnabled = _pageIndex < _pageCount;
            this.btnLast.IsEnabled = _pageIndex < _pageCount;
        }
        #endregion

        #region Events

        /// <summary>
        /// 页面触发事件
        /// </summary>
        public event PageChangedEventHandler PageChanged;
        private void edtPageIndex_KeyUp(object sender, KeyEventArgs e)
        {
            // Each non-Enter key release rewrites the text: 1a2 becomes 12, and text with no
            // digits is replaced by the current page number.
            if (e.Key != Key.Enter)
            {
                // 未按回车，只允许数字
                string strValue = this.edtPageIndex.Text;
                string strRet = string.Empty;
                foreach (char c in strValue)
                {
                    // 只允许数字
                    if ((c >= '0' && c <= '9'))
                        strRet += c;
                }
                if (strRet == string.Empty)
                    strRet = _pageIndex.ToString();
                this.edtPageIndex.Text = strRet;
                return;
            }
            // 按回车了，检测可以允许跳转
            this.SetCurrPage(this.edtPageIndex.Text);
        }
        #endregion

        #region Methods : private

        private void SetCurrPage(string value)
        {
            try
            {
                // The text is usually digits only after the filtering on key release, but
                // int.Parse still throws for values beyond int range, such as 99999999999, which
                // ends in the message box; in-range numbers outside 1..PageCount just restore the
                // current page.
                int newPageIndex = int.Parse(value);
                if (newPageIndex > 0 && newPageIndex <= _pageCount)
                {
                    this.PageIndex = newPageIndex;
                }
                else
                {
                    this.edtPageIndex.Text = _pageIndex.ToString();
                }
            }
            catch
            {
                MessageBox.Show(string.Format("\"{0}\"不是正确的页数！", value), "分页控件");
            }
        }

        #endregion
    }
}
