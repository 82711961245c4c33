/*
 * A content control that overlays a busy indicator. IsBusy shows or hides two template borders and
 * starts or stops an animated image, and BusyContent sets the prompt text. Both are plain CLR
 * properties, so they cannot be binding targets. Their values are kept in fields and pushed into
 * the template parts once OnApplyTemplate has found them.
 */
using System.Windows;
using System.Windows.Controls;

namespace Dorsavo.Controls
{
    public class WpfWaitHelper : System.Windows.Controls.ContentControl
    {
        static WpfWaitHelper()
        {
            // Points the default style key at this type, so a theme style for it supplies the
            // named overlay parts.
            System.Windows.FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(WpfWaitHelper),
                new FrameworkPropertyMetadata(typeof(WpfWaitHelper)));
        }

        public WpfWaitHelper()
            : base()
        {
        }

        #region ====属性定义====
        private string _busyContent = null;
        public string BusyContent
        {
            get
            {
                return _busyContent;
            }
            set
            {
                _busyContent = value;
                if (this._lblPrompt != null)
                    this._lblPrompt.Text = value;
            }
        }

        private bool _isBusy = false;
        public bool IsBusy
        {
            get
            {
                return _isBusy;
            }
            set
            {
                _isBusy = value;
                // _lblPrompt is set only by OnApplyTemplate. Before that, the value is just stored
                // and applied when the template loads.
                if (this._lblPrompt != null)
                    SetIsBusy();
            }
        }
        #endregion

        #region ====私有设置属性值====
        private void SetIsBusy()
        {
            if (this._isBusy == false)
            {
                this._bdrOpacity.Visibility = Visibility.Hidden;
                this._bdrPrompt.Visibility = Visibility.Hidden;
            }
            else
            {
                this._bdrOpacity.Visibility = Visibility.Visible;
                this._bdrPrompt.Visibility = Visibility.Visible;
            }
            // The animation runs only while busy, matching the borders' visibility.
            this._gifImage.IsRunning = this._isBusy;
        }
        #endregion

        #region ====模板子控件及参数====
        private Border _bdrOpacity;
        private Border _bdrPrompt;
        private TelleraGifImage _gifImage;
        private System.Windows.Controls.TextBlock _lblPrompt;
        /// <summary>
        /// Looks up the four named parts, then replays the stored prompt and busy state, so values
        /// set before the template loaded take effect.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _bdrOpacity = this.GetTemplateChild("PART_InnerOpacity") as Border;
            _bdrPrompt = this.GetTemplateChild("PART_InnerBorder") as Border;
            _gifImage = this.GetTemplateChild("PART_InnerGif") as TelleraGifImage;
            _lblPrompt = this.GetTemplateChild("PART_InnerPrompt") as System.Windows.Controls.TextBlock;
            _lblPrompt.Text = _busyContent;
            SetIsBusy();
        }
        #endregion
    }
}
