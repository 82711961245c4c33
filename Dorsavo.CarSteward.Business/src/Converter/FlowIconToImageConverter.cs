/*
 * Maps a stored flow-icon number to the image of the same number in the Business assembly's
 * Images/FlowIcon folder, so bound views show the icon picked in the icon panel.
 */
using System;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using Dorsavo.DataSource;

namespace Dorsavo.CarSteward.Converter
{
    /// <summary>
    /// 流程图标编号 转换为 Images/FlowIcon 下的图标（没有该图标时为空）
    /// </summary>
    public class FlowIconToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // A value that cannot be read as a number becomes 0 and asks for 0.png. A number
                // with no matching resource throws IOException, which is caught below.
                return new BitmapImage(new Uri(string.Format("pack://application:,,,/Dorsavo.CarSteward.Business;component/Images/FlowIcon/{0}.png", DbValueConvert.ToInt32(value, 0))));
            }
            catch (System.IO.IOException)
            {
                // The binding gets null, so no image is shown.
                return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Bindings that use this converter must be one-way; a value sent back throws.
            throw new NotImplementedException();
        }
    }
}
