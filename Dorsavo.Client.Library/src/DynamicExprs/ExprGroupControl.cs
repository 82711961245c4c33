/*
 * Edits one expression group: its condition items are shown as a list of item controls, and its
 * true result and remark are edited alongside. Each item control receives its data item when it
 * loads. Its insert and delete requests come back here to change the group's item list.
 * Group-level insert and delete are only raised as events with the group as sender, leaving the
 * change to whoever holds the groups.
 */
namespace Dorsavo.DynamicExprs
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using Dorsavo.Controls;
    using Dorsavo.Utils;

    /// <summary>
    /// ExprGroupControl.xaml 的交互逻辑
    /// </summary>
    public partial class ExprGroupControl : UserControl
    {
        private ExprGroup _exprGroup;

        public ExprGroupControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Must be called before the buttons are used, since every handler reads _exprGroup.
        /// </summary>
        public void SetExprGroup(ExprGroup exprGroup)
        {
            this._exprGroup = exprGroup;
            this.lstExprItems.ItemsSource = _exprGroup.Items;

            this.trueResult.SetExprResult(_exprGroup.TrueResult);
            this.btnRemark.DataContext = _exprGroup.TrueResult;
        }

        public event EventHandler OnInsert;

        public event EventHandler OnDelete;

        private void btnIns_Click(object sender, RoutedEventArgs e)
        {
            if (this.OnInsert != null)
            {
                this.OnInsert(this._exprGroup, e);
            }
        }

        private void btnDel_Click(object sender, RoutedEventArgs e)
        {
            if (this.ShowQuestion("确认删除吗？", "", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                if (this.OnDelete != null)
                {
                    this.OnDelete(this._exprGroup, e);
                }
            }
        }

        /// <summary>
        /// The list generates an item control with its ExprItem as DataContext; the control still
        /// needs SetExprItem to bind its lists and data-type layout.
        /// </summary>
        private void ExprItemControl_Loaded(object sender, RoutedEventArgs e)
        {
            ExprItemControl exprItemControl = sender as ExprItemControl;
            ExprItem exprItem = exprItemControl.DataContext as ExprItem;
            if (exprItem != null)
            {
                exprItemControl.SetExprItem(exprItem);
            }
        }

        private void btnRemark_Click(object sender, RoutedEventArgs e)
        {
            string remark = this._exprGroup.TrueResult.Remark;
            ExprRemarker exprRemarker = new ExprRemarker(remark);
            // The remark is written back only when the dialog returns true; cancelling leaves it
            // unchanged.
            if (exprRemarker.ShowDialog() == true)
            {
                remark = exprRemarker.Remark;
                this._exprGroup.TrueResult.Remark = remark;
            }
        }

        private void Condition_OnInsertCondition(object sender, EventArgs e)
        {
            // The new condition is appended at the end of the group and shares the group's model.
            ExprItem newItem = new ExprItem(_exprGroup.Model);
            _exprGroup.Items.Add(newItem);
        }

        private void Condition_OnDeleteCondition(object sender, EventArgs e)
        {
            // At least one condition stays: with two items a delete leaves one, and with one item
            // it does nothing. The sender is the ExprItem passed by ExprItemControl, not the
            // control.
            if (_exprGroup.Items.Count > 1)
            {
                ExprItem item = sender as ExprItem;
                _exprGroup.Items.Remove(item);
            }
        }
    }
}
