/*
 * Shows the logged-in enterprise's cars in a grid, lets the user narrow them by plate number, and
 * hands the chosen row back to the caller. PageLoaded runs the query once and binds the table's
 * DefaultView. Searching only changes that view's RowFilter, so the data is never queried again. A
 * double click or the OK button stores the row in SelectedRow and then sets DialogResult to true,
 * so the caller reads SelectedRow after the dialog returns true.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Dorsavo.Windows;
using Dorsavo.CarSteward.Services;
using System.Data;
using Dorsavo.Common;
using Dorsavo.DataEntity;

namespace Dorsavo.CarSteward.Controls
{
    public partial class CarSelectWindow : WindowBase
    {
        /// <summary>
        /// Car to preselect when the grid loads; it is matched against the table's primary key.
        /// </summary>
        private string _carNum;
        /// <summary>
        /// 是大巴
        /// </summary>
        private bool _isSBCall;
        /// <summary>
        /// 0:全部,1：计时  
        /// </summary>
        private int _carState;

        /// <summary>
        /// Stays null unless a row was chosen; it is assigned just before DialogResult becomes
        /// true.
        /// </summary>
        public DataRow SelectedRow;

        /// <param name="isSBCall">是大巴</param>
        public CarSelectWindow(string carNum,bool isSBCall,int carState)
        {
            InitializeComponent();
            _carNum = carNum;
            _isSBCall = isSBCall;
            _carState = carState;
        }

        protected override void PageLoaded(RoutedEventArgs e)
        {
            // The query is scoped by the current user's EntCode and the two flags passed to the
            // constructor.
            TelleraDataTable details = ECS_StandingBook_Service.QueryCarTableForSelect_V2(LoginUserInfo.Current.EntCode,_isSBCall, _carState);
            if (details.Rows.Count == 0)
            {
                pnlNoCarInfo.Visibility = Visibility.Visible;
            }
            else
            {
                pnlNoCarInfo.Visibility = Visibility.Collapsed;
            }

            dgList.ItemsSource = details.DefaultView;
            if (details.Rows.Count > 0)
            {
                if (!string.IsNullOrEmpty(_carNum))
                {
                    // Rows.Find searches by the table's primary key, so the result table must have
                    // a key whose values match the car number passed in.
                    DataRow selRow = details.Rows.Find(_carNum);
                    if (selRow != null)
                    {
                        dgList.SelectedDataRow = selRow;
                        return;
                    }
                }
                // Reached when no car number was given or it was not found, so a row is always
                // selected and OK works without a click.
                dgList.SelectedIndex = 0;
            }
        }

        private void edtPlateNumber_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Enter runs the same search as the Find button; Handled stops the key from being
                // processed further.
                e.Handled = true;
                btnFind_Click(sender, e);
            }
        }

        private void btnFind_Click(object sender, RoutedEventArgs e)
        {
            DataView dataView = dgList.ItemsSource as DataView;
            if (dataView == null)
            {
                return;
            }
            string findText = edtPlateNumber.Text.Trim();
            if (findText == "")
            {
                // Blank or whitespace-only text removes the filter, so every row shows again.
                dataView.RowFilter = "";
            }
            else
            {
                // The text is escaped before it goes into the filter expression, e.g. input A'1
                // becomes PLATE_NUMBER LIKE '%A''1%'.
                dataView.RowFilter = string.Format("PLATE_NUMBER LIKE '%{0}%'", EscapeLikeValue(findText));
            }
            // The no-car panel follows the filtered count, not the size of the underlying table.
            if (dataView.Count == 0)//检索不到
            {
                pnlNoCarInfo.Visibility = Visibility.Visible;
            }
            else
            {
                pnlNoCarInfo.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Makes user text literal inside a DataColumn LIKE pattern: brackets, * and % are each
        /// wrapped in brackets, and a single quote is doubled so the string literal stays closed;
        /// e.g. 5%[ becomes 5[%][[].
        /// </summary>
        private static string EscapeLikeValue(string value)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in value)
            {
                if (c == '[' || c == ']' || c == '*' || c == '%')
                {
                    sb.Append('[').Append(c).Append(']');
                }
                else if (c == '\'')
                {
                    sb.Append("''");
                }
                else
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }

        private void dgList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            DataRowView rowView = dgList.SelectedItem as DataRowView;
            if (rowView == null)
            {
                return;
            }
            SelectedRow = rowView.Row;
            DialogResult = true;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            DataRowView rowView = dgList.SelectedItem as DataRowView;
            // OK with nothing selected shows a warning and keeps the window open.
            if (rowView == null)
            {
                ShowWarning("请先选择车辆！", "", MessageBoxButton.OK);
                return;
            }
            SelectedRow = rowView.Row;
            DialogResult = true;
        }
    }

}
