// Stand-in for the Extended WPF Toolkit's InputBase, with only the members Dorsavo uses:
// the text, the watermark shown while it is empty and the read-only switch.
using System.Windows;
using System.Windows.Controls;

namespace Xceed.Wpf.Toolkit.Primitives
{
    public abstract class InputBase : Control
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string),
            typeof(InputBase), new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((InputBase)d).OnTextChanged((string)e.OldValue, (string)e.NewValue)));

        public static readonly DependencyProperty WatermarkProperty = DependencyProperty.Register("Watermark", typeof(object),
            typeof(InputBase), new PropertyMetadata(null));

        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register("IsReadOnly", typeof(bool),
            typeof(InputBase), new PropertyMetadata(false, (d, e) => ((InputBase)d).OnIsReadOnlyChanged()));

        static InputBase()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(InputBase), new FrameworkPropertyMetadata(typeof(InputBase)));
            // Tab goes straight to the text box inside.
            IsTabStopProperty.OverrideMetadata(typeof(InputBase), new FrameworkPropertyMetadata(false));
        }

        /// <summary>
        /// The toolkit's InputBase also has a CultureInfo property; the subclasses here always
        /// parse and format with the current culture.
        /// </summary>
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public object Watermark
        {
            get { return GetValue(WatermarkProperty); }
            set { SetValue(WatermarkProperty, value); }
        }

        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        internal virtual void OnTextChanged(string oldValue, string newValue)
        {
        }

        internal virtual void OnIsReadOnlyChanged()
        {
        }
    }
}
