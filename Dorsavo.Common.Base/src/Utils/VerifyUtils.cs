/*
 * Checks strings against fixed formats with regular expressions. Each check returns false for null
 * input except the mobile-phone check, which returns allowEmpty for null or empty.
 */
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;

namespace Dorsavo.Utils
{
	/// <summary>
	/// 格式校验助手类
	/// </summary>
	public static class VerifyUtils
	{
		/// <summary>
		/// 是否合法的IPv4地址（如：192.168.0.1）
		/// </summary>
		public static bool IsValidIP(string value)
		{
			IPAddress address;
			// The regex demands four dotted groups, as TryParse alone accepts shorter forms;
			// TryParse then rejects any group above 255.
			return value != null && Regex.IsMatch(value, @"^\d{1,3}(\.\d{1,3}){3}$")
				&& IPAddress.TryParse(value, out address) && address.AddressFamily == AddressFamily.InterNetwork;
		}

		/// <summary>
		/// 是否合法的邮箱地址
		/// </summary>
		public static bool IsValidMail(string value)
		{
			return value != null && Regex.IsMatch(value, @"^[\w.+-]+@[\w-]+(\.[\w-]+)+$");
		}

		/// <summary>
		/// 是否合法的网址（协议可省略，如：www.abc.com:8080/index）
		/// </summary>
		public static bool IsValidUrl(string value)
		{
			return value != null
				&& Regex.IsMatch(value, @"^([a-zA-Z][\w+.-]*://[\w-]+(\.[\w-]+)*|[\w-]+(\.[\w-]+)+)(:\d{1,5})?(/\S*)?$");
		}

		/// <summary>
		/// 是否合法的手机号（11位，1开头）
		/// </summary>
		/// <param name="allowEmpty">为空时是否视为合法</param>
		public static bool IsValidMobilePhone(string value, bool allowEmpty)
		{
			if (string.IsNullOrEmpty(value))
			{
				return allowEmpty;
			}
			// A 1, then a digit from 3 to 9, then nine more digits: 11 in all.
			return Regex.IsMatch(value, @"^1[3-9]\d{9}$");
		}

		/// <summary>
		/// 是否合法的身份证号（15位数字，或17位数字加校验位）
		/// </summary>
		public static bool IsValidIdCard(string value)
		{
			// Only the shape is checked; the final check character is not computed.
			return value != null && Regex.IsMatch(value, @"^(\d{15}|\d{17}[\dXx])$");
		}
	}
}
