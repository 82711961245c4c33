/*
 * Supplies the caption-button strip with bindable state: the control is its own DataContext and
 * raises PropertyChanged so its markup re-reads the values. Some setters push a setting onto the
 * host window found by Window.GetWindow. After rendering, the control follows the window's
 * StateChanged event and re-announces the margin and the two icon visibilities, which are computed
 * from WindowState on each read.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Dorsavo.Controls;
using System.ComponentModel;

namespace Dorsavo.Windows
{
    /// <summary>
    /// CaptionButtons.xaml 的交互逻辑
    /// </summary>
    public sealed partial class CaptionButtons : UserControl,INotifyPropertyChanged
    {
        public CaptionButtons()
        {
            InitializeComponent();
            // Makes this control the binding source for its own markup.
            DataContext = this;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private bool _isVisible;
        public bool IsVisible
        {
            get
            {
                return _isVisible;
            }
            set
            {
                // Under a WindowBase, showing the buttons gives a 31-unit caption and hiding them
                // sets 0; under any other window, or before the control is in a window, only the
                // flag and the notification change.
                WindowBase window = Window.GetWindow(this)as WindowBase;
                if (window != null)
                {
                    window.CaptionHeight = value ? 31 : 0;
                }
                _isVisible = value;
                Notify("IsVisible");
            }
        }

        private bool hasMinimize = true;
        public bool HasMinimize
        {
            get
            {
                return hasMinimize;
            }
            set
            {
                hasMinimize = value;
                Notify("HasMinimize");
            }
        }

        private bool hasMaximize = true;
        public bool HasMaximize
        {
            get
            {
                return hasMaximize;
            }
            set
            {
                hasMaximize = value;
                // Allowing maximize allows resizing and disallowing it sets NoResize; with no
                // window yet, only the flag is stored.
                var window = Window.GetWindow(this);
                if (window != null)
                {
                    if (value)
                    {
                        window.ResizeMode = ResizeMode.CanResize;
                    }
                    else
                    {
                        window.ResizeMode = ResizeMode.NoResize;
                    }

                }
                Notify("HasMaximize");
            }
        }

        private bool hasClose = true;
        public bool HasClose
        {
            get
            {
                return hasClose;
            }
            set
            {
                hasClose = value;
                Notify("HasClose");
            }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            var window = Window.GetWindow(this);
            if (window != null)
            {
                // OnRender can run repeatedly, so removing before adding keeps this handler from
                // being attached more than once.
                window.StateChanged -= Window_StateChanged;
                window.StateChanged += Window_StateChanged;
            }
        }

        private void Window_StateChanged(object sender, EventArgs e)
        {

            // These properties have no backing field, so naming them makes bindings re-read them
            // for the new WindowState.
            Notify("ButtonMargin");
            Notify("MaximizeIconVisibility");
            Notify("RestoreIconVisibility");
        }

        /// <summary>
        /// Example: the right margin is 5 in a normal or minimized window and 2 when maximized.
        /// </summary>
        public Thickness ButtonMargin
        {
            get
            {
                if (Window.GetWindow(this).WindowState != WindowState.Maximized)
                {
                    return new Thickness(0,0, 5, 0);
                }
                else
                {
                    return new Thickness(0, 0, 2, 0);
                }
            }
        }

        public Visibility MaximizeIconVisibility
        {
            get
            {
                return (Window.GetWindow(this).WindowState != WindowState.Maximized) ? Visibility.Visible : Visibility.Collapsed;
            }
        }
        public Visibility RestoreIconVisibility
        {
            get
            {
                return (Window.GetWindow(this).WindowState == WindowState.Maximized) ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        private void Notify(string propertyName)
        {
            // The event stays null until something subscribes, so a notification raised before
            // that is skipped.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

    }

}
