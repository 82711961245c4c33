/*
 * Converts between DateTime and fixed-format invariant-culture strings or yyyyMMdd integers, and
 * measures truncated differences between two times.
 */
using System.Globalization;
using System;

namespace Dorsavo.Utils
{
	/// <summary>
	/// 日期助手类
	/// </summary>
	public static class DateUtils
	{
		/// <summary>
		/// 数据库最小日期，小于等于它的日期视为空
		/// </summary>
		public static readonly DateTime DbMinValue = new DateTime(1900, 1, 1);

		/// <summary>
		/// 日期时间转字符串（yyyy-MM-dd HH:mm:ss），StrToDateTime的逆
		/// </summary>
		public static string DateTimeToStr(this DateTime value)
		{
			// InvariantCulture keeps the '-' and ':' separators whatever the machine's culture is.
			return value.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// 日期转字符串（yyyy-MM-dd）
		/// </summary>
		public static string DateToStr(DateTime value)
		{
			return value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// 字符串转日期时间
		/// </summary>
		public static DateTime StrToDateTime(string value)
		{
			// Unlike StrToDate, a string that cannot be parsed throws FormatException.
			return DateTime.Parse(value, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// 字符串转日期（去掉时间部分），不能解析时为DateTime.MinValue
		/// </summary>
		public static DateTime StrToDate(string value)
		{
			DateTime result;
			// A failed parse returns DateTime.MinValue, not DbMinValue; a successful one drops the
			// time part.
			return DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out result) ? result.Date : DateTime.MinValue;
		}

		/// <summary>
		/// 整数日期（yyyyMMdd）转日期
		/// </summary>
		public static DateTime IntToDate(int value)
		{
			// Year, month and day come from integer division and remainder; a month or day outside
			// the calendar makes the DateTime constructor throw.
			return new DateTime(value / 10000, value / 100 % 100, value % 100);
		}

		/// <summary>
		/// 当前日期字符串
		/// </summary>
		public static string GetStrDate()
		{
			return DateToStr(DateTime.Now);
		}

		/// <summary>
		/// 当前日期时间字符串
		/// </summary>
		public static string GetStrDateTime()
		{
			return DateTimeToStr(DateTime.Now);
		}

		/// <summary>
		/// 获取dt1减dt2的时间差
		/// </summary>
		/// <param name="type">时间差类型，1表示小时；2表示分钟；3表示秒钟；其余表示天</param>
		public static int GetTimeDiff(DateTime dt1, DateTime dt2, int type = 0)
		{
			TimeSpan span = dt1 - dt2;
			switch (type)
			{
				case 1:
					// The cast truncates toward zero: times 90 minutes apart give 1 hour, and -90
					// minutes gives -1.
					return (int)span.TotalHours;
				case 2:
					return (int)span.TotalMinutes;
				case 3:
					return (int)span.TotalSeconds;
				default:
					return (int)span.TotalDays;
			}
		}
	}
}
