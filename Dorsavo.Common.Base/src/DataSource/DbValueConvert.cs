/*
 * Null-tolerant conversions between database or UI values and CLR types. IsNullOrDbNull treats
 * null, DBNull.Value and WPF's DependencyProperty.UnsetValue as empty, and each To method then
 * returns its default value; any other value goes to System.Convert, which throws when it cannot
 * convert. ToValue dispatches on a type's TypeCode, while ToDbValue and DbDefaultValue work from a
 * GeneralDbType to produce values for database parameters and can turn a Guid into its 16-byte
 * form. Some methods are extension methods on object and the others are plain static calls.
 */
using System;

namespace Dorsavo.DataSource
{
    public static class DbValueConvert
    {
        #region Null/DBNull Test Method

        /// <summary>
        /// 判断对象是否 Null 或 DBNull(UnsetValue)
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool IsNullOrDbNull(this object value)
        {
            // These are reference comparisons, which work because DBNull.Value and UnsetValue are
            // single shared instances; this needs the WPF assembly to be referenced.
            if (value == null || value == DBNull.Value || value == System.Windows.DependencyProperty.UnsetValue)
            {
                return true;
            }
            return false;
        }

        public static bool IsNullOrDbNullOrStrEmpty(this object value)
        {
            // Only the zero-length string counts as empty, so a string made of spaces returns
            // false.
            if (value == null || value == DBNull.Value || value == System.Windows.DependencyProperty.UnsetValue || value is string && (string)value == string.Empty)
            {
                return true;
            }
            return false;
        }

        #endregion

        #region 基本转换

        /// <summary>
        /// 将对象转换为bool值
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool ToBoolean(this object value, bool defValue = false)
        {
            if (IsNullOrDbNull(value))
            {
                return defValue;
            }
            // A string is true only if it equals "true" in any letter case or is exactly "1";
            // every other string, such as "0", "yes" or " 1", gives false without throwing. A
            // value that is not a string goes to Convert, where any nonzero number is true.
            if (value is string)
            {
                //true or false
                if (string.Compare((string)value, Boolean.TrueString, true) == 0 || string.Compare((string)value, "1") == 0)
                {
                    return true;
                }
                return false;
            }
            return Convert.ToBoolean(value);
        }

        /// <summary>
        /// 将对象转换为byte值
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static byte ToByte(object value, byte defValue = 0)
        {
            if (IsNullOrDbNull(value))
            {
                return defValue;
            }
            // An out-of-range number such as 300 throws OverflowException, and strings are parsed
            // with the current culture.
            return Convert.ToByte(value);
        }

        /// <summary>
        /// 将对象转换为char值
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static char ToChar(object value, char defValue = Char.MinValue)
        {
            if (IsNullOrDbNull(value))
            {
                return defValue;
            }
            // Convert.ToChar accepts a string only if it is exactly one character long.
            return Convert.ToChar(value);
        }

        /// <summary>
        /// 将对象转换为DateTime值
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static DateTime ToDateTime(this object value, DateTime defValue = default(DateTime))
        {
            if (IsNullOrDbNull(value))
            {
                return defValue;
            }
            // String input is parsed with the current culture, so the accepted date formats follow
            // the thread's culture settings.
            return Convert.ToDateTime(value);
        }

        /// <summary>
        /// 将对象转换为Decimal值
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static Decimal ToDecimal(this object value, Decimal defValue = Decimal.Zero)
        {
            if (IsNullOrDbNull(value))
            {
                return defValue;
            }
            return Convert.ToDecimal(value);
        }

        /// <summary>
        /// 将对象转换为double值
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static double ToDouble(this object value, double defValue = 0.0)
        {
            if (IsNullOrDbNull(value))
            {
                return defValue;
            }
            return Convert.ToDouble(value);
        }

        /// <summary>
        /// 将对象转换为Int16值
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static Int16 ToInt16(object value, Int16 defValue = 0)
        {
            if (IsNullOrDbNull(value))
            {
                return defValue;
            }
            return Convert.ToInt16(value);
        }

        /// <summary>
        /// 将对象转换为Int32值
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static Int32 ToInt32(this object value, Int32 defValue = 0)
        {
            if (IsNullOrDbNull(value))
            {
                return defValue;
            }
            // Convert rounds fractional numbers to the nearest even integer: 2.5 gives 2 and 3.5
            // gives 4.
            return Convert.ToInt32(value);
        }

