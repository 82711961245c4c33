/*
 * Tab item with an optional close button that raises a bubbling TabClosing routed event instead of
 * removing itself. Clicking the template's buttonClose part, or calling Close, raises the event;
 * an owning FabTabControl listens for it and removes the tab unless a handler sets Handled.
 * ShowCloseButton is a Visibility value, Visible by default, for the template to bind.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Dorsavo.Controls
{
    public class FabTabItem : TabItem
    {
        public static readonly DependencyProperty ShowCloseButtonProperty;

        static FabTabItem()
        {
            ShowCloseButtonProperty = DependencyProperty.Register("ShowCloseButton", typeof(Visibility), typeof(FabTabItem), new PropertyMetadata(Visibility.Visible));

            DefaultStyleKeyProperty.OverrideMetadata(typeof(FabTabItem), new FrameworkPropertyMetadata(typeof(FabTabItem)));

            TabClosingEvent = EventManager.RegisterRoutedEvent("TabClosing", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FabTabItem));
        }

        public Visibility ShowCloseButton
        {
            get { return (Visibility)GetValue(ShowCloseButtonProperty); }
            set { SetValue(ShowCloseButtonProperty, value); }
        }

        /// <summary>
        /// 用户想要关闭标签
        /// </summary>
        public static readonly RoutedEvent TabClosingEvent;

        public event RoutedEventHandler TabClosing
        {
            add
            {
                AddHandler(TabClosingEvent, value);
            }
            remove
            {
                RemoveHandler(TabClosingEvent, value);
            }
        }

        private Button _buttonClose;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _buttonClose = Template.FindName("buttonClose", this) as Button;
            if (_buttonClose != null)
            {
                // Unsubscribing first keeps a single Click handler when the template is applied
                // more than once.
                _buttonClose.Click -= this.buttonClose_Click;
                _buttonClose.Click += this.buttonClose_Click;
            }
        }

        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// 关闭
        /// 外部可调用此方法
        /// </summary>
        /// <returns></returns>
        public bool Close()
        {
            RoutedEventArgs tabClosingRoutedEventArgs = new RoutedEventArgs(TabClosingEvent, this);
            // 引发 FabTabItem.TabClosing 事件
            OnRaiseTabClosingEvent(tabClosingRoutedEventArgs);
            // True only means no handler set Handled; outside a FabTabControl nothing removes the
            // tab, yet true is still returned.
            return !tabClosingRoutedEventArgs.Handled;
        }

        /// <summary>
        /// Being internal and virtual, only derived types in this assembly can change how the event
        /// is raised.
        /// </summary>
        internal virtual void OnRaiseTabClosingEvent(RoutedEventArgs e)
        {
            RaiseEvent(e);
        }

        /// <summary>
        /// 唯一标识一个Tab的Id
        /// </summary>
        public string TagStr { get; set; }
    }
}
