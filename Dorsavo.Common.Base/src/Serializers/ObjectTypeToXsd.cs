/*
 * Builds an XmlSchema from a CLR type by reflection, turning each class into a named complex type
 * whose properties become optional child elements, each enum into an NMTOKEN restriction, and each
 * list property into a sequence of its concrete item types. ToXsd first reorders the related-type
 * collection so types with the most subtypes come first, then sets the schema's target namespace
 * and defines each type, and adds the root element last. A BuildContext carries the schema, the
 * root type, the related types and the set of types already defined across the recursive Define*
 * calls. That defined set stops duplicate definitions and endless recursion on self-referencing
 * types. Description attributes, falling back to names, become xs:documentation annotations.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ComponentModel;
using System.Xml;
using System.Xml.Schema;
using Dorsavo.Utils;

namespace Dorsavo.Serializers
{
    /// <summary>
    /// 对象类型描述转Xml类型描述IObjectTypeToXsd。
    /// </summary>
    public sealed class ObjectTypeToXsd :  IObjectTypeToXsd
    {

        #region 私有常量字段定义

        /// <summary>
        /// Exact-type lookup from CLR types to XML Schema built-in type names, used only by
        /// DefineSimpleProperty; derived or nullable types do not match an entry.
        /// </summary>
        private static readonly Dictionary<Type, string> _typeToSchema;
        private const string OBJECT_TYPE_NAMESPACE = "http://www.schemas.example/configuration/";

        /// <summary>
        /// Backing field for IncludeNonPublic; the setter also updates BindingFlags, so it must be
        /// changed through the property.
        /// </summary>
        bool _includeNonPublic;
        
        #endregion

        #region 构造函数
        /// <summary>
        /// IObjectTypeToXsd实力默认构造函数。
        /// </summary>
        public ObjectTypeToXsd()
        {
            Namespace = OBJECT_TYPE_NAMESPACE;
            // Going through the property setter here is what gives BindingFlags its initial value;
            // without it GetProperties would receive default flags.
            IncludeNonPublic = true;
        }

        #endregion

        #region 构造
        static ObjectTypeToXsd()
        {
            _typeToSchema = new Dictionary<Type, string>();
            _typeToSchema.Add(typeof(bool), "boolean");
            _typeToSchema.Add(typeof(char), "unsignedByte");
            _typeToSchema.Add(typeof(sbyte), "byte");
            _typeToSchema.Add(typeof(byte), "unsignedByte");
            _typeToSchema.Add(typeof(short), "short");
            _typeToSchema.Add(typeof(ushort), "unsignedShort");
            _typeToSchema.Add(typeof(int), "int");
            _typeToSchema.Add(typeof(uint), "unsignedInt");
            _typeToSchema.Add(typeof(long), "long");
            _typeToSchema.Add(typeof(ulong), "unsignedLong");
            _typeToSchema.Add(typeof(float), "float");
            _typeToSchema.Add(typeof(double), "double");
            _typeToSchema.Add(typeof(decimal), "decimal");
            _typeToSchema.Add(typeof(DateTime), "dateTime");
            _typeToSchema.Add(typeof(string), "string");
            _typeToSchema.Add(typeof(Guid), "token");
            _typeToSchema.Add(typeof(byte[]), "base64Binary");
            _typeToSchema.Add(typeof(object), "string");
        }
        #endregion

        #region 属性定义

        /// <summary>
        /// 获取或设置IObjectTypeToXsd实例的命名空间。
        /// </summary>
        public string Namespace
        {
            get;
            set;
        }

        /// <summary>
        /// 获取或设置IObjectTypeToXsd是否支持非公开访问。
        /// </summary>
        public bool IncludeNonPublic
        {
            get
            {
                return _includeNonPublic;
            }
            set
            {
                // Selects which reflection flag set DefineObjectType passes to GetProperties: the
                // ReflectUtils "all" set when true, the "public" set when false.
                if (value)
                    BindingFlags = ReflectUtils.InstanceAllBindingFlag;
                else
                    BindingFlags = ReflectUtils.InstancePublicBindingFlag;

                _includeNonPublic = value;
            }
        }

        /// <summary>
        /// 获取或设置IObjectTypeToXsd是否支持对象列表子类型的自动查找。
        /// </summary>
        public bool AutoSearchListChildType
        {
            // When true, DefineCollectionProperty also scans the item type's assembly for
            // assignable types, not just the related-type collection.
            get;
            set;
        }

        private BindingFlags BindingFlags
        {
            get;
            set;
        }

        #endregion

        #region 方法定义

        /// <summary>
        /// 将一个类型转换成XmlSchema。
        /// </summary>
        /// <param name="pType">要转换的类型。</param>
        /// <returns>转换后的XmlSchema。</returns>
        public XmlSchema ToXsd(Type pType)
        {
            // Single-type convenience: the root becomes the only related type, so only it, its
            // property types and its list item types get defined.
            TypeCollection types = new TypeCollection();
            types.Add(pType);
            return ToXsd(pType, types);
        }

        /// <summary>
        /// 将一个类型转换成XmlSchema。
        /// </summary>
        /// <param name="pType">要转换的类型。</param>
        /// <param name="pTypes">与要转化类型相关联的类型集合。</param>
        /// <returns>转换后的XmlSchema。</returns>
        public XmlSchema ToXsd(Type pType, TypeCollection pTypes)
        {
            if (pType == null)
                throw new ArgumentNullException("pType");
            if (pTypes == null)
                throw new ArgumentNullException("pTypes");

            XmlSchema schema = new XmlSchema();
            BuildContext context = new BuildContext(schema, pType, pTypes);

            //排序，将底层类型向前移动。
            #region 按子类数量从高大低排序。

            Dictionary<Type, int> counts = new Dictionary<Type, int>();
            // Counts each type plus the other types in the collection that it is assignable from;
            // FindSubTypes always yields the type itself, so every count is at least 1.
            foreach (Type type in pTypes)
            {
                int cnt = 0;
                foreach (Type subtype in FindSubTypes(type, pTypes))
                {
                    cnt++;
                }
                counts.Add(type, cnt);
            }
            // With Shape, Circle and Square where both derive from Shape, the counts are 3, 1 and
            // 1, so Shape moves first; OrderByDescending is stable, so ties keep their earlier
            // order.
            IEnumerable<Type> orderedTypes = counts.OrderByDescending(e => e.Value).Select(e=>e.Key);
            // The caller's collection is reordered in place; orderedTypes reads from counts, so
            // clearing pTypes before enumerating it is harmless.
            pTypes.Clear();
            foreach (Type type in orderedTypes)
            {
                pTypes.Add(type);
            }
            
            #endregion

            // The target namespace must be set before any type is defined, since every reference
            // built later uses the same namespace from GetNamespace.
            DefineGlobal(context);
            foreach (Type type in pTypes)
            {
                // Types already defined as a property or list item of an earlier type are skipped
                // here.
                if (!context.Contains(type))
                {
                    schema.Items.Add(DefineObjectType(context, type));
                }
            }
            // Through the two-argument overload the root may be absent from pTypes, so it is
            // defined here if still missing.
            if (!context.Contains(pType))
            {
                schema.Items.Add(DefineObjectType(context, pType));
            }
            // The global root element is added after all type definitions, so it is the last
            // schema item.
            schema.Items.Add(DefineObjectElement(context, pType));

            return schema;
        }

        public static void SaveToFile(XmlSchema schema, string filePath)
        {
            // Removes any existing file, then writes the schema into a newly created one.
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }
            using (FileStream fs = File.Open(filePath, FileMode.Create))
            {
                schema.Write(fs);
                fs.Close();
            }
        }

        private void DefineGlobal(BuildContext context)
        {
            XmlSchema schema = context.Schema;
            schema.ElementFormDefault = XmlSchemaForm.Qualified;
            schema.TargetNamespace = GetNamespace(context);
        }

        private XmlSchemaType DefineObjectType(
            BuildContext context,
            Type pType)
        {
            if (pType == null)
                throw new ArgumentNullException("pType");

            // Marked as defined before its properties are walked, so a property whose type is this
            // same type, directly or through others, stops at the Contains check instead of
            // recursing forever.
            context.AddDefinedType(pType);

            XmlSchemaComplexType type = new XmlSchemaComplexType();
            type.Name = GetElementName(pType);

            XmlSchemaAll all = new XmlSchemaAll();
            PropertyInfo[] propertys = pType.GetProperties(BindingFlags);
            foreach (PropertyInfo property in propertys)
            {
                // Skips properties named Item, which is the name indexers get.
                if (property.Name == "Item")
                    continue;
                Type propType = property.PropertyType;
                TypeCode propTypeCode = Type.GetTypeCode(propType);
                // Simple branch: any non-Object TypeCode, which covers primitives, string,
                // DateTime, decimal and enums, plus the three mapped Object-coded types.
                if (propTypeCode != TypeCode.Object ||
                    propType == typeof(Guid) ||
                    propType == typeof(byte[]) ||
                    propType == typeof(object))
                {
                    // Read-only simple properties are left out, but collection and complex
                    // properties below are emitted regardless of CanWrite.
                    if (property.CanWrite)
                    {
                        if (property.PropertyType.IsEnum)
                        {
                            if (!context.Contains(property.PropertyType))
                            {
                                // The enum's simple type is added to the schema items as soon as
                                // it is first met, ahead of the complex type that uses it.
                                context.Schema.Items.Add(DefineEnumType(context,property.PropertyType));
                            }
                        }
                        all.Items.Add(DefineSimpleProperty(context, property));
                    }
                }
                else if (typeof(IList).IsAssignableFrom(property.PropertyType))
                {
                    all.Items.Add(DefineCollectionProperty(context, property));
                }
                else
                {
                    if (!context.Contains(property.PropertyType))
                    {
                        // Nested types are added to schema.Items before the enclosing type, which
                        // the caller adds after this method returns.
                        context.Schema.Items.Add(DefineObjectType(context,
                            property.PropertyType));
                    }

                    all.Items.Add(DefineComplexProperty(context, property));
                }
            }
            // xs:all lets the property elements appear in any order, each at most once.
            type.Particle = all;

            AddAnnotation(pType, ref type);

            return type;
        }

        private static XmlSchemaSimpleType DefineEnumType(
            BuildContext context,
            Type pType)
        {
            // Registered so later enum properties of the same type reuse this definition.
            context.AddDefinedType(pType);

            XmlSchemaSimpleType type = new XmlSchemaSimpleType();
            type.Name = GetEnumName(pType);
            XmlSchemaSimpleTypeRestriction restriction = new XmlSchemaSimpleTypeRestriction();
            restriction.BaseTypeName = new XmlQualifiedName(
                "NMTOKEN",
                "http://www.w3.org/2001/XMLSchema");

            Array values = Enum.GetValues(pType);
            // Each enum member becomes one facet whose value is its name, so XML instances hold
            // names rather than numbers.
            foreach (Enum value in values)
            {
                XmlSchemaEnumerationFacet facet = new XmlSchemaEnumerationFacet();
                facet.Value = value.ToString();

                AddAnnotation(pType, value, ref facet);
                restriction.Facets.Add(facet);
            }
            type.Content = restriction;

            AddAnnotation(pType, ref type);

            return type;
        }

        private XmlSchemaObject DefineSimpleProperty(
            BuildContext context,
            PropertyInfo pProperty)
        {
            XmlSchemaElement property = new XmlSchemaElement();
            property.Name = pProperty.Name;
            property.MinOccurs = 0;
            property.MaxOccurs = 1;

            AddAnnotation(pProperty, ref property);

            // Non-enum types are looked up in _typeToSchema; a non-Object TypeCode missing from
            // the map, such as DBNull, throws NotSupportedException.
            if (!pProperty.PropertyType.IsEnum)
            {
                string schType;
                if (_typeToSchema.TryGetValue(pProperty.PropertyType, out schType))
                {
                    property.SchemaTypeName = new XmlQualifiedName(
                        schType,
                        "http://www.w3.org/2001/XMLSchema");
                }
                else
                {
                    throw new NotSupportedException(
                        string.Format(
                        "不支持{0}的XmlSchema自动识别。",
                        pProperty.PropertyType));
                }
            }
            else
            {
                // Enums refer to the type named by GetEnumName in the target namespace, which
                // DefineObjectType has already defined.
                property.SchemaTypeName = new XmlQualifiedName(
                        GetEnumName(pProperty.PropertyType),
                        GetNamespace(context));
            }

            return property;
        }

        private IEnumerable<Type> SearchListChildType(Type pType,Assembly assembly)
        {
            // Loads every type in the assembly and yields those assignable to the item type,
            // including the item type itself and abstract types.
            Type[] types = assembly.GetTypes();
            foreach (Type type in types)
            {
                if (pType.IsAssignableFrom(type))
                {
                    yield return type;
                }
            }
        }

        private XmlSchemaObject DefineCollectionProperty(
            BuildContext context,
            PropertyInfo pProperty)
        {
            XmlSchemaElement property = new XmlSchemaElement();
            property.Name = pProperty.Name;
            property.MinOccurs = 0;
            property.MaxOccurs = 1;

            XmlSchemaComplexType type = new XmlSchemaComplexType();
            XmlSchemaSequence sequence = new XmlSchemaSequence();
            sequence.MinOccurs = 0;
            sequence.MaxOccursString = "unbounded";

            // The item type is the array element type or the first generic argument of the nearest
            // generic type in the base chain.
            Type list = GetListArgumentType(pProperty.PropertyType);
            IEnumerable<Type> subtypes = FindSubTypes(list, context.Types);
            if (AutoSearchListChildType)
            {
                IEnumerable<Type> types = SearchListChildType(list, list.Assembly);
                if (types != null && types.Count() > 0)
                {
                    // Union already drops duplicates, so the collection's subtypes come first,
                    // followed by any new types from the assembly.
                    subtypes = subtypes.Union(types).Distinct();
                }
            }
            foreach (Type subtype in subtypes)
            {
                // Abstract types, and interfaces, which reflection also reports as abstract, get
                // no item element because they cannot be instantiated.
                if (subtype.IsAbstract)
                {
                    continue;
                }
                if (!context.Contains(subtype))
                {
                    context.Schema.Items.Add(DefineObjectType(context, subtype));
                }
                XmlSchemaElement item = new XmlSchemaElement();
                // Each concrete item type gets its own child element named after the type, so a
                // list of Shape might allow Circle and Square elements in a sequence of
                // 0..unbounded entries.
                item.Name = GetName(subtype);
                item.SchemaTypeName = new XmlQualifiedName(
                    GetElementName(subtype),
                    GetNamespace(context));
                item.MinOccurs = 0;
                item.MaxOccursString = "unbounded";

                AddAnnotation(subtype, ref item);
                sequence.Items.Add(item);
            }
            type.Particle = sequence;
            property.SchemaType = type;

            AddAnnotation(pProperty, ref property);

            return property;
        }

        private XmlSchemaObject DefineComplexProperty(
            BuildContext context,
            PropertyInfo pProperty)
        {
            XmlSchemaElement property = new XmlSchemaElement();
            property.Name = pProperty.Name;
            property.MinOccurs = 0;
            property.MaxOccurs = 1;
            // The named type is defined by DefineObjectType, so this element always refers to a
            // type that exists in the same schema.
            property.SchemaTypeName = new XmlQualifiedName(
                GetElementName(pProperty.PropertyType),
                GetNamespace(context));

            AddAnnotation(pProperty, ref property);

            return property;
        }

        private XmlSchemaObject DefineObjectElement(
            BuildContext context,
            Type pType)
        {
            XmlSchemaElement element = new XmlSchemaElement();
            // The root element uses the plain type name, while its type uses the Element-suffixed
            // name, so the element and type names differ.
            element.Name = GetName(pType);
            element.SchemaTypeName = new XmlQualifiedName(
                GetElementName(pType),
                GetNamespace(context));

            AddAnnotation(pType, ref element);

            return element;
        }
        #region 增加文档说明
        private static void AddAnnotation<T>(Type pType,ref T schema)
            where T:XmlSchemaAnnotated
        {
            // The first DescriptionAttribute found, searching inherited attributes too, supplies
            // the text; an empty or absent description falls back to the type name from GetName.
            string description = string.Empty;
            if (pType.IsDefined(typeof(DescriptionAttribute), true))
            {
                object[] attributes =
                    pType.GetCustomAttributes(
                    typeof(DescriptionAttribute),
                    true);
                if (attributes.Length > 0)
                {
                    description = (attributes[0] as DescriptionAttribute).Description;
                }
            }
            if (string.IsNullOrEmpty(description))
            {
                description = GetName(pType);
            }

            TextToAnnotation(description, ref schema);
        }

        private static void AddAnnotation<T>(PropertyInfo pProperty, ref T schema)
            where T : XmlSchemaAnnotated
        {
            string description = string.Empty;
            if (pProperty.IsDefined(typeof(DescriptionAttribute), true))
            {
                object[] attributes =
                    pProperty.GetCustomAttributes(
                    typeof(DescriptionAttribute),
                    true);
                if (attributes.Length > 0)
                {
                    description = (attributes[0] as DescriptionAttribute).Description;
                }
            }
            if (string.IsNullOrEmpty(description))
            {
                description = pProperty.Name;
            }

            TextToAnnotation(description, ref schema);
        }

        private static void AddAnnotation<T>(Type enumType, Enum enumValue, ref T schema)
            where T : XmlSchemaAnnotated
        {
            string description = string.Empty;
            // Looks up the enum member's field by its name, so a value with no defined name
            // returns no field.
            FieldInfo field = enumType.GetField(enumValue.ToString());
            if (field.IsDefined(typeof(DescriptionAttribute), true))
            {
                object[] attributes =
                    field.GetCustomAttributes(
                    typeof(DescriptionAttribute),
                    true);
                if (attributes.Length > 0)
                {
                    description = (attributes[0] as DescriptionAttribute).Description;
                }
            }
            if (string.IsNullOrEmpty(description))
            {
                description = field.Name;
            }

            TextToAnnotation(description, ref schema);
        }

        /// <summary>
        /// Wraps the text in one xs:documentation node and replaces any annotation already on the
        /// schema object.
        /// </summary>
        private static void TextToAnnotation<T>(string text, ref T schema)
            where T : XmlSchemaAnnotated
        {
            XmlSchemaAnnotation annotation = new XmlSchemaAnnotation();
            XmlSchemaDocumentation document = new XmlSchemaDocumentation();
            XmlDocument xd = new XmlDocument();
            // No resolver is needed because the document only creates a text node.
            xd.XmlResolver = null;
            document.Markup = new XmlNode[] { xd.CreateTextNode(text) };
            annotation.Items.Add(document);
            schema.Annotation = annotation;
        }
        #endregion
        #region 辅助方法

        private static Type GetListArgumentType(Type pType)
        {
            if (pType.IsArray)
                return pType.GetElementType();
            // Walks up the base chain until a generic type is found; a type that reaches object
            // finds no generic arguments, and indexing the empty array throws.
            while (pType != typeof(object) && !pType.IsGenericType)
            {
                pType = pType.BaseType;
            }
            return pType.GetGenericArguments()[0];
        }

        private string GetNamespace(BuildContext context)
        {
            // Built from the root type, not the type being defined, so every definition shares one
            // namespace: with root type Config it is the Namespace prefix followed by
            // ConfigElement.
            return Namespace + GetName(context.Type) + "Element";
        }

        private static IEnumerable<Type> FindSubTypes(Type pType, TypeCollection pTypes)
        {
            // Yields the type itself first, then every other type in the collection it is
            // assignable from, which ToXsd counts and DefineCollectionProperty uses as item types.
            yield return pType;
            foreach (Type type in pTypes)
            {
                if (type != pType &&
                    pType.IsAssignableFrom(type))
                {
                    yield return type;
                }
            }
        }

        private static string GetName(Type pType)
        {
            string name = pType.Name;
            if (pType.IsGenericType)
            {
                // Drops the last two characters of the reflected name, so List`1 becomes List,
                // then appends each argument recursively: List<int> gives List_Int32.
                name = name.Substring(0, name.Length - 2);
                Type[] types = pType.GetGenericArguments();
                foreach (Type type in types)
                {
                    name = name + "_" + GetName(type);
                }
            }
            return name;

        }

        private static string GetEnumName(Type pType)
        {
            // Suffix keeps enum simple type names apart from complex type names made by
            // GetElementName.
            return GetName(pType) + "Enum";
        }

        private static string GetElementName(Type pType)
        {
            return GetName(pType) + "Element";
        }
        #endregion

        #endregion

        #region Helper Class
        /// <summary>
        /// Per-call state for one ToXsd run: the schema being filled, the root type used for the
        /// namespace, the related types used to find subtypes, and the types already defined.
        /// </summary>
        private sealed class BuildContext
        {
            #region 私有字段定义
            private XmlSchema _schema;
            private TypeCollection _types;
            /// <summary>
            /// Holds every complex and enum type already given a definition; Contains reads only
            /// this set, not the related types.
            /// </summary>
            private TypeCollection _definedTypes;
            private Type _type;
            #endregion

            #region 构造函数
            public BuildContext(XmlSchema schema, Type pType, TypeCollection pTypes)
            {
                _schema = schema;
                _type = pType;
                _types = pTypes;
                // Starts empty for each build, so separate ToXsd calls never share defined types.
                _definedTypes = new TypeCollection();
            }
            #endregion

            #region 属性定义

            public XmlSchema Schema
            {
                get
                {
                    return _schema;
                }
            }

            public Type Type
            {
                get
                {
                    return _type;
                }
            }

            public TypeCollection Types
            {
                get
                {
                    return _types;
                }
            }

            #endregion

            #region 方法定义
            public void AddDefinedType(Type pType)
            {
                _definedTypes.Add(pType);
            }

            public bool Contains(Type pType)
            {
                return _definedTypes.Contains(pType);
            }
            #endregion
        }
        #endregion
    }
}
