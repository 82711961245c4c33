/*
 * Maps task-state codes 1–3 to names for one-way bindings. Any other code shows as pending, and
 * ConvertBack throws.
 */
using System;
using System.Windows.Data;
using Dorsavo.DataEntity;
using Dorsavo.DataSource;

namespace Dorsavo.CarSteward.Converter
{
    /// <summary>
    /// 任务状态 转换为 名称
    /// </summary>
    public class FlowTaskStateToNameConverter : IValueConverter
    {
        public static string ConvertToName(int type)
        {
            switch (type)
            {
                case 1: return "已同意";
                case 2: return "已驳回";
                case 3: return "已作废";
                // 0, negative values and unknown codes all land here.
                default: return "待办";
            }
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A value that can't be converted falls back to 0, which shows as 待办.
            return ConvertToName(DbValueConvert.ToInt32(value, 0));
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
