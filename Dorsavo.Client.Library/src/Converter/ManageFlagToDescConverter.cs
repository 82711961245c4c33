/*
 * Maps management flags 0 to 3 to their descriptions and back, and fills selection lists with the
 * allowed flags.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;
using Dorsavo.Utils;

namespace Dorsavo.Converter
{
    /// <summary>
    /// 管理标识类型转换操作品描述
    /// </summary>
    public class ManageFlagToDescConverter : IValueConverter
    {
        /// <summary>
        /// 填充类型数据
        /// </summary>
        /// <param name="items"></param>
        public static void FillItems(IList items, int currValue = 0)
        {
            // Only options equal to or stricter than currValue are offered: 0 gives all four, 1
            // gives flags 1 to 3, and 2 or above gives only 2 and 3.
            items.Clear();
            if (currValue == 0)
                items.Add(new TextValueItem<int>("可修改删除", 0));
            if (currValue <= 1)
                items.Add(new TextValueItem<int>("只可修改", 1));
            items.Add(new TextValueItem<int>("只读", 2));
            items.Add(new TextValueItem<int>("隐藏", 3));
        }

        /// <summary>
        /// Converts a value.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any number other than 1, 2 or 3, including 0, shows 可修改删除.
            switch(System.Convert.ToInt32(value))
            {
                case 1: return "只可修改";
                case 2: return "只读";
                case 3: return "隐藏";
                default: return "可修改删除";
            }
        }

        /// <summary>
        /// Converts a value.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Unknown text maps back to 0, the least restrictive flag.
            switch(System.Convert.ToString(value))
            {
                case "只可修改": return 1;
                case "只读": return 2;
                case "隐藏": return 3;
                default: return 0;
            }
        }
    }
}
