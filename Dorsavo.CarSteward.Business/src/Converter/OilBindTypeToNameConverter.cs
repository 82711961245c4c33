/*
 * Names the three fuel-card binding targets for one-way bindings. Any other value shows as <未绑定>.
 * ConvertBack throws.
 */
using System;
using System.Windows.Data;
using Dorsavo.DataEntity;
using Dorsavo.DataSource;

namespace Dorsavo.CarSteward.Converter
{
    /// <summary>
    /// 油卡绑定类型
    /// </summary>
    public class OilBindTypeToNameConverter : IValueConverter
    {
        public static string ConvertToName(int type)
        {
            switch (type)
            {
                case 1: return "绑定到车辆";
                case 2: return "绑定到部门";
                case 3: return "绑定到成员";
                // Covers 0, null converted to 0, and every code other than 1–3.
                default: return "<未绑定>";
            }
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A value that can't be converted falls back to 0 and shows as <未绑定>.
            return ConvertToName(DbValueConvert.ToInt32(value, 0));
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
