/*
 * One-way converter that shows a tick or a cross for a stored flag value.
 */
using System;
using System.Windows.Data;
using System.Windows;
using Dorsavo.DataSource;

namespace Dorsavo.Converter
{
	/// <summary>
	/// bool转Yes_No转换器
	/// </summary>
	public class BoolToYesNoConverter : IValueConverter
	{
		/// <summary>
		///  
		/// </summary>
		/// <param name="value">数据库存储的值</param>
		/// <param name="targetType">转换目标类型</param>
		/// <param name="parameter">传参的参数</param>
		/// <param name="culture"></param>
		/// <returns>将数据库的值0/1,转换为是/否</returns>
		/// <remarks>2017-01-03 初定</remarks>
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
            // Null becomes empty, and upper-casing lets "true", "True" and a boxed bool true
            // match; for example 1 gives √, while 0 or "yes" gives ×.
            string strValue = (value ?? string.Empty).ToString().ToUpper();
            if (strValue == "1" || strValue == "TRUE")
                return "√";
            else
				return "×";
		}

		/// <remarks>2017-01-03 初定</remarks>
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Only display is supported; a two-way binding raises this on write-back.
			throw new NotSupportedException();
		}
	}
}
