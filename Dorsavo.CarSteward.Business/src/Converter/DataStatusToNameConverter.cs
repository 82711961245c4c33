/*
 * Maps a stored data state code to its display name, either by a direct call to ConvertToName or
 * through WPF binding via Convert, which first turns the bound value into an int.
 */
using System;
using System.Windows.Data;
using Dorsavo.CarSteward.Flows;
using Dorsavo.DataEntity;
using Dorsavo.DataSource;

namespace Dorsavo.CarSteward.Converter
{
    /// <summary>
    /// 状态 转换为 名称
    /// </summary>
    public class DataStatusToNameConverter : IValueConverter
    {
        /// <summary>
        /// 状态 转换为 名称
        /// </summary>
        public static string ConvertToName(int state)
        {
            // Only 0, 10, 20 and 30 have names; null also converts to 0 and shows as draft.
            if (state == (int)ECSDataStateType.Draft) return "草稿";
            if (state == (int)ECSDataStateType.Normal) return "正常";
            if (state == (int)ECSDataStateType.Complete) return "完成";
            if (state == (int)ECSDataStateType.Cancel) return "作废";
            // Any state matching none of the four enum values yields an empty string, so the bound
            // text shows blank instead of failing.
            return "";
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return ConvertToName(DbValueConvert.ToInt32(value, 0));
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Bindings that use this converter must stay one-way, because writing a value back
            // would throw here.
            throw new NotImplementedException();
        }
    }
}
