/*
 * Maps flow-instance status codes to names for bindings through Convert. AddToList also fills a
 * selection list with text/value items in a fixed order. Any code other than 1, 2, 10 or 11 reads
 * as 未提交. ConvertBack throws.
 */
using System;
using System.Windows.Data;
using System.Collections.Generic;
using Dorsavo.DataEntity;
using Dorsavo.DataSource;

namespace Dorsavo.CarSteward.Converter
{
    /// <summary>
    /// 流程状态 转换为 名称
    /// 0(未提交)、1(办理中)、2(被驳回)、10(已完成)、11(已作废)
    /// </summary>
    public class FlowInstStatToNameConverter : IValueConverter
    {
        /// <summary>
        /// 增加到列表中
        /// </summary>
        public static void AddToList(System.Collections.IList list, bool hasAll)
        {
            // The optional <全部> item uses value 0, the same value ConvertToName shows as 未提交. 未提交
            // itself is never added, so a list holds 4 items, or 5 with hasAll.
            if (hasAll) list.Add(new Dorsavo.Utils.TextValueItem<int>("<全部>", 0));
            list.Add(new Dorsavo.Utils.TextValueItem<int>(ConvertToName(1), 1));
            list.Add(new Dorsavo.Utils.TextValueItem<int>(ConvertToName(2), 2));
            list.Add(new Dorsavo.Utils.TextValueItem<int>(ConvertToName(10), 10));
            list.Add(new Dorsavo.Utils.TextValueItem<int>(ConvertToName(11), 11));
        }

        /// <summary>
        /// 0(未提交)、1(办理中)、2(被驳回)、10(已完成)、11(已作废)
        /// </summary>
        public static string ConvertToName(int type)
        {
            switch (type)
            {
                case 1: return "办理中";
                case 2: return "被驳回";
                case 10: return "已完成";
                case 11: return "已作废";
                // The default covers 0 and every unknown code. It has no separate case for 0.
                default: return "未提交";
            }
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Null or unconvertible values fall back to 0 and show as 未提交.
            return ConvertToName(DbValueConvert.ToInt32(value, 0));
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
