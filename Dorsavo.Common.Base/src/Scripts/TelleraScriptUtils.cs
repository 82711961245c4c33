/*
 * Static helper functions for scripts. They cover conditional and null-coalescing choices,
 * emptiness tests, IP and mail checks, conversions to int, long, decimal, string, DateTime, date
 * and Guid, and helpers for the current time, new Guids and time offsets. Each conversion branches
 * on the runtime type of the boxed value, maps null to zero, empty or MinValue, and throws
 * TelleraException for any type it does not list. Narrowing is delegated to DbValueConvert, format
 * checks to VerifyUtils and date differences to DateUtils.
 */
using Microsoft.Scripting;
using Microsoft.Scripting.Hosting;
using Microsoft.Scripting.Utils;
using System;
using Dorsavo.DataSource;
using System.Globalization;
using Dorsavo.Utils;

namespace Dorsavo.Scripts
{
    /// <summary>
    /// Ems脚本工具类
    /// </summary>
    public static class TelleraScriptUtils
    {
        #region　###条件判断、转换函数
        /// <summary>
        /// 脚本条件表达式
        /// </summary>
        /// <param name="expr">条件表达式</param>
        /// <param name="trueValue">真值</param>
        /// <param name="falseValue">假值</param>
        /// <returns></returns>
        public static object IIF(bool expr, object trueValue, object falseValue)
        {
            // Both branches are evaluated by the caller before this runs, unlike the C#
            // conditional operator.
            return expr ? trueValue : falseValue;
        }

        /// <summary>
        /// 返回非空值
        /// </summary>
        /// <param name="value"></param>
        /// <param name="spareValue"></param>
        /// <returns></returns>
        public static object NVL(object value, object spareValue)
        {
            // Only null is replaced; DBNull.Value and empty strings are returned unchanged.
            return value ?? spareValue;
        } 
        #endregion

        #region ###类型转换函数及类型判断
        /// <summary>
        /// 是否空值,空值主要指null值、DBNull.Value、DateTime.MinValue
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool IsNull(object value)
        {
            // Besides null and DBNull, DateTime.MinValue and strings that are empty or only
            // whitespace count as empty. For example, "  " gives true and 0 gives false.
            bool result = value == null || value == DBNull.Value;
            if (!result)
            {
                if (value is DateTime)
                {
                    result = System.DateTime.Compare((DateTime)value, System.DateTime.MinValue) == 0;
                }
                else if (value is string)
                {
                    result = string.IsNullOrWhiteSpace((string)value);
                }
            }
            return result;
        }

        /// <summary>
        /// 是否不是空值,空值主要指null值、DBNull.Value、DateTime.MinValue
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool IsNotNull(object value)
        {
            // Each branch inverts the matching test in IsNull, so the two always return opposite
            // results for the same input.
            bool result = value != null && value != DBNull.Value;
            if (result)
            {
                if (value is DateTime)
                {
                    result = System.DateTime.Compare((DateTime)value, System.DateTime.MinValue) != 0;
                }
                else if (value is string)
                {
                    result = !string.IsNullOrWhiteSpace((string)value);
                }
            }
            return result;
        }

        /// <summary>
        /// 是否合法的IP
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool IsValidIP(string value)
        {
            // Null or empty input returns false without calling VerifyUtils.
            bool result = !string.IsNullOrEmpty(value);
            if (result)
            {
                result = VerifyUtils.IsValidIP(value);
            }
            return result;
        }
        /// <summary>
        /// 是否合法的邮箱
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool IsValidMail(string value)
        {
            bool result = !string.IsNullOrEmpty(value);
            if (result)
            {
                result = VerifyUtils.IsValidMail(value);
            }
            return result;
        }

