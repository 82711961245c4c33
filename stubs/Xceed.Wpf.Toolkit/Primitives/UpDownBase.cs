// Stand-in for the Extended WPF Toolkit's UpDownBase, with only the members Dorsavo uses: a typed
// Value kept within Minimum and Maximum, shown and edited as Text in a plain TextBox.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace Xceed.Wpf.Toolkit.Primitives
{
    public abstract class UpDownBase<T> : InputBase
    {
        /// <summary>
        /// Any value outside Minimum and Maximum is coerced into range here; the toolkit also has
        /// ClipValueToMinMax and DefaultValue properties, which this stub lacks.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(T),
            typeof(UpDownBase<T>), new FrameworkPropertyMetadata(default(T), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                OnValueChanged, OnCoerceValue));

        /// <summary>
        /// Minimum and Maximum default to default(T), which is null for the nullable types used
        /// here, so no bound applies until set; the toolkit's numeric controls instead start at
        /// their type's smallest and largest values.
        /// </summary>
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register("Minimum", typeof(T),
            typeof(UpDownBase<T>), new PropertyMetadata(default(T), OnRangeChanged));

        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(T),
            typeof(UpDownBase<T>), new PropertyMetadata(default(T), OnRangeChanged));

        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent("ValueChanged",
            RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<object>), typeof(UpDownBase<T>));

        private TextBox _textBox;
        private ContentPresenter _watermark;
        private bool _isSyncingText;

        public T Value
        {
            get { return (T)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public T Minimum
        {
            get { return (T)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public T Maximum
        {
            get { return (T)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public event RoutedPropertyChangedEventHandler<object> ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        /// <summary>Reads the typed text; empty text is no value. False when the text is no value of T.</summary>
        internal abstract bool TryParseText(string text, out T value);

        internal abstract string FormatValue(T value);

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _textBox = GetTemplateChild("PART_TextBox") as TextBox;
            _watermark = GetTemplateChild("PART_Watermark") as ContentPresenter;
            if (_textBox != null)
            {
                _textBox.Text = Text;
                _textBox.IsReadOnly = IsReadOnly;
                _textBox.LostKeyboardFocus += (s, e) => CommitText();
                _textBox.IsKeyboardFocusedChanged += (s, e) => UpdateWatermark();
                _textBox.KeyDown += (s, e) =>
                {
                    if (e.Key == Key.Enter)
                    {
                        CommitText();
                    }
                };
            }
            if (_watermark != null)
            {
                _watermark.SetBinding(ContentPresenter.ContentProperty, new Binding("Watermark") { Source = this });
            }
            UpdateWatermark();
        }

        protected override void OnGotFocus(RoutedEventArgs e)
        {
            base.OnGotFocus(e);
            if (e.OriginalSource == this && _textBox != null)
            {
                _textBox.Focus();
            }
        }

        /// <summary>Takes what was typed in the text box as the new Text, and so as the new Value.</summary>
        internal void CommitText()
        {
            if (_textBox != null && _textBox.Text != Text)
            {
                SetCurrentValue(TextProperty, _textBox.Text);
            }
            UpdateWatermark();
        }

        internal override void OnTextChanged(string oldValue, string newValue)
        {
            if (_textBox != null && _textBox.Text != newValue)
            {
                _textBox.Text = newValue;
            }
            UpdateWatermark();
            if (_isSyncingText)
            {
                return;
            }
            T value;
            if (TryParseText(newValue, out value))
            {
                SetCurrentValue(ValueProperty, value);
            }
            // Text that is no value, or a value moved into range, shows the value held.
            SyncTextWithValue();
        }

        internal override void OnIsReadOnlyChanged()
        {
            if (_textBox != null)
            {
                _textBox.IsReadOnly = IsReadOnly;
            }
        }

        private void SyncTextWithValue()
        {
            _isSyncingText = true;
            try
            {
                SetCurrentValue(TextProperty, FormatValue(Value));
            }
            finally
            {
                _isSyncingText = false;
            }
        }

        private void UpdateWatermark()
        {
            if (_watermark != null)
            {
                bool show = string.IsNullOrEmpty(Text) && (_textBox == null || !_textBox.IsKeyboardFocused);
                _watermark.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UpDownBase<T> upDown = (UpDownBase<T>)d;
            upDown.SyncTextWithValue();
            upDown.RaiseEvent(new RoutedPropertyChangedEventArgs<object>(e.OldValue, e.NewValue, ValueChangedEvent));
        }

        private static object OnCoerceValue(DependencyObject d, object baseValue)
        {
            UpDownBase<T> upDown = (UpDownBase<T>)d;
            T value = (T)baseValue;
            if (value == null)
            {
                return baseValue;
            }
            Comparer<T> comparer = Comparer<T>.Default;
            if (upDown.Minimum != null && comparer.Compare(value, upDown.Minimum) < 0)
            {
                return upDown.Minimum;
            }
            if (upDown.Maximum != null && comparer.Compare(value, upDown.Maximum) > 0)
            {
                return upDown.Maximum;
            }
            return baseValue;
        }

        private static void OnRangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            d.CoerceValue(ValueProperty);
        }
    }
}
