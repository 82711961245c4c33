/*
 * Lets the user type a plate number or pick a car from a modal CarSelectWindow. A pick stores the
 * car number in edtCarNum.Tag and the plate in edtCarNum.Text, so CarNum and PlateNumber read two
 * separate values. Typing in the box changes only Text, so Tag keeps the car number from the last
 * pick.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Dorsavo.DataSource;
using Dorsavo.CarSteward;

namespace Dorsavo.CarSteward.Controls
{
    /// <summary>
    /// 带选择按钮的车牌输入/选择控件
    /// </summary>
    public partial class CarBoxControl : UserControl
    {
        /// <summary>
        /// 车牌输入/选择控件
        /// </summary>
        public CarBoxControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 是否可选择车辆（选择按钮是否可见）
        /// </summary>
        public bool IsCanSelect
        {
            // The property keeps no state of its own and reads the button's visibility. Setting
            // false collapses the button so it takes no layout space, and a Hidden button also
            // reads as false.
            get { return btnSelCar.Visibility == Visibility.Visible; }
            set { btnSelCar.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        /// <summary>
        /// 车辆状态（用于弹出对话框筛选）
        /// </summary>
        public int CarState{ get; set; }

        /// <summary>
        /// Returns the car number held in Tag, with "" as the fallback given to DbValueConvert.
        /// </summary>
        public string CarNum
        {
            get { return DbValueConvert.ToString(edtCarNum.Tag, ""); }
        }

        public string PlateNumber
        {
            get { return edtCarNum.Text.Trim(); }
        }

        private void btnSelCar_Click(object sender, RoutedEventArgs e)
        {
            // Passes the current car number and CarState, which its summary describes as the
            // dialog's filter, along with false.
            CarSelectWindow f = new CarSelectWindow(DbValueConvert.ToString(edtCarNum.Tag, ""), false, CarState);
            if (f.ShowDialog() == true)
            {
                // Both columns are cast to string. A cancelled dialog leaves Tag and Text
                // unchanged.
                edtCarNum.Tag = (string)f.SelectedRow["CAR_NUM"];
                edtCarNum.Text = (string)f.SelectedRow["PLATE_NUMBER"];
            }
        }
    }
}