        /// <summary>
        /// 转成整形
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static int Int32(object value)
        {
            // Types are matched exactly, so a short, a byte or DBNull.Value falls through to the
            // unknown-type exception. Only null becomes 0.
            if (value == null)
            {
                return 0;
            }
            Type valueType = value.GetType();
            if (valueType == typeof(int))
            {
                return (int)value;
            }
            else if (valueType == typeof(double))
            {
                // Other numeric types go through DbValueConvert.ToInt32 with a default of 0.
                return DbValueConvert.ToInt32((double)value,0);
            }
            else if (valueType == typeof(float))
            {
                return DbValueConvert.ToInt32((float)value, 0);
            }
            else if (valueType == typeof(decimal))
            {
                return DbValueConvert.ToInt32((decimal)value, 0);
            }
            else if (valueType == typeof(long))
            {
                return DbValueConvert.ToInt32((long)value, 0);
            }
            else if (valueType == typeof(uint))
            {
                return DbValueConvert.ToInt32((uint)value, 0);
            }
            else if (valueType == typeof(ulong))
            {
                return DbValueConvert.ToInt32((ulong)value, 0);
            }
            else if(valueType==typeof(string))
            {
                // Strings are parsed with the invariant culture as plain integers, so "-42" works
                // while "1,000" and "1.5" throw FormatException.
                return int.Parse((string)value, CultureInfo.InvariantCulture);
            }
            else
            {
                throw new TelleraException("未知的数据类型！");
            }
        }

        /// <summary>
        /// 转成64位整形
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static long Int64(object value)
        {
            if (value == null)
            {
                return 0;
            }
            Type valueType = value.GetType();
            if (valueType == typeof(long))
            {
                // The branches follow the same order of rules as Int32, with long as the type
                // returned directly.
                return (long)value;
            }
            else if (valueType == typeof(double))
            {
                return DbValueConvert.ToInt64((double)value, 0);
            }
            else if (valueType == typeof(float))
            {
                return DbValueConvert.ToInt64((float)value, 0);
            }
            else if (valueType == typeof(decimal))
            {
                return DbValueConvert.ToInt64((decimal)value, 0);
            }
            else if (valueType == typeof(int))
            {
                return DbValueConvert.ToInt64((int)value, 0);
            }
            else if (valueType == typeof(uint))
            {
                return DbValueConvert.ToInt64((uint)value, 0);
            }
            else if (valueType == typeof(ulong))
            {
                return DbValueConvert.ToInt64((ulong)value, 0);
            }
            else if (valueType == typeof(string))
            {
                // The same parse rules as Int32 apply, so "42.0" throws instead of returning 42.
                return long.Parse((string)value, CultureInfo.InvariantCulture);
            }
            else
            {
                throw new TelleraException("未知的数据类型！");
            }
        }

        /// <summary>
        /// 转成字符串
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string String(object value)
        {
            // Unlike the numeric conversions, DBNull is handled here and becomes an empty string.
            if (value == null || value == DBNull.Value)
            {
                return string.Empty;
            }
            return value.ToString();
        }

        /// <summary>
        /// 转成浮点型
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static decimal Decimal(object value)
        {
            if (value == null)
            {
                return decimal.Zero;
            }
            Type valueType = value.GetType();
            if (valueType == typeof(decimal))
            {
                return (decimal)value;
            }
            else if (valueType == typeof(double))
            {
                // new decimal(double) keeps at most 15 significant digits, so 0.1 becomes exactly
                // 0.1m. Values outside decimal's range, and NaN, throw OverflowException.
                return new decimal((double)value);
            }
            else if (valueType == typeof(float))
            {
                return new decimal((float)value);
            }
            else if(valueType==typeof(int))
            {
                return new decimal((int)value);
            }
            else if (valueType == typeof(long))
            {
                return new decimal((long)value);
            }
            else if (valueType == typeof(uint))
            {
                return new decimal((uint)value);
            }
            else if (valueType == typeof(ulong))
            {
                return new decimal((ulong)value);
            }
            else if (valueType == typeof(string))
            {
                // The invariant culture makes the dot the decimal separator on every machine, so
                // "1.25" gives 1.25.
                return decimal.Parse((string)value, CultureInfo.InvariantCulture);
            }
            else
            {
                throw new TelleraException("未知的数据类型!");
            }
        }

