/*
 * Edits a single condition of an expression: left tag, comparison operator, data type, right-hand
 * value, brackets and the logical operator joining it to the next condition. It subscribes to the
 * item's property events and vetoes operator and data-type pairs that only make sense for strings.
 * Whenever the data type changes, it normalizes the right-hand value and switches between the text
 * box and the boolean picker. Insert and delete requests are confirmed with the user and raised
 * with the item as sender, for the parent control to handle.
 */
namespace Dorsavo.DynamicExprs
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Dorsavo.Controls;
    using Dorsavo.Utils;

    /// <summary>
    /// ExprItemControl.xaml 的交互逻辑
    /// </summary>
    public partial class ExprItemControl : UserControl
    {
        /// <summary>
        /// Shared by every instance; each entry pairs a display text with the operator code stored
        /// in CompOperator, where C, CR, L and R are the string-only operators.
        /// </summary>
        private static List<TextValueItem> CompareOperatorList;

        /// <summary>
        /// The codes and and or are what the logical operator choice stores.
        /// </summary>
        private static List<TextValueItem> LogicalOperatorLsit;

        static ExprItemControl()
        {
            CompareOperatorList = new List<TextValueItem>();
            CompareOperatorList.Add(new TextValueItem("等于", "=="));
            CompareOperatorList.Add(new TextValueItem("大于", ">"));
            CompareOperatorList.Add(new TextValueItem("大于等于", ">="));
            CompareOperatorList.Add(new TextValueItem("小于", "<"));
            CompareOperatorList.Add(new TextValueItem("小于等于", "<="));
            CompareOperatorList.Add(new TextValueItem("不等于", "!="));
            CompareOperatorList.Add(new TextValueItem("左包含", "C"));
            CompareOperatorList.Add(new TextValueItem("右包含", "CR"));
            CompareOperatorList.Add(new TextValueItem("前匹配", "L"));
            CompareOperatorList.Add(new TextValueItem("后匹配", "R"));

            LogicalOperatorLsit = new List<TextValueItem>();
            LogicalOperatorLsit.Add(new TextValueItem("与", "and"));
            LogicalOperatorLsit.Add(new TextValueItem("或", "or"));
        }

        private ExprItem _exprItem;

        /// <summary>
        /// Initializes a new instance of the ExprItemControl class.
        /// </summary>
        public ExprItemControl()
        {
            this.InitializeComponent();

            this.cbxOperator.ItemsSource = CompareOperatorList;
            this.cbxLogicalOperator.ItemsSource = LogicalOperatorLsit;

            // Data type and boolean choices are filled from their enums for each instance.
            ReflectUtils.AddEnumToList<DataTypes>(cbxDataType.Items);
            ReflectUtils.AddEnumToList<LogicalValue>(cbxBooleanValue.Items);
        }

        public void SetExprItem(ExprItem exprItem)
        {
            this._exprItem = exprItem;
            // Requires the item's Model to be set; its left condition tags become the choices for
            // the left side.
            this.cbxLeft.ItemsSource = _exprItem.Model.LeftConditionTags;

            // Removing before adding keeps a single subscription if the same item is set again,
            // for example when the control loads more than once.
            this._exprItem.PropertyChanging -= ExprItem_PropertyChanging;
            this._exprItem.PropertyChanging += ExprItem_PropertyChanging;
            this._exprItem.PropertyChanged -= ExprItem_PropertyChanged;
            this._exprItem.PropertyChanged += ExprItem_PropertyChanged;

            this.LayoutRoot.DataContext = _exprItem;
            // A null argument is treated as a full refresh, so the layout and right-hand value are
            // brought in line with the current data type at once.
            this.ExprItem_PropertyChanged(null, null);
        }

        private void ExprItem_PropertyChanging(object sender, Dorsavo.DataEntity.TelleraPropertyChangingEventArgs e)
        {
            if (string.Compare(e.PropertyName, "CompOperator", true) == 0 || string.Compare(e.PropertyName, "DataType", true) == 0)
            {
                // The change has not been applied yet, so the check combines the incoming value of
                // the property being changed with the current value of the other one.
                DataTypes dataType = _exprItem.DataType;
                string compOperator = _exprItem.CompOperator;
                if (string.Compare(e.PropertyName, "CompOperator", true) == 0)
                {
                    compOperator = (string)e.NewValue;
                }
                else
                {
                    dataType = (DataTypes)e.NewValue;
                }

                // The trailing comma keeps a partial code from matching, for example "C," is found
                // but "CR" needs "CR,"; an empty or null operator is skipped and never rejected.
                if (dataType != DataTypes.String && !string.IsNullOrEmpty(compOperator) && "L,R,C,CR,".Contains(compOperator + ","))
                {
                    this.ShowWarning("非字符型数据不能使用 [包含][左匹配][右匹配] 操作符！", "", MessageBoxButton.OK);
                    // Cancelling keeps the previous operator or data type. Example: with DataType
                    // Numeric, choosing operator CR finds "CR," and is refused; switching a
                    // condition using L to DateTime is refused the same way.
                    e.IsCancel = true;
                }
            }
        }

        public event EventHandler OnInsertCondition;

        public event EventHandler OnDeleteCondition;

        private void ExprItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only data type changes and the null refresh are handled, so the ConditionRight
            // assignments below do not re-enter this branch.
            if (e == null || string.Compare("DataType", e.PropertyName, true) == 0)
            {
                DataTypes dataType = _exprItem.DataType;
                switch (dataType)
                {
                    case DataTypes.Logical:
                        this.txtValue.EditStyle = EditStyle.String;
                        LogicalValue logicalValue = LogicalValue.False;
                        // If parsing fails, the out value becomes the enum's zero value, and the
                        // stored text is rewritten to that value's name.
                        Enum.TryParse<LogicalValue>(_exprItem.ConditionRight, out logicalValue);
                        _exprItem.ConditionRight = logicalValue.ToString();

                        this.txtValue.Visibility = Visibility.Collapsed;
                        this.cbxBooleanValue.Visibility = Visibility.Visible;

                        break;
                    case DataTypes.String:
                        this.txtValue.EditStyle = EditStyle.String;
                        this.txtValue.Visibility = Visibility.Visible;
                        this.cbxBooleanValue.Visibility = Visibility.Collapsed;
                        break;
                    case DataTypes.Numeric:
                        this.txtValue.EditStyle = EditStyle.Double;
                        double numeric = 0;
                        // A text that does not parse becomes 0, so switching a value of abc to
                        // Numeric stores "0".
                        double.TryParse(_exprItem.ConditionRight, out numeric);
                        _exprItem.ConditionRight = numeric.ToString();
                        this.txtValue.Visibility = Visibility.Visible;
                        this.cbxBooleanValue.Visibility = Visibility.Collapsed;
                        break;
                    case DataTypes.DateTime:
                        this.txtValue.EditStyle = EditStyle.Date;
                        DateTime dateTime = DateUtils.StrToDate(_exprItem.ConditionRight);
                        // MinValue is taken to mean the text could not be parsed, and the current
                        // time replaces it.
                        if (dateTime == DateTime.MinValue)
                        {
                            dateTime = DateTime.Now;
                        }

                        _exprItem.ConditionRight = DateUtils.DateToStr(dateTime);
                        this.txtValue.Visibility = Visibility.Visible;
                        this.cbxBooleanValue.Visibility = Visibility.Collapsed;
                        break;
                    default:
                        break;
                }
            }
        }

        private void txtBrackets1_KeyDown(object sender, KeyEventArgs e)
        {
            // Only the 9 key, Shift and the left and right arrows get through; with Shift, 9 gives
            // an opening parenthesis on a US layout.
            if (e.Key != Key.D9
                && e.Key != Key.LeftShift
                && e.Key != Key.RightShift
                && e.Key != Key.Left
                && e.Key != Key.Right)
            {
                e.Handled = true;
            }
        }

        private void txtBrackets2_KeyDown(object sender, KeyEventArgs e)
        {
            // The same filter for the closing bracket box, letting through 0 so that Shift+0 gives
            // a closing parenthesis.
            if (e.Key != Key.D0
                && e.Key != Key.LeftShift
                && e.Key != Key.RightShift
                && e.Key != Key.Left
                && e.Key != Key.Right)
            {
                e.Handled = true;
            }
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            if (this.ShowQuestion("确认添加吗？", "", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                if (OnInsertCondition != null)
                {
                    // The sender is the ExprItem, not this control, which is what the parent's
                    // insert and delete handlers cast it to.
                    OnInsertCondition(this._exprItem, e);
                }
            }
        }

        private void btnDel_Click(object sender, RoutedEventArgs e)
        {
            if (this.ShowQuestion("确认删除吗？", "", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                if (OnDeleteCondition != null)
                {
                    OnDeleteCondition(this._exprItem, e);
                }
            }
        }
    }
}
