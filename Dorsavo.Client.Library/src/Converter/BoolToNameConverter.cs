/*
 * Shows a value as 是 or 否 and maps the text back to a bool.
 */
using System;
using System.Windows;
using System.Windows.Data;
using Dorsavo.DataSource;

namespace Dorsavo.Converter
{
	/// <summary>
	/// 布尔类型转名称
	/// </summary>
	public class BoolToNameConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (DbValueConvert.ToBoolean(value))
				return "是";
			else
				return "否";
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			var stringValue = DbValueConvert.ToString(value);
			// 是, or "true" or "1" compared case-insensitively, gives true; any other text,
			// including empty, gives false.
			if (stringValue == "是" || string.Compare(stringValue, "true", true) == 0 || string.Compare(stringValue, "1", true) == 0)
				return true;
			return false;
		}
	}
}
