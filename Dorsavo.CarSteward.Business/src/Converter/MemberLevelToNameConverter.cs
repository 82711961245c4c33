/*
 * Maps member levels to labels V1–V7 for one-way bindings. Only 2–7 have their own case; every
 * other level shows as V1. ConvertBack throws.
 */
using System;
using System.Windows.Data;
using Dorsavo.DataEntity;
using Dorsavo.DataSource;

namespace Dorsavo.CarSteward.Converter
{
    /// <summary>
    /// 服务专员等级 转换为 名称
    /// </summary>
    public class MemberLevelToNameConverter : IValueConverter
    {
        public static string ConvertToName(int level)
        {
            switch (level)
            {
                case 2: return "V2";
                case 3: return "V3";
                case 4: return "V4";
                case 5: return "V5";
                case 6: return "V6";
                case 7: return "V7";
                // Level 1 has no case of its own. 0, 8, negative values and unconvertible input
                // all show as V1.
                default: return "V1";
            }
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Null or unconvertible values fall back to 0 and show as V1.
            return ConvertToName(DbValueConvert.ToInt32(value, 0));
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
