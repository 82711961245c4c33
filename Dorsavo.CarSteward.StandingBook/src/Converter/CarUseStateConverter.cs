/*
 * Turns a car-use registration state into its display name for bindings. The value is read as an
 * integer, with 0 as the default given to DbValueConvert. The states 0, 1 and 10 get names, and
 * any other number shows as an empty string. Converting back is not supported.
 */
using System;
using System.Windows.Data;
using Dorsavo.DataSource;

namespace Dorsavo.CarSteward.Converter
{
    /// <summary>
    /// 车辆使用登记状态 转换为 名称（0-出车中，1-收车中，10-已存档）
    /// </summary>
    public class CarUseStateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            switch (DbValueConvert.ToInt32(value, 0))
            {
                case 0: return "出车中";
                case 1: return "收车中";
                case 10: return "已存档";
                default: return "";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
