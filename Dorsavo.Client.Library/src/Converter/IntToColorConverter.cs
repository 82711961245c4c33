/*
 * Converts packed ARGB integers to WPF colors and back.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace Dorsavo.Converter
{
	/// <summary>
	/// 整数转控件的颜色
	/// </summary>
	public class IntToColorConverter : IValueConverter
	{
		/// <summary>
		/// Converts a value.
		/// </summary>
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// The value is parsed from its string form, so a non-numeric value throws a
			// FormatException.
			return IntToColor(int.Parse(value.ToString()));
		}

		/// <summary>
		/// Converts a value.
		/// </summary>
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return ColorToInt((Color)value);
		}

		/// <summary>
		/// 16进制/整数值转换为控件的颜色
		/// </summary>
		public static Color IntToColor(int value)
		{
			// Each left shift moves the wanted byte to the top and the right shift brings it down
			// to the low 8 bits; for example, 0xFF0000FF gives A=255, R=0, G=0, B=255.
			return new Color()
			{
				A = (byte)(value >> 24),
				R = (byte)((value << 8) >> 24),
				G = (byte)((value << 16) >> 24),
				B = (byte)((value << 24) >> 24)
			};
		}

		/// <summary>
		/// 控件的颜色转16进制整数
		/// </summary>
		public static int ColorToInt(Color value)
		{
			// The exact inverse of IntToColor; an alpha of 128 or more yields a negative int,
			// which IntToColor reads back correctly.
			return ((int)value.A << 24) + ((int)value.R << 16) + ((int)value.G << 8) + (int)value.B;
		}
	}
}
