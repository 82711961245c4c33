/*
 * WPF value converters that turn stored codes and amounts into fixed display text or a brush. Each
 * Convert first coerces the bound value with DbValueConvert, using 0 as the default, so null or
 * unconvertible input takes the same branch as 0. Each ConvertBack throws NotSupportedException,
 * so bindings that use these converters must be one-way.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;

using Dorsavo.DataSource;
using Dorsavo.Utils;

namespace Dorsavo.CarSteward.Converter
{
    /// <summary>
    /// Codes 1 and 2 map to their own names; any other value, including 0 and null, shows the "all"
    /// label.
    /// </summary>
    public class AppTypeToNameConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            int v = DbValueConvert.ToInt32(value, 0);
            if (v == 1)
                return "智管车";
            else if (v == 2)
                return "企业管车";
            else
                return "全部";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class OilCardTypeToNameConverter : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// Fills a list, such as a combo box source, with the same three code and name pairs that
        /// Convert uses, so a picked code shows the same text in both places; code 0 is the
        /// fallback "other" entry.
        /// </summary>
        public static void AddToList(System.Collections.IList list)
        {
            list.Add(new TextValueItem<int>("其他", 0));
            list.Add(new TextValueItem<int>("中石化", 1));
            list.Add(new TextValueItem<int>("中石油", 2));
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            int v = DbValueConvert.ToInt32(value, 0);
            if (v == 1)
                return "中石化";
            else if (v == 2)
                return "中石油";
            else
                return "其他";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// A positive value produces the deduction label with the number appended, so 3 becomes the
    /// label followed by "3"; zero, negative or missing values give the no-deduction text.
    /// </summary>
    public class WZFenToDescConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            int deal = DbValueConvert.ToInt32(value, 0);
            if (deal > 0)
                return "扣分" + deal;

            return "不扣分";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class WZMoneyToDescConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value is formatted with "0.#", so 200 shows as "200" and 150.25 as "150.3";
            // anything 0 or below gives the no-fine text.
            double money = DbValueConvert.ToDouble(value, 0);
            if (money > 0)
                return "罚款" + money.ToString("0.#") + "元";

            return "不罚款";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Any positive value, read as a double, gives red and anything else black; a new brush is
    /// created on every call.
    /// </summary>
    public class WZDealFenToBrushConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double deal = DbValueConvert.ToDouble(value, 0);
            if (deal > 0)
                return new SolidColorBrush(Colors.Red);

            return new SolidColorBrush(Colors.Black);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
