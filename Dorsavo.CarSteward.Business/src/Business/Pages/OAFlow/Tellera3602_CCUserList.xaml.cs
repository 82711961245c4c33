using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Dorsavo.DataEntity;
using Dorsavo.DataSource;

namespace Dorsavo.CarSteward.Business.Pages.OAFlow
{
    /// <summary>
    /// 抄送人列表: the CC_USERID/CC_USERNAME rows of a copy list; when editable each one can be removed.
    /// </summary>
    public partial class Tellera3602_CCUserList : UserControl
    {
        private TelleraDataTable _ccTable;

        public Tellera3602_CCUserList()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 删除按钮是否可见
        /// </summary>
        public Visibility RemoveVisibility { get; private set; }

        /// <summary>
        /// 绑定抄送人; a null table clears the list.
        /// </summary>
        public void SetBindCCUsers(bool isReadOnly, TelleraDataTable ccTable)
        {
            _ccTable = ccTable;
            RemoveVisibility = isReadOnly ? Visibility.Collapsed : Visibility.Visible;
            lstCCUsers.ItemsSource = null;
            lstCCUsers.ItemsSource = ccTable == null ? null : ccTable.DefaultView;
        }

        /// <summary>
        /// 抄送人ID, joined by commas
        /// </summary>
        public string GetCCUserIds()
        {
            if (_ccTable == null)
                return "";
            return string.Join(",", _ccTable.Rows.Cast<DataRow>()
                .Where(row => row.RowState != DataRowState.Deleted)
                .Select(row => DbValueConvert.ToString(row["CC_USERID"], "")));
        }

        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            DataRowView rowView = (sender as FrameworkElement).DataContext as DataRowView;
            if (rowView == null)
                return;
            // Committed at once, like the rows the selecter adds.
            _ccTable.Rows.Remove(rowView.Row);
            _ccTable.AcceptChanges();
        }
    }
}
