using System;
using System.IO;
using System.Data;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;

using Newtonsoft.Json;

using Dorsavo.Utils;
using Dorsavo.DataEntity;

namespace Dorsavo.Serializers
    {
    /// <summary>
    /// 类功能说明: 序列化基类
    /// </summary>
    public abstract class StoreBase : IStoreBase
        {
        /// <summary>
        /// Tag values outside the System.TypeCode range, used by the self-describing
        /// WriteValue(object)/ReadValue(object) pair for Guid and byte[]. The same numbers 100 and
        /// 101 appear as literals in GetInternalTypeCode, GetTypeFromCode, ReadValueObject and the
        /// list and dictionary switches, so all of these must stay equal.
        /// </summary>
        private const TypeCode GuidTypeCode = (TypeCode)100;
        /// <summary>
        /// Tag for byte[]; the payload that follows it uses the length-prefixed byte-array layout
        /// of WriteValue(Stream, byte[]).
        /// </summary>
        private const TypeCode BytesTypeCode = (TypeCode)101;

        #region 内部序列化方法

        /// <summary>
        /// Decodes one envelope from an in-memory buffer, the counterpart of ToBytes. The array
        /// must begin with the compression flag byte written by ToStream, followed by the int
        /// length and the payload.
        /// </summary>
        public static object FromBytes(byte[] bytes)
            {
            // The wrapping MemoryStream exists only for this call and is disposed once the object
            // has been decoded.
            using (MemoryStream memStream = new MemoryStream(bytes))
                {
                return FromStream(memStream);
                }
            }

        /// <summary>
        /// Unwraps the envelope written by ToStream(Stream, object, bool): a one-byte bool saying
        /// whether the payload is GZip-compressed, then the payload as a length-prefixed byte
        /// array. The tagged object is then decoded from the plain bytes.
        /// </summary>
        public static object FromStream(Stream stream)
            {
            // Read first because it decides whether the payload must be decompressed before it is
            // interpreted.
            bool compressed = ReadBool(stream);
            // The whole payload is read into memory in one step. The length prefix therefore
            // decides how far the outer stream advances, and anything after the envelope stays in
            // place for the caller.
            using (MemoryStream uncompressed = new MemoryStream(ReadBytes(stream)))
                {
                if (compressed)
                    {
                    using (MemoryStream temp = new MemoryStream())
                        {
                        // Decompresses into a second buffer so that InternalFromStream can read
                        // the original tagged bytes.
                        ObjectHelper.GZipDecompress(uncompressed, temp);
                        // Rewinds the decompressed buffer so that decoding starts at its first
                        // byte, the SerializeType tag.
                        temp.Position = 0;
                        return InternalFromStream(temp);
                        }
                    }
                else
                    {
                    return InternalFromStream(uncompressed);
                    }
                }
            }

        /// <summary>
        /// Recursive entry point of the reader, used by FromStream and by every container reader
        /// for nested values. It reads an int SerializeType tag and hands off to the reader for
        /// that kind. A tag that matches no case leaves obj null and reads nothing beyond the tag.
        /// </summary>
        internal static object InternalFromStream(Stream stream)
            {
            SerializeType serType = (SerializeType)ReadInt(stream);
            object obj = null;
            switch (serType)
                {
                // A Null tag has no payload, matching WriteNullObject, which writes nothing after
                // the tag.
                case SerializeType.Null:
                    obj = ReadNullObject(stream);
                    break;
                case SerializeType.Value:
                    obj = ReadValueObject(stream);
                    break;
                // Both table tags share one reader, because the table payload itself carries a
                // flag saying whether the extra table fields follow.
                case SerializeType.DataTable:
                case SerializeType.TelleraDataTable:
                    obj = ReadDataTableObject(stream);
                    break;
                case SerializeType.DataSet:
                    obj = ReadDataSetObject(stream);
                    break;
                case SerializeType.TelleraDataSet:
                    obj = ReadTelleraDataSetObject(stream);
                    break;
                case SerializeType.List:
                    obj = ReadListObject(stream);
                    break;
                case SerializeType.Dictionary:
                    obj = ReadDictionaryObject(stream);
                    break;
                case SerializeType.Array:
                    obj = ReadArrayObject(stream);
                    break;
                // Objects that persist themselves: the reader recreates the type by name and lets
                // it read its own fields.
                case SerializeType.IStoreBase:
                    obj = ReadStoreBaseObject(stream);
                    break;
                case SerializeType.Stream:
                    obj = ReadStreamObject(stream);
                    break;
                case SerializeType.JsonObject:
                    obj = ReadJsonObject(stream);
                    break;
                case SerializeType.Exception:
                    obj = ReadExceptionObject(stream);
                    break;
                }
            // obj is still null here when the tag was Null or unknown.
            return obj;
            }

        /// <summary>
        /// Consumes no bytes; it exists so that the dispatch has one reader for every tag.
        /// </summary>
        static object ReadNullObject(Stream stream)
            {
            return null;
            }

        /// <summary>
        /// Maps an internal type code to the matching fixed-width reader. Codes 3 to 18 are
        /// System.TypeCode values (3 Boolean, 9 Int32, 16 DateTime, 18 String and so on), and 100
        /// and 101 are the Guid and byte[] codes from GetInternalTypeCode. Any other code,
        /// including 102 for object, returns null without reading.
        /// </summary>
        static object ReadValueObject(Stream stream, int typeCode)
            {
            switch (typeCode)
                {
                case 3:
                    return ReadBool(stream);
                case 4:
                    return ReadChar(stream);
                case 5:
                    return ReadSByte(stream);
                case 6:
                    return ReadByte(stream);
                case 7:
                    return ReadShort(stream);
                case 8:
                    return ReadUShort(stream);
                case 9:
                    return ReadInt(stream);
                case 10:
                    return ReadUInt(stream);
                case 11:
                    return ReadLong(stream);
                case 12:
                    return ReadULong(stream);
                case 13:
                    return ReadFloat(stream);
                case 14:
                    return ReadDouble(stream);
                case 15:
                    return ReadDecimal(stream);
                case 16:
                    return ReadDateTime(stream);
                case 18:
                    return ReadString(stream);
                case 100:
                    return ReadGuid(stream);
                case 101:
                    return ReadBytes(stream);
                default:
                    return null;
                }
            }

        /// <summary>
        /// Reads the code and then the value, mirroring WriteValueObject. For example, an int 42
        /// inside an envelope appears as the Value tag, then code 9, then 4 bytes of 42.
        /// </summary>
        static object ReadValueObject(Stream stream)
            {
            int typeCode = ReadInt(stream);
            return ReadValueObject(stream, typeCode);
            }

        /// <summary>
        /// Reads a count and then that many pairs, each a string key followed by a fully tagged
        /// value, into the given dictionary. Whether a repeated key throws or replaces depends on
        /// the IDictionary implementation passed in.
        /// </summary>
        static void ReadExtendedProperties(Stream stream, IDictionary extendedProperties)
            {
            int count = ReadInt(stream);
            for (int i = 0; i < count; i++)
                {
                string pKey = ReadString(stream);
                object value = InternalFromStream(stream);
                extendedProperties.Add(pKey, value);
                }
            }

        /// <summary>
        /// Reads a table in the layout of WriteDataTableObject: the ObjectHelper-serialized bytes,
        /// then a bool telling whether TelleraDataTable fields follow. Those fields come in this
        /// order: KeyAllowZeroValue, InsertAsUpdate, comma-joined IgnoreColumns, and the tagged Tag
        /// value.
        /// </summary>
        static object ReadDataTableObject(Stream stream)
            {
            DataTable dataTable = (DataTable)ObjectHelper.Deserialize(ReadBytes(stream));

            // The flag is true only when the writer saw a TelleraDataTable, so the following cast
            // matches the object that ObjectHelper.Deserialize rebuilt.
            bool hasProps = ReadBool(stream);
            if (hasProps)
                {
                TelleraDataTable telleraTable = dataTable as TelleraDataTable;
                telleraTable.KeyAllowZeroValue = ReadBool(stream);
                telleraTable.InsertAsUpdate = ReadBool(stream);
                string str = ReadString(stream);
                // The writer joins the names with commas, and RemoveEmptyEntries turns an empty
                // joined string back into an empty array rather than one empty name. For example,
                // "A,B" gives ["A","B"] and "" gives [].
                telleraTable.IgnoreColumns = str.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                // Tag is stored as a full tagged value, so it can be any serializable kind,
                // including null.
                telleraTable.Tag = InternalFromStream(stream);
                }
            return dataTable;
            }

        /// <summary>
        /// Reads a table count followed by that many tables in the DataTable layout, with no
        /// per-table tag. The result is a new plain DataSet holding those tables.
        /// </summary>
        static object ReadDataSetObject(Stream stream)
            {
            DataSet dataSet = new DataSet();
            int count = ReadInt(stream);
            for (int i = 0; i < count; i++)
                {
                dataSet.Tables.Add((DataTable)ReadDataTableObject(stream));
                }
            return dataSet;
            }

        /// <summary>
        /// Same layout as a DataSet. Each table is cast to TelleraDataTable, so every stored table
        /// must deserialize to that type.
        /// </summary>
        static object ReadTelleraDataSetObject(Stream stream)
            {
            TelleraDataSet dataSet = new TelleraDataSet();
            int count = ReadInt(stream);
            for (int i = 0; i < count; i++)
                {
                dataSet.Add((TelleraDataTable)ReadDataTableObject(stream));
                }
            return dataSet;
            }

        /// <summary>
        /// Reverses GetInternalTypeCode for the codes it can return below 200, so that type
        /// descriptors can name primitive item, key and value types. Code 102 stands for object,
        /// and an unknown code gives null.
        /// </summary>
        static Type GetTypeFromCode(int typeCode)
            {
            switch (typeCode)
                {
                case 3:
                    return typeof(bool);
                case 4:
                    return typeof(char);
                case 5:
                    return typeof(sbyte);
                case 6:
                    return typeof(byte);
                case 7:
                    return typeof(short);
                case 8:
                    return typeof(ushort);
                case 9:
                    return typeof(int);
                case 10:
                    return typeof(uint);
                case 11:
                    return typeof(long);
                case 12:
                    return typeof(ulong);
                case 13:
                    return typeof(float);
                case 14:
                    return typeof(double);
                case 15:
                    return typeof(decimal);
                case 16:
                    return typeof(DateTime);
                case 18:
                    return typeof(string);
                case 100:
                    return typeof(Guid);
                case 101:
                    return typeof(byte[]);
                case 102:
                    return typeof(object);
                default:
                    return null;
                }
            }

        /// <summary>
        /// Reads a type descriptor written by WriteGenericType. A descriptor is a SerializeType tag
        /// followed by whatever that kind needs to name the type: a value code, a type name, or
        /// nested descriptors. Lists and dictionaries recurse, so a descriptor for
        /// Dictionary&lt;string, List&lt;int&gt;&gt; nests three levels deep.
        /// </summary>
        static Type ReadGenericType(Stream stream)
            {
            SerializeType serType = (SerializeType)ReadInt(stream);
            switch (serType)
                {
                case SerializeType.Value:
                    // Value descriptors carry the internal type code, for example 9 for int or 102
                    // for object.
                    return GetTypeFromCode(ReadInt(stream));
                case SerializeType.DataTable:
                    return typeof(DataTable);
                case SerializeType.DataSet:
                    return typeof(DataSet);
                case SerializeType.TelleraDataTable:
                    return typeof(TelleraDataTable);
                case SerializeType.TelleraDataSet:
                    return typeof(TelleraDataSet);
                case SerializeType.List:
                    // The list name is the generic type definition's full name, for example
                    // "System.Collections.Generic.List`1", resolved with the throwing lookup.
                    Type listType = ReflectUtils.GetType(ReadString(stream), true);
                    // The item descriptor follows the name and is read even for non-generic list
                    // types, so that the stream stays aligned with what the writer produced.
                    Type itemType = ReadGenericType(stream);
                    if (listType.IsGenericType)
                        {
                        // Closes the open definition with the item type, turning List`1 plus int
                        // into List<int>.
                        listType = listType.MakeGenericType(new Type[] { itemType });
                        }
                    return listType;
                case SerializeType.Dictionary:
                    Type keyType = ReadGenericType(stream);
                    Type valueType = ReadGenericType(stream);
                    // The descriptor is rebuilt as Dictionary<,> of the key and value types,
                    // whatever the dictionary class was on the writing side.
                    return typeof(Dictionary<,>).MakeGenericType(new Type[] { keyType, valueType });
                case SerializeType.Array:
                    // The writer stores no element type for arrays nested in descriptors, so only
                    // the general Array type can be returned.
                    return typeof(Array);
                case SerializeType.IStoreBase:
                    return ReflectUtils.GetType(ReadString(stream), true);
                case SerializeType.Stream:
                    return typeof(MemoryStream);
                case SerializeType.JsonObject:
                    return ReflectUtils.GetType(ReadString(stream), true);
                case SerializeType.Exception:
                    return typeof(Exception);
                default:
                    return null;
                }
            }

        /// <summary>
        /// Reads a list in the layout of WriteListObject: type name, item type descriptor, count,
        /// then the items. The type is checked to implement IList before Activator creates it, so a
        /// name that resolves to something else throws a TelleraException.
        /// </summary>
        static object ReadListObject(Stream stream)
            {
            Type objType = ReflectUtils.GetType(ReadString(stream), true);
            Type itemType = ReadGenericType(stream);
            if (objType.IsGenericType)
                {
                objType = objType.MakeGenericType(new Type[] { itemType });
                }
            CheckReadType(typeof(IList), objType);
            IList list = (IList)Activator.CreateInstance(objType);
            int count = ReadInt(stream);
            // The writer stops after a zero count, so no items follow and the empty list is
            // returned at once.
            if (count == 0)
                {
                return list;
                }
            // The item type decides the layout. Primitive codes store items raw, because the width
            // is known from the descriptor. Other items, such as those of a List<object> (code
            // 102), carry their own tag. For example, List<int>{1,2} stores count 2 and then 8 raw
            // bytes.
            int itemTypeCode = GetInternalTypeCode(itemType);
            switch (itemTypeCode)
                {
                case 3: for (int i = 0; i < count; i++) { list.Add(ReadBool(stream)); } break;
                case 6: for (int i = 0; i < count; i++) { list.Add(ReadByte(stream)); } break;
                case 5: for (int i = 0; i < count; i++) { list.Add(ReadSByte(stream)); } break;
                case 7: for (int i = 0; i < count; i++) { list.Add(ReadShort(stream)); } break;
                case 8: for (int i = 0; i < count; i++) { list.Add(ReadUShort(stream)); } break;
                case 9: for (int i = 0; i < count; i++) { list.Add(ReadInt(stream)); } break;
                case 10: for (int i = 0; i < count; i++) { list.Add(ReadUInt(stream)); } break;
                case 11: for (int i = 0; i < count; i++) { list.Add(ReadLong(stream)); } break;
                case 12: for (int i = 0; i < count; i++) { list.Add(ReadULong(stream)); } break;
                case 4: for (int i = 0; i < count; i++) { list.Add(ReadChar(stream)); } break;
                case 18: for (int i = 0; i < count; i++) { list.Add(ReadString(stream)); } break;
                case 14: for (int i = 0; i < count; i++) { list.Add(ReadDouble(stream)); } break;
                case 15: for (int i = 0; i < count; i++) { list.Add(ReadDecimal(stream)); } break;
                case 13: for (int i = 0; i < count; i++) { list.Add(ReadFloat(stream)); } break;
                case 16: for (int i = 0; i < count; i++) { list.Add(ReadDateTime(stream)); } break;
                case 100: for (int i = 0; i < count; i++) { list.Add(ReadGuid(stream)); } break;
                case 101: for (int i = 0; i < count; i++) { list.Add(ReadBytes(stream)); } break;
                default:
                    for (int i = 0; i < count; i++)
                        {
                        // The default path covers code 102 (object) and 200 (any other type),
                        // where every item was written through InternalToStream with its own tag.
                        list.Add(InternalFromStream(stream));
                        }
                    break;
                }
            return list;
            }

        /// <summary>
        /// Reads a dictionary in the layout of WriteDictionaryObject: key descriptor, value
        /// descriptor, count, then the pairs. If either descriptor names no known type, null is
        /// returned, and the count and pairs that follow are left unread.
        /// </summary>
        static object ReadDictionaryObject(Stream stream)
            {
            Type keyType = ReadGenericType(stream);
            Type valueType = ReadGenericType(stream);
            if (keyType == null || valueType == null)
                {
                return null;
                }
            Type dictType = typeof(Dictionary<,>).MakeGenericType(new Type[] { keyType, valueType });
            IDictionary dictionary;
            // String keys get a case-insensitive comparer for the current culture, so keys "Id"
            // and "ID" are equal here. A stored pair of such keys makes the second Dictionary.Add
            // throw ArgumentException.
            if (typeof(string).IsAssignableFrom(keyType))
                {
                dictionary = (IDictionary)Activator.CreateInstance(dictType, StringComparer.CurrentCultureIgnoreCase);
                }
            else
                {
                dictionary = (IDictionary)Activator.CreateInstance(dictType);
                }
            int count = ReadInt(stream);
            if (count == 0)
                {
                return dictionary;
                }
            // Primitive keys were written raw, so their width comes from the key descriptor.
            // Values are always fully tagged, because the writer tags each value on its own.
            int keyTypeCode = GetInternalTypeCode(keyType);
            switch (keyTypeCode)
                {
                case 3: for (int i = 0; i < count; i++) { dictionary.Add(ReadBool(stream), InternalFromStream(stream)); } break;
                case 6: for (int i = 0; i < count; i++) { dictionary.Add(ReadByte(stream), InternalFromStream(stream)); } break;
                case 5: for (int i = 0; i < count; i++) { dictionary.Add(ReadSByte(stream), InternalFromStream(stream)); } break;
                case 7: for (int i = 0; i < count; i++) { dictionary.Add(ReadShort(stream), InternalFromStream(stream)); } break;
                case 8: for (int i = 0; i < count; i++) { dictionary.Add(ReadUShort(stream), InternalFromStream(stream)); } break;
                case 9: for (int i = 0; i < count; i++) { dictionary.Add(ReadInt(stream), InternalFromStream(stream)); } break;
                case 10: for (int i = 0; i < count; i++) { dictionary.Add(ReadUInt(stream), InternalFromStream(stream)); } break;
                case 11: for (int i = 0; i < count; i++) { dictionary.Add(ReadLong(stream), InternalFromStream(stream)); } break;
                case 12: for (int i = 0; i < count; i++) { dictionary.Add(ReadULong(stream), InternalFromStream(stream)); } break;
                case 4: for (int i = 0; i < count; i++) { dictionary.Add(ReadChar(stream), InternalFromStream(stream)); } break;
                case 18: for (int i = 0; i < count; i++) { dictionary.Add(ReadString(stream), InternalFromStream(stream)); } break;
                case 14: for (int i = 0; i < count; i++) { dictionary.Add(ReadDouble(stream), InternalFromStream(stream)); } break;
                case 15: for (int i = 0; i < count; i++) { dictionary.Add(ReadDecimal(stream), InternalFromStream(stream)); } break;
                case 13: for (int i = 0; i < count; i++) { dictionary.Add(ReadFloat(stream), InternalFromStream(stream)); } break;
                case 16: for (int i = 0; i < count; i++) { dictionary.Add(ReadDateTime(stream), InternalFromStream(stream)); } break;
                case 100: for (int i = 0; i < count; i++) { dictionary.Add(ReadGuid(stream), InternalFromStream(stream)); } break;
                case 101: for (int i = 0; i < count; i++) { dictionary.Add(ReadBytes(stream), InternalFromStream(stream)); } break;
                default:
                    for (int i = 0; i < count; i++)
                        {
                        // C# evaluates arguments left to right, so the key is read before the
                        // value, matching the writer's order.
                        dictionary.Add(InternalFromStream(stream), InternalFromStream(stream));
                        }
                    break;
                }
            return dictionary;
            }

        /// <summary>
        /// Reads an array in the layout of WriteArrayObject: element type descriptor, length, then
        /// each element as a tagged value. For example, int[]{5} becomes the Value descriptor with
        /// code 9, length 1, then Value tag, code 9 and 4 bytes.
        /// </summary>
        static object ReadArrayObject(Stream stream)
            {
            Type itemType = ReadGenericType(stream);
            int count = ReadInt(stream);
            // A one-dimensional array is created with the descriptor's element type and the stored
            // length.
            Array list = Array.CreateInstance(itemType, count);
            for (int i = 0; i < count; i++)
                {
                object item = InternalFromStream(stream);
                list.SetValue(item, i);
                }
            return list;
            }

        /// <summary>
        /// Reads an object that persists itself. Two names are stored: the concrete type and its
        /// base type, and the base type is used when the concrete name does not resolve through the
        /// non-throwing lookup. After the IStoreBase check, Activator needs a public parameterless
        /// constructor, and ReadFromStream then reads the fields that SaveToStream wrote.
        /// </summary>
        static object ReadStoreBaseObject(Stream stream)
            {
            string typeName = ReadString(stream);
            string baseTypeName = ReadString(stream);
            Type objType = ReflectUtils.GetType(typeName, false);
            if (objType == null)
                {
                objType = ReflectUtils.GetType(baseTypeName, true);
                }
            CheckReadType(typeof(IStoreBase), objType);
            // Creating the object runs the StoreBase constructor and its RestoreDefault(true)
            // before ReadFromStream overwrites the persisted fields.
            IStoreBase storeBase = Activator.CreateInstance(objType) as IStoreBase;
            storeBase.ReadFromStream(stream);
            return storeBase;
            }

        /// <summary>
        /// Reads a stream as a type name plus its full contents. The writer stores MemoryStream's
        /// name, and the type is checked against Stream before it is created.
        /// </summary>
        static object ReadStreamObject(Stream stream)
            {
            string typeName = ReadString(stream);
            Type streamType = ReflectUtils.GetType(typeName, true);
            CheckReadType(typeof(Stream), streamType);
            Stream mStream = Activator.CreateInstance(streamType) as Stream;
            byte[] bytes = ReadBytes(stream);
            mStream.Write(bytes, 0, bytes.Length);
            // Rewinds the new stream so that the caller reads from its first byte instead of its
            // end.
            mStream.Position = 0;
            return mStream;
            }

        /// <summary>
        /// Reads a JSON-backed object: its type full name, then its JSON text, which Json.NET turns
        /// back into that type. A type that resolves but lacks [JsonObject] is refused with a
        /// TelleraException, the same attribute GetSerializeType needs before it picks JsonObject.
        /// </summary>
        static object ReadJsonObject(Stream stream)
            {
            string typeName = ReadString(stream);
            Type objType = ReflectUtils.GetType(typeName, false);
            if (objType != null)
                {
                object[] jsonAttrs = objType.GetCustomAttributes(typeof(JsonObjectAttribute), false);
                if (jsonAttrs == null || jsonAttrs.Length == 0)
                    {
                    throw new TelleraException(string.Format("对象类型 \"{0}\" 不能被反序列化。", objType.FullName));
                    }
                }
            string json = ReadString(stream);
            return JsonConvert.DeserializeObject(json, objType);
            }

        /// <summary>
        /// Guards Activator.CreateInstance in the readers. The resolved type must exist and be
        /// assignable to the expected base, or a TelleraException is thrown, with an empty name in
        /// the message when the type is null.
        /// </summary>
        private static void CheckReadType(Type baseType, Type objType)
            {
            if (objType == null || !baseType.IsAssignableFrom(objType))
                {
                throw new TelleraException(string.Format("对象类型 \"{0}\" 不能被反序列化。",
                    objType == null ? string.Empty : objType.FullName));
                }
            }

        /// <summary>
        /// Reads an exception as three strings (type name, message, stack trace), plus
        /// IsServerError and ErrorCode when the named type is TelleraException or one of its
        /// subclasses. The original exception class is not rebuilt. The result is a
        /// TelleraTimeoutException or a TelleraException carrying the stored message.
        /// </summary>
        static object ReadExceptionObject(Stream stream)
            {
            string exceptionTypeName = ReadString(stream);
            string message = ReadString(stream);
            string stackTrace = ReadString(stream);
            Type exceptionType = ReflectUtils.GetType(exceptionTypeName, true);
            // Checked before the TelleraException branch, so a timeout returns with only the
            // message and reads none of the extra fields.
            if (exceptionType == typeof(TelleraTimeoutException))
                {
                return new TelleraTimeoutException(message);
                }
            TelleraException ex = new TelleraException(message, stackTrace, 0);
            // Uses the same test as WriteExceptionObject, so the two extra fields are read exactly
            // when they were written.
            if (typeof(TelleraException).IsAssignableFrom(exceptionType))
                {
                ex.IsServerError = ReadBool(stream);
                ex.ErrorCode = ReadInt(stream);
                }
            return ex;
            }

        /// <summary>
        /// Finds a list's item type by walking up BaseType until it reaches a generic type. A class
        /// like Names : List&lt;string&gt; therefore gives string. Types with no generic ancestor,
        /// or whose generic ancestor has more than one type argument, throw a TelleraException.
        /// </summary>
        static Type GetListArgumentType(Type pType)
            {
            while (pType != typeof(object) && !pType.IsGenericType)
                {
                pType = pType.BaseType;
                }
            // When the walk ends at object, this array is empty and the length check throws.
            Type[] generateTypeArgs = pType.GetGenericArguments();
            if (generateTypeArgs.Length != 1)
                {
                throw new TelleraException("序列化类" + pType.Name + "错误，序列化类型只支持只有一个参数的泛型类型！");
                }
            return generateTypeArgs[0];
            }

        /// <summary>
        /// Uses the same walk as GetListArgumentType. It is true when the type or any of its base
        /// classes is generic, which GetSerializeType needs before it treats an IList or
        /// IDictionary as List or Dictionary.
        /// </summary>
        static bool CheckIsGenericType(Type pType)
            {
            while (pType != typeof(object) && !pType.IsGenericType)
                {
                pType = pType.BaseType;
                }
            return pType.IsGenericType;
            }

        /// <summary>
        /// Gives each type a code. It is the System.TypeCode value when that is not Object (for
        /// example 9 for int and 18 for string), 100 for Guid, 101 for byte[], 102 for object
        /// itself, and 200 for anything else. Codes below 200 mark types written as a Value, and
        /// the list and dictionary writers use them to choose raw storage.
        /// </summary>
        static int GetInternalTypeCode(Type objType)
            {
            TypeCode typeCode = Type.GetTypeCode(objType);
            if (typeCode != TypeCode.Object)
                {
                return (int)typeCode;
                }
            if (objType == typeof(Guid))
                {
                return 100;
                }
            if (objType == typeof(byte[]))
                {
                return 101;
                }
            if (objType == typeof(object))
                {
                return 102;
                }
            return 200;
            }

        /// <summary>
        /// Sorts a type into a SerializeType, and the order of the tests matters. Value comes
        /// first, so byte[] is caught as code 101 before IsArray. DataTable is matched exactly, so
        /// subclasses reach later branches. Arrays implement IList but fail CheckIsGenericType, so
        /// string[] falls through to Array. Types matching nothing throw ArgumentException.
        /// </summary>
        public static SerializeType GetSerializeType(Type objType)
            {
            // typeof(object) has code 102 here, so it counts as Value. That lets List<object> and
            // Dictionary<string, object> write a Value descriptor for their open item or value
            // type.
            if (GetInternalTypeCode(objType) < 200)
                {
                return SerializeType.Value;
                }
            if (typeof(DataTable) == objType)
                {
                return SerializeType.DataTable;
                }
            if (typeof(DataSet).IsAssignableFrom(objType))
                {
                return SerializeType.DataSet;
                }
            if (typeof(TelleraDataTable) == objType)
                {
                return SerializeType.TelleraDataTable;
                }
            if (typeof(TelleraDataSet).IsAssignableFrom(objType))
                {
                return SerializeType.TelleraDataSet;
                }
            if (typeof(IList).IsAssignableFrom(objType) && CheckIsGenericType(objType))
                {
                return SerializeType.List;
                }
            if (typeof(IDictionary).IsAssignableFrom(objType) && CheckIsGenericType(objType))
                {
                return SerializeType.Dictionary;
                }
            if (objType.IsArray)
                {
                return SerializeType.Array;
                }
            if (typeof(IStoreBase).IsAssignableFrom(objType))
                {
                return SerializeType.IStoreBase;
                }
            if (typeof(Stream).IsAssignableFrom(objType))
                {
                return SerializeType.Stream;
                }
            // A type qualifies for JSON only through its own [JsonObject] attribute, since inherit
            // is false. It is tested after the container and stream kinds, so those win when both
            // apply.
            object[] jsonAttrs = objType.GetCustomAttributes(typeof(JsonObjectAttribute), false);
            if (jsonAttrs != null && jsonAttrs.Length > 0)
                {
                return SerializeType.JsonObject;
                }
            if (typeof(Exception).IsAssignableFrom(objType))
                {
                return SerializeType.Exception;
                }
            throw new ArgumentException(string.Format("对象类型 \"{0}\" 不能被序列化。", objType.Name));
            }

        /// <summary>
        /// Classifies a runtime value. null and DBNull.Value both become Null, so a DBNull value is
        /// read back as null. Everything else is classified by its runtime type, not by any
        /// declared type.
        /// </summary>
        public static SerializeType GetSerializeType(object obj)
            {
            if (obj == null || obj == DBNull.Value)
                {
                return SerializeType.Null;
                }
            return GetSerializeType(obj.GetType());
            }

        /// <summary>
        /// Produces the complete envelope (flag, length, payload) as an array that FromBytes can
        /// decode.
        /// </summary>
        public static byte[] ToBytes(object obj, bool compress)
            {
            using (MemoryStream toStr = ToStream(obj, compress))
                {
                return toStr.ToArray();
                }
            }

        /// <summary>
        /// Returns the envelope in a new MemoryStream rewound to position 0, ready for reading. The
        /// caller owns the stream and must dispose it.
        /// </summary>
        public static MemoryStream ToStream(object obj, bool compress)
            {
            MemoryStream toStr = new MemoryStream();
            ToStream(toStr, obj, compress);
            toStr.Position = 0;
            return toStr;
            }

        /// <summary>
        /// Writes the envelope: a one-byte compression flag, then the payload as a length-prefixed
        /// byte array. The payload is built in a temporary buffer first, because its length has to
        /// be written before its bytes. For an uncompressed int 7 the payload is 12 bytes (tag,
        /// code 9, value), so the envelope is 1 + 4 + 12 = 17 bytes.
        /// </summary>
        public static void ToStream(Stream stream, object obj, bool compress)
            {
            // Classification runs before anything reaches the target stream, so an unsupported
            // type throws without leaving partial output.
            SerializeType serType = GetSerializeType(obj);
            using (MemoryStream notCompressed = new MemoryStream())
                {
                InternalToStream(notCompressed, serType, obj);
                if (compress)
                    {
                    WriteBool(stream, true);
                    byte[] bytes;
                    // The compressed bytes replace the payload, and FromStream decompresses them
                    // when it sees the true flag.
                    ObjectHelper.GZipCompress(
                        notCompressed.ToArray(), 0, (int)notCompressed.Length, out bytes);
                    WriteBytes(stream, bytes);
                    }
                else
                    {
                    WriteBool(stream, false);
                    WriteBytes(stream, notCompressed.ToArray());
                    }
                }
            }

        /// <summary>
        /// Writes the tag and then the payload for that kind. serType must come from
        /// GetSerializeType for this same object, because each writer casts obj to the type its tag
        /// implies. Container writers call this again for nested values.
        /// </summary>
        internal static void InternalToStream(Stream stream, SerializeType serType, object obj)
            {
            WriteInt(stream, (int)serType);
            switch (serType)
                {
                case SerializeType.Null:
                    WriteNullObject(stream);
                    break;
                case SerializeType.Value:
                    WriteValueObject(stream, obj);
                    break;
                case SerializeType.DataTable:
                case SerializeType.TelleraDataTable:
                    WriteDataTableObject(stream, obj);
                    break;
                case SerializeType.DataSet:
                    WriteDataSetObject(stream, obj);
                    break;
                case SerializeType.TelleraDataSet:
                    WriteTelleraDataSetObject(stream, obj);
                    break;
                case SerializeType.List:
                    WriteListObject(stream, obj);
                    break;
                case SerializeType.Dictionary:
                    WriteDictionaryObject(stream, obj);
                    break;
                case SerializeType.Array:
                    WriteArrayObject(stream, obj);
                    break;
                case SerializeType.IStoreBase:
                    WriteStoreBaseObject(stream, obj);
                    break;
                case SerializeType.Stream:
                    WriteStreamObject(stream, obj);
                    break;
                case SerializeType.JsonObject:
                    WriteJsonObject(stream, obj);
                    break;
                case SerializeType.Exception:
                    WriteExceptionObject(stream, obj);
                    break;
                }
            }

        /// <summary>
        /// A Null tag carries no payload, so nothing is written after the tag.
        /// </summary>
        static void WriteNullObject(Stream stream)
            {
            }

        /// <summary>
        /// Writes a primitive by its internal code. Each case unboxes obj to the exact type, so the
        /// code must come from obj's own runtime type; a boxed int with code 11 would throw
        /// InvalidCastException. Codes 102 and 200 reach the default and throw, which includes a
        /// bare object instance classified as Value.
        /// </summary>
        static void WriteValueObject(Stream stream, int typeCode, object obj)
            {
            switch (typeCode)
                {
                case 3:
                    WriteBool(stream, (bool)obj);
                    break;
                case 4:
                    WriteChar(stream, (char)obj);
                    break;
                case 5:
                    WriteSByte(stream, (sbyte)obj);
                    break;
                case 6:
                    WriteByte(stream, (byte)obj);
                    break;
                case 7:
                    WriteShort(stream, (short)obj);
                    break;
                case 8:
                    WriteUShort(stream, (ushort)obj);
                    break;
                case 9:
                    WriteInt(stream, (int)obj);
                    break;
                case 10:
                    WriteUInt(stream, (uint)obj);
                    break;
                case 11:
                    WriteLong(stream, (long)obj);
                    break;
                case 12:
                    WriteULong(stream, (ulong)obj);
                    break;
                case 13:
                    WriteFloat(stream, (float)obj);
                    break;
                case 14:
                    WriteDouble(stream, (double)obj);
                    break;
                case 15:
                    WriteDecimal(stream, (decimal)obj);
                    break;
                case 16:
                    WriteDateTime(stream, (DateTime)obj);
                    break;
                case 18:
                    WriteString(stream, (string)obj);
                    break;
                case 100:
                    WriteGuid(stream, (Guid)obj);
                    break;
                case 101:
                    WriteBytes(stream, (byte[])obj);
                    break;
                default:
                    throw new ArgumentException(string.Format("对象{0}不能被序列化。", obj));
                }
            }

        /// <summary>
        /// Writes the code before the value so that ReadValueObject knows the width. The code comes
        /// from the runtime type, so a boxed short is stored as 2 bytes after code 7.
        /// </summary>
        static void WriteValueObject(Stream stream, object obj)
            {
            Type objType = obj.GetType();
            int typeCode = GetInternalTypeCode(objType);
            WriteInt(stream, typeCode);
            WriteValueObject(stream, typeCode, obj);
            }

        /// <summary>
        /// Writes the ObjectHelper-serialized table bytes, then a bool telling whether
        /// TelleraDataTable fields follow. The flag lets the reader handle the DataTable and
        /// TelleraDataTable tags with one method.
        /// </summary>
        static void WriteDataTableObject(Stream stream, object obj)
            {
            DataTable dateTable = (DataTable)obj;
            byte[] bytes = ObjectHelper.Serialize(obj);
            WriteBytes(stream, bytes);
            TelleraDataTable telleraTable = dateTable as TelleraDataTable;
            WriteBool(stream, telleraTable != null);
            if (telleraTable != null)
                {
                WriteBool(stream, telleraTable.KeyAllowZeroValue);
                WriteBool(stream, telleraTable.InsertAsUpdate);
                // Column names are comma-joined into one string, so a name must contain no comma
                // to come back as a single entry after the reader's Split.
                WriteString(stream, string.Join(",", telleraTable.IgnoreColumns));
                // Tag is classified and written as a full tagged value, so it can be null or any
                // supported kind.
                SerializeType serType = GetSerializeType(telleraTable.Tag);
                InternalToStream(stream, serType, telleraTable.Tag);
                }
            }

        /// <summary>
        /// Writes the table count and then each table in the DataTable layout, with no per-table
        /// tag; ReadDataSetObject reads the same count first.
        /// </summary>
        static void WriteDataSetObject(Stream stream, object obj)
            {
            DataSet ds = (DataSet)obj;
            WriteInt(stream, ds.Tables.Count);
            foreach (object table in ds.Tables)
                {
                WriteDataTableObject(stream, table);
                }
            }

        /// <summary>
        /// Writes the count and then each table in the DataTable layout. The foreach casts every
        /// element to TelleraDataTable.
        /// </summary>
        static void WriteTelleraDataSetObject(Stream stream, object obj)
            {
            TelleraDataSet ds = (TelleraDataSet)obj;
            WriteInt(stream, ds.Count);
            foreach (TelleraDataTable table in ds)
                {
                WriteDataTableObject(stream, table);
                }
            }

        /// <summary>
        /// Writes a type descriptor, which names a type rather than a value; it must mirror
        /// ReadGenericType exactly. Kinds that the reader rebuilds from the tag alone write nothing
        /// more. For example, Dictionary&lt;string, List&lt;int&gt;&gt; gives the Dictionary tag,
        /// then Value with code 18, then List with the List`1 name and Value with code 9.
        /// </summary>
        static void WriteGenericType(Stream stream, Type itemType)
            {
            SerializeType serType = GetSerializeType(itemType);
            WriteInt(stream, (int)serType);
            switch (serType)
                {
                case SerializeType.Value:
                    int itemTypeCode = GetInternalTypeCode(itemType);
                    WriteInt(stream, itemTypeCode);
                    break;
                case SerializeType.DataTable:
                case SerializeType.DataSet:
                case SerializeType.TelleraDataSet:
                case SerializeType.TelleraDataTable:
                case SerializeType.Array:
                    break;
                case SerializeType.List:
                    // The generic definition's name is written so that the reader can close it
                    // again with the item type read next.
                    if (itemType.IsGenericType)
                        {
                        WriteString(stream, itemType.GetGenericTypeDefinition().FullName);
                        }
                    else
                        {
                        WriteString(stream, itemType.FullName);
                        }
                    // The item type is found by walking base classes, so a non-generic subclass of
                    // List<T> still writes T's descriptor.
                    Type listItemType = GetListArgumentType(itemType);
                    WriteGenericType(stream, listItemType);
                    break;
                case SerializeType.Dictionary:
                    // Key descriptor first, then the value descriptor, the order ReadGenericType
                    // reads them in.
                    Type[] keyValueTypes = itemType.GetGenericArguments();
                    WriteGenericType(stream, keyValueTypes[0]);
                    WriteGenericType(stream, keyValueTypes[1]);
                    break;
                case SerializeType.IStoreBase:
                    WriteString(stream, itemType.FullName);
                    break;
                case SerializeType.JsonObject:
                    WriteString(stream, itemType.FullName);
                    break;
                case SerializeType.Stream:
                case SerializeType.Exception:
                    break;
                }
            }

        /// <summary>
        /// Writes a list as its type name (the generic definition for generic types), the item type
        /// descriptor, the count, and then the items. An empty list stops after the count.
        /// </summary>
        static void WriteListObject(Stream stream, object obj)
            {
            Type objType = obj.GetType();
            if (objType.IsGenericType)
                {
                WriteString(stream, objType.GetGenericTypeDefinition().FullName);
                }
            else
                {
                WriteString(stream, objType.FullName);
                }
            Type itemType = GetListArgumentType(objType);
            WriteGenericType(stream, itemType);
            IList list = (IList)obj;
            WriteInt(stream, list.Count);
            if (list.Count == 0)
                {
                return;
                }
            // Primitive item types are written raw with no per-item tag, since the descriptor
            // fixes their width. For object and other item types, each item is classified and
            // tagged on its own, so a List<object>{1, "a"} writes Value, 9, 1 and then Value, 18,
            // "a".
            int itemTypeCode = GetInternalTypeCode(itemType);
            switch (itemTypeCode)
                {
                case 3: foreach (bool item in list) { WriteBool(stream, (bool)item); } break;
                case 6: foreach (byte item in list) { WriteByte(stream, (byte)item); } break;
                case 5: foreach (sbyte item in list) { WriteSByte(stream, (sbyte)item); } break;
                case 7: foreach (short item in list) { WriteShort(stream, (short)item); } break;
                case 8: foreach (ushort item in list) { WriteUShort(stream, (ushort)item); } break;
                case 9: foreach (int item in list) { WriteInt(stream, (int)item); } break;
                case 10: foreach (uint item in list) { WriteUInt(stream, (uint)item); } break;
                case 11: foreach (long item in list) { WriteLong(stream, (long)item); } break;
                case 12: foreach (ulong item in list) { WriteULong(stream, (ulong)item); } break;
                case 4: foreach (char item in list) { WriteChar(stream, (char)item); } break;
                case 18: foreach (string item in list) { WriteString(stream, (string)item); } break;
                case 14: foreach (double item in list) { WriteDouble(stream, (double)item); } break;
                case 15: foreach (decimal item in list) { WriteDecimal(stream, (decimal)item); } break;
                case 13: foreach (float item in list) { WriteFloat(stream, (float)item); } break;
                case 16: foreach (DateTime item in list) { WriteDateTime(stream, (DateTime)item); } break;
                case 100: foreach (Guid item in list) { WriteGuid(stream, (Guid)item); } break;
                case 101: foreach (byte[] item in list) { WriteBytes(stream, (byte[])item); } break;
                default:
                    foreach (object item in list)
                        {
                        SerializeType itemSerType = GetSerializeType(item);
                        InternalToStream(stream, itemSerType, item);
                        }
                    break;
                }
            }

        /// <summary>
        /// Writes a dictionary as key and value descriptors taken from the runtime type's generic
        /// arguments, then the count, then the pairs. Primitive keys are written raw. Every value
        /// is classified and tagged on its own, so null values are stored as Null tags.
        /// </summary>
        static void WriteDictionaryObject(Stream stream, object obj)
            {
            Type[] keyValueTypes = obj.GetType().GetGenericArguments();
            WriteGenericType(stream, keyValueTypes[0]);
            WriteGenericType(stream, keyValueTypes[1]);
            IDictionary dictionary = (IDictionary)obj;
            WriteInt(stream, dictionary.Count);
            if (dictionary.Count == 0)
                {
                return;
                }
            // The key type alone chooses the branch. Values go through InternalToStream in every
            // branch.
            int keyTypeCode = GetInternalTypeCode(keyValueTypes[0]);
            SerializeType valSerType;
            switch (keyTypeCode)
                {
                case 3: foreach (bool key in dictionary.Keys)
                        {
                        WriteBool(stream, (bool)key);
                        valSerType = GetSerializeType(dictionary[key]);
                        InternalToStream(stream, valSerType, dictionary[key]);
                        }
                    break;
                case 6: foreach (byte key in dictionary.Keys)
                        {
                        WriteByte(stream, (byte)key);
                        valSerType = GetSerializeType(dictionary[key]);
                        InternalToStream(stream, valSerType, dictionary[key]);
                        }
                    break;
                case 5: foreach (sbyte key in dictionary.Keys)
                        {
                        WriteSByte(stream, (sbyte)key);
                        valSerType = GetSerializeType(dictionary[key]);
                        InternalToStream(stream, valSerType, dictionary[key]);
                        }
                    break;
                case 7: foreach (short key in dictionary.Keys)
                        {
                        WriteShort(stream, (short)key);
                        valSerType = GetSerializeType(dictionary[key]);
                        InternalToStream(stream, valSerType, dictionary[key]);
                        }
                    break;
                case 8: foreach (ushort key in dictionary.Keys)
                        {
                        WriteUShort(stream, (ushort)key);
                        valSerType = GetSerializeType(dictionary[key]);
                        InternalToStream(stream, valSerType, dictionary[key]);
                        }
                    break;
                case 9: foreach (int key in dictionary.Keys)
                        {
                        WriteInt(stream, (int)key);
                        valSerType = GetSerializeType(dictionary[key]);
                        InternalToStream(stream, valSerType, dictionary[key]);
                        }
                    break;
                case 10: foreach (uint key in dictionary.Keys)
                        {
                        WriteUInt(stream, (uint)key);
                        valSerType = GetSerializeType(dictionary[key]);
                        InternalToStream(stream, valSerType, dictionary[key]);
                        }
                    break;
                case 11: foreach (long key in dictionary.Keys)
                        {
                        WriteLong(stream, (long)key);
                        valSerType = GetSerializeType(dictionary[key]);
                        InternalToStream(stream, valSerType, dictionary[key]);
                        }
                    break;
                case 12: foreach (ulong key in dictionary.Keys)
                        {
                        WriteULong(stream, (ulong)key);
                        valSerType = GetSerializeType(dictionary[key]);
                        InternalToStream(stream, valSerType, dictionary[key]);
                        }
                    break;
                case 4: foreach (char key in dictionary.Keys)
                        {
                        WriteChar(stream, (char)key);
                        valSerType = GetSerializeType(dictionary[key]);
                        InternalToStream(stream, valSerType, dictionary[key]);
                        }
                    break;
                case 18: foreach (string key in dictionary.Keys)
                        {
                        WriteString(stream, (string)key);
                        valSerType = GetSerializeType(dictionary[key]);
                        InternalToStream(stream, valSerType, dictionary[key]);
                        }
                    break;
                case 14: foreach (double key in dictionary.Keys)
                        {
                        WriteDouble(stream, (double)key);
                        valSerType = GetSerializeType(dictionary[key]);
                        InternalToStream(stream, valSerType, dictionary[key]);
                        }
                    break;
                case 15: foreach (decimal key in dictionary.Keys)
                        {
                        WriteDecimal(stream, (decimal)key);
                        valSerType = GetSerializeType(dictionary[key]);
                        InternalToStream(stream, valSerType, dictionary[key]);
                        }
                    break;
                case 13: foreach (float key in dictionary.Keys)
                        {
                        WriteFloat(stream, (float)key);
                        valSerType = GetSerializeType(dictionary[key]);
                        InternalToStream(stream, valSerType, dictionary[key]);
                        }
                    break;
                case 16: foreach (DateTime key in dictionary.Keys)
                        {
                        WriteDateTime(stream, (DateTime)key);
                        valSerType = GetSerializeType(dictionary[key]);
                        InternalToStream(stream, valSerType, dictionary[key]);
                        }
                    break;
                case 100: foreach (Guid key in dictionary.Keys)
                        {
                        WriteGuid(stream, (Guid)key);
                        valSerType = GetSerializeType(dictionary[key]);
                        InternalToStream(stream, valSerType, dictionary[key]);
                        }
                    break;
                case 101: foreach (byte[] key in dictionary.Keys)
                        {
                        WriteBytes(stream, (byte[])key);
                        valSerType = GetSerializeType(dictionary[key]);
                        InternalToStream(stream, valSerType, dictionary[key]);
                        }
                    break;
                // Keys of non-primitive types are written as full tagged values, mirroring the
                // reader's default path.
                default:
                    foreach (object key in dictionary.Keys)
                        {
                        SerializeType itemSerType = GetSerializeType(key);
                        InternalToStream(stream, itemSerType, key);
                        itemSerType = GetSerializeType(dictionary[key]);
                        InternalToStream(stream, itemSerType, dictionary[key]);
                        }
                    break;
                }
            }

        /// <summary>
        /// Writes an array as its element type descriptor, its Length, and each element as a tagged
        /// value. Unlike lists there is no raw path, so int[]{5} costs a tag and a code per
        /// element. byte[] never arrives here, because GetSerializeType treats it as a Value.
        /// </summary>
        static void WriteArrayObject(Stream stream, object obj)
            {
            Type itemType = obj.GetType().GetElementType();
            WriteGenericType(stream, itemType);
            Array list = obj as Array;
            WriteInt(stream, list.Length);
            foreach (object item in list)
                {
                SerializeType itemSerType = GetSerializeType(item);
                InternalToStream(stream, itemSerType, item);
                }
            }

        /// <summary>
        /// Writes the concrete type's full name and its base type's full name, then lets the object
        /// append its own fields. No length is stored, so the reader depends on ReadFromStream
        /// consuming exactly what SaveToStream wrote.
        /// </summary>
        static void WriteStoreBaseObject(Stream stream, object obj)
            {
            Type objType = obj.GetType();
            WriteString(stream, objType.FullName);
            WriteString(stream, objType.BaseType.FullName);
            (obj as IStoreBase).SaveToStream(stream);
            }

        /// <summary>
        /// Writes MemoryStream's name whatever the actual stream type, so the reader always creates
        /// a MemoryStream. The source must support Position and Length. Its position is saved and
        /// restored, so the caller's stream is left where it was.
        /// </summary>
        static void WriteStreamObject(Stream stream, object obj)
            {
            Stream mStream = (Stream)obj;
            WriteString(stream, typeof(MemoryStream).FullName);
            long tmpPos = mStream.Position;
            mStream.Position = 0;
            // The buffer holds the whole stream from position 0, not just the part after the
            // caller's position.
            byte[] bytes = new byte[mStream.Length];
            mStream.Read(bytes, 0, bytes.Length);
            mStream.Position = tmpPos;
            WriteBytes(stream, bytes);
            }

        /// <summary>
        /// Writes the type's full name and then the JSON text. The reader resolves the name again
        /// and requires the [JsonObject] attribute on the type.
        /// </summary>
        static void WriteJsonObject(Stream stream, object obj)
            {
            string jsonStr = JsonConvert.SerializeObject(obj);
            WriteString(stream, obj.GetType().FullName);
            WriteString(stream, jsonStr);
            }

        /// <summary>
        /// Writes one exception of the inner chain. The loop descends through inner exceptions but
        /// stops at an exception whose inner one is a TelleraException. For A(B(C)) with no
        /// TelleraException it writes C; for A(B(TelleraException)) it writes B. Inner exceptions
        /// themselves are not stored.
        /// </summary>
        static void WriteExceptionObject(Stream stream, object obj)
            {
            Exception ex = obj as Exception;
            while (ex.InnerException != null)
                {
                if (ex.InnerException is TelleraException)
                    {
                    break;
                    }
                ex = ex.InnerException;
                }
            WriteString(stream, ex.GetType().FullName);
            WriteString(stream, ex.Message);
            WriteString(stream, ex.StackTrace);
            // The two extra fields are written only for TelleraException and its subclasses,
            // matching the reader's IsAssignableFrom test on the stored type name.
            if (typeof(TelleraException).IsAssignableFrom(ex.GetType()))
                {
                TelleraException telleraEx = ex as TelleraException;
                WriteBool(stream, telleraEx.IsServerError);
                WriteInt(stream, telleraEx.ErrorCode);
                }
            }

        #endregion

        /// <summary>
        /// 版本号
        /// </summary>
        public short Version { get; set; } = 1;

        /// <summary>
        /// 构造函数
        /// </summary>
        public StoreBase()
            {
            // A virtual call in the constructor, so a subclass override runs after that subclass's
            // field initializers but before its constructor body.
            this.RestoreDefault(true);
            }

        /// <summary>
        /// 恢复默认值
        /// </summary>
        /// <param name="isCreated">第一次创建对象时调用为True,否则为False</param>
        protected virtual void RestoreDefault(bool isCreated)
            {
            }

        /// <summary>
        /// 赋值
        /// </summary>
        /// <param name="sender"></param>
        public virtual void Assign(StoreBase sender)
            {
            // Copies only Version. Subclasses that add persisted fields override this to copy them
            // as well.
            this.Version = sender.Version;
            }

        /// <summary>
        /// 把自己需要持久化的数据写入到流
        /// </summary>
        /// <param name="stream"></param>
        public virtual void SaveToStream(Stream stream)
            {
            // Writes Version as a 2-byte short. Overrides that add fields must read them back in
            // the same order in ReadFromStream.
            WriteValue(stream, this.Version);
            }

        /// <summary>
        /// 从流读取自己需要持久化的数据
        /// </summary>
        /// <param name="stream"></param>
        public virtual void ReadFromStream(Stream stream)
            {
            // The current Version is passed as the default, so it stays unchanged when the stream
            // has no bytes left.
            this.Version = ReadValue(stream, this.Version);
            }

        /// <summary>
        /// Public reset that passes false, so an override can tell a later reset apart from the
        /// first initialization done in the constructor.
        /// </summary>
        public void RestoreDefault()
            {
            this.RestoreDefault(false);
            }

        /// <summary>
        /// Serializes only this object's own SaveToStream output, without the tagged envelope. The
        /// result gets a leading byte of 1 when GZip-compressed or 0 otherwise, and the bytes are
        /// turned into text with StringUtils.ByteToHexStr for ReadFromString.
        /// </summary>
        public void SaveToString(ref string base64Str, bool compress = false)
            {
            byte[] bytes;
            using (MemoryStream memStream = new MemoryStream())
                {
                this.SaveToStream(memStream);
                // SaveToStream leaves the position at the end, so it is rewound before compressing
                // or copying.
                memStream.Position = 0;
                if (compress)
                    {
                    using (MemoryStream wStream = new MemoryStream())
                        {
                        ObjectHelper.GZipCompress(memStream, wStream);
                        wStream.Position = 0;
                        // One extra slot holds the flag byte at index 0, and the data is copied
                        // starting at index 1.
                        bytes = new byte[wStream.Length + 1];
                        bytes[0] = 1;
                        wStream.Read(bytes, 1, (int)wStream.Length);
                        }
                    }
                else
                    {
                    // Uncompressed case: for a StoreBase that persists only Version, the buffer is
                    // 3 bytes, flag 0 followed by the 2 bytes of the short.
                    bytes = new byte[memStream.Length + 1];
                    bytes[0] = 0;
                    memStream.Read(bytes, 1, (int)memStream.Length);
                    }
                }
            base64Str = StringUtils.ByteToHexStr(bytes, bytes.Length);
            }

        public void ReadFromString(string base64Str)
            {
            // Reverses SaveToString: the text is turned back into bytes, and byte 0 is the
            // compression flag.
            byte[] bytes = StringUtils.HexStrToByte(base64Str);
            // Only the value 1 selects decompression; any other flag value is read as uncompressed
            // data.
            if (bytes[0] == 1)
                {
                // The MemoryStream covers the bytes after the flag, so decompression starts at the
                // payload.
                using (MemoryStream mStream = new MemoryStream(bytes, 1, bytes.Length - 1))
                    {
                    using (MemoryStream wStream = new MemoryStream())
                        {
                        ObjectHelper.GZipDecompress(mStream, wStream);
                        // Rewinds the decompressed data so that ReadFromStream starts at its first
                        // field.
                        wStream.Position = 0;
                        this.ReadFromStream(wStream);
                        }
                    }
                }
            else
                {
                using (MemoryStream mStream = new MemoryStream(bytes, 1, bytes.Length - 1))
                    {
                    this.ReadFromStream(mStream);
                    }
                }
            }

        #region read and write

        #region 从流中把对象读出来

        /// <summary>
        /// Reads one byte as a bool. As with the other fixed-width readers, the default is returned
        /// only when Read returns no bytes at all, which is how the ReadX shortcuts make a missing
        /// value read as zero or false.
        /// </summary>
        public static bool ReadValue(Stream stream, bool defaultValue)
            {
            bool value = defaultValue;
            byte[] bytData = new byte[1];
            if (stream.Read(bytData, 0, bytData.Length) > 0)
                {
                value = System.BitConverter.ToBoolean(bytData, 0);
                }
            return value;
            }

        /// <summary>
        /// Used for the envelope flag and the table flags, so running past the end of the stream
        /// reads as false.
        /// </summary>
        public static bool ReadBool(Stream stream)
            {
            return ReadValue(stream, false);
            }

        /// <summary>
        /// A char takes 2 bytes, the BitConverter size of char.
        /// </summary>
        public static char ReadValue(Stream stream, char defaultValue)
            {
            char value = defaultValue;
            byte[] bytData = new byte[2];
            if (stream.Read(bytData, 0, bytData.Length) > 0)
                {
                value = System.BitConverter.ToChar(bytData, 0);
                }
            return value;
            }

        public static char ReadChar(Stream stream)
            {
            return ReadValue(stream, (char)0);
            }

        /// <summary>
        /// An sbyte is stored as a 2-byte char through an unchecked byte cast, mirroring
        /// WriteValue(sbyte). For example, -1 becomes byte 255, char 255, then sbyte -1 again, so
        /// the read uses 2 bytes, not 1.
        /// </summary>
        public static sbyte ReadValue(Stream stream, sbyte defaultValue)
            {
            return unchecked((sbyte)ReadValue(stream, (char)(byte)defaultValue));
            }

        public static sbyte ReadSByte(Stream stream)
            {
            return ReadValue(stream, (sbyte)0);
            }

        /// <summary>
        /// A byte is read directly, one byte, without BitConverter.
        /// </summary>
        public static byte ReadValue(Stream stream, byte defaultValue)
            {
            byte value = defaultValue;
            byte[] bytData = new byte[1];
            if (stream.Read(bytData, 0, bytData.Length) > 0)
                {
                value = bytData[0];
                }
            return value;
            }

        public static byte ReadByte(Stream stream)
            {
            return ReadValue(stream, (byte)0);
            }

        /// <summary>
        /// A short takes 2 bytes via BitConverter.ToInt16.
        /// </summary>
        public static short ReadValue(Stream stream, short defaultValue)
            {
            short value = defaultValue;
            byte[] bytData = new byte[2];
            if (stream.Read(bytData, 0, bytData.Length) > 0)
                {
                value = System.BitConverter.ToInt16(bytData, 0);
                }
            return value;
            }

        public static short ReadShort(Stream stream)
            {
            return ReadValue(stream, (short)0);
            }

        /// <summary>
        /// A ushort takes 2 bytes via BitConverter.ToUInt16.
        /// </summary>
        public static ushort ReadValue(Stream stream, ushort defaultValue)
            {
            ushort value = defaultValue;
            byte[] bytData = new byte[2];
            if (stream.Read(bytData, 0, bytData.Length) > 0)
                {
                value = System.BitConverter.ToUInt16(bytData, 0);
                }
            return value;
            }

        public static ushort ReadUShort(Stream stream)
            {
            return ReadValue(stream, (ushort)0);
            }

        /// <summary>
        /// An int takes 4 bytes. This overload reads every tag, type code, count and length prefix
        /// in the format.
        /// </summary>
        public static int ReadValue(Stream stream, int defaultValue)
            {
            int value = defaultValue;
            byte[] bytData = new byte[4];
            if (stream.Read(bytData, 0, bytData.Length) > 0)
                {
                value = System.BitConverter.ToInt32(bytData, 0);
                }
            return value;
            }

        /// <summary>
        /// Reads 0 when the stream is exhausted. That equals TypeCode.Empty, so ReadValue(object)
        /// then returns null.
        /// </summary>
        public static int ReadInt(Stream stream)
            {
            return ReadValue(stream, 0);
            }

        /// <summary>
        /// A uint takes 4 bytes via BitConverter.ToUInt32.
        /// </summary>
        public static uint ReadValue(Stream stream, uint defaultValue)
            {
            uint value = defaultValue;
            byte[] bytData = new byte[4];
            if (stream.Read(bytData, 0, bytData.Length) > 0)
                {
                value = System.BitConverter.ToUInt32(bytData, 0);
                }
            return value;
            }

        public static uint ReadUInt(Stream stream)
            {
            return ReadValue(stream, (uint)0);
            }

        /// <summary>
        /// A long takes 8 bytes via BitConverter.ToInt64.
        /// </summary>
        public static long ReadValue(Stream stream, long defaultValue)
            {
            long value = defaultValue;
            byte[] bytData = new byte[8];
            if (stream.Read(bytData, 0, bytData.Length) > 0)
                {
                value = System.BitConverter.ToInt64(bytData, 0);
                }
            return value;
            }

        public static long ReadLong(Stream stream)
            {
            return ReadValue(stream, (long)0);
            }

        /// <summary>
        /// A ulong takes 8 bytes via BitConverter.ToUInt64.
        /// </summary>
        public static ulong ReadValue(Stream stream, ulong defaultValue)
            {
            ulong value = defaultValue;
            byte[] bytData = new byte[8];
            if (stream.Read(bytData, 0, bytData.Length) > 0)
                {
                value = System.BitConverter.ToUInt64(bytData, 0);
                }
            return value;
            }

        public static ulong ReadULong(Stream stream)
            {
            return ReadValue(stream, (ulong)0);
            }

        /// <summary>
        /// A float takes 4 bytes via BitConverter.ToSingle.
        /// </summary>
        public static float ReadValue(Stream stream, float defaultValue)
            {
            float value = defaultValue;
            byte[] bytData = new byte[4];
            if (stream.Read(bytData, 0, bytData.Length) > 0)
                {
                value = System.BitConverter.ToSingle(bytData, 0);
                }
            return value;
            }

        public static float ReadFloat(Stream stream)
            {
            return ReadValue(stream, 0f);
            }

        public static double ReadValue(Stream stream, double defaultValue)
            {
            double value = defaultValue;
            byte[] bytData = new byte[8];
            if (stream.Read(bytData, 0, bytData.Length) > 0)
                {
                value = System.BitConverter.ToDouble(bytData, 0);
                }
            return value;
            }

        public static double ReadDouble(Stream stream)
            {
            return ReadValue(stream, 0d);
            }

        /// <summary>
        /// Mirrors WriteValue(decimal), which stores the value as an 8-byte double. The double is
        /// read with the default converted to double, and then turned back into a decimal.
        /// </summary>
        public static decimal ReadValue(Stream stream, decimal defaultValue)
            {
            return new decimal(ReadValue(stream, System.Convert.ToDouble(defaultValue)));
            }

        public static decimal ReadDecimal(Stream stream)
            {
            return ReadValue(stream, decimal.Zero);
            }

        /// <summary>
        /// Reads 8 bytes of ticks. The DateTimeKind is not stored, so the result has Kind
        /// Unspecified. Any value at or below DateUtils.DbMinValue, including a passed-in default,
        /// becomes DateTime.MinValue.
        /// </summary>
        public static DateTime ReadValue(Stream stream, DateTime defaultValue)
            {
            DateTime value = defaultValue;
            byte[] bytData = new byte[8];
            if (stream.Read(bytData, 0, bytData.Length) > 0)
                {
                long ticks = System.BitConverter.ToInt64(bytData, 0);
                value = new DateTime(ticks);
                }
            if (value <= Dorsavo.Utils.DateUtils.DbMinValue)
                {
                value = DateTime.MinValue;
                }
            return value;
            }

        public static DateTime ReadDateTime(Stream stream)
            {
            return ReadValue(stream, DateTime.MinValue);
            }

        /// <summary>
        /// The flag must match the one given to the writer: true reads a length-prefixed string
        /// parsed by DateUtils.StrToDateTime, and false reads 8 bytes of ticks.
        /// </summary>
        public static DateTime ReadDateTime(Stream stream, bool dateIsStr)
            {
            if (!dateIsStr)
                {
                return ReadValue(stream, DateTime.MinValue);
                }
            else
                {
                return Dorsavo.Utils.DateUtils.StrToDateTime(ReadString(stream));
                }
            }

        /// <summary>
        /// Reads an int byte length, then that many UTF-8 bytes. A length of -1 returns the default
        /// (null from ReadString), and 0 returns the empty string with no bytes read. "ab" is
        /// stored as length 2 and 2 bytes; the length counts bytes, not characters.
        /// </summary>
        public static string ReadValue(Stream stream, string defaultValue)
            {
            string value = defaultValue;
            int strLength = StoreBase.ReadValue(stream, 0);
            if (strLength == -1)
                {
                return value;
                }
            if (strLength == 0)
                {
                return string.Empty;
                }
            byte[] bytData = new byte[strLength];
            if (stream.Read(bytData, 0, bytData.Length) > 0)
                {
                value = System.Text.Encoding.UTF8.GetString(bytData);
                }
            return value;
            }

        public static string ReadString(Stream stream)
            {
            return ReadValue(stream, (string)null);
            }

        /// <summary>
        /// A Guid takes the 16 bytes produced by Guid.ToByteArray in the writer.
        /// </summary>
        public static Guid ReadValue(Stream stream, Guid defaultValue)
            {
            Guid value = defaultValue;
            byte[] bytData = new byte[16];
            if (stream.Read(bytData, 0, bytData.Length) > 0)
                {
                value = new Guid(bytData);
                }
            return value;
            }

        public static Guid ReadGuid(Stream stream)
            {
            return ReadValue(stream, Guid.Empty);
            }

        /// <summary>
        /// Same prefix rule as strings: -1 returns the default (null from ReadBytes), 0 returns a
        /// new empty array, and otherwise that many bytes follow.
        /// </summary>
        public static byte[] ReadValue(Stream stream, byte[] defaultValue)
            {
            byte[] value = defaultValue;
            int bytesLength = StoreBase.ReadValue(stream, 0);
            if (bytesLength == -1)
                {
                return value;
                }
            if (bytesLength == 0)
                {
                return new Byte[0];
                }
            value = new Byte[bytesLength];
            stream.Read(value, 0, value.Length);
            return value;
            }

        public static byte[] ReadBytes(Stream stream)
            {
            return ReadValue(stream, (byte[])null);
            }

        /// <summary>
        /// Self-describing reader paired with WriteValue(object): an int TypeCode tag (or 100/101
        /// for Guid and byte[]) followed by the value. This is a separate format from the
        /// SerializeType tags used by InternalFromStream. An unknown tag returns defaultValue
        /// without reading further.
        /// </summary>
        public static object ReadValue(Stream stream, object defaultValue)
            {
            TypeCode tc = (TypeCode)ReadValue(stream, 0);
            switch (tc)
                {
                // A null object was written as the Empty tag with no payload.
                case TypeCode.Empty:
                    return null;
                // DBNull is also a tag with no payload, and it comes back as DBNull.Value rather
                // than null.
                case TypeCode.DBNull:
                    return DBNull.Value;
                case TypeCode.Boolean:
                    return ReadValue(stream, false);
                case TypeCode.Char:
                    return ReadValue(stream, (char)0);
                case TypeCode.SByte:
                    return ReadValue(stream, (sbyte)0);
                case TypeCode.Byte:
                    return ReadValue(stream, (byte)0);
                case TypeCode.Int16:
                    return ReadValue(stream, (short)0);
                case TypeCode.UInt16:
                    return ReadValue(stream, (ushort)0);
                case TypeCode.Int32:
                    return ReadValue(stream, (int)0);
                case TypeCode.UInt32:
                    return ReadValue(stream, (uint)0);
                case TypeCode.Int64:
                    return ReadValue(stream, (long)0);
                case TypeCode.UInt64:
                    return ReadValue(stream, (ulong)0);
                case TypeCode.Single:
                    return ReadValue(stream, (float)0);
                case TypeCode.Double:
                    return ReadValue(stream, (double)0);
                case TypeCode.Decimal:
                    return ReadValue(stream, decimal.Zero);
                case TypeCode.DateTime:
                    return ReadValue(stream, DateTime.MinValue);
                case TypeCode.String:
                    return ReadValue(stream, (string)null);
                case GuidTypeCode:
                    return ReadValue(stream, Guid.Empty);
                case BytesTypeCode:
                    return ReadValue(stream, (byte[])null);
                default:
                    return defaultValue;
                }
            }

        #endregion

        #region 写入流

        /// <summary>
        /// A bool takes the single byte from BitConverter.GetBytes.
        /// </summary>
        public static void WriteValue(Stream stream, bool value)
            {
            byte[] bytData = System.BitConverter.GetBytes(value);
            stream.Write(bytData, 0, bytData.Length);
            }

        public static void WriteBool(Stream stream, bool value)
            {
            StoreBase.WriteValue(stream, value);
            }

        /// <summary>
        /// A char takes 2 bytes from BitConverter.GetBytes.
        /// </summary>
        public static void WriteValue(Stream stream, char value)
            {
            byte[] bytData = System.BitConverter.GetBytes(value);
            stream.Write(bytData, 0, bytData.Length);
            }

        public static void WriteChar(Stream stream, char value)
            {
            StoreBase.WriteValue(stream, value);
            }

        /// <summary>
        /// Widens the sbyte to a 2-byte char through an unchecked byte cast, so it must be read
        /// back with the sbyte reader, which reverses the casts.
        /// </summary>
        public static void WriteValue(Stream stream, sbyte value)
            {
            WriteValue(stream, unchecked((char)(byte)value));
            }

        public static void WriteSByte(Stream stream, sbyte value)
            {
            StoreBase.WriteValue(stream, value);
            }

        /// <summary>
        /// A byte is written as one raw byte with Stream.WriteByte.
        /// </summary>
        public static void WriteValue(Stream stream, byte value)
            {
            stream.WriteByte(value);
            }

        public static void WriteByte(Stream stream, byte value)
            {
            StoreBase.WriteValue(stream, value);
            }

        /// <summary>
        /// A short takes 2 bytes from BitConverter.GetBytes.
        /// </summary>
        public static void WriteValue(Stream stream, short value)
            {
            byte[] bytData = System.BitConverter.GetBytes(value);
            stream.Write(bytData, 0, bytData.Length);
            }

        public static void WriteShort(Stream stream, short value)
            {
            StoreBase.WriteValue(stream, value);
            }

        /// <summary>
        /// A ushort takes 2 bytes from BitConverter.GetBytes.
        /// </summary>
        public static void WriteValue(Stream stream, ushort value)
            {
            byte[] bytData = System.BitConverter.GetBytes(value);
            stream.Write(bytData, 0, bytData.Length);
            }

        public static void WriteUShort(Stream stream, ushort value)
            {
            StoreBase.WriteValue(stream, value);
            }

        /// <summary>
        /// An int takes 4 bytes. This overload writes all tags, type codes, counts and length
        /// prefixes.
        /// </summary>
        public static void WriteValue(Stream stream, int value)
            {
            byte[] bytData = System.BitConverter.GetBytes(value);
            stream.Write(bytData, 0, bytData.Length);
            }

        public static void WriteInt(Stream stream, int value)
            {
            StoreBase.WriteValue(stream, value);
            }

        /// <summary>
        /// A uint takes 4 bytes from BitConverter.GetBytes.
        /// </summary>
        public static void WriteValue(Stream stream, uint value)
            {
            byte[] bytData = System.BitConverter.GetBytes(value);
            stream.Write(bytData, 0, bytData.Length);
            }

        public static void WriteUInt(Stream stream, uint value)
            {
            StoreBase.WriteValue(stream, value);
            }

        /// <summary>
        /// A long takes 8 bytes from BitConverter.GetBytes.
        /// </summary>
        public static void WriteValue(Stream stream, long value)
            {
            byte[] bytData = System.BitConverter.GetBytes(value);
            stream.Write(bytData, 0, bytData.Length);
            }

        public static void WriteLong(Stream stream, long value)
            {
            StoreBase.WriteValue(stream, value);
            }

        /// <summary>
        /// A ulong takes 8 bytes from BitConverter.GetBytes.
        /// </summary>
        public static void WriteValue(Stream stream, ulong value)
            {
            byte[] bytData = System.BitConverter.GetBytes(value);
            stream.Write(bytData, 0, bytData.Length);
            }

        public static void WriteULong(Stream stream, ulong value)
            {
            StoreBase.WriteValue(stream, value);
            }

        /// <summary>
        /// A float takes 4 bytes from BitConverter.GetBytes.
        /// </summary>
        public static void WriteValue(Stream stream, float value)
            {
            byte[] bytData = System.BitConverter.GetBytes(value);
            stream.Write(bytData, 0, bytData.Length);
            }

        public static void WriteFloat(Stream stream, float value)
            {
            StoreBase.WriteValue(stream, value);
            }

        /// <summary>
        /// A double takes 8 bytes from BitConverter.GetBytes.
        /// </summary>
        public static void WriteValue(Stream stream, double value)
            {
            byte[] bytData = System.BitConverter.GetBytes(value);
            stream.Write(bytData, 0, bytData.Length);
            }

        public static void WriteDouble(Stream stream, double value)
            {
            StoreBase.WriteValue(stream, value);
            }

        /// <summary>
        /// A decimal is converted to double and stored in its 8 bytes, which the decimal reader
        /// converts back.
        /// </summary>
        public static void WriteValue(Stream stream, decimal value)
            {
            byte[] bytData = System.BitConverter.GetBytes(decimal.ToDouble(value));
            stream.Write(bytData, 0, bytData.Length);
            }

        public static void WriteDecimal(Stream stream, decimal value)
            {
            StoreBase.WriteValue(stream, value);
            }

        /// <summary>
        /// Only the 8-byte Ticks value is written, so the DateTimeKind is dropped.
        /// </summary>
        public static void WriteValue(Stream stream, DateTime value)
            {
            byte[] bytData = System.BitConverter.GetBytes(value.Ticks);
            stream.Write(bytData, 0, bytData.Length);
            }

        public static void WriteDateTime(Stream stream, DateTime value)
            {
            StoreBase.WriteValue(stream, value);
            }

        /// <summary>
        /// With dateIsStr the date is written as the length-prefixed string from
        /// DateUtils.DateTimeToStr, so the reader must get the same flag.
        /// </summary>
        public static void WriteDateTime(Stream stream, DateTime value, bool dateIsStr)
            {
            if (!dateIsStr)
                {
                StoreBase.WriteValue(stream, value);
                }
            else
                {
                string strDate = Dorsavo.Utils.DateUtils.DateTimeToStr(value);
                StoreBase.WriteValue(stream, strDate);
                }
            }

        /// <summary>
        /// Writes a string with a length prefix: null becomes -1, empty becomes 0 with no bytes,
        /// and otherwise the UTF-8 byte count is followed by the bytes. "ab" takes 6 bytes in all,
        /// 4 of length and 2 of data.
        /// </summary>
        public static void WriteValue(Stream stream, string value)
            {
            if (value == null)
                {
                WriteValue(stream, -1);
                return;
                }
            if (value == string.Empty)
                {
                WriteValue(stream, 0);
                return;
                }
            byte[] bytData = System.Text.Encoding.UTF8.GetBytes(value);
            WriteValue(stream, bytData.Length);
            stream.Write(bytData, 0, bytData.Length);
            }

        public static void WriteString(Stream stream, string value)
            {
            StoreBase.WriteValue(stream, value);
            }

        /// <summary>
        /// A Guid takes its 16 bytes from ToByteArray, with no length prefix.
        /// </summary>
        public static void WriteValue(Stream stream, Guid value)
            {
            byte[] bytData = value.ToByteArray();
            stream.Write(bytData, 0, bytData.Length);
            }

        public static void WriteGuid(Stream stream, Guid value)
            {
            StoreBase.WriteValue(stream, value);
            }

        /// <summary>
        /// Writes a byte array with the string length rule: null becomes -1 and empty becomes 0.
        /// {9,8,7} takes 7 bytes, 4 for the length 3 and 3 of data.
        /// </summary>
        public static void WriteValue(Stream stream, byte[] value)
            {
            if (value == null)
                {
                WriteValue(stream, -1);
                return;
                }
            if (value.Length == 0)
                {
                WriteValue(stream, 0);
                return;
                }
            WriteValue(stream, value.Length);
            stream.Write(value, 0, value.Length);
            }

        public static void WriteBytes(Stream stream, byte[] value)
            {
            StoreBase.WriteValue(stream, value);
            }

        /// <summary>
        /// Writes a self-describing value for ReadValue(object): an int tag, then the value. null
        /// writes only TypeCode.Empty and DBNull writes only TypeCode.DBNull. Types that are
        /// neither primitive nor Guid or byte[] throw a TelleraException after the tag has been
        /// written.
        /// </summary>
        public static void WriteValue(Stream stream, object obj)
            {
            if (obj == null)
                {
                WriteValue(stream, (int)TypeCode.Empty);
                return;
                }
            if (obj == DBNull.Value)
                {
                WriteValue(stream, (int)TypeCode.DBNull);
                return;
                }
            Type objType = obj.GetType();
            TypeCode tc = Type.GetTypeCode(objType);
            // Guid and byte[] both report TypeCode.Object, so they are given their own tags here.
            // Any other Object type keeps Object and reaches the throwing default.
            if (tc == TypeCode.Object)
                {
                if (objType == typeof(Guid))
                    {
                    tc = GuidTypeCode;
                    }
                if (objType == typeof(byte[]))
                    {
                    tc = BytesTypeCode;
                    }
                }
            WriteValue(stream, (int)tc);
            switch (tc)
                {
                case TypeCode.Boolean:
                    WriteValue(stream, (bool)obj);
                    break;
                case TypeCode.Char:
                    WriteValue(stream, (char)obj);
                    break;
                case TypeCode.SByte:
                    WriteValue(stream, (sbyte)obj);
                    break;
                case TypeCode.Byte:
                    WriteValue(stream, (byte)obj);
                    break;
                case TypeCode.Int16:
                    WriteValue(stream, (short)obj);
                    break;
                case TypeCode.UInt16:
                    WriteValue(stream, (ushort)obj);
                    break;
                case TypeCode.Int32:
                    WriteValue(stream, (int)obj);
                    break;
                case TypeCode.UInt32:
                    WriteValue(stream, (uint)obj);
                    break;
                case TypeCode.Int64:
                    WriteValue(stream, (long)obj);
                    break;
                case TypeCode.UInt64:
                    WriteValue(stream, (ulong)obj);
                    break;
                case TypeCode.Single:
                    WriteValue(stream, (float)obj);
                    break;
                case TypeCode.Double:
                    WriteValue(stream, (double)obj);
                    break;
                case TypeCode.Decimal:
                    WriteValue(stream, (decimal)obj);
                    break;
                case TypeCode.DateTime:
                    WriteValue(stream, (DateTime)obj);
                    break;
                case TypeCode.String:
                    WriteValue(stream, (string)obj);
                    break;
                case GuidTypeCode:
                    WriteValue(stream, (Guid)obj);
                    break;
                case BytesTypeCode:
                    WriteValue(stream, (byte[])obj);
                    break;
                default:
                    throw new TelleraException(string.Format(
                        "不可设别的类型“{0}”！", objType.Name));
                }
            }

        #endregion

        #endregion
        }
    }
