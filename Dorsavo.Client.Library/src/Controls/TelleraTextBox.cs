/*
 * Extends the WPF text box with a data lock, typed access to its text, input clean-up and format
 * checking. The data lock and the base IsReadOnly both block context menus, key presses and
 * Backspace/Delete, and a read-only change swaps the background for a light gray brush and back.
 * After each key release the text may be passed through StringUtils.FullToHalfChar, pasted line
 * breaks replaced and letters raised to upper case, with the caret position kept. EditStyle picks
 * the rule CheckData applies, while ValidateData only tests for blank text.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Dorsavo.Utils;

namespace Dorsavo.Controls
{
    /// <summary>
    /// TextBox 控件的功能增强
    /// </summary>
    public class TelleraTextBox : TextBox, IDataControlIntf
    {
        private static readonly DependencyProperty MinValuePropery;
        private static readonly DependencyProperty MaxValuePropery;

        /// <summary>
        /// 对原控件的 Background 属性的临时存储
        /// </summary>
        private Brush _oldBackground;

        /// <summary>
        /// 是否只读数据
        /// </summary>
        private bool _isDataReadOnly;

        static TelleraTextBox()
        {
            // Registered without metadata, so MinValue and MaxValue default to 0 and only apply
            // when IsMinable or IsMaxable is set.
            MinValuePropery = DependencyProperty.Register("MinValue", typeof(double), typeof(TelleraTextBox));
            MaxValuePropery = DependencyProperty.Register("MaxValue", typeof(double), typeof(TelleraTextBox));
        }

        public TelleraTextBox()
        {
        }

        /// <summary>
        /// 当属性发生变化时触发的事件
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            // Also runs for the notice IsDataReadOnly raises, so the data lock gets the same gray
            // look.
            if (e.Property == IsReadOnlyProperty) // 当 IsReadOnly 属性值发生变化时。
            {
                if ((bool)e.NewValue)
                {
                    // The current brush is kept so turning read-only off can restore it.
                    _oldBackground = Background;
                    Background = new SolidColorBrush(Color.FromRgb(240, 240, 240));
                }
                else
                {
                    Background = _oldBackground;
                }
            }
        }

        /// <summary>
        /// 是否只读
        /// </summary>
        public new bool IsReadOnly
        {
            // Reports read-only for either the base flag or the data lock. The new modifier hides
            // this only for callers typed as TelleraTextBox, and the setter never touches the lock.
            get { return base.IsReadOnly || _isDataReadOnly; }
            set { base.IsReadOnly = value; }
        }

        /// <summary>
        /// 是否只读数据
        /// </summary>
        [Category("TelleraDataControl")]
        [DefaultValue(false)]
        public bool IsDataReadOnly
        {
            get { return _isDataReadOnly; }
            set
            {
                if (value != _isDataReadOnly)
                {
                    bool oldValue = _isDataReadOnly;
                    _isDataReadOnly = value;
                    // Goes through the OnPropertyChanged override above to switch the background;
                    // base.IsReadOnly keeps its value, which is why the input overrides check the
                    // lock themselves.
                    OnPropertyChanged(new DependencyPropertyChangedEventArgs(IsReadOnlyProperty, oldValue, value));
                }
            }
        }

        /// <summary>
        /// 是否需要验证数据
        /// </summary>
        [Category("TelleraDataControl")]
        [DefaultValue(false)]
        public bool ValidateNeed { get; set; }

        /// <summary>
        /// 无内容时的提示信息
        /// </summary>
        [Category("TelleraDataControl")]
        [DefaultValue(null)]
        public string ValidateMessage { get; set; }

        /// <summary>
        /// 验证数据内容是否符合要求
        /// </summary>
        /// <param name="isForce">总是验证</param>
        /// <returns></returns>
        public bool ValidateData(bool isForce)
        {
            // Unless forced, a box with ValidateNeed off passes. Only blank text fails, whatever
            // EditStyle says; the box then takes focus and ValidateMessage is shown as a warning.
            if (!ValidateNeed && !isForce) return true;
            if (string.IsNullOrWhiteSpace(Text))
            {
                WpfCtrlUtils.SetControlFocus(this);
                WpfCtrlUtils.ShowWarning(this, ValidateMessage, string.Empty, MessageBoxButton.OK);
                return false;
            }
            return true;
        }

        /// <summary>
        /// 输入内容的样式
        /// </summary>
        public EditStyle EditStyle { get; set; }

        /// <summary>
        /// 将输入的全角字符自动替换成半角字符
        /// </summary>
        public bool IsFullToHalfNumber { get; set; }

        /// <summary>
        /// 用指定的串替换输入的回车符
        /// </summary>
        public string EnterReplaceStr { get; set; }

        /// <summary>
        /// 输入的字母自动转换为大写
        /// </summary>
        public bool IsInputToUpper { get; set; }

        /// <summary>
        /// 是否可设置最小值
        /// </summary>
        public bool IsMinable { get; set; }

        /// <summary>
        /// 可输入的最小值
        /// </summary>
        public double MinValue
        {
            get { return (double)GetValue(MinValuePropery); }
            set { SetValue(MinValuePropery, value); }
        }

        /// <summary>
        /// 是否可设置最大值
        /// </summary>
        public bool IsMaxable { get; set; }

        /// <summary>
        /// 可输入的最大值
        /// </summary>
        public double MaxValue
        {
            get { return (double)GetValue(MaxValuePropery); }
            set { SetValue(MaxValuePropery, value); }
        }

        /// <summary>
        /// 最后一次检测出错的内容
        /// </summary>
        public string LastErrMsg { get; private set; }

        /// <summary>
        /// 输入内容为空？
        /// </summary>
        public bool IsNull { get { return string.IsNullOrWhiteSpace(Text); } }

        /// <summary>
        /// As 整数
        /// </summary>
        public int AsInteger { get { return int.Parse(Text); } set { Text = value.ToString(); } }

        /// <summary>
        /// As Double
        /// </summary>
        public double AsDouble { get { return double.Parse(Text); } set { Text = value.ToString(); } }

        /// <summary>
        /// As 日期时间
        /// </summary>
        public DateTime AsDateTime { get { return DateTime.Parse(Text); } set { Text = value.ToString(); } }

        /// <summary>
        /// As IP 串
        /// </summary>
        public string AsIP
        {
            get
            {
                string msg = "127.0.0.1";
                if (VerifyUtils.IsValidIP(Text)) msg = Text;
                return msg;
            }
            set { Text = value; }
        }

        /// <summary>
        /// As 一般字符串
        /// </summary>
        public string AsString { get { return Text; } set { Text = value; } }

        protected override void OnContextMenuOpening(ContextMenuEventArgs e)
        {
            // IsReadOnly here is the hiding property, which already includes the data lock.
            if (_isDataReadOnly || IsReadOnly)
            {
                e.Handled = true;
                return;
            }
            base.OnContextMenuOpening(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (_isDataReadOnly || IsReadOnly)
            {
                e.Handled = true;
                return;
            }
            // With a replacement string set, Enter is swallowed so the box never takes a typed
            // line break; pasted ones are handled in OnKeyUp.
            if (e.Key == Key.Enter && EnterReplaceStr != null)
            { // 屏蔽回车键
                e.Handled = true;
                return;
            }
            // The result is not used: the check only refreshes LastErrMsg, and it sees Text before
            // this key's character is added, so the key goes through either way.
            CheckData();
            base.OnKeyDown(e);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // Backspace and Delete run as editing commands before OnKeyDown, and the data lock
            // leaves the base box editable, so both keys are stopped here while either lock is on.
            if ((e.Key == Key.Back || e.Key == Key.Delete) && (_isDataReadOnly || IsReadOnly))
            {
                e.Handled = true;
                return;
            }
            base.OnPreviewKeyDown(e);
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            if (e.Key == Key.Back || e.Key == Key.Delete)
            { // BACK Key or DELETE Key
                if (_isDataReadOnly || IsReadOnly)
                {
                    // OnPreviewKeyDown already kept the key from deleting anything, so there is
                    // nothing to restore.
                    e.Handled = true;
                    return;
                }
            }

            base.OnKeyUp(e);

            // Runs after every released key, so typed and pasted text alike get converted.
            ReplaceFullToHalfNumber();// 全角字符替换

            // Only the Ctrl+V key combination leads to the line-break replacement.
            if ((e.KeyboardDevice.Modifiers & ModifierKeys.Control) == ModifierKeys.Control
                && e.Key == Key.V)
            { // CTRL + V
                ReplaceEnterString();
            }

            if (IsInputToUpper && (e.Key >= Key.A && e.Key <= Key.Z))
            { // 输入的字母全部转换为大写
                // Assigning Text moves the caret, so its position is saved and put back; the whole
                // text is raised, not just the new letter.
                int pos = this.SelectionStart;
                this.Text = this.Text.ToUpper();
                this.SelectionStart = pos;
            }
        }

        /// <summary>
        /// 检测输入的内容是否合法
        /// </summary>
        /// <returns>内容是否合法</returns>
        public bool CheckData()
        {
            // LastErrMsg is cleared first so a passing check leaves it empty, and errMsg starts
            // empty for the overload.
            string errMsg = LastErrMsg = "";
            if (!CheckData(Text, ref errMsg))
            {
                LastErrMsg = errMsg;
                return false;
            }
            return true;
        }

        /// <summary>
        /// 检测输入的内容是否合法
        /// </summary>
        /// <param name="text">输入</param>
        /// <param name="errMsg">错误信息</param>
        /// <returns>内容是否合法</returns>
        public bool CheckData(string text, ref string errMsg)
        {
            bool result;
            switch (EditStyle)
            {
                case EditStyle.String:
                    // A MaxLength of 0 means no limit, as for the base text box.
                    if (MaxLength > 0 && text.Length > MaxLength)
                    {
                        errMsg = string.Format("长度不能超过 {0} 个字符！", MaxLength);
                        return false;
                    }
                    return true;
                case EditStyle.Integer:
                case EditStyle.Double:
                    double val;
                    // Integer mode parses with int.TryParse, so text like 12.5 fails; the int is
                    // then widened to double for the range checks shared with Double mode.
                    if (EditStyle == EditStyle.Integer) {
                        int v;
                        result = int.TryParse(text, out v);
                        if (!result) errMsg = "只能输入整数数值！";
                        val = v;
                    } else {
                        // double.TryParse uses the current culture's number format.
                        result = double.TryParse(text, out val);
                        if (!result) errMsg = "只能输入数值！";
                    }
                    if (result)
                    {
                        // Both bounds are checked, and when both fail the maximum message
                        // overwrites the minimum one. Example: IsMinable with MinValue 10 and text
                        // 5 gives false with the minimum message naming 10.
                        if (IsMinable && val < MinValue)
                        {
                            errMsg = string.Format("已超过允许最小值 {0}!", MinValue);
                            result = false;
                        }
                        if (IsMaxable && val > MaxValue)
                        {
                            errMsg = string.Format("已超过允许最大值 {0}!", MaxValue);
                            result = false;
                        }
                    }
                    return result;
                case EditStyle.Date:
                case EditStyle.Time:
                    DateTime dtVal;
                    // Date and Time share one check: any text DateTime.TryParse accepts under the
                    // current culture passes, whether it holds a date, a time or both.
                    if (!DateTime.TryParse(text, out dtVal))
                    {
                        errMsg = "无效的日期值！";
                        return false;
                    }
                    return true;
                case EditStyle.IP:
                    if (!VerifyUtils.IsValidIP(text))
                    {
                        errMsg = "无效的 IP 内容！";
                        return false;
                    }
                    return true;
                case EditStyle.IDCard:
                    if (!VerifyUtils.IsValidIdCard(text))
                    {
                        errMsg = "无效的身份证号！";
                        return false;
                    }
                    return true;
                // EditStyle values without a case accept any text.
                default:
                    return true;
            }
        }

        /// <summary>
        /// 当输入值中含有全角字符时，可执行此方法将全角字符替换成半角字符
        /// </summary>
        private void ReplaceFullToHalfNumber()
        {
            if (IsFullToHalfNumber)
            {
                // Blank text is left alone, which also skips the caret handling.
                if (string.IsNullOrWhiteSpace(Text)) return;
                int selpos = this.SelectionStart;
                Text = StringUtils.FullToHalfChar(Text);
                this.SelectionStart = selpos;
            }
        }

        /// <summary>
        /// 替换粘贴的字符串中的回车为指定字符串
        /// </summary>
        private void ReplaceEnterString()
        {
            if (EnterReplaceStr != null && !AcceptsReturn)
            {
                if (string.IsNullOrWhiteSpace(Text)) return;
                // Skipped when AcceptsReturn is true. Line breaks are first normalized to \n so a
                // \r\n pair becomes one replacement rather than two. Example: a\r\nb\rc with
                // EnterReplaceStr ; becomes a;b;c.
                Text = Text.Replace("\r\n", "\n").Replace("\r", "\n").Replace("\n", EnterReplaceStr);
            }
        }
    }
}
