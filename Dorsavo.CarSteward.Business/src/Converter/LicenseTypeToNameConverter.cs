/*
 * Turns driving-licence class codes into labels that keep the code and add a description, for
 * one-way bindings. ConvertBack throws.
 */
using System;
using System.Windows.Data;
using Dorsavo.DataEntity;
using Dorsavo.DataSource;

namespace Dorsavo.CarSteward.Converter
{
    /// <summary>
    /// 编码 转换为 名称
    /// </summary>
    public class LicenseTypeToNameConverter : IValueConverter
    {
        /// <summary>
        /// 编码 转换为 名称
        /// </summary>
        public static string ConvertToName(string type)
        {
            // Matching is exact and case-sensitive, so "c1" or " C1" returns "". A null string
            // also reaches the default branch.
            switch (type)
            {
                case "A1": return "A1(大型载客汽车)";
                case "A2": return "A2(牵引车/重型/中型全挂/半挂汽车)";
                case "A3": return "A3(核载10人以上的城市公共汽车)";
                case "B1": return "B1(重型载客汽车)";
                case "B2": return "B2(重型/中型载货汽车)";
                case "C1": return "C1(小型/微型载客汽车)";
                case "C2": return "C2(小型/微型自动挡载客汽车)";
                case "C3": return "C3(低速载货汽车)";
                case "C4": return "C4(三轮汽车)";
                case "D": return "D(排量大于50ml的三轮摩托车)";
                case "E": return "E(排量大于50ml的二轮摩托车)";
                case "F": return "F(排量小于等于50ml的摩托车)";
                case "M": return "M(轮式自行机械车)";
                case "N": return "N(无轨电车)";
                case "P": return "P(有轨电车)";
                default: return "";
            }
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The bound value is turned into a string, with "" as the fallback, before the lookup.
            // A value that isn't a known code gives "".
            return ConvertToName(DbValueConvert.ToString(value, ""));
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
