/*
 * Shows a list of feedback records from FeedbackService in a ListView, with a find bar that
 * re-queries by text and a gray placeholder prompt kept in the search box. Opening a record by
 * double-click or the context menu passes its DataRow to FeedbackWindow. The new-feedback link
 * opens the same window with no row and a callback that reloads the list. The find box uses its
 * Tag as a flag: non-null means the box is showing the placeholder, not real input.
 */
using System.Windows;
using System.Windows.Controls;
using System.Data;

using Dorsavo.Client.Entry.Windows;
using Dorsavo.Controls;
using Dorsavo.HotService;
using Dorsavo.Platform.Services;
using System.Windows.Media;
using System.Windows.Input;

namespace Dorsavo.Client.Entry.UserControls
{
    /// <summary>
    /// FeedbackControl.xaml 的交互逻辑
    /// </summary>
    public partial class FeedbackControl : UserControl
    {
        private bool _isShowFIndBar;

        public FeedbackControl()
        {
            InitializeComponent();
            // Goes through the setter, so the find bar starts collapsed.
            this.IsShowFindBar = false;

            // Calling the LostFocus handler directly fills the empty box with the placeholder and
            // sets Tag to 1 at start-up; the handler ignores both arguments, so nulls are fine.
            this.edtFind_LostFocus(null, null);
        }

        public void LoadContent()
        {
            // Uses the same call as the search, but with an empty search text.
            DataTable srcTable = FeedbackService.QueryFeedback(200, "");
            // Binding DefaultView makes each list item a DataRowView, which the double-click
            // handler relies on to reach the DataRow.
            lvFeedbacks.ItemsSource = srcTable.DefaultView;
        }

        public bool IsShowFindBar
        {
            get{ return _isShowFIndBar; }
            set
            {
                _isShowFIndBar = value;
                // Collapsed rather than Hidden, so the hidden bar takes no layout space.
                if (value)
                    this.bdrFindBar.Visibility = Visibility.Visible;
                else
                    this.bdrFindBar.Visibility = Visibility.Collapsed;
            }
        }

        private void lvFeedbacks_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // This guard also makes the "open" menu item do nothing when no row is selected.
            if (lvFeedbacks.SelectedItem == null) return;

            DataRow row = (lvFeedbacks.SelectedItem as DataRowView).Row;
            ShowFeedbackWindow(row);
        }

        internal void ShowFeedbackWindow(DataRow feedbackRow)
        {
            // Passes true with the row and no callback, whereas lnkFeedback_Click passes false, no
            // row and a reload callback.
            FeedbackWindow.ShowWindow(App.MainForm, true, feedbackRow, null);
        }

        private void lnkFeedback_Click(object sender, RoutedEventArgs e)
        {
            // Whenever FeedbackWindow invokes the callback, the list is re-queried with an empty
            // filter, which drops any active search.
            FeedbackWindow.ShowWindow(App.MainForm, false, null, ()=> { LoadContent(); });
        }

        #region lvFeedback Right Menu
        private void FeedbackRightMenu_Opened(object sender, RoutedEventArgs e)
        {
            ContextMenu menu = sender as ContextMenu;
            // Item 0 (open) needs a selection; item 1 (refresh) is always enabled. The indexes
            // follow the item order declared in the XAML.
            bool enabled = (lvFeedbacks.SelectedItem != null);

            MenuItem item;
            item = menu.Items[0] as MenuItem;
            item.IsEnabled = enabled;
            item = menu.Items[1] as MenuItem;
            item.IsEnabled = true;
        }

        private void FeedbackRightMenuItem_Click(object sender, RoutedEventArgs e)
        {
            string tag = (sender as MenuItem).CommandParameter.ToString();
            if (tag == "open")
            {
                // Reuses the double-click handler, which reads only SelectedItem, so the null
                // arguments are harmless.
                lvFeedbacks_MouseDoubleClick(null, null);
            }
            else if (tag == "refresh")
            {
                this.LoadContent();
            }
        }


        #endregion

        #region _findBar
        private void edtFind_GotFocus(object sender, RoutedEventArgs e)
        {
            // Clears the box only when it holds the placeholder, so text the user typed survives
            // refocusing.
            if (edtFind.Tag != null)
            {
                edtFind.Tag = null;
                this.edtFind.Text = string.Empty;
                this.edtFind.Foreground = new SolidColorBrush(Colors.Black);
            }
        }

        private void edtFind_LostFocus(object sender, RoutedEventArgs e)
        {
            // Whitespace-only input is also replaced by the placeholder.
            if(string.IsNullOrWhiteSpace(this.edtFind.Text))
            {
                edtFind.Tag = 1;
                this.edtFind.Text = "输入反馈内容查找";
                this.edtFind.Foreground = new SolidColorBrush(Colors.Gray);
            }
        }

        private void edtFind_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                e.Handled = true;
                // Enter on a blank box leaves the current list as it is; the refresh menu item is
                // what reloads it without a filter.
                if (!string.IsNullOrWhiteSpace(this.edtFind.Text))
                {
                    DataTable srcTable = FeedbackService.QueryFeedback(200, edtFind.Text);
                    lvFeedbacks.ItemsSource = srcTable.DefaultView;
                }
            }
        }
        #endregion

    }
}
