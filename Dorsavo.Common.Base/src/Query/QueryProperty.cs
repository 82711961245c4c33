/*
 * Base for column-like query operands. Its operators and methods turn this property plus another
 * operand into QueryCondition objects (comparisons, In, Between, Like and null tests), or into
 * ArithmeticQueryProperty nodes for + - * /. Raw .NET values are first wrapped as constants
 * through GetQueryProperty, which routes midnight DateTime values to OQL.DateConstant and
 * everything else to OQL.Constant. Because == and != are overloaded to build conditions instead of
 * returning bool, reference null checks go through the static IsNull. Only Alias is serialized at
 * this level; subclasses call the base first and then append their own fields.
 */
namespace Dorsavo.Query
{
    using System;
    using Dorsavo;

    /// <summary>
    /// 属性查询节点。
    /// </summary>
    public abstract class QueryProperty : ExpressionBase
    {
        /// <summary>
        /// 初始化 <see cref="QueryProperty"/> 的新实例。
        /// </summary>
        public QueryProperty() { }

        /// <summary>
        /// 确定属性值是否为空。
        /// </summary>
        public QueryCondition IsNull()
        {
            // Builds a single-operand condition with no right side; this is the way to express SQL
            // IS NULL, since the ordering operators reject null.
            return new QueryCondition(this, CompareOperator.IsNull);
        }

        /// <summary>
        /// 确定属性值是否为非空。
        /// </summary>
        public QueryCondition IsNotNull()
        {
            return new QueryCondition(this, CompareOperator.IsNotNull);
        }

