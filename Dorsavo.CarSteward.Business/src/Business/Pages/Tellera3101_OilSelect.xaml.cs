/*
 * Lets the user choose one of the current enterprise's oil cards from a searchable grid. On load
 * it queries the cards once, synchronously, using the search box text. Pressing Enter in the box
 * repeats the query in the background. Choosing a row by button or double-click stores it in
 * SelectedRow and closes the dialog with a true result, which is what the caller checks before
 * reading the row.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Data;

using Dorsavo.Utils;
using Dorsavo.Windows;
using Dorsavo.Common;
using Dorsavo.DataEntity;

using Dorsavo.CarSteward.Services;

namespace Dorsavo.CarSteward.Business.Pages
{
    /// <summary>
    /// 选择油卡
    /// </summary>
    public partial class Tellera3101_OilSelect : WindowBase
    {
        /// <summary>
        /// Set only just before DialogResult becomes true. It stays null when the dialog is
        /// cancelled.
        /// </summary>
        public DataRow SelectedRow;

        public Tellera3101_OilSelect()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs on the calling thread, so the window waits for the first query before showing its
        /// rows.
        /// </summary>
        protected override void PageLoaded(RoutedEventArgs e)
        {
            string findText = edtFind.Text.Trim();
            TelleraDataTable tb = ECS_AppService.QueryOilCardTable_V2(
                Dorsavo.Common.LoginUserInfo.Current.EntCode,
                findText);

            dgList.ItemsSource = tb.DefaultView;
        }

        private void edtFind_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // The trimmed text is read before the async call, so both the query and the
                // warning use the same value.
                string findText = edtFind.Text.Trim();

                ShowWaitPromptAsync(
                    "",
                    ee =>
                    {
                        ee.Result = ECS_AppService.QueryOilCardTable_V2(
                            Dorsavo.Common.LoginUserInfo.Current.EntCode,
                            findText);
                    },
                    ee =>
                    {
                        TelleraDataTable tbRet = ee.Result as TelleraDataTable;
                        dgList.ItemsSource = tbRet.DefaultView;

                        // The grid is rebound to the empty result first, so old rows disappear
                        // before the warning appears.
                        if (tbRet.Rows.Count == 0)
                        {
                            ShowWarning(string.Format(
                                "不存在卡号或名称包含 {0} 的油卡！", findText),
                                "", MessageBoxButton.OK);
                        }
                    },
                    null);
            }
        }

        /// <summary>
        /// Unlike the double-click handler, this warns when no row is selected.
        /// </summary>
        private void btnSelect_Click(object sender, RoutedEventArgs e)
        {
            DataRowView item = dgList.SelectedItem as DataRowView;
            if (item == null)
            {
                ShowWarning("请选择油卡！", "", MessageBoxButton.OK);
                return;
            }

            SelectedRow = item.Row;
            this.DialogResult = true;
        }

        /// <summary>
        /// A double-click with nothing selected is ignored silently.
        /// </summary>
        private void dgList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            DataRowView item = dgList.SelectedItem as DataRowView;
            if (item == null)
            {
                return;
            }

            SelectedRow = item.Row;
            this.DialogResult = true;
        }
    }
}
