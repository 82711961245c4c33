/*
 * Converts between the GeneralDbType enum and CLR types as extension methods in both directions.
 * The two mappings are not inverses of each other. ToGeneralDbType folds small and unsigned
 * integers into Int32 or Int64, and float, double and decimal into Decimal, so typeof(double)
 * round-trips to decimal. Text and String both map to string, and string maps back only to String.
 * Date maps to DateTime, which maps back to DateTime.
 */
using System;

namespace Dorsavo
{
    public static class SystemTypeConvert
    {
        /// <summary>
        /// GeneralDbType 转换到系统类型
        /// </summary>
        public static Type ToSystemType(this GeneralDbType type)
        {
            // Cursor and Geography give object. Any enum value without a case falls back to
            // string.
            switch (type)
            {
                case GeneralDbType.Boolean: return typeof(bool);
                case GeneralDbType.Int32: return typeof(int);
                case GeneralDbType.Int64: return typeof(long);
                case GeneralDbType.String: return typeof(string);
                case GeneralDbType.Decimal: return typeof(decimal);
                case GeneralDbType.DateTime: return typeof(DateTime);
                case GeneralDbType.Guid: return typeof(Guid);
                case GeneralDbType.Blob: return typeof(byte[]);
                case GeneralDbType.Text: return typeof(string);
                case GeneralDbType.Cursor: return typeof(object);
                case GeneralDbType.Date: return typeof(DateTime);
                case GeneralDbType.Geography: return typeof(object);
                default: return typeof(string);
            }
        }

        public static GeneralDbType ToGeneralDbType(this Type type)
        {
            // Type.GetTypeCode reports an enum by its underlying type, so an int-based enum maps
            // to Int32. A null type yields TypeCode.Empty and ends in the default branch.
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.Boolean:
                    return GeneralDbType.Boolean;
                case TypeCode.SByte:
                case TypeCode.Byte:
                case TypeCode.Int16:
                case TypeCode.UInt16:
                case TypeCode.Int32:
                case TypeCode.UInt32:
                    return GeneralDbType.Int32;
                case TypeCode.Int64:
                case TypeCode.UInt64:
                    return GeneralDbType.Int64;
                case TypeCode.Char:
                case TypeCode.String:
                    return GeneralDbType.String;
                case TypeCode.Single:
                case TypeCode.Double:
                case TypeCode.Decimal:
                    return GeneralDbType.Decimal;
                case TypeCode.DateTime:
                    return GeneralDbType.DateTime;
                // Guid, Guid? and byte[] are the only object types accepted. Any other, including
                // int? or DateTime?, throws TelleraException.
                case TypeCode.Object:
                    if (type == typeof(Guid) || type == typeof(Guid?))
                        return GeneralDbType.Guid;
                    else if (type == typeof(Byte[]))
                        return GeneralDbType.Blob;
                    else
                        throw new TelleraException(string.Format("系统类型 {0} 不能转换为 GeneralDbType 类型！", type.Name));
                // TypeCode.Empty (null type) and DBNull land here and become String.
                default:
                    return GeneralDbType.String;
            }
        }
    }
}