        /// <summary>
        /// 判断属性节点是否为空。
        /// </summary>
        public static bool IsNull(QueryProperty property)
        {
            // object.Equals is used because property == null would bind to the overloaded == and
            // produce a QueryCondition instead of a bool; with null as one argument it compares
            // references only.
            if (object.Equals(property, null))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Wraps a raw value as a constant operand, choosing a date-only constant for DateTime
        /// values that carry no time of day.
        /// </summary>
        internal static ConstantQueryProperty GetQueryProperty(object value)
        {
            if (value is DateTime)
            {
                var nd = (DateTime)value;
                // 00:00:00.000 goes to DateConstant, while 08:30:00 goes to Constant; ticks below
                // one millisecond are not checked, so a value off midnight by less than 1 ms still
                // counts as a date.
                if (nd.Hour == 0 && nd.Minute == 0 && nd.Second == 0 && nd.Millisecond == 0)
                {
                    return OQL.DateConstant(value);
                }
                return OQL.Constant(value);
            }
            // Every non-DateTime value, including null, goes to OQL.Constant unchanged.
            return OQL.Constant(value);
        }

        #region 比较运算符

        /// <summary>
        /// Chosen when the right operand's static type is ExpressionBase or a subclass; the operand
        /// is stored as given, with no wrapping.
        /// </summary>
        private static QueryCondition Compare(QueryProperty left, ExpressionBase right, CompareOperator oper)
        {
            return new QueryCondition(left, right, oper);
        }

        /// <summary>
        /// Chosen for any other static type; even a QueryProperty held in an object variable lands
        /// here and gets wrapped as a constant.
        /// </summary>
        private static QueryCondition Compare(QueryProperty left, object rightValue, CompareOperator oper)
        {
            var right = GetQueryProperty(rightValue);
            return new QueryCondition(left, right, oper);
        }

        /// <summary>
        /// 判断相等。
        /// </summary>
        public static QueryCondition operator ==(QueryProperty left, ExpressionBase right)
        {
            // Unlike the ordering operators, == and != do no null checks. The literal null binds
            // to this ExpressionBase overload, so p == null builds an Equal condition with a null
            // right side, not an IsNull condition.
            return Compare(left, right, CompareOperator.Equal);
        }

        /// <summary>
        /// 将一个常量值作为一个数据库查询属性处理后，与另一个数据库属性节点比较相等。
        /// </summary>
        public static QueryCondition operator ==(QueryProperty left, object rightValue)
        {
            // For example, p == 5 wraps 5 through GetQueryProperty and yields an Equal condition
            // between p and that constant.
            return Compare(left, rightValue, CompareOperator.Equal);
        }

        /// <summary>
        /// 判断不相等。
        /// </summary>
        public static QueryCondition operator !=(QueryProperty left, ExpressionBase right)
        {
            return Compare(left, right, CompareOperator.NotEqual);
        }

        /// <summary>
        /// 将一个常量值作为一个数据库查询属性处理后，与另一个数据库属性节点比较不相等。
        /// </summary>
        public static QueryCondition operator !=(QueryProperty left, object rightValue)
        {
            return Compare(left, rightValue, CompareOperator.NotEqual);
        }

        /// <summary>
        /// 判断大于。
        /// </summary>
        public static QueryCondition operator >(QueryProperty left, ExpressionBase right)
        {
            // Ordering operators reject null on either side, so nullness has to be tested with
            // IsNull() or IsNotNull().
            if (QueryProperty.IsNull(left))
            {
                throw new ArgumentNullException("left");
            }
            if (right == null)
            {
                throw new ArgumentNullException("right");
            }

            return Compare(left, right, CompareOperator.GreaterThan);
        }

        /// <summary>
        /// 将一个常量值作为一个数据库查询属性处理后，与另一个数据库属性节点比较大于。
        /// </summary>
        public static QueryCondition operator >(QueryProperty left, object rightValue)
        {
            if (QueryProperty.IsNull(left))
            {
                throw new ArgumentNullException("left");
            }
            // A null constant throws here, whereas == with a null object value would pass it to
            // GetQueryProperty.
            if (rightValue == null)
            {
                throw new ArgumentNullException("rightValue");
            }

            return Compare(left, rightValue, CompareOperator.GreaterThan);
        }

        /// <summary>
        /// 判断大于等于。
        /// </summary>
        public static QueryCondition operator >=(QueryProperty left, ExpressionBase right)
        {
            if (QueryProperty.IsNull(left))
            {
                throw new ArgumentNullException("left");
            }
            if (right == null)
            {
                throw new ArgumentNullException("right");
            }

            return Compare(left, right, CompareOperator.GreaterEqual);
        }

        /// <summary>
        /// 将一个常量值作为一个数据库查询属性处理后，与另一个数据库属性节点比较大于等于。
        /// </summary>
        public static QueryCondition operator >=(QueryProperty left, object rightValue)
        {
            if (QueryProperty.IsNull(left))
            {
                throw new ArgumentNullException("left");
            }
            if (rightValue == null)
            {
                throw new ArgumentNullException("rightValue");
            }

            return Compare(left, rightValue, CompareOperator.GreaterEqual);
        }

        /// <summary>
        /// 判断小于。
        /// </summary>
        public static QueryCondition operator <(QueryProperty left, ExpressionBase right)
        {
            if (QueryProperty.IsNull(left))
            {
                throw new ArgumentNullException("left");
            }
            if (right == null)
            {
                throw new ArgumentNullException("right");
            }

            return Compare(left, right, CompareOperator.LessThan);
        }

        /// <summary>
        /// 将一个常量值作为一个数据库查询属性处理后，与另一个数据库属性节点比较小于。
        /// </summary>
        public static QueryCondition operator <(QueryProperty left, object rightValue)
        {
            if (QueryProperty.IsNull(left))
            {
                throw new ArgumentNullException("left");
            }
            if (rightValue == null)
            {
                throw new ArgumentNullException("rightValue");
            }

            return Compare(left, rightValue, CompareOperator.LessThan);
        }

        /// <summary>
        /// 判断小于等于。
        /// </summary>
        public static QueryCondition operator <=(QueryProperty left, ExpressionBase right)
        {
            if (QueryProperty.IsNull(left))
            {
                throw new ArgumentNullException("left");
            }
            if (right == null)
            {
                throw new ArgumentNullException("right");
            }

            return Compare(left, right, CompareOperator.LessEqual);
        }

        /// <summary>
        /// 将一个常量值作为一个数据库查询属性处理后，与另一个数据库属性节点比较小于等于。
        /// </summary>
        public static QueryCondition operator <=(QueryProperty left, object rightValue)
        {
            if (QueryProperty.IsNull(left))
            {
                throw new ArgumentNullException("left");
            }
            if (rightValue == null)
            {
                throw new ArgumentNullException("rightValue");
            }

            return Compare(left, rightValue, CompareOperator.LessEqual);
        }

        /// <summary>
        /// Generic, so int, long, Guid and string arrays convert without first being copied into
        /// object[]. Each element is boxed and run through the DateTime check one by one, and the
        /// result keeps the input's length and order. Callers check values for null before calling,
        /// because values.Length would throw on null.
        /// </summary>
        internal static ConstantQueryProperty[] GetQueryProperties<T>(T[] values)
        {
            ConstantQueryProperty[] db_vals = new ConstantQueryProperty[values.Length];
            for (int i = 0; i < values.Length; i++)
            {
                db_vals[i] = QueryProperty.GetQueryProperty(values[i]);
            }
            return db_vals;
        }

        #endregion

        #region In/NotIn

        /// <summary>
        /// 将该属性与子查询的查询结果比较包含。
        /// </summary>
        public QueryCondition In(QueryNode queryNode)
        {
            // The subquery node is stored directly as the right operand of an In condition.
            if (queryNode == null)
            {
                throw new ArgumentNullException("queryNode");
            }
            return new QueryCondition(this, queryNode, CompareOperator.In);
        }

        /// <summary>
        /// 判断该属性包含在指定的数据库属性列表中。
        /// </summary>
        public QueryCondition In(params QueryProperty[] properties)
        {
            // An empty list is reported as ArgumentNullException too; calling In() with no
            // arguments gives an empty params array and so throws.
            if (properties == null || properties.Length == 0)
            {
                throw new ArgumentNullException("properties");
            }
            // The whole array is passed as the operand list, so each element can be any property,
            // such as a column or an arithmetic node.
            return new QueryCondition(this, properties, CompareOperator.In);
        }

        /// <summary>
        /// 判断该属性包含在指定的常量值列表中。
        /// </summary>
        public QueryCondition In(params object[] values)
        {
            // Overload resolution decides the path: In(1, 2) picks the int[] form, In("a", "b")
            // the string[] form, and mixed types such as In(1, "a") end up here.
            if (values == null || values.Length == 0)
            {
                throw new ArgumentNullException("values");
            }
            // Each element is converted separately, so a list may mix midnight dates, other dates
            // and non-date values.
            var db_vals = QueryProperty.GetQueryProperties(values);

            return new QueryCondition(this, db_vals, CompareOperator.In);
        }

        /// <summary>
        /// 判断该属性包含在指定的常量值列表中。
        /// </summary>
        public QueryCondition In(params int[] values)
        {
            if (values == null || values.Length == 0)
            {
                throw new ArgumentNullException("values");
            }
            // Same conversion as the object[] form; the typed overloads exist so that params
            // arrays of these element types bind directly.
            var db_vals = QueryProperty.GetQueryProperties(values);

            return new QueryCondition(this, db_vals, CompareOperator.In);
        }

        /// <summary>
        /// 判断该属性包含在指定的常量值列表中。
        /// </summary>
        public QueryCondition In(params long[] values)
        {
            if (values == null || values.Length == 0)
            {
                throw new ArgumentNullException("values");
            }
            var db_vals = QueryProperty.GetQueryProperties(values);

            return new QueryCondition(this, db_vals, CompareOperator.In);
        }

        /// <summary>
        /// 判断该属性包含在指定的常量值列表中。
        /// </summary>
        public QueryCondition In(params Guid[] values)
        {
            if (values == null || values.Length == 0)
            {
                throw new ArgumentNullException("values");
            }
            var db_vals = QueryProperty.GetQueryProperties(values);

            return new QueryCondition(this, db_vals, CompareOperator.In);
        }

        /// <summary>
        /// 判断该属性包含在指定的常量值列表中。
        /// </summary>
        public QueryCondition In(params string[] values)
        {
            if (values == null || values.Length == 0)
            {
                throw new ArgumentNullException("values");
            }
            var db_vals = QueryProperty.GetQueryProperties(values);

            return new QueryCondition(this, db_vals, CompareOperator.In);
        }

        /// <summary>
        /// 将该属性与子查询的查询结果比较不包含。
        /// </summary>
        public QueryCondition NotIn(QueryNode queryNode)
        {
            // Mirrors the matching In overload; it differs only in producing
            // CompareOperator.NotIn.
            if (queryNode == null)
            {
                throw new ArgumentNullException("queryNode");
            }
            return new QueryCondition(this, queryNode, CompareOperator.NotIn);
        }

        /// <summary>
        /// 判断该属性不包含在指定的数据库属性列表中。
        /// </summary>
        public QueryCondition NotIn(params QueryProperty[] properties)
        {
            if (properties == null || properties.Length == 0)
            {
                throw new ArgumentNullException("properties");
            }
            // As with In, the supplied array is handed to the condition without conversion.
            return new QueryCondition(this, properties, CompareOperator.NotIn);
        }

        /// <summary>
        /// 判断该属性不包含在指定的常量值列表中。
        /// </summary>
        public QueryCondition NotIn(params object[] values)
        {
            if (values == null || values.Length == 0)
            {
                throw new ArgumentNullException("values");
            }
            // Elements are wrapped one by one through GetQueryProperty, as in the In overloads.
            var db_vals = QueryProperty.GetQueryProperties(values);

            return new QueryCondition(this, db_vals, CompareOperator.NotIn);
        }

        /// <summary>
        /// 判断该属性不包含在指定的常量值列表中。
        /// </summary>
        public QueryCondition NotIn(params int[] values)
        {
            if (values == null || values.Length == 0)
            {
                throw new ArgumentNullException("values");
            }
            var db_vals = QueryProperty.GetQueryProperties(values);

            return new QueryCondition(this, db_vals, CompareOperator.NotIn);
        }

        /// <summary>
        /// 判断该属性不包含在指定的常量值列表中。
        /// </summary>
        public QueryCondition NotIn(params long[] values)
        {
            if (values == null || values.Length == 0)
            {
                throw new ArgumentNullException("values");
            }
            var db_vals = QueryProperty.GetQueryProperties(values);

            return new QueryCondition(this, db_vals, CompareOperator.NotIn);
        }

        /// <summary>
        /// 判断该属性不包含在指定的常量值列表中。
        /// </summary>
        public QueryCondition NotIn(params Guid[] values)
        {
            if (values == null || values.Length == 0)
            {
                throw new ArgumentNullException("values");
            }
            var db_vals = QueryProperty.GetQueryProperties(values);

            return new QueryCondition(this, db_vals, CompareOperator.NotIn);
        }

        /// <summary>
        /// 判断该属性不包含在指定的常量值列表中。
        /// </summary>
        public QueryCondition NotIn(params string[] values)
        {
            if (values == null || values.Length == 0)
            {
                throw new ArgumentNullException("values");
            }
            var db_vals = QueryProperty.GetQueryProperties(values);

            return new QueryCondition(this, db_vals, CompareOperator.NotIn);
        }

        #endregion

        #region 数学运算符

        /// <summary>
        /// There are no null checks here; operands go straight to ArithmeticQueryProperty. The
        /// result is itself a QueryProperty, so it can be compared or combined further, as in (a +
        /// 1) &gt; 10.
        /// </summary>
        private static QueryProperty Arithmetic(QueryProperty left, QueryProperty right, ArithmeticOperators oper)
        {
            return new ArithmeticQueryProperty(left, right, oper);
        }

        private static QueryProperty Arithmetic(QueryProperty left, object rightValue, ArithmeticOperators oper)
        {
            // For example, price * 2 wraps 2 as a constant and builds Mulit(price, constant).
            var right = GetQueryProperty(rightValue);
            return new ArithmeticQueryProperty(left, right, oper);
        }

        /// <summary>
        /// 加法运算。
        /// </summary>
        /// <param name="left">左边的查询属性。</param>
        /// <param name="right">右边的查询属性。</param>
        public static QueryProperty operator +(QueryProperty left, QueryProperty right)
        {
            // The ArithmeticQueryProperty node keeps the left operand first, so the order of a - b
            // and b - a is preserved.
            return Arithmetic(left, right, ArithmeticOperators.Plus);
        }

        /// <summary>
        /// 将一个常量值作为一个数据库查询属性处理后，进行加法运算。
        /// </summary>
        /// <param name="left">左边的查询属性。</param>
        /// <param name="rightValue">右边的常量值。</param>
        public static QueryProperty operator +(QueryProperty left, object rightValue)
        {
            return Arithmetic(left, rightValue, ArithmeticOperators.Plus);
        }

        /// <summary>
        /// 减法运算。
        /// </summary>
        /// <param name="left">左边的查询属性。</param>
        /// <param name="right">右边的查询属性。</param>
        public static QueryProperty operator -(QueryProperty left, QueryProperty right)
        {
            return Arithmetic(left, right, ArithmeticOperators.Sub);
        }

        /// <summary>
        /// 将一个常量值作为一个数据库查询属性处理后，进行减法运算。
        /// </summary>
        /// <param name="left">左边的查询属性。</param>
        /// <param name="rightValue">右边的常量值。</param>
        public static QueryProperty operator -(QueryProperty left, object rightValue)
        {
            return Arithmetic(left, rightValue, ArithmeticOperators.Sub);
        }

        /// <summary>
        /// 乘法运算。
        /// </summary>
        /// <param name="left">左边的查询属性。</param>
        /// <param name="right">右边的查询属性。</param>
        public static QueryProperty operator *(QueryProperty left, QueryProperty right)
        {
            return Arithmetic(left, right, ArithmeticOperators.Mulit);
        }

        /// <summary>
        /// 将一个常量值作为一个数据库查询属性处理后，进行乘法运算。
        /// </summary>
        /// <param name="left">左边的查询属性。</param>
        /// <param name="rightValue">右边的常量值。</param>
        public static QueryProperty operator *(QueryProperty left, object rightValue)
        {
            return Arithmetic(left, rightValue, ArithmeticOperators.Mulit);
        }

        /// <summary>
        /// 除法运算。
        /// </summary>
        /// <param name="left">左边的查询属性。</param>
        /// <param name="right">右边的查询属性。</param>
        public static QueryProperty operator /(QueryProperty left, QueryProperty right)
        {
            return Arithmetic(left, right, ArithmeticOperators.Div);
        }

        /// <summary>
        /// 将一个常量值作为一个数据库查询属性处理后，进行除法运算。
        /// </summary>
        /// <param name="left">左边的查询属性。</param>
        /// <param name="rightValue">右边的常量值。</param>
        public static QueryProperty operator /(QueryProperty left, object rightValue)
        {
            return Arithmetic(left, rightValue, ArithmeticOperators.Div);
        }

        #endregion

        #region Between/NotBetween

        /// <summary>
        /// 判断该属性的值在指定的数据库属性值之间。
        /// </summary>
        public QueryCondition Between(QueryProperty beginExpression, QueryProperty endExpression)
        {
            if (QueryProperty.IsNull(beginExpression))
            {
                throw new ArgumentNullException("beginExpression");
            }
            if (QueryProperty.IsNull(endExpression))
            {
                throw new ArgumentNullException("endExpression");
            }

            // The bounds are stored as a two-element array in the order [begin, end]; swapping the
            // arguments swaps the range ends in the condition.
            return new QueryCondition(this, new ExpressionBase[] { beginExpression, endExpression }, CompareOperator.Between);
        }

        /// <summary>
        /// 判断该属性的值在指定的常量值之间。
        /// </summary>
        public QueryCondition Between(object beginValue, object endValue)
        {
            if (beginValue == null)
            {
                throw new ArgumentNullException("beginValue");
            }
            if (endValue == null)
            {
                throw new ArgumentNullException("endValue");
            }
            // The runtime types must match exactly: Between(1, 10) passes, but Between(1, 10L)
            // throws because Int32 is not Int64. The exception type thrown is ArithmeticException.
            if (beginValue.GetType() != endValue.GetType())
            {
                throw new ArithmeticException("beginValue 和 endValue 必须是相同的值类型！");
            }

            // Each bound is converted on its own, so a midnight start date and a 23:59 end date
            // become a DateConstant and a plain Constant respectively.
            var db_beginValue = QueryProperty.GetQueryProperty(beginValue);
            var db_endValue = QueryProperty.GetQueryProperty(endValue);
            return new QueryCondition(this, new ExpressionBase[] { db_beginValue, db_endValue }, CompareOperator.Between);
        }

        /// <summary>
        /// 判断该属性的值不在指定的数据库属性值之间。
        /// </summary>
        public QueryCondition NotBetween(QueryProperty beginExpression, QueryProperty endExpression)
        {
            if (QueryProperty.IsNull(beginExpression))
            {
                throw new ArgumentNullException("beginExpression");
            }
            if (QueryProperty.IsNull(endExpression))
            {
                throw new ArgumentNullException("endExpression");
            }
            // Same bounds layout as Between, with CompareOperator.NotBetween.
            return new QueryCondition(this, new ExpressionBase[] { beginExpression, endExpression }, CompareOperator.NotBetween);
        }

        /// <summary>
        /// 判断该属性的值不在指定的常量值之间。
        /// </summary>
        public QueryCondition NotBetween(object beginValue, object endValue)
        {
            if (beginValue == null)
            {
                throw new ArgumentNullException("beginValue");
            }
            if (endValue == null)
            {
                throw new ArgumentNullException("endValue");
            }
            // Same exact-type rule as Between; for example, 1.0 and 2 (Double versus Int32) throw.
            if (beginValue.GetType() != endValue.GetType())
            {
                throw new ArithmeticException("beginValue 和 endValue 必须是相同的值类型！");
            }

            var db_beginValue = QueryProperty.GetQueryProperty(beginValue);
            var db_endValue = QueryProperty.GetQueryProperty(endValue);
            return new QueryCondition(this, new ExpressionBase[] { db_beginValue, db_endValue }, CompareOperator.NotBetween);
        }

        #endregion

        #region Like

        /// <summary>
        /// 使用通配符%和?进行与指定的模式相匹配前提下，判断该属性值包含在指定的数据库属性值中。
        /// </summary>
        /// <remarks>
        /// 通配符%表示任意长度的字符串，通配符?表示任意单个字符。
        /// Like操作符只对String、Char数据类型的数据库属性合法。
        /// </remarks>
        public QueryCondition Like(QueryProperty expression)
        {
            if (QueryProperty.IsNull(expression))
            {
                throw new ArgumentNullException("expression");
            }
            return new QueryCondition(this, expression, CompareOperator.Like);
        }

        /// <summary>
        /// 使用通配符%和?进行与指定的模式相匹配前提下，判断该属性值包含在指定的常量值中。
        /// </summary>
        /// <remarks>
        /// 通配符%表示任意长度的字符串，通配符?表示任意单个字符。
        /// Like操作符只对String、Char数据类型的数据库属性合法。
        /// </remarks>
        public QueryCondition Like(string value)
        {
            // An empty pattern is rejected along with null.
            if (string.IsNullOrEmpty(value))
            {
                throw new ArgumentNullException("value");
            }

            // Uses OQL.Constant directly rather than GetQueryProperty; the pattern text, including
            // any wildcards, is stored unchanged.
            var dbval = OQL.Constant(value);
            return new QueryCondition(this, dbval, CompareOperator.Like);
        }

        /// <summary>
        /// 不使用通配符%和?进行与指定的模式相匹配前提下，判断该属性值包含在指定的数据库属性值中。
        /// </summary>
        /// <remarks>
        /// 通配符%表示任意长度的字符串，通配符?表示任意单个字符。
        /// Like操作符只对String、Char数据类型的数据库属性合法。
        /// </remarks>
        public QueryCondition NotLike(QueryProperty expression)
        {
            if (QueryProperty.IsNull(expression))
            {
                throw new ArgumentNullException("expression");
            }
            return new QueryCondition(this, expression, CompareOperator.NotLike);
        }

        /// <summary>
        /// 不使用通配符%和?进行与指定的模式相匹配前提下，判断该属性值包含在指定的常量值中。
        /// </summary>
        /// <remarks>
        /// 通配符%表示任意长度的字符串，通配符?表示任意单个字符。
        /// Like操作符只对String、Char数据类型的数据库属性合法。
        /// </remarks>
        public QueryCondition NotLike(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                throw new ArgumentNullException("value");
            }

            // The pattern is wrapped the same way as in Like(string).
            var dbval = OQL.Constant(value);
            return new QueryCondition(this, dbval, CompareOperator.NotLike);
        }

        #endregion

        /// <summary>
        /// 查询属性的别名。
        /// </summary>
        public string Alias { get; set; }

        /// <summary>
        /// Overrides Equals and GetHashCode only to delegate to the base. A class that overloads ==
        /// and != without overriding both of these gets compiler warnings.
        /// </summary>
        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Writes only Alias; subclasses call this first, so Alias always leads their serialized
        /// data.
        /// </summary>
        protected internal override void Serialize(System.IO.Stream stream)
        {
            Dorsavo.Serializers.StoreBase.WriteString(stream, this.Alias);
        }

        protected internal override void Deserialize(System.IO.Stream stream)
        {
            // Reads the Alias written by Serialize; subclasses read their own fields after this
            // call.
            this.Alias = Dorsavo.Serializers.StoreBase.ReadString(stream);
        }
    }
}
