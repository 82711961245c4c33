/*
 * Converts objects to XML text and back by reflecting over their properties. Serialize opens the
 * root element named after the type, and WriteElement recurses from there: simple values become
 * child elements or attributes depending on SerializeMode, IList properties become a wrapper
 * element with one child per item, and other objects recurse under the property name. Deserialize
 * moves an XmlReader to the first element, and ReadElement matches attribute and child element
 * names to properties, handing each to the simple, collection or complex reader. Both directions
 * look properties up with the same BindingFlags, which the IncludeNonPublic setter keeps in step.
 * Zero or default values of non-nullable simple properties are not written, so on reading they
 * keep whatever the target object already holds.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Dorsavo.Utils;

namespace Dorsavo.Serializers
{
    /// <summary>
    /// Xml序列化器，简易实现
    /// </summary>
    public sealed class XmlSerializer : IXmlSerializer
    {
        #region Private Fields

        /// <summary>
        /// Backing field for IncludeNonPublic; only that property's setter changes it, together
        /// with BindingFlags.
        /// </summary>
        private bool _includeNonPublic;

        #endregion  //Private Fields

        #region Ctors

        /// <summary>
        /// Xml序列化器，简易实现
        /// </summary>
        public XmlSerializer()
        {
            this.Encoding = StringUtils.DefaultEncoding;
            // Assigned through the property, not the field, so that BindingFlags is initialised
            // too; otherwise it would stay at its zero value, which selects no properties.
            this.IncludeNonPublic = true;
            // By default simple values are written as child elements rather than attributes.
            this.SerializeMode = PropertySerializeMode.ToXmlNode;
            this.IsSerializeIndent = false;
        }

        #endregion  //Ctors

        #region Public Member

        /// <summary>
        /// 获取或设置编码
        /// </summary>
        public Encoding Encoding
        {
            get;
            set;
        }

        /// <summary>
        /// 序列化是否包含Non-Public(含private,protected)
        /// </summary>
        public bool IncludeNonPublic
        {
            get
            {
                return _includeNonPublic;
            }
            set
            {
                // Picks between the two ReflectUtils flag sets used for every property lookup in
                // both directions, so reading sees the same members that writing emitted.
                if (value)
                {
                    this.BindingFlags = ReflectUtils.InstanceAllBindingFlag;
                }
                else
                {
                    this.BindingFlags = ReflectUtils.InstancePublicBindingFlag;
                }
                _includeNonPublic = value;
            }
        }

        /// <summary>
        /// 属性序列化模式
        /// </summary>
        public PropertySerializeMode SerializeMode
        {
            get;
            set;
        }

        /// <summary>
        /// 序列化结果是否自动缩进
        /// </summary>
        public bool IsSerializeIndent
        {
            get;
            set;
        }

        #endregion  //Public Member

        #region Private Members

        /// <summary>
        /// Passed to GetProperties when writing and to ReflectUtils.GetProperty when reading
        /// attributes and elements.
        /// </summary>
        private BindingFlags BindingFlags
        {
            get;
            set;
        }

        #endregion  //Private Members

        #region ISerializer Members

        /// <summary>
        /// 序列化对象为Xml
        /// </summary>
        /// <param name="pObject">可序列化的对象</param>
        /// <returns>序列化对象字符串</returns>
        public string Serialize(object pObject)
        {
            if (pObject == null)
            {
                throw new ArgumentNullException(nameof(pObject));
            }
            var objType = pObject.GetType();
            // The root element gets the runtime type's short Name, without namespace;
            // Deserialize(object, string) later uses the runtime type's Name as the closing tag to
            // stop at.
            return this.Serialize(objType, pObject, objType.Name).ToString();
        }

        /// <summary>
        /// 序列化对象为Xml
        /// </summary>
        /// <param name="pObject">可序列化的对象</param>
        /// <param name="pType">可序列化对象的类型</param>
        /// <returns>序列化对象字符串</returns>
        public string Serialize(Type pType, object pObject)
        {
            if (pType == null)
            {
                throw new ArgumentNullException(nameof(pType));
            }

            if (pObject == null)
            {
                throw new ArgumentNullException(nameof(pObject));
            }

            // Properties come from pType, not from the runtime type, so members declared only on a
            // derived runtime type are not written.
            return this.Serialize(pType, pObject, pType.Name).ToString();
        }

        /// <summary>
        /// Writes into a MemoryStream with the configured Encoding and decodes the bytes with that
        /// same Encoding, so the text and the XML declaration agree.
        /// </summary>
        private StringBuilder Serialize(Type pType, object pObject, string xmlElementName)
        {
            var strBuilder = new StringBuilder();
            using (var memStream = new MemoryStream())
            {
                var settings = new XmlWriterSettings();
                settings.Encoding = this.Encoding;
                settings.Indent = this.IsSerializeIndent;
                using (var xmlWriter = XmlWriter.Create(memStream, settings))
                {
                    this.WriteElement(pType, pObject, xmlWriter, xmlElementName);
                    // Flushes the buffered writer output into memStream before ToArray reads it.
                    xmlWriter.Close();
                }

                // For encodings with a preamble such as UTF-8, the writer emits a byte order mark,
                // which decodes to U+FEFF; removing it makes the string start at the XML
                // declaration.
                strBuilder.Append(this.Encoding.GetString(memStream.ToArray()).TrimStart('\uFEFF'));
            }
            return strBuilder;
        }

        /// <summary>
        /// Writes one element for pObject and recurses into list items and complex property values;
        /// xmlElementName is the property name, or the type name at the root and for list items.
        /// </summary>
        private void WriteElement(Type pType, object pObject, XmlWriter pXmlWriter, string xmlElementName)
        {
            pXmlWriter.WriteStartElement(xmlElementName);    //写元素

            var properties = pType.GetProperties(this.BindingFlags); //获得所有属性
            if (this.SerializeMode == PropertySerializeMode.ToXmlAttribute)   //Xml属性须写在子节点之前
            {
                // The key is false for simple properties, and false sorts before true, so those
                // written as attributes come first; XmlWriter rejects an attribute after child
                // content. OrderBy is stable, so [Items(list), Id(int), Child] becomes [Id, Items,
                // Child].
                properties = properties.OrderBy(p => !IsSimpleProperty(p.PropertyType, out _, out _)).ToArray();
            }
            foreach (var property in properties)
            {
                var propertyType = property.PropertyType;
                // XmlIgnore is looked up with inherit set to true, so it also counts when declared
                // on an overridden base property.
                if (property.GetCustomAttributes(typeof(XmlIgnoreAttribute), true).Length > 0)
                {
                    continue;
                }

                if (IsSimpleProperty(propertyType, out TypeCode typeCode, out bool isGenericType))   //简单类型直接写入节点或属性
                {
                    WriteSimpleValue(property, typeCode, isGenericType, pObject, pXmlWriter, this.SerializeMode);
                }
                else if (typeof(IList).IsAssignableFrom(propertyType))   //集合类型
                {
                    // A null or empty list writes nothing, not even the wrapper, so on reading the
                    // property keeps its current value.
                    if (ReflectUtils.GetPropertyValue(pObject, property) is IList collection && collection.Count > 0)
                    {
                        pXmlWriter.WriteStartElement(property.Name);
                        // The declared item type only supplies starting values; each non-null item
                        // replaces them with its own runtime type.
                        var listArgumentType = GetListArgumentType(propertyType);
                        var itemElementName = listArgumentType.Name;
                        Type itemType = listArgumentType;
                        string templementName = itemElementName;
                        foreach (var item in collection)
                        {
                            // Null items are skipped, so a list read back can be shorter than the
                            // one written.
                            if (item != null)
                            {
                                // Items are named after their runtime type, which lets
                                // ReadCollectionValue find derived types through SearchChildType.
                                itemType = item.GetType();
                                templementName = itemType.Name;
                                if (IsSimpleProperty(itemType, out TypeCode itemTypeCode, out _))   //简单类型的项写为节点值
                                {
                                    // isGenericType is passed as true so zero values still produce
                                    // text: a 0 in a List<int> is written as "0" instead of being
                                    // dropped.
                                    pXmlWriter.WriteElementString(templementName, ToXmlValue(itemType, itemTypeCode, true, item, pXmlWriter, templementName, PropertySerializeMode.ToXmlNode));
                                }
                                else
                                {
                                    this.WriteElement(itemType, item, pXmlWriter, templementName);
                                }
                            }
                        }
                        pXmlWriter.WriteEndElement();
                    }
                }
                else     //复杂类型
                {
                    // Null complex values are omitted; ReadComplexValue only creates an instance
                    // when the element is present.
                    var vlaue = ReflectUtils.GetPropertyValue(pObject, property);
                    if (vlaue != null)
                    {
                        // The element is named after the property, and ReadComplexValue passes the
                        // property name as the end tag to stop at.
                        this.WriteElement(propertyType, vlaue, pXmlWriter, property.Name);
                    }
                }
            }

            pXmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Writes one simple property value as an element or attribute; a null value writes
        /// nothing.
        /// </summary>
        private static void WriteSimpleValue(PropertyInfo pProperty, TypeCode typeCode, bool isGenericType, object pObject, XmlWriter pXmlWriter, PropertySerializeMode serializeMode)
        {
            var vlaue = ReflectUtils.GetPropertyValue(pObject, pProperty);
            if (vlaue == null)
            {
                return;
            }

            var valueType = pProperty.PropertyType;
            var xmlElementName = pProperty.Name;
            string strValue;

            if (valueType.IsEnum)   //枚举类型
            {
                // Enums are written by name and bypass the zero checks in ToXmlValue, so a
                // zero-valued enum member is still written; ReadSimpleValue parses the name
                // case-insensitively.
                strValue = vlaue.ToString();
            }
            else
            {
                strValue = ToXmlValue(valueType, typeCode, isGenericType, vlaue, pXmlWriter, xmlElementName, serializeMode);
            }

            // Null or empty text means the value counts as default and is left out. byte[] has
            // already been written directly by ToXmlValue, so nothing more is written for it here.
            if (string.IsNullOrEmpty(strValue) || valueType == typeof(byte[]))
            {
                return;
            }

            if (serializeMode == PropertySerializeMode.ToXmlNode)   //序列化为Xml元素
            {
                pXmlWriter.WriteStartElement(xmlElementName);
                pXmlWriter.WriteString(strValue);
                pXmlWriter.WriteEndElement();
            }
            else    //序列化为Xml元素属性
            {
                pXmlWriter.WriteAttributeString(xmlElementName, strValue);
            }
        }

        /// <summary>
        /// Returns the XML text for a simple value, or null when the value should be left out.
        /// isGenericType forces zero values to be written so a nullable holding 0 differs from
        /// null: int Count = 0 gives null, while int? Count = 0 gives "0".
        /// </summary>
        private static string ToXmlValue(Type valueType, TypeCode typeCode, bool isGenericType, object pValue, XmlWriter pXmlWriter, string xmlElementName, PropertySerializeMode serializeMode)
        {
            string strValue = null;
            switch (typeCode)    // 简单类型
            {
                case TypeCode.Boolean:
                    // False is left out unless the property is nullable.
                    if ((bool)pValue || isGenericType)
                    {
                        strValue = XmlConvert.ToString((bool)pValue);
                    }

                    break;
                case TypeCode.Char:
                    if ((char)pValue != 0 || isGenericType)
                    {
                        strValue = XmlConvert.ToString((char)pValue);
                    }

                    break;
                case TypeCode.SByte:
                    if ((sbyte)pValue != 0 || isGenericType)
                    {
                        strValue = XmlConvert.ToString((sbyte)pValue);
                    }

                    break;
                case TypeCode.Byte:
                    if ((byte)pValue != 0 || isGenericType)
                    {
                        strValue = XmlConvert.ToString((byte)pValue);
                    }
                    break;
                case TypeCode.Int16:
                    if ((short)pValue != 0 || isGenericType)
                    {
                        strValue = XmlConvert.ToString((short)pValue);
                    }

                    break;
                case TypeCode.UInt16:
                    if ((ushort)pValue != 0 || isGenericType)
                    {
                        strValue = XmlConvert.ToString((ushort)pValue);
                    }

                    break;
                case TypeCode.Int32:
                    if ((int)pValue != 0 || isGenericType)
                    {
                        strValue = XmlConvert.ToString((int)pValue);
                    }

                    break;
                case TypeCode.UInt32:
                    if ((uint)pValue != 0 || isGenericType)
                    {
                        strValue = XmlConvert.ToString((uint)pValue);
                    }

                    break;
                case TypeCode.Int64:
                    if ((long)pValue != 0 || isGenericType)
                    {
                        strValue = XmlConvert.ToString((long)pValue);
                    }

                    break;
                case TypeCode.UInt64:
                    if ((ulong)pValue != 0 || isGenericType)
                    {
                        strValue = XmlConvert.ToString((ulong)pValue);
                    }

                    break;
                case TypeCode.Single:
                    if ((float)pValue != 0f || isGenericType)
                    {
                        strValue = XmlConvert.ToString((float)pValue);
                    }

                    break;
                case TypeCode.Double:
                    if ((double)pValue != 0 || isGenericType)
                    {
                        strValue = XmlConvert.ToString((double)pValue);
                    }

                    break;
                case TypeCode.Decimal:
                    // The value is parsed from its ToString text before the zero comparison and
                    // formatting.
                    var decimalValue = decimal.Parse(pValue.ToString());
                    if (decimalValue != decimal.Zero || isGenericType)
                    {
                        strValue = XmlConvert.ToString(decimalValue);
                    }

                    break;
                case TypeCode.DateTime:
                    // DateTime.MinValue counts as unset; other values are formatted in UTC mode,
                    // and ReadSimpleValue reads them back with the same mode.
                    if ((DateTime)pValue != DateTime.MinValue || isGenericType)
                    {
                        strValue = XmlConvert.ToString((DateTime)pValue, XmlDateTimeSerializationMode.Utc);
                    }

                    break;
                case TypeCode.String:
                    // Empty strings are left out even when isGenericType is true.
                    if (!string.IsNullOrEmpty((string)pValue))
                    {
                        strValue = (string)pValue;
                    }

                    break;
                // Object covers Guid, byte[], and properties declared as object, which
                // IsSimpleProperty also accepts.
                case TypeCode.Object:

                    if (valueType == typeof(Guid))
                    {
                        if ((Guid)pValue != Guid.Empty || isGenericType)
                        {
                            strValue = XmlConvert.ToString((Guid)pValue);
                        }
                    }
                    else if (valueType == typeof(byte[]))
                    {
                        // An empty array writes nothing. Otherwise the Base64 content goes
                        // straight to the writer, and strValue stays null so the caller writes
                        // nothing more.
                        var buffer = (byte[])pValue;
                        if (buffer.Length != 0)
                        {
                            if (serializeMode == PropertySerializeMode.ToXmlNode)
                            {
                                pXmlWriter.WriteStartElement(xmlElementName);
                                pXmlWriter.WriteBase64(buffer, 0, buffer.Length);
                                pXmlWriter.WriteEndElement();
                            }
                            else
                            {
                                pXmlWriter.WriteStartAttribute(xmlElementName);
                                pXmlWriter.WriteBase64(buffer, 0, buffer.Length);
                                pXmlWriter.WriteEndAttribute();
                            }
                        }
                    }
                    else
                    {
                        // For a property declared as object, the runtime type decides: a boxed 5
                        // has TypeCode Int32 and is converted by the recursive call. A runtime
                        // class type other than Guid or byte[] throws. isGenericType is passed on
                        // unchanged, so zero values held this way are left out.
                        valueType = pValue.GetType();
                        typeCode = Type.GetTypeCode(valueType);
                        if (typeCode == TypeCode.Object && valueType != typeof(Guid) && valueType != typeof(byte[]))
                        {
                            throw new TelleraException($"XML序列化不支持数据类型: {valueType}");
                        }
                        strValue = ToXmlValue(valueType, typeCode, isGenericType, pValue, pXmlWriter, xmlElementName, serializeMode);
                    }
                    break;

                default:
                    // Reached by TypeCode.Empty and TypeCode.DBNull.
                    throw new TelleraException($"XML序列化不支持数据类型: {valueType}");
            }
            return strValue;
        }

        /// <summary>
        /// 反序列化Xml到对象
        /// </summary>
        /// <typeparam name="T">接收反序列化值的类型</typeparam>
        /// <param name="pXml">以Xml为格式的字符串</param>
        /// <returns>反序列化得到的对象</returns>
        public T Deserialize<T>(string pXml)
            where T : class, new()
        {
            return (T)this.Deserialize(typeof(T), pXml);
        }

        /// <summary>
        /// 反序列化Xml到对象
        /// </summary>
        /// <param name="pType">Type类型</param>
        /// <param name="pXml">以Xml为格式的字符串</param>
        /// <returns>反序列化得到的对象</returns>
        public object Deserialize(Type pType, string pXml)
        {
            // An empty string is rejected with the same exception as null.
            if (string.IsNullOrEmpty(pXml))
            {
                throw new ArgumentNullException(nameof(pXml));
            }

            using (TextReader textReader = new StringReader(pXml))
            {
                var settings = new XmlReaderSettings();
                settings.CheckCharacters = true;
                using (var xmlReader = XmlReader.Create(textReader, settings))
                {
                    // The result is created before reading, so pType needs a parameterless
                    // constructor.
                    var result = Activator.CreateInstance(pType);

                    // Skips the declaration, comments and whitespace up to the root element; the
                    // root's name is not checked against the type.
                    while (xmlReader.Read())    //读取第一个元素
                    {
                        if (xmlReader.NodeType == XmlNodeType.Element && !string.IsNullOrEmpty(xmlReader.Name))
                        {
                            break;
                        }
                    }

                    // pType.Name is the closing tag ReadElement stops at, matching the root name
                    // that Serialize writes.
                    this.ReadElement(pType, result, pType.Name, xmlReader);
                    return result;
                }
            }
        }

        /// <summary>
        /// 反序列化Xml到对象
        /// </summary>
        /// <param name="pXml">以Xml为格式的字符串</param>
        /// <param name="pObject">反序列化接收的目标对象</param>
        public void Deserialize(object pObject, string pXml)
        {
            // Fills the caller's existing instance; properties that do not appear in the XML keep
            // their current values.
            if (pObject == null)
            {
                throw new ArgumentNullException(nameof(pObject));
            }

            if (string.IsNullOrEmpty(pXml))
            {
                throw new ArgumentNullException(nameof(pXml));
            }

            using (TextReader textReader = new StringReader(pXml))
            {
                var settings = new XmlReaderSettings();
                settings.CheckCharacters = true;
                using (var xmlReader = XmlReader.Create(textReader, settings))
                {
                    while (xmlReader.Read())    //读取第一个元素
                    {
                        if (xmlReader.NodeType == XmlNodeType.Element && !string.IsNullOrEmpty(xmlReader.Name))
                        {
                            break;
                        }
                    }

                    var objType = pObject.GetType();
                    this.ReadElement(objType, pObject, objType.Name, xmlReader);
                }
            }
        }

        /// <summary>
        /// Assigns each attribute to the property of the same name, so output written in
        /// ToXmlAttribute mode can be read back.
        /// </summary>
        private void ReadAttributes(Type pType, object pObject, XmlReader pXmlReader)
        {
            if (pXmlReader.HasAttributes)
            {
                while (pXmlReader.MoveToNextAttribute())   //读取所有属性
                {
                    var attrName = pXmlReader.Name;
                    // Only an attribute named exactly xmlns (in any case) is skipped; prefixed
                    // namespace declarations go through the property lookup and are ignored if
                    // nothing matches.
                    if (string.Compare(attrName, "xmlns", StringComparison.CurrentCultureIgnoreCase) == 0)
                    {
                        continue;
                    }

                    var attrVale = pXmlReader.Value;
                    var property = ReflectUtils.GetProperty(pType, attrName, this.BindingFlags);
                    if (property != null)
                    {
                        var typeCode = Type.GetTypeCode(property.PropertyType);
                        // For a generic property type the first type argument decides the
                        // conversion: int? uses TypeCode Int32.
                        if (property.PropertyType.IsGenericType)
                        {
                            typeCode = Type.GetTypeCode(property.PropertyType.GetGenericArguments()[0]);
                        }
                        // Attributes without a matching property are ignored.
                        ReadSimpleValue(property, typeCode, pObject, attrVale, pXmlReader);
                    }
                }
                // Returns the reader from the last attribute to the element, so the IsEmptyElement
                // check and Read in ReadElement start from the element itself.
                pXmlReader.MoveToElement();
            }
        }

        /// <summary>
        /// Reads attributes, then child nodes until an end tag whose name matches xmlElementName,
        /// ignoring case. Each child element is dispatched by the kind of its matching property.
        /// </summary>
        private void ReadElement(Type pType, object pObject, string xmlElementName, XmlReader pXmlReader)
        {
            this.ReadAttributes(pType, pObject, pXmlReader);

            // A self-closing element has no end tag, so without this return the loop would go on
            // to consume the parent's later nodes.
            if (pXmlReader.IsEmptyElement)
            {
                return;
            }

            while (pXmlReader.Read())     //读取元素
            {
                var nodeType = pXmlReader.NodeType;
                switch (nodeType)
                {
                    case XmlNodeType.Element:
                        var propertyName = pXmlReader.Name;
                        var property = ReflectUtils.GetProperty(pType, propertyName, this.BindingFlags);
                        // An element without a matching property is skipped, but the loop keeps
                        // reading inside it, so its descendants are checked against this type's
                        // properties as well.
                        if (property != null)
                        {
                            var propertyType = property.PropertyType;
                            if (IsSimpleProperty(propertyType, out TypeCode typeCode, out bool isGenericType))
                            {
                                // ReadString reads the element's text content.
                                ReadSimpleValue(property, typeCode, pObject, pXmlReader);
                            }
                            else if (typeof(IList).IsAssignableFrom(propertyType))
                            {
                                ReadCollectionValue(property, pObject, pXmlReader);
                            }
                            else
                            {
                                ReadComplexValue(property, pObject, pXmlReader);
                            }
                        }
                        break;
                    case XmlNodeType.EndElement:
                        if (string.Compare(pXmlReader.Name, xmlElementName, StringComparison.CurrentCultureIgnoreCase) == 0)
                        {
                            return;
                        }

                        break;
                    // None is reported once the input is exhausted, which ends the loop even
                    // without a matching end tag.
                    case XmlNodeType.None:
                        return;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Finds a type named in the XML among all types in baseType's assembly by case-insensitive
        /// suffix of FullName. The first match in GetTypes order is returned, and any type whose
        /// full name ends with the given text counts, not only one with exactly that short name.
        /// Types in other assemblies are not found.
        /// </summary>
        private Type SearchChildType(Type baseType, string childTypeName)
        {
            var types = baseType.Assembly.GetTypes();
            foreach (var type in types)
            {
                if (type.FullName.EndsWith(childTypeName, StringComparison.CurrentCultureIgnoreCase))
                {
                    return type;
                }
            }
            return null;
        }

        private void ReadCollectionValue(PropertyInfo pProperty, object pObject, XmlReader pXmlReader)
        {
            // An existing list is appended to, not cleared.
            var collection = ReflectUtils.GetPropertyValue(pObject, pProperty) as IList;
            if (collection == null)
            {
                // An array has no parameterless constructor; it starts empty and grows by item.
                collection = pProperty.PropertyType.IsArray ? Array.CreateInstance(pProperty.PropertyType.GetElementType(), 0) : (IList)Activator.CreateInstance(pProperty.PropertyType);
                ReflectUtils.SetPropertyValue(pObject, pProperty, collection);
            }
            // The wrapper element's name, which is the property name, marks where the collection
            // ends.
            var listElementName = pXmlReader.Name;

            var listArgumentType = GetListArgumentType(pProperty.PropertyType);
            var itemElementName = listArgumentType.Name;
            Type itemType = listArgumentType;
            string templementName = itemElementName;

            // itemType and templementName carry over between items, so a run of same-named items
            // triggers only one type search.
            while (pXmlReader.Read())     //读取元素
            {
                var nodeType = pXmlReader.NodeType;
                switch (nodeType)
                {
                    case XmlNodeType.Element:

                        // A name different from the current item name means a derived type. For
                        // List<Shape> with <Circle/> then <Square/>, each name triggers a search.
                        // An unknown or unrelated type skips the element, but its descendants are
                        // still read by this loop.
                        if (string.Compare(pXmlReader.Name, templementName, StringComparison.CurrentCultureIgnoreCase) != 0)
                        {
                            itemType = SearchChildType(listArgumentType, pXmlReader.Name);
                            if (itemType == null || !listArgumentType.IsAssignableFrom(itemType))
                            {
                                break;
                            }

                            templementName = itemType.Name;
                        }
                        object item;
                        if (IsSimpleProperty(itemType, out _, out _))   //简单类型的项读取节点值
                        {
                            // Simple items are converted from their text through the untyped
                            // atomic XML schema type.
                            item = XmlSchemaType.GetBuiltInSimpleType(XmlTypeCode.UntypedAtomic).Datatype.ChangeType(pXmlReader.ReadString(), itemType);
                        }
                        else
                        {
                            // Each complex item needs a parameterless constructor; ReadElement
                            // consumes everything up to the item's end tag.
                            item = Activator.CreateInstance(itemType);
                            this.ReadElement(itemType, item, templementName, pXmlReader);
                        }
                        if (collection is Array array)
                        {
                            // Arrays cannot grow, so each item builds a new array one longer and
                            // assigns it to the property: three items produce arrays of length 1,
                            // 2 and 3, and the last one is kept.
                            Array grown = Array.CreateInstance(listArgumentType, array.Length + 1);
                            array.CopyTo(grown, 0);
                            grown.SetValue(item, array.Length);
                            ReflectUtils.SetPropertyValue(pObject, pProperty, collection = grown);
                        }
                        else
                        {
                            collection.Add(item);
                        }

                        break;
                    case XmlNodeType.EndElement:
                        // Only the wrapper's end tag ends the collection; item end tags have
                        // already been consumed by ReadElement or ReadString.
                        if (string.Compare(pXmlReader.Name, listElementName, StringComparison.CurrentCultureIgnoreCase) == 0)
                        {
                            return;
                        }

                        break;
                    case XmlNodeType.None:
                        return;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Fills a complex property in place, creating an instance only when the property is null
        /// and the element has content.
        /// </summary>
        private void ReadComplexValue(PropertyInfo pProperty, object pObject, XmlReader pXmlReader)
        {
            var pType = pProperty.PropertyType;
            var value = ReflectUtils.GetPropertyValue(pObject, pProperty);
            // An empty element leaves the property untouched, even if it is null.
            if (!pXmlReader.IsEmptyElement)
            {
                if (value == null)
                {
                    value = Activator.CreateInstance(pType);
                    ReflectUtils.SetPropertyValue(pObject, pProperty, value);
                }

                // Passes the property name as the end tag, matching how WriteElement names the
                // element.
                this.ReadElement(pType, value, pProperty.Name, pXmlReader);
            }
        }

        /// <summary>
        /// Converts XML text into the property's type and assigns it. typeCode comes from the
        /// caller and is the underlying type's code for nullable properties.
        /// </summary>
        private static void ReadSimpleValue(PropertyInfo pProperty, TypeCode typeCode, object pObject, string strValue, XmlReader pXmlReader)
        {
            if (pProperty.PropertyType.IsEnum)
            {
                // Parsed case-insensitively; enums are checked before the switch because their
                // TypeCode is that of their underlying integer type.
                var value = Enum.Parse(pProperty.PropertyType, strValue, true);
                ReflectUtils.SetPropertyValue(pObject, pProperty, value);
                return;
            }
            switch (typeCode)
            {
                case TypeCode.Boolean:
                    ReflectUtils.SetPropertyValue(pObject, pProperty, XmlConvert.ToBoolean(strValue));
                    return;
                case TypeCode.Char:
                    ReflectUtils.SetPropertyValue(pObject, pProperty, XmlConvert.ToChar(strValue));
                    return;
                case TypeCode.SByte:
                    ReflectUtils.SetPropertyValue(pObject, pProperty, XmlConvert.ToSByte(strValue));
                    return;
                case TypeCode.Byte:
                    ReflectUtils.SetPropertyValue(pObject, pProperty, XmlConvert.ToByte(strValue));
                    return;
                case TypeCode.Int16:
                    ReflectUtils.SetPropertyValue(pObject, pProperty, XmlConvert.ToInt16(strValue));
                    return;
                case TypeCode.UInt16:
                    ReflectUtils.SetPropertyValue(pObject, pProperty, XmlConvert.ToUInt16(strValue));
                    return;
                case TypeCode.Int32:
                    ReflectUtils.SetPropertyValue(pObject, pProperty, XmlConvert.ToInt32(strValue));
                    return;
                case TypeCode.UInt32:
                    ReflectUtils.SetPropertyValue(pObject, pProperty, XmlConvert.ToUInt32(strValue));
                    return;
                case TypeCode.Int64:
                    ReflectUtils.SetPropertyValue(pObject, pProperty, XmlConvert.ToInt64(strValue));
                    return;
                case TypeCode.UInt64:
                    ReflectUtils.SetPropertyValue(pObject, pProperty, XmlConvert.ToUInt64(strValue));
                    return;
                case TypeCode.Single:
                    ReflectUtils.SetPropertyValue(pObject, pProperty, XmlConvert.ToSingle(strValue));
                    return;
                case TypeCode.Double:
                    ReflectUtils.SetPropertyValue(pObject, pProperty, XmlConvert.ToDouble(strValue));
                    return;
                case TypeCode.Decimal:
                    ReflectUtils.SetPropertyValue(pObject, pProperty, XmlConvert.ToDecimal(strValue));
                    return;
                case TypeCode.DateTime:
                    ReflectUtils.SetPropertyValue(pObject, pProperty, XmlConvert.ToDateTime(strValue, XmlDateTimeSerializationMode.Utc));
                    return;
                case TypeCode.String:
                    ReflectUtils.SetPropertyValue(pObject, pProperty, strValue);
                    return;
                case TypeCode.Object:
                    // Guid? reaches this case because the caller passes the code of Guid, which is
                    // Object.
                    if (pProperty.PropertyType == typeof(Guid) || pProperty.PropertyType == typeof(Guid?))
                    {
                        ReflectUtils.SetPropertyValue(pObject, pProperty, XmlConvert.ToGuid(strValue));
                    }
                    else if (pProperty.PropertyType == typeof(byte[]))
                    {
                        ReflectUtils.SetPropertyValue(pObject, pProperty, Convert.FromBase64String(strValue));
                    }
                    else
                    {
                        // A property declared as object receives the raw string, not the original
                        // runtime type.
                        ReflectUtils.SetPropertyValue(pObject, pProperty, strValue);
                    }

                    break;
                // Remaining codes such as DBNull leave the property unchanged.
                default:
                    return;
            }
        }

        private static void ReadSimpleValue(PropertyInfo pProperty, TypeCode typeCode, object pObject, XmlReader pXmlReader)
        {
            // Reads the element's text content and hands it to the string overload.
            var strValue = pXmlReader.ReadString();
            ReadSimpleValue(pProperty, typeCode, pObject, strValue, pXmlReader);
        }

        /// <summary>
        /// Treats any type with a TypeCode other than Object as simple, including enums and string,
        /// plus Guid, byte[] and object. A generic value type counts as simple through its first
        /// type argument: for int? typeCode becomes Int32 and isGenericType becomes true.
        /// </summary>
        private static bool IsSimpleProperty(Type pType, out TypeCode typeCode, out bool isGenericType)
        {
            typeCode = Type.GetTypeCode(pType);
            isGenericType = false;

            if (typeCode != TypeCode.Object
                || pType == typeof(Guid)
                || pType == typeof(byte[])
                || pType == typeof(object))
            {
                return true;
            }

            if (pType.IsValueType
                && pType.IsGenericType)
            {
                pType = pType.GetGenericArguments()[0];
                typeCode = Type.GetTypeCode(pType);
                isGenericType = true;
                return true;
            }
            return false;
        }

        /// <summary>
        /// For arrays this returns the element type. Otherwise it walks up base types to the first
        /// generic one and takes its first argument: for class Shapes : List&lt;Shape&gt; the
        /// result is Shape.
        /// </summary>
        private static Type GetListArgumentType(Type pType)
        {
            if (pType.IsArray) return pType.GetElementType();
            while (pType != typeof(object) && !pType.IsGenericType)
            {
                pType = pType.BaseType;
            }
            return pType.GetGenericArguments()[0];
        }

        #endregion  //ISerializer Members
    }
}
