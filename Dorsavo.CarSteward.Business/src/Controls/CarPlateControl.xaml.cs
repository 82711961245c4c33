/*
 * Works like CarBoxControl: a car picked from CarSelectWindow puts its number in edtCarNum.Tag and
 * its plate in edtCarNum.Text. A second button clears both. The dialog always opens with true and
 * a fixed state of 0, because this control has no state property.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Dorsavo.CarSteward;

namespace Dorsavo.CarSteward.Controls
{
    /// <summary>
    /// 带两个按钮的车牌输入/选择控件
    /// </summary>
    public partial class CarPlateControl : UserControl
    {
        /// <summary>
        /// 车牌输入/选择控件
        /// </summary>
        public CarPlateControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 车辆编号
        /// </summary>
        public string CarNum
        {
            get { return Dorsavo.DataSource.DbValueConvert.ToString(edtCarNum.Tag, ""); }
        }

        /// <summary>
        /// 车牌号码
        /// </summary>
        public string PlateNumber
        {
            get { return edtCarNum.Text.Trim(); }
        }

        /// <summary>
        /// 清空车牌号码
        /// </summary>
        private void btnClearCar_Click(object sender, RoutedEventArgs e)
        {
            // Tag and Text are cleared together, so CarNum and PlateNumber both become empty and
            // stay in step.
            edtCarNum.Tag = "";
            edtCarNum.Text = "";
        }

        /// <summary>
        /// 选择车辆
        /// </summary>
        private void btnSelCar_Click(object sender, RoutedEventArgs e)
        {
            // Unlike CarBoxControl, this passes true and a fixed 0 in place of a configurable car
            // state.
            CarSelectWindow f = new CarSelectWindow(Dorsavo.DataSource.DbValueConvert.ToString(edtCarNum.Tag, ""), true, 0);
            if (f.ShowDialog() == true)
            {
                // Tag keeps the raw column value without a cast, and CarNum converts it to a
                // string when read.
                edtCarNum.Tag = f.SelectedRow["CAR_NUM"];
                edtCarNum.Text = (string)f.SelectedRow["PLATE_NUMBER"];
            }
        }
    }
}
