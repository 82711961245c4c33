/*
 * Base class for modules whose template has a title bar with an icon, a title text, two link
 * buttons and a grid for extra elements. Each property setter stores its value in a field and, if
 * the template part has already been found, pushes the value to it at once. OnApplyTemplate looks
 * up the named parts and applies the stored values, so values set before the template exists are
 * not lost. Elements passed to AddTitleElement before the title grid exists wait in a list and are
 * appended once the grid is found. Link clicks are wired only when the owning container is present
 * and not in edit mode, and they go to virtual handlers that subclasses override.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using Dorsavo.Controls;

namespace Dorsavo.HomeModule
{
    /// <summary>
    /// 用于带标题的区块基类
    /// </summary>
    public abstract class TelleraTitleModule : TelleraModuleBase
    {
        #region 静态构造函数
        /// <summary>
        /// Re-keys the default style to TelleraTitleModule so the theme style for this type supplies
        /// the template holding the named parts below.
        /// </summary>
        static TelleraTitleModule()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(TelleraTitleModule), new FrameworkPropertyMetadata(typeof(TelleraTitleModule)));
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        public TelleraTitleModule()
        {
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="container"></param>
        /// <param name="moduleNum"></param>
        public TelleraTitleModule(Dorsavo.HomeModule.ModuleContainer container, int moduleNum)
            : base(container, moduleNum)
        {
        }
        #endregion

        #region 属性与方法
        /// <summary>
        /// Template parts stay null until OnApplyTemplate finds them by name; until then the
        /// setters only update the backing fields.
        /// </summary>
        private ImageBrush _titleBackground;
        private Image _iconImage;
        private Uri _iconUri;
        private TextBlock _titleTextBlock;

        private TelleraLinkLabel _linkButton1;
        private TelleraLinkLabel _linkButton2;
        /// <summary>
        /// Backing values for the link buttons; both buttons start empty and collapsed until a
        /// subclass sets them.
        /// </summary>
        private object _linkButton1Content = "";
        private Visibility _linkButton1Visible = Visibility.Collapsed;
        private object _linkButton2Content = "";
        private Visibility _linkButton2Visible = Visibility.Collapsed;

        /// <summary>
        /// Title elements added before the template was applied, held until the title grid can take
        /// them.
        /// </summary>
        private List<FrameworkElement> _dummyList;
        private Grid _grdTitle;

        /// <summary>
        /// 标题区块的布局容器
        /// </summary>
        public Grid TitleGrid
        {
            get { return _grdTitle; }
        }

        /// <summary>
        /// 标题区块的背景图刷
        /// </summary>
        public ImageBrush TitleBackground
        {
            get { return _titleBackground; }
        }

        /// <summary>
        /// 标题前面的图片
        /// </summary>
        public Uri IconUri
        {
            get { return _iconUri; }
            set
            {
                _iconUri = value;
                if (_iconImage != null)
                {
                    _iconImage.BeginInit();
                    // A null URI clears the image instead of building a BitmapImage.
                    _iconImage.Source = value == null ? null : new BitmapImage(value);
                    _iconImage.EndInit();
                }
            }
        }

        /// <summary>
        /// 区块的名称
        /// </summary>
        public override string ModuleName
        {
            get { return base.ModuleName; }
            set
            {
                // The name is stored by the base class first, so it can be applied to the title
                // text when the template arrives later.
                base.ModuleName = value;
                if (_titleTextBlock != null)
                {
                    _titleTextBlock.Text = value;
                }
            }
        }

        /// <summary>
        /// 右侧链接按钮的内容
        /// </summary>
        public object LinkButton1Content
        {
            get { return _linkButton1Content; }
            set
            {
                _linkButton1Content = value;
                if (_linkButton1 != null)
                {
                    _linkButton1.Content = value;
                }
            }
        }

        /// <summary>
        /// 右侧链接按钮是否可见
        /// </summary>
        public Visibility LinkButton1Visible
        {
            get { return _linkButton1Visible; }
            set
            {
                _linkButton1Visible = value;
                if (_linkButton1 != null)
                {
                    _linkButton1.Visibility = value;
                }
            }
        }

        /// <summary>
        /// 右侧链接按钮的内容
        /// </summary>
        public object LinkButton2Content
        {
            get { return _linkButton2Content; }
            set
            {
                _linkButton2Content = value;
                if (_linkButton2 != null)
                {
                    _linkButton2.Content = value;
                }
            }
        }

        /// <summary>
        /// 右侧链接按钮是否可见
        /// </summary>
        public Visibility LinkButton2Visible
        {
            get { return _linkButton2Visible; }
            set
            {
                _linkButton2Visible = value;
                if (_linkButton2 != null)
                {
                    _linkButton2.Visibility = value;
                }
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Without a template no part is looked up, so the setters keep only storing values.
            if (Template == null)
            {
                return;
            }

            this._titleBackground = Template.FindName("TitleBackground", this) as ImageBrush;

            this._iconImage = Template.FindName("IconImage", this) as Image;
            if (_iconUri != null && _iconImage != null)
            {
                _iconImage.BeginInit();
                _iconImage.Source = new BitmapImage(this._iconUri);
                _iconImage.EndInit();
            }


            this._titleTextBlock = Template.FindName("TitleTextBlock", this) as TextBlock;
            if (this._titleTextBlock != null)
            {
                this._titleTextBlock.Text = this.ModuleName;
            }

            // 取出右侧链接按钮
            this._linkButton1 = Template.FindName("LinkButton1", this) as TelleraLinkLabel;
            if (_linkButton1 != null)
            {
                // A missing container also skips the click wiring, so the button shows its content
                // and visibility but raises nothing to the handlers.
                if (Container != null && !Container.IsEditMode)
                {
                    _linkButton1.Click += LinkButton1_Click;
                }
                _linkButton1.Content = this._linkButton1Content;
                _linkButton1.Visibility = this._linkButton1Visible;
            }

            // 取出右侧链接按钮
            this._linkButton2 = Template.FindName("LinkButton2", this) as TelleraLinkLabel;
            if (_linkButton2 != null)
            {
                if (Container != null && !Container.IsEditMode)
                {
                    _linkButton2.Click += LinkButton2_Click;
                }
                _linkButton2.Content = this._linkButton2Content;
                _linkButton2.Visibility = this._linkButton2Visible;
            }

            // 取出标题区块的布局容器
            this._grdTitle = Template.FindName("grdTitle", this) as Grid;
            // Queued elements are added in the order they were given, then the list is cleared so
            // a later template pass cannot add them twice.
            if (_dummyList != null && this._grdTitle != null)
            {
                foreach (var element in _dummyList)
                {
                    AddElementToTitle(element);
                }
                this._dummyList.Clear();
            }
        }

        private void AddElementToTitle(FrameworkElement element)
        {
            // Each element gets its own new Auto-width column at the right end; with two existing
            // columns, the element goes into column 2.
            _grdTitle.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = GridLength.Auto
            });
            Grid.SetColumn(element, this._grdTitle.ColumnDefinitions.Count - 1);
            _grdTitle.Children.Add(element);
        }

        protected void AddTitleElement(FrameworkElement element)
        {
            if (_grdTitle == null)
            {
                if (_dummyList == null)
                {
                    _dummyList = new List<FrameworkElement>();
                }
                // Duplicates are only filtered while elements are queued; once the grid exists,
                // each call adds a column.
                if (!_dummyList.Contains(element))
                {
                    _dummyList.Add(element);
                }
                return;
            }

            AddElementToTitle(element);
        }

        /// <summary>
        /// Empty by default; subclasses override these to react to the link buttons.
        /// </summary>
        protected virtual void LinkButton1_Click(object sender, RoutedEventArgs e)
        {
        }

        protected virtual void LinkButton2_Click(object sender, RoutedEventArgs e)
        {
        }
        #endregion
    }
}