        /// <summary>
        /// 将对象转换为Int64值
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static Int64 ToInt64(this object value, Int64 defValue = 0)
        {
            if (IsNullOrDbNull(value))
            {
                return defValue;
            }
            return Convert.ToInt64(value);
        }

        /// <summary>
        /// 将对象转换为Sbyte值
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static sbyte ToSByte(object value, sbyte defValue = 0)
        {
            if (IsNullOrDbNull(value))
            {
                return defValue;
            }
            return Convert.ToSByte(value);
        }

        /// <summary>
        /// 将对象转换为float值
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static Single ToSingle(object value, Single defValue = 0)
        {
            if (IsNullOrDbNull(value))
            {
                return defValue;
            }
            return Convert.ToSingle(value);
        }

        /// <summary>
        /// 将对象转换为string值
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static String ToString(this object value, String defValue = "")
        {
            // Written as value.ToString() with no argument, the call binds to the instance method
            // object.ToString and not to this one; DbValueConvert.ToString(value) gets the null
            // handling.
            if (IsNullOrDbNull(value))
            {
                return defValue;
            }
            // Numbers and dates are formatted with the current culture.
            return Convert.ToString(value);
        }

        /// <summary>
        /// 将对象转换为Uint16值
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static UInt16 ToUInt16(object value, UInt16 defValue = 0)
        {
            if (IsNullOrDbNull(value))
            {
                return defValue;
            }
            return Convert.ToUInt16(value);
        }

        /// <summary>
        /// 将对象转换为Uint32值
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static UInt32 ToUInt32(object value, UInt32 defValue = 0)
        {
            if (IsNullOrDbNull(value))
            {
                return defValue;
            }
            return Convert.ToUInt32(value);
        }

        /// <summary>
        /// 将对象转换为Uint64值
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static UInt64 ToUInt64(object value, UInt64 defValue = 0)
        {
            if (IsNullOrDbNull(value))
            {
                return defValue;
            }
            return Convert.ToUInt64(value);
        }

        #endregion

        #region 扩展转换

        /// <summary>
        /// 将对象转换为 GuId 值
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static Guid ToGuid(object value)
        {
            Guid result = Guid.Empty;
            if (IsNullOrDbNull(value))
            {
                return result;
            }
            else
            {
                // A Guid passes through and a string is parsed by the Guid constructor, which
                // throws FormatException when the text is malformed; any other type, byte[]
                // included, throws TelleraException.
                if (value is Guid)
                {
                    result = (Guid)value;
                }
                else if (value is String)
                {
                    result = new Guid((string)value);
                }
                else
                {
                    throw new TelleraException(string.Format("“{0}”不是有效的 GUID！", value));
                }
            }
            return result;
        }

        /// <summary>
        /// 将对象转换为 Blob(Byte[]) 值
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static byte[] ToBlob(object value)
        {
            byte[] result = null;
            if (IsNullOrDbNull(value))
            {
                return result;
            }
            else
            {
                // The same array instance is returned, not a copy.
                if (value is byte[])
                {
                    result = (byte[])value;
                }
                else
                {
                    throw new TelleraException(string.Format("“{0}”不是有效的二进制！", value));
                }
            }
            return result;
        }

        #endregion

        #region 泛型/Type转换方法

        /// <summary>
        /// 将对象转换为指定类型值
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="value"></param>
        /// <returns></returns>
        public static T ToValue<T>(object value)
        {
            // Null-like input gives default(T), so for string the result is null, whereas
            // ToValue(typeof(string), null) gives "". Types whose TypeCode is Object, other than
            // Guid and byte[], for example int?, throw ArgumentException.
            if (IsNullOrDbNull(value))
            {
                return default(T);
            }
            return (T)ToValue(typeof(T), value);
        }

