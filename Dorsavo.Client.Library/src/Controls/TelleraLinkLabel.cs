/*
 * A Label that acts as a hyperlink. A left press captures the mouse. A release over the label
 * raises Click, and then RequestNavigate with Url when Url is set. Text content is drawn by a
 * generated TextBlock template whose underline is bound to the private LinkTextDecorations
 * property. UpdateUnderline sets that property from LinkLabelBehavior and the hover state, and
 * runs on construction, on a behavior change and on mouse enter and leave.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Navigation;

namespace Dorsavo.Controls
{
    /// <summary>
    /// 链接标签：点击时引发 Click，设置了 Url 时再引发 RequestNavigate；下横线按 LinkLabelBehavior 显示
    /// </summary>
    public class TelleraLinkLabel : Label
    {
        public static readonly RoutedEvent ClickEvent = EventManager.RegisterRoutedEvent("Click",
            RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TelleraLinkLabel));

        /// <summary>
        /// AddOwner shares Hyperlink's routed event, so an ancestor handling
        /// Hyperlink.RequestNavigate also receives this label's navigation.
        /// </summary>
        public static readonly RoutedEvent RequestNavigateEvent = Hyperlink.RequestNavigateEvent.AddOwner(typeof(TelleraLinkLabel));

        public static readonly DependencyProperty UrlProperty = DependencyProperty.Register("Url",
            typeof(Uri), typeof(TelleraLinkLabel));

        public static readonly DependencyProperty LinkLabelBehaviorProperty = DependencyProperty.Register("LinkLabelBehavior",
            typeof(LinkLabelBehavior), typeof(TelleraLinkLabel),
            new PropertyMetadata(LinkLabelBehavior.SystemDefault, (d, e) => ((TelleraLinkLabel)d).UpdateUnderline()));

        /// <summary>
        /// Private, so only UpdateUnderline sets it; the text template binds to it by name.
        /// </summary>
        private static readonly DependencyProperty LinkTextDecorationsProperty = DependencyProperty.Register("LinkTextDecorations",
            typeof(TextDecorationCollection), typeof(TelleraLinkLabel));

        public TelleraLinkLabel()
        {
            Cursor = Cursors.Hand;
            Padding = new Thickness(0);
            Foreground = Brushes.Blue;

            // Text content is shown in a TextBlock whose underline follows LinkTextDecorations; an element
            // (a picture, a panel) is shown as itself.
            FrameworkElementFactory text = new FrameworkElementFactory(typeof(TextBlock));
            text.SetBinding(TextBlock.TextProperty, new Binding());
            // FindAncestor at level 1 binds to the nearest TelleraLinkLabel above the TextBlock,
            // which is the label whose template holds it.
            text.SetBinding(TextBlock.TextDecorationsProperty, new Binding("LinkTextDecorations")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(TelleraLinkLabel), 1)
            });
            ContentTemplateSelector = new TextTemplateSelector(new DataTemplate { VisualTree = text });
            // Sets the starting underline; with the default SystemDefault this falls to the
            // default branch and underlines.
            UpdateUnderline();
        }

        public event RoutedEventHandler Click
        {
            add { AddHandler(ClickEvent, value); }
            remove { RemoveHandler(ClickEvent, value); }
        }

        public event RequestNavigateEventHandler RequestNavigate
        {
            add { AddHandler(RequestNavigateEvent, value); }
            remove { RemoveHandler(RequestNavigateEvent, value); }
        }

        /// <summary>
        /// 链接地址
        /// </summary>
        public Uri Url
        {
            get { return (Uri)GetValue(UrlProperty); }
            set { SetValue(UrlProperty, value); }
        }

        /// <summary>
        /// 下横线的显示策略
        /// </summary>
        public LinkLabelBehavior LinkLabelBehavior
        {
            get { return (LinkLabelBehavior)GetValue(LinkLabelBehaviorProperty); }
            set { SetValue(LinkLabelBehaviorProperty, value); }
        }

        /// <summary>
        /// 显示的文字(即文字内容)
        /// </summary>
        public string Text
        {
            // Returns null when the content is not a string, for example an image.
            get { return Content as string; }
            set { Content = value; }
        }

        private void UpdateUnderline()
        {
            bool underline;
            switch (LinkLabelBehavior)
            {
                case LinkLabelBehavior.HoverUnderline:
                    // Read during OnMouseEnter and OnMouseLeave, so the underline appears and
                    // disappears with the pointer.
                    underline = IsMouseOver;
                    break;
                case LinkLabelBehavior.NeverUnderline:
                    underline = false;
                    break;
                // SystemDefault and any other value keep the text underlined.
                default:
                    underline = true;
                    break;
            }
            SetValue(LinkTextDecorationsProperty, underline ? TextDecorations.Underline : null);
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            UpdateUnderline();
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            UpdateUnderline();
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            // Capture makes the matching button-up come here even if the pointer has moved away. A
            // release whose press began elsewhere finds no capture and does nothing.
            CaptureMouse();
            // Marked handled so that the label's ancestors do not also act on the press.
            e.Handled = true;
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (!IsMouseCaptured) return;
            ReleaseMouseCapture();
            e.Handled = true;
            // Releasing off the label cancels the click: press, drag away, release raises nothing.
            if (!IsMouseOver) return;

            // Click is raised before RequestNavigate, so Click handlers run first.
            RaiseEvent(new RoutedEventArgs(ClickEvent, this));
            if (Url != null)
                RaiseEvent(new RequestNavigateEventArgs(Url, null) { RoutedEvent = RequestNavigateEvent, Source = this });
        }

        private sealed class TextTemplateSelector : DataTemplateSelector
        {
            private readonly DataTemplate _textTemplate;

            public TextTemplateSelector(DataTemplate textTemplate)
            {
                _textTemplate = textTemplate;
            }

            public override DataTemplate SelectTemplate(object item, DependencyObject container)
            {
                // A UIElement gets null and is shown as itself. Strings, numbers and other values
                // get the TextBlock template, whose Text binds to the content.
                return item is UIElement ? null : _textTemplate;
            }
        }
    }
}