        /// <summary>
        /// 转成日期
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static DateTime DateTime(object value)
        {
            // Null maps to DateTime.MinValue, the same value IsNull treats as empty.
            if(value==null)
            {
                return System.DateTime.MinValue;
            }
            if(value is DateTime)
            {
                return (DateTime)value;
            }
            if(value is long)
            {
                // A long is read as ticks of 100 nanoseconds, not as Unix time. For example,
                // 864000000000 gives one day after DateTime.MinValue.
                return new System.DateTime((long)value);
            }
            if(value is string)
            {
                if(string.IsNullOrWhiteSpace((string)value))
                {
                    return System.DateTime.MinValue;
                }
                // Unlike the numeric conversions, this parse uses the current culture, so the
                // accepted text formats depend on the machine's settings.
                return System.DateTime.Parse((string)value);
            }
            throw new TelleraException("未知的数据类型！");
        }

        /// <summary>
        /// 转成不带时间的日期
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static DateTime Date(object value)
        {
            if (value == null)
            {
                return System.DateTime.MinValue;
            }
            if (value is DateTime)
            {
                // Accepts the same inputs as DateTime, with the time of day dropped.
                return ((DateTime)value).Date;
            }
            if (value is long)
            {
                return new System.DateTime((long)value).Date;
            }
            if (value is string)
            {
                if (string.IsNullOrWhiteSpace((string)value))
                {
                    return System.DateTime.MinValue;
                }
                return System.DateTime.Parse((string)value).Date;
            }
            throw new TelleraException("未知的数据类型！");
        }

        /// <summary>
        /// 转成GUID
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static Guid Guid(object value)
        {
            if (value == null)
            {
                return System.Guid.Empty;
            }
            if (value is System.Guid)
            {
                return (Guid)value;
            }
            if (value is string)
            {
                // The Guid constructor throws FormatException for text that is not a Guid, so an
                // empty string is not mapped to Guid.Empty.
                return new System.Guid((string)value);
            }
            throw new TelleraException("未知的数据类型！");
        }
        #endregion

        #region ###其他函数
        /// <summary>
        /// 获取当前日期时间
        /// </summary>
        /// <returns></returns>
        public static DateTime GetDateTime()
        {
            // Returns local time on the machine running the script.
            return System.DateTime.Now;
        }

        /// <summary>
        /// 获取新的GUID
        /// </summary>
        /// <returns></returns>
        public static Guid NewGuid()
        {
            return System.Guid.NewGuid();
        }

        /// <summary>
        /// 获取两个时间之间的指定时间差
        /// </summary>
        /// <param name="dt1">日期1</param>
        /// <param name="dt2">日期2</param>
        /// <param name="type">时间差类型，1表示小时；2表示分钟；3表示秒钟；4表示天</param>
        /// <returns></returns>
        public static int GetTimeDiff(DateTime dt1, DateTime dt2, int type)
        {
            return DateUtils.GetTimeDiff(dt1, dt2, type);
        }
        /// <summary>
        /// 增加时间值
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="type">1表示小时；2表示分钟；3表示秒钟；其他表示天</param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static DateTime AddTimeValue(DateTime dt,int type,int value)
        {
            DateTime result = dt;
            // Any type other than 1, 2 or 3 adds days, so 0 and -1 also mean days. A negative
            // value moves back; for example, type 2 with -30 gives a time 30 minutes earlier.
            switch(type)
            {
                case 1:
                    result = result.AddHours(value);
                    break;
                case 2:
                    result = result.AddMinutes(value);
                    break;
                case 3:
                    result = result.AddSeconds(value);
                    break;
                default:
                    result = result.AddDays(value);
                    break;
            }
            return result;
        }
        #endregion
    }
}
