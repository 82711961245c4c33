/*
 * Links a slider to a ScaleTransform, so the slider's value sets the same X and Y scale and is
 * shown as a percentage. The buttons step the value by tenths, and clicking the label sets it back
 * to 1. ResetScaler attaches the transform and enables the controls; until a transform is
 * attached, moving the slider only updates the label.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;

namespace Dorsavo.Client.Entry.UserControls
{
    /// <summary>
    /// 工具面板之Scaler
    /// </summary>
    public partial class ScalePanel : UserControl
    {
        /// <summary>
        /// 默认构造函数
        /// </summary>
        public ScalePanel()
        {
            InitializeComponent();
        }

        private ScaleTransform _target;
        /// <summary>
        /// 给面板设置一个缩放对象
        /// </summary>
        /// <param name="target">缩放转换器</param>
        /// <param name="value">缩放值</param>
        public void ResetScaler(ScaleTransform target, double value)
        {
            // Clearing the target first keeps the ValueChanged handler from writing the new value
            // into the previous transform; the new transform is attached only after the slider is
            // set, so this reset does not rescale it.
            _target = null;
            SliderScaler.Value = value;
            btnSmall.IsEnabled = target != null;
            btnLarge.IsEnabled = target != null;
            SliderScaler.IsEnabled = target != null;
            _target = target;
        }

        /// <summary>
        /// 缩小显示比例
        /// </summary>
        private void btnScaleSmall_Click(object sender, RoutedEventArgs e)
        {
            // Snaps up to the nearest tenth before stepping down, so 0.84 gives 8.4, then 9, then
            // 0.8. Rounding to six places first keeps a product like 3.0000000000000004 from
            // rising to 4.
            double oldValue = Math.Ceiling(Math.Round(SliderScaler.Value * 10, 6));
            SliderScaler.Value = (oldValue / 10) - 0.1;
        }

        /// <summary>
        /// 增大显示比例
        /// </summary>
        private void btnScaleLarge_Click(object sender, RoutedEventArgs e)
        {
            // Same snap before stepping up, so 0.84 gives 9, then 1.0, and an exact 0.8 goes to
            // 0.9.
            double oldValue = Math.Ceiling(Math.Round(SliderScaler.Value * 10, 6));
            SliderScaler.Value = (oldValue / 10) + 0.1;
        }

        /// <summary>
        /// 比例数值TextBlock单击事件，归一化
        /// </summary>
        private void lblScaleValue_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            SliderScaler.Value = 1;
        }

        /// <summary>
        /// 比例值已经发生了改变
        /// </summary>
        private void SliderScaler_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            double value = SliderScaler.Value;
            // The "00" format pads to at least two digits and rounds, so 0.5 shows "50%" and 0.05
            // shows "05%".
            lblScaleValue.Text = String.Format("{0:00}%", value * 100);
            if (_target != null)
                _target.ScaleY = _target.ScaleX = value;
        }
    }
}
