/*
 * Button that shows an icon chosen by IconType. For built-in types it loads a PNG from the
 * library's ButtonImages resource folder, named after the type; for Custom it uses a
 * caller-supplied stream or URI. Each setter of IconType, IconStream or IconUri rebuilds the
 * BitmapImage through ShowButtonIcon. Bindings learn of the new IconSource, IconVisibility and
 * Orientation through PropertyChanged. If no Content is set by load time, the button's text
 * becomes the enum description of IconType.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.IO;


namespace Dorsavo.Controls
{
    /// <summary>
    /// 自定义工具按钮.
    /// </summary>
    public class TelleraToolButton : TelleraButton, INotifyPropertyChanged
    {
        private Visibility _iconVisibility;
        /// <summary>
        /// 图标显示状态
        /// </summary>
        public Visibility IconVisibility
        {
            get { return _iconVisibility; }
            // Raises PropertyChanged on every set, even when the value is unchanged.
            set 
            {
                _iconVisibility = value;
                OnPropertyChanged("IconVisibility");
            }
        }

        private Orientation _orientation;
        public Orientation Orientation
        {
            get { return _orientation;}
            set 
            {
                _orientation = value;
                OnPropertyChanged("Orientation");
            }
        }

        private Stream _iconStream;
        /// <summary>
        /// 获取或设置图标的流.
        /// </summary>
        public Stream IconStream
        {
            get { return _iconStream; }
            set 
            {
                _iconStream = value;
                // Setting the stream rebuilds the icon at once. When IconType is Custom, the
                // stream is used ahead of IconUri.
                ShowButtonIcon();
            }
        }

        private Uri _iconUri;
        /// <summary>
        /// 获取或设置图标的地址.
        /// </summary>
        public Uri IconUri
        {
            get { return _iconUri; }
            set 
            {
                _iconUri = value;
                ShowButtonIcon();
            }
        }

        private TelleraIconType _iconType;
        /// <summary>
        /// 获取或设置图标的类型.
        /// </summary>
        public TelleraIconType IconType
        {
            get { return _iconType; }
            set 
            {
                // Unlike IconStream and IconUri, which rebuild the icon on every set, IconType
                // rebuilds it only on a real change.
                if (value != _iconType) {
                    _iconType = value;
                    ShowButtonIcon();
                }
            }
        }

        private BitmapImage _iconSource;
        /// <summary>
        /// 获取用来显示的图标资源
        /// </summary>
        public BitmapImage IconSource
        {
            get { return _iconSource; }
        }

        static TelleraToolButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TelleraToolButton),
                new FrameworkPropertyMetadata(typeof(TelleraToolButton)));
        }

        public TelleraToolButton()
        {
            Loaded += TelleraToolButton_Loaded;
        }

        private void TelleraToolButton_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs once. Content set before load, including in markup, is kept; only an empty
            // button takes the description of IconType as it stands at load time.
            this.Loaded -= TelleraToolButton_Loaded;
            if (this.Content == null) {
                this.Content = Utils.ReflectUtils.GetEnumDescription(_iconType);
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// This string overload is separate from the dependency-property OnPropertyChanged that the
        /// inherited IsDataReadOnly setter calls.
        /// </summary>
        protected virtual void OnPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null) {
                PropertyChangedEventArgs e = new PropertyChangedEventArgs(propertyName);
                PropertyChanged(this, e);
            }
        }
        private void ShowButtonIcon()
        {
            // A Custom type with neither a stream nor a URI has nothing to load, so the
            // previous IconSource stays as it is.
            if (_iconType == TelleraIconType.Custom &&
                _iconStream == null && 
                _iconUri == null) { 
                return;
            }
            BitmapImage tempStream = new BitmapImage();
            tempStream.BeginInit();
            // For Custom the stream wins over the URI; for any other type both the stream and the
            // URI are ignored.
            if (_iconType == TelleraIconType.Custom)
            {
                if (_iconStream != null)
                {
                    tempStream.StreamSource = _iconStream;
                }
                else
                {
                    tempStream.UriSource = _iconUri;
                }
            }
            else
            {
                // The file name is the lowercased enum member name: a member named Abc loads
                // ButtonImages/abc.png from the library assembly.
                string tempUriStr = _iconType.ToString().ToLower();
                Uri tempUri = new Uri(String.Format("/Dorsavo.Client.Library;component/Images/ButtonImages/{0}.png",
                    tempUriStr), UriKind.Relative);
                tempStream.UriSource = tempUri;
            }
            tempStream.EndInit();
            // IconSource is replaced only after EndInit returns, so if loading throws, the
            // previous image stays.
            _iconSource = tempStream;
            OnPropertyChanged("IconSource");
        }

    }
}
