/*
 * Factory for OQL query trees: SELECT, INSERT, UPDATE, DELETE and paging statement heads, plus the
 * property, constant, parameter, set-item, version and ordering nodes used inside them. Each
 * method only validates its arguments and constructs a new node, holding no state between calls.
 * String names are turned into SimpleQueryProperty nodes here, and Formulas relies on Property for
 * the same purpose. Statement heads such as SelectNode are then chained by the caller, as
 * SelectFrom does with From. Because raw strings are read as property names and raw objects as
 * constants, callers choose the meaning of an argument through the overload they hit.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dorsavo.Query
{
    /// <summary>
    /// 用于构造 OQL 类型树的 OQL 工厂。
    /// 注：可以使用“using static”语句引入此类的静态成员，近而简化代码。
    /// </summary>
    public static class OQL
    {
        /// <summary>
        /// 表示查询结果列名别名的分隔符。
        /// </summary>
        private const char ALIAS_SEPAREATOR = '|';

        #region SELECT 工厂方法
        /// <summary>
        /// SELECT 节点构造方法。
        /// </summary>
        /// <param name="properties">查询的实体属性集合。</param>
        /// <returns>构造的 SelectNode 类型对象。</returns>
        public static SelectNode Select(params QueryProperty[] properties)
        {
            // A null array and an empty array are both reported as ArgumentNullException, so a
            // SELECT always starts with at least one column.
            if (properties == null || properties.Length == 0)
            {
                throw new ArgumentNullException("properties");
            }
            SelectNode node = new SelectNode();
            // The caller's properties are added in their given order, which becomes the column
            // order of the node.
            node.Properties.AddRange(properties);

            return node;
        }
        /// <summary>
        /// SELECT 节点构造方法。
        /// </summary>
        /// <param name="distinct">指定是否对结果进行重复消除。</param>
        /// <param name="properties">查询的实体属性集合。</param>
        /// <returns>构造的 SelectNode 类型对象。</returns>
        public static SelectNode Select(bool distinct, params QueryProperty[] properties)
        {
            // Same check as the plain form; the distinct flag only changes which SelectNode
            // constructor is used.
            if (properties == null || properties.Length == 0)
            {
                throw new ArgumentNullException("properties");
            }
            SelectNode node = new SelectNode(distinct);
            node.Properties.AddRange(properties);

            return node;
        }
        /// <summary>
        /// SELECT 节点构造方法。
        /// </summary>
        /// <param name="top">返回记录数 - 0 表示返回所有记录。</param>
        /// <param name="properties">查询的实体属性集合。</param>
        /// <returns>构造的 SelectNode 类型对象。</returns>
        public static SelectNode Select(int top, params QueryProperty[] properties)
        {
            // Same check; top goes to the SelectNode constructor without validation here.
            if (properties == null || properties.Length == 0)
            {
                throw new ArgumentNullException("properties");
            }
            SelectNode node = new SelectNode(top);
            node.Properties.AddRange(properties);

            return node;
        }
        /// <summary>
        /// SELECT 节点构造方法。
        /// </summary>
        /// <param name="distinct">指定是否对结果进行重复消除。</param>
        /// <param name="top">返回记录数 - 0 表示返回所有记录。</param>
        /// <param name="properties">查询的实体属性集合。</param>
        /// <returns>构造的 SelectNode 类型对象。</returns>
        public static SelectNode Select(bool distinct, int top, params QueryProperty[] properties)
        {
            // Same check; both distinct and top are handed to SelectNode together.
            if (properties == null || properties.Length == 0)
            {
                throw new ArgumentNullException("properties");
            }
            SelectNode node = new SelectNode(distinct, top);
            node.Properties.AddRange(properties);

            return node;
        }

        /// <summary>
        /// SELECT 节点构造方法。
        /// </summary>
        /// <param name="properties">查询的实体属性名称集合。</param>
        /// <returns>构造的 SelectNode 类型对象。</returns>
        public static SelectNode Select(params string[] properties)
        {
            // String form of Select: the same empty check runs before any name is converted.
            if (properties == null || properties.Length == 0)
            {
                throw new ArgumentNullException("properties");
            }

            SelectNode node = new SelectNode();
            // Each name becomes a new SimpleQueryProperty with no alias; names are not split on
            // the alias separator here, unlike Properties.
            foreach (string property in properties)
            {
                SimpleQueryProperty queryProperty = new SimpleQueryProperty(property);
                node.Properties.Add(queryProperty);
            }

            return node;
        }
        /// <summary>
        /// SELECT 节点构造方法。
        /// </summary>
        /// <param name="distinct">指定是否对结果进行重复消除。</param>
        /// <param name="properties">查询的实体属性名称集合。</param>
        /// <returns>构造的 SelectNode 类型对象。</returns>
        public static SelectNode Select(bool distinct, params string[] properties)
        {
            // Same as the plain string form, with the distinct flag passed to SelectNode.
            if (properties == null || properties.Length == 0)
            {
                throw new ArgumentNullException("properties");
            }

            SelectNode node = new SelectNode(distinct);
            foreach (string property in properties)
            {
                SimpleQueryProperty queryProperty = new SimpleQueryProperty(property);
                node.Properties.Add(queryProperty);
            }

            return node;
        }
        /// <summary>
        /// SELECT 节点构造方法。
        /// </summary>
        /// <param name="top">返回记录数 - 0 表示返回所有记录。</param>
        /// <param name="properties">查询的实体属性名称集合。</param>
        /// <returns>构造的 SelectNode 类型对象。</returns>
        public static SelectNode Select(int top, params string[] properties)
        {
            // Same as the plain string form, with top passed to SelectNode.
            if (properties == null || properties.Length == 0)
            {
                throw new ArgumentNullException("properties");
            }
            SelectNode node = new SelectNode(top);
            foreach (string property in properties)
            {
                SimpleQueryProperty queryProperty = new SimpleQueryProperty(property);
                node.Properties.Add(queryProperty);
            }

            return node;
        }

        /// <summary>
        /// SELECT 节点构造方法。
        /// </summary>
        /// <param name="distinct">指定是否对结果进行重复消除。</param>
        /// <param name="top">返回记录数 - 0 表示返回所有记录。</param>
        /// <param name="properties">查询的实体属性名称集合。</param>
        /// <returns>构造的 SelectNode 类型对象。</returns>
        public static SelectNode Select(bool distinct, int top, params string[] properties)
        {
            // Same as the plain string form, with both distinct and top passed to SelectNode.
            if (properties == null || properties.Length == 0)
            {
                throw new ArgumentNullException("properties");
            }
            SelectNode node = new SelectNode(distinct, top);
            foreach (string property in properties)
            {
                SimpleQueryProperty queryProperty = new SimpleQueryProperty(property);
                node.Properties.Add(queryProperty);
            }

            return node;
        }

        /// <summary>
        /// SELECT 节点构造静态扩展方法。
        /// </summary>
        /// <param name="entityName">实体名称。</param>
        /// <returns>构造的 FromNode 类型对象。</returns>
        public static FromNode SelectFrom(string entityName)
        {
            // Selects all properties of the entity and chains From, so the result is the FROM node
            // rather than the SELECT node.
            return Select(AllProperty(entityName)).From(entityName);
        }

        /// <summary>
        /// SELECT 节点构造静态扩展方法。
        /// </summary>
        /// <param name="entityName">实体名称。</param>
        /// <param name="alias">实体名称的别名。</param>
        /// <returns>构造的 FromNode 类型对象。</returns>
        public static FromNode SelectFrom(string entityName, string alias)
        {
            // The all-properties element is built from the alias, not the entity name, so
            // SelectFrom("Order", "o") selects all of o from Order aliased o.
            return Select(AllProperty(alias)).From(entityName, alias);
        }
        #endregion

        #region INSERT 工厂方法
        /// <summary>
        /// INSERT 节点构造方法 - 基于子查询返回 INSERT 所有字段的值。
        /// </summary>
        /// <param name="entityName">目标实体名称。</param>
        /// <param name="query">提供 INSERT 所有字段的值来源。</param>
        /// <returns>构造的 InsertNode 类型对象。</returns>
        public static InsertNode Insert(string entityName, QueryNode query)
        {
            // Both empty and null entity names raise ArgumentNullException.
            if (string.IsNullOrEmpty(entityName))
            {
                throw new ArgumentNullException("entityName");
            }
            if (query == null)
            {
                throw new ArgumentNullException("query");
            }

            // This form lists no target columns, so the query must supply values for every field,
            // as the summary states.
            return new InsertNode(new QueryEntity(entityName), query);
        }

        /// <summary>
        /// INSERT 节点构造方法 - 显式指定所有字段及其对应的值。
        /// </summary>
        /// <param name="entityName">目标实体名称。</param>
        /// <param name="properties">INSERT 实体属性。</param>
        /// <returns>构造的 InsertNode 类型对象。</returns>
        public static InsertNode Insert(string entityName, params string[] properties)
        {
            // Values are not given here; only the target columns are named.
            if (string.IsNullOrEmpty(entityName))
            {
                throw new ArgumentNullException("entityName");
            }
            if (properties == null || properties.Length == 0)
            {
                throw new ArgumentNullException("properties");
            }

            QueryEntity enity = new QueryEntity(entityName);
            // The list is presized to the number of names and then turned into the array
            // InsertNode receives.
            List<QueryProperty> queryProperties = new List<QueryProperty>(properties.Length);
            foreach (string property in properties)
            {
                queryProperties.Add(new SimpleQueryProperty(property));
            }

            return new InsertNode(enity, queryProperties.ToArray());
        }

        /// <summary>
        /// INSERT 节点构造方法 - 在显式指定所有字段及来源子查询的情况下插入数据。
        /// </summary>
        /// <param name="entityName">目标实体名称。</param>
        /// <param name="query">提供 INSERT 所有字段的值来源。</param>
        /// <param name="properties">INSERT 实体属性。</param>
        public static InsertNode Insert(string entityName, QueryNode query, params string[] properties)
        {
            // Checks run in order: entity name, query, then properties, so the first missing
            // argument decides which exception is reported.
            if (string.IsNullOrEmpty(entityName))
            {
                throw new ArgumentNullException("entityName");
            }
            if (query == null)
            {
                throw new ArgumentNullException("query");
            }
            if (properties == null || properties.Length == 0)
            {
                throw new ArgumentNullException("properties");
            }

            QueryEntity enity = new QueryEntity(entityName);
            List<QueryProperty> queryProperties = new List<QueryProperty>(properties.Length);
            foreach (string property in properties)
            {
                queryProperties.Add(new SimpleQueryProperty(property));
            }

            // Target columns and the source query go to InsertNode together, with columns matched
            // to the query's output by position.
            return new InsertNode(enity, query, queryProperties.ToArray());
        }

        #endregion

        #region UPDATE 和 DELETE 语句
        /// <summary>
        /// UPDATE 语句开始节点工厂。
        /// </summary>
        /// <param name="entityName">实体表名称。</param>
        /// <param name="items">设置属性值对集合。</param>
        /// <returns>当前节点。</returns>
        public static UpdateNode Update(string entityName, params SetItem[] items)
        {
            // Only the entity name is checked; the set items go to UpdateNode as given, even when
            // empty.
            if (string.IsNullOrEmpty(entityName))
            {
                throw new ArgumentNullException("entityName");
            }

            return new UpdateNode(entityName, items);
        }
        /// <summary>
        /// UPDATE 语句开始节点工厂。
        /// </summary>
        /// <param name="source">实体名称表示。</param>
        /// <param name="items">设置属性值对集合。</param>
        /// <returns>当前节点。</returns>
        public static UpdateNode Update(QueryEntity source, params SetItem[] items)
        {
            // Entity-node form of Update for callers that already hold a QueryEntity, for example
            // one with an alias.
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            return new UpdateNode(source, items);
        }
        /// <summary>
        /// DELETE 语句开始节点工厂。
        /// </summary>
        /// <param name="entityName">实体表名称。</param>
        /// <returns>当前节点。</returns>
        public static DeleteNode Delete(string entityName)
        {
            // The name is wrapped in a new QueryEntity before building the DELETE head.
            if (string.IsNullOrEmpty(entityName))
            {
                throw new ArgumentNullException("entityName");
            }

            return new DeleteNode(new QueryEntity(entityName));
        }

        #endregion

        #region 分页语句开始节点构造方法
        /// <summary>
        /// 分页语句开始节点工厂方法。
        /// </summary>
        /// <param name="select">SELECT 语句节点。</param>
        /// <param name="startIndex">分页起始记录序号。</param>
        /// <param name="endIndex">分页结束记录序号。</param>
        /// <returns>用于分页语句的语句头节点。</returns>
        public static PagingNode Paging(QueryNode select, int startIndex, int endIndex)
        {
            // The select node and both indexes are passed through with no checks.
            return new PagingNode(select, startIndex, endIndex);
        }
        #endregion

        #region 属性相关工厂

        /// <summary>
        /// 构造一个实体属性节点。
        /// </summary>
        /// <param name="name">属性名称。</param>
        /// <returns>构造的实体属性节点。</returns>
        public static SimpleQueryProperty Property(string name)
        {
            // No alias; the name is used as given without splitting on the separator.
            return new SimpleQueryProperty(name);
        }

        /// <summary>
        /// 构造一个带别名的实体属性节点。
        /// </summary>
        /// <param name="name">属性名称。</param>
        /// <param name="alias">属性别名。</param>
        /// <returns>构造的实体属性节点。</returns>
        public static SimpleQueryProperty Property(string name, string alias)
        {
            // Explicit alias form, used by Properties when a mixed string has two parts.
            return new SimpleQueryProperty(name, alias);
        }

        /// <summary>
        /// 构造一个表示 SELECT 来源表的所有属性的元素。
        /// </summary>
        /// <param name="entityName">实体名称。</param>
        /// <returns>构造的实体属性节点。</returns>
        public static AllQueryProperty AllProperty(string entityName)
        {
            // Accepts an entity name or an alias, as SelectFrom shows.
            return new AllQueryProperty(entityName);
        }

        /// <summary>
        /// 构造任意多个属性，支持的形式包括：Name1|alised1、Name2|alised2、Name3等。
        /// </summary>
        /// <param name="mixNames">属性名称集合，支持有别名的形式。</param>
        /// <returns>构造的实体属性节点。</returns>
        public static SimpleQueryProperty[] Properties(params string[] mixNames)
        {
            // Returns one node per input string, in input order.
            List<SimpleQueryProperty> queryProperties = new List<SimpleQueryProperty>();
            foreach (string mixString in mixNames)
            {
                // Empty pieces are dropped, so "|x" splits to just "x" and becomes a property
                // named x with no alias.
                string[] s = mixString.Split(new char[] { ALIAS_SEPAREATOR }, StringSplitOptions.RemoveEmptyEntries);
                SimpleQueryProperty queryProperty = null;
                // A single piece means no alias, so "Code" becomes Property("Code").
                if (s.Length == 1)
                {
                    queryProperty = new SimpleQueryProperty(s[0]);
                }
                else if (s.Length > 1)
                {
                    // Only the first two pieces are used, so "a|b|c" becomes name a with alias b
                    // and c is ignored.
                    queryProperty = new SimpleQueryProperty(s[0], s[1]);
                }

                queryProperties.Add(queryProperty);
            }

            return queryProperties.ToArray();
        }
        #endregion

        #region 表达式相关工厂
        /// <summary>
        /// Both strings are property names; a string constant needs the ConstantQueryProperty
        /// overloads, because a plain string always binds to a string parameter here.
        /// </summary>
        public static ArithmeticQueryProperty Arithmetic(string left, string right, ArithmeticOperators arithOperator, string alise)
        {
            return new ArithmeticQueryProperty(Property(left), Property(right), arithOperator, alise);
        }
        /// <summary>
        /// The object side becomes a constant through Constant; a string on that side still selects
        /// the string overload instead.
        /// </summary>
        public static ArithmeticQueryProperty Arithmetic(string left, object right, ArithmeticOperators arithOperator, string alise)
        {
            return new ArithmeticQueryProperty(Property(left), Constant(right), arithOperator, alise);
        }
        public static ArithmeticQueryProperty Arithmetic(object left, string right, ArithmeticOperators arithOperator, string alise)
        {
            return new ArithmeticQueryProperty(Constant(left), Property(right), arithOperator, alise);
        }
        /// <summary>
        /// Both sides become constants, as with Arithmetic(1, 2, op, alise).
        /// </summary>
        public static ArithmeticQueryProperty Arithmetic(object left, object right, ArithmeticOperators arithOperator, string alise)
        {
            return new ArithmeticQueryProperty(Constant(left), Constant(right), arithOperator, alise);
        }
        /// <summary>
        /// Both operands are given as nodes and passed through unchanged.
        /// </summary>
        public static ArithmeticQueryProperty Arithmetic(QueryProperty left, QueryProperty right, ArithmeticOperators arithOperator, string alise)
        {
            return new ArithmeticQueryProperty(left, right, arithOperator, alise);
        }
        /// <summary>
        /// Passing OQL.Constant("x") selects this overload, since ConstantQueryProperty is more
        /// specific than object, so the right side stays a string constant.
        /// </summary>
        public static ArithmeticQueryProperty Arithmetic(string left, ConstantQueryProperty right, ArithmeticOperators arithOperator, string alise)
        {
            return new ArithmeticQueryProperty(Property(left), right, arithOperator, alise);
        }
        /// <summary>
        /// The mirror form, with a ConstantQueryProperty on the left and a property name on the
        /// right.
        /// </summary>
        public static ArithmeticQueryProperty Arithmetic(ConstantQueryProperty left, string right, ArithmeticOperators arithOperator, string alise)
        {
            return new ArithmeticQueryProperty(left, Property(right), arithOperator, alise);
        }
        #endregion

        #region 常量相关工厂

        /// <summary>
        /// 获取表示 NULL 的常量。
        /// </summary>
        public static ConstantQueryProperty Null
        {
            // Each read returns a new node, so different parts of a tree never share one NULL
            // constant.
            get { return new ConstantQueryProperty(null); }
        }

        /// <summary>
        /// 构造一个常量节点。
        /// </summary>
        /// <param name="value">常量值。</param>
        /// <returns>构造的常量节点。</returns>
        public static ConstantQueryProperty Constant(object value)
        {
            return new ConstantQueryProperty(value);
        }

        /// <summary>
        /// The explicit GeneralDbType fixes the constant's database type instead of leaving it to
        /// be derived from the value.
        /// </summary>
        public static ConstantQueryProperty Constant(object value, GeneralDbType dbType)
        {
            return new ConstantQueryProperty(value, dbType);
        }

        /// <summary>
        /// 构造一个带别名的常量节点。
        /// </summary>
        /// <param name="value">常量值。</param>
        /// <param name="alias">常量别名。</param>
        /// <returns>构造的常量节点。</returns>
        public static ConstantQueryProperty Constant(object value, string alias)
        {
            // A string second argument binds to this alias overload, not to the typed one.
            return new ConstantQueryProperty(value, alias);
        }

        /// <summary>
        /// 构造一个带别名的常量节点。
        /// </summary>
        /// <param name="value">常量值。</param>
        /// <param name="alias">常量别名。</param>
        /// <returns>构造的常量节点。</returns>
        public static ConstantQueryProperty Constant(object value, GeneralDbType dbType, string alias)
        {
            return new ConstantQueryProperty(value, dbType, alias);
        }

        public static ConstantQueryProperty DateConstant(object value)
        {
            // A shorthand for Constant(value, GeneralDbType.Date).
            return new ConstantQueryProperty(value, GeneralDbType.Date);
        }
        #endregion

        #region 设置属性值对

        /// <summary>
        /// 构造一个用于设置实体属性的值。
        /// </summary>
        /// <param name="propertyName">实体属性名称。</param>
        /// <param name="value">设置的目标值。</param>
        /// <returns>构造的设置属性值节点。</returns>
        public static SetItem SetItem(string propertyName, object value)
        {
            // The value is handed to SetItem as an object, with no conversion done here.
            return new SetItem(propertyName, value);
        }

        /// <summary>
        /// 构造一个用于设置实体属性的值。
        /// </summary>
        /// <param name="property">实体属性。</param>
        /// <param name="value">设置的目标值。</param>
        /// <returns>构造的设置属性值节点。</returns>
        public static SetItem SetItem(QueryProperty property, QueryProperty value)
        {
            // Both sides are nodes, for setting a property from another property or expression.
            return new SetItem(property, value);
        }

        /// <summary>
        /// 构造一个用于设置实体属性的值。
        /// </summary>
        /// <param name="propertyName">实体属性名称。</param>
        /// <param name="subSelect">子查询节点。</param>
        /// <returns>构造的设置属性值节点。</returns>
        public static SetItem SetItem(string propertyName, QueryNode subSelect)
        {
            // The property name is set from the result of a subquery.
            return new SetItem(propertyName, subSelect);
        }

        /// <summary>
        /// 构造一个用于设置实体属性的值。
        /// </summary>
        /// <param name="property">实体属性。</param>
        /// <param name="subSelect">子查询节点。</param>
        /// <returns>构造的设置属性值节点。</returns>
        public static SetItem SetItem(QueryProperty property, QueryNode subSelect)
        {
            // The node form of the subquery setter.
            return new SetItem(property, subSelect);
        }
        #endregion

        #region 实体版本相关工厂

        /// <summary>
        /// 构造一个实体版本属性。
        /// </summary>
        /// <param name="entityName">实体名称。</param>
        /// <returns>构造的 <see cref="QueryProperty"/>。</returns>
        public static RowVersionQueryProperty Version(string entityName)
        {
            // The alias passed on is null when none is given.
            return new RowVersionQueryProperty(entityName, null);
        }

        /// <summary>
        /// 构造一个实体版本属性。
        /// </summary>
        /// <param name="entityName">实体名称。</param>
        /// <param name="alias">实体的别名。</param>
        /// <returns>构造的 <see cref="QueryProperty"/>。</returns>
        public static RowVersionQueryProperty Version(string entityName, string alias)
        {
            // The entity name and alias are passed to RowVersionQueryProperty in that order.
            return new RowVersionQueryProperty(entityName, alias);
        }
        #endregion

        #region 参数相关工厂
        /// <summary>
        /// 构造一个参数节点。
        /// </summary>
        /// <param name="name">参数名称。</param>
        /// <returns>构造的参数节点。</returns>
        public static ParameterQueryProperty Parameter(string name)
        {
            // Only the parameter name is recorded; no value is attached here.
            return new ParameterQueryProperty(name);
        }
        #endregion

        #region OrderByItem相关
        /// <summary>
        /// 构造一个用于排序的属性信息。
        /// </summary>
        /// <param name="name">属性名称。</param>
        /// <param name="sort">排序方式。</param>
        /// <returns>构造的 <see cref="OrderByItem"/>。</returns>
        public static OrderByItem OrderBy(string name, QuerySortType sort)
        {
            // The name is passed as a string; the OrderByItem constructor handles it.
            return new OrderByItem(name, sort);
        }

        /// <summary>
        /// 构造一个用于排序的属性信息。
        /// </summary>
        /// <param name="property">实体属性。</param>
        /// <param name="sort">排序方式。</param>
        /// <returns>构造的 <see cref="OrderByItem"/>。</returns>
        public static OrderByItem OrderBy(SimpleQueryProperty property, QuerySortType sort)
        {
            // A node-based form, for ordering by a property that already carries an alias.
            return new OrderByItem(property, sort);
        }
        #endregion
    }    
}
