/*
 * Formats date values for display using a numeric format code taken from the binding parameter,
 * and parses strings back to dates. The static Convert can also be called outside bindings.
 */
using System;
using System.Windows;
using System.Windows.Data;
using Dorsavo.DataSource;
using Dorsavo.Utils;

namespace Dorsavo.Converter
{
	/// <summary>
	/// 将日期转换成字符串的转换器
	/// </summary>
	public class DateToStrConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return Convert(value, parameter);
		}

		/// <summary>
		/// 按参数指定的格式将日期转换为字符串
		/// </summary>
		/// <returns></returns>
		public static Object Convert(object value, object parameter)
		{
			// Null, DBNull and empty strings show as blank.
			if (DbValueConvert.IsNullOrDbNullOrStrEmpty(value))
				return null;
			DateTime dateTime;
			if (value is DateTime)
				dateTime = (DateTime)value;
			else if (value is DateTime?)
			{
				DateTime? dt = (DateTime?)value;
				if (!dt.HasValue)
					return null;
				dateTime = dt.Value;
			}
			else
				dateTime = DbValueConvert.ToDateTime(value);

            // Dates at or below DbMinValue, or equal to DateTime.MaxValue, count as "no date" and
            // show blank.
            if ((dateTime <= DateUtils.DbMinValue) || (dateTime == DateTime.MaxValue))
                return null;
            // A missing parameter selects code 0; a non-numeric string makes int.Parse throw a
            // FormatException.
            switch (int.Parse((parameter as string) ?? "0"))
            {
                case 0: //日期
                    return string.Format("{0:yyyy-MM-dd}", dateTime);
                case 1: //日期 时间
                    return string.Format("{0:yyyy-MM-dd HH:mm:ss}", dateTime);
                case 2: //日期 时间
                    return string.Format("{0:yyyy-MM-dd HH:mm}", dateTime);
                case 3: //时间
                    return string.Format("{0:HH:mm:ss}", dateTime);
                case 4: //时间
                    return string.Format("{0:HH:mm}", dateTime);
                case 5: //月日
                    return string.Format("{0:MM-dd}", dateTime);
                // Codes 10 to 15 match codes 0 to 5 but use Chinese unit characters in place of
                // separators.
                case 10: //日期
                    return string.Format("{0:yyyy年MM月dd日}", dateTime);
                case 11: //日期 时间
                    return string.Format("{0:yyyy年MM月dd日HH时mm分ss秒}", dateTime);
                case 12: //日期 时间
                    return string.Format("{0:yyyy年MM月dd日HH时mm分}", dateTime);
                case 13: //时间
                    return string.Format("{0:HH时mm分ss秒}", dateTime);
                case 14: //时间
                    return string.Format("{0:HH时mm分}", dateTime);
                case 15: //月日
                    return string.Format("{0:MM月dd日}", dateTime);
            }
            // An unlisted code such as 6 falls back to the original value's own ToString.
            return value.ToString();
        }

		/// <summary>
		/// Converts a value.
		/// </summary>
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Null or empty text returns DbMinValue, which Convert shows as blank again; a
			// non-string value makes the cast throw.
			DateTime date = DateUtils.DbMinValue;
			if ((value != null) && ((string)value != string.Empty))
			{
				date = DateUtils.StrToDateTime((string)value);
			}
			return date;
		}
	}
}