        public static object ToValue(Type type, object value)
        {
            // Each case passes the zero value of its type as the default. TypeCodes that no case
            // handles, such as DBNull, fall out of the switch and return the value unchanged.
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.Boolean:
                    value = DbValueConvert.ToBoolean(value, false);
                    break;
                case TypeCode.Byte:
                    value = DbValueConvert.ToByte(value, Byte.MinValue);
                    break;
                case TypeCode.SByte:
                    value = DbValueConvert.ToSByte(value, (sbyte)0);
                    break;
                case TypeCode.Int16:
                    value = DbValueConvert.ToInt16(value, (short)0);
                    break;
                case TypeCode.UInt16:
                    value = DbValueConvert.ToUInt16(value, UInt16.MinValue);
                    break;
                case TypeCode.Int32:
                    value = DbValueConvert.ToInt32(value, (int)0);
                    break;
                case TypeCode.UInt32:
                    value = DbValueConvert.ToUInt32(value, UInt32.MinValue);
                    break;
                case TypeCode.Int64:
                    value = DbValueConvert.ToInt64(value, (long)0);
                    break;
                case TypeCode.UInt64:
                    value = DbValueConvert.ToUInt64(value, UInt64.MinValue);
                    break;
                case TypeCode.Char:
                    value = DbValueConvert.ToChar(value, Char.MinValue);
                    break;
                case TypeCode.String:
                    value = DbValueConvert.ToString(value, String.Empty);
                    break;
                case TypeCode.Double:
                    value = DbValueConvert.ToDouble(value, 0.0);
                    break;
                case TypeCode.Decimal:
                    value = DbValueConvert.ToDecimal(value, Decimal.Zero);
                    break;
                case TypeCode.Single:
                    value = DbValueConvert.ToSingle(value, 0f);
                    break;
                case TypeCode.DateTime:
                    value = DbValueConvert.ToDateTime(value, default(DateTime));
                    break;
                case TypeCode.Object:
                    // Only Guid and byte[] are handled among Object types, and both return
                    // straight away because the result needs no further work.
                    if (type == typeof(Guid))
                    {
                        return DbValueConvert.ToGuid(value);
                    }
                    if (type == typeof(Byte[]))
                    {
                        return DbValueConvert.ToBlob(value);
                    }
                    throw new ArgumentException("无效的值类型转换！");
            }
            return value;
        }

        /// <summary>
        /// Null-like input becomes DBNull.Value. Boolean, text, decimal, date-time, date and Guid
        /// types are converted; any other GeneralDbType, such as Int32 or Blob, returns the value
        /// unchanged.
        /// </summary>
        public static object ToDbValue(GeneralDbType dbType, object value, bool guidToBytes)
        {
            if (IsNullOrDbNull(value))
            {
                return DBNull.Value;
            }
            switch (dbType)
            {
                case GeneralDbType.Boolean:
                    return ToBoolean(value);
                case GeneralDbType.String:
                case GeneralDbType.Text:
                    return ToString(value);
                case GeneralDbType.Decimal:
                    return ToDecimal(value);
                case GeneralDbType.DateTime:
                    return ToDateTime(value);
                case GeneralDbType.Date:
                    // Date keeps only the day part, so a value at 15:30 becomes midnight of the
                    // same day.
                    return ToDateTime(value).Date;
                case GeneralDbType.Guid:
                    Guid gid = ToGuid(value);
                    // With guidToBytes the Guid is written as the 16 bytes from Guid.ToByteArray,
                    // and otherwise as the Guid itself.
                    if (guidToBytes)
                        return gid.ToByteArray();
                    else
                        return gid;
                default:
                    return value;
            }
        }

        /// <summary>
        /// Gives a non-null value to use for each GeneralDbType, and DBNull.Value for kinds it does
        /// not list.
        /// </summary>
        public static object DbDefaultValue(GeneralDbType dbType, bool guidToBytes)
        {
            switch (dbType)
            {
                case GeneralDbType.Boolean:
                    return false;
                case GeneralDbType.Int32:
                case GeneralDbType.Int64:
                    return 0;
                case GeneralDbType.String:
                case GeneralDbType.Text:
                    return String.Empty;
                case GeneralDbType.Decimal:
                    return 0.0m;
                case GeneralDbType.DateTime:
                case GeneralDbType.Date:
                    return Utils.DateUtils.DbMinValue;
                case GeneralDbType.Guid:
                    if (guidToBytes)
                        return Guid.Empty.ToByteArray();
                    else
                        return Guid.Empty;
                case GeneralDbType.Blob:
                    // Encoding a zero-length string gives an empty byte array.
                    return System.Text.Encoding.Default.GetBytes(string.Empty);
                default:
                    return DBNull.Value;
            }
        }
        #endregion
    }
}
