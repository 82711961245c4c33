/*
 * Builds FormulaQueryProperty nodes (and a few related nodes) that stand for SQL functions:
 * aggregates, date, string, conversion, CASE, full-text search and row numbering. Most functions
 * have a family of overloads that differ only in whether an alias, a distinct flag or a property
 * name string is supplied. Each family funnels into one full overload that does the argument
 * checks and constructs the node, so a rule added there covers the whole family. String property
 * names are turned into nodes through OQL.Property before they reach that full overload. Every
 * call returns a new, independent node, so callers can nest results freely, for example a Trim
 * result inside Upper.
 */
using Dorsavo.Collections;
using System;

namespace Dorsavo.Query
{
    /// <summary>
    /// 用于公式列构造的辅助类。
    /// </summary>
    public static class Formulas
    {
        /// <summary>
        /// 返回 NULL 常量。
        /// </summary>
        public static ConstantQueryProperty Null
        {
            // Each read builds a fresh ConstantQueryProperty holding null, so two reads never
            // return the same node instance.
            get { return new ConstantQueryProperty(null); }
        }

        #region 聚集函数工厂

        /// <summary>
        /// Alias-less Sum form: the alias passed on is null, and the distinct flag is kept as
        /// given.
        /// </summary>
        public static FormulaQueryProperty Sum(bool distinct, QueryProperty property)
        {
            return Sum(null, distinct, property);
        }
        /// <summary>
        /// The name is first wrapped by OQL.Property into a SimpleQueryProperty, so the null check
        /// in the full overload sees the wrapped node rather than the raw string.
        /// </summary>
        public static FormulaQueryProperty Sum(bool distinct, string property)
        {
            return Sum(null, distinct, OQL.Property(property));
        }
        /// <summary>
        /// Full Sum overload that all other Sum overloads reach; it is the only place where the
        /// operand is checked.
        /// </summary>
        public static FormulaQueryProperty Sum(string alias, bool distinct, QueryProperty property)
        {
            // Rejects whatever QueryProperty.IsNull reports as missing, so an
            // ArgumentNullException is raised before any node is built.
            if(QueryProperty.IsNull(property))
            {
                throw new ArgumentNullException("property");
            }
            // The function name, alias, distinct flag and the single operand are handed to the
            // node in that order.
            return new FormulaQueryProperty("SUM", alias, distinct, property);
        }
        public static FormulaQueryProperty Sum(string alias, bool distinct, string property)
        {
            return Sum(alias, distinct, OQL.Property(property));
        }
        /// <summary>
        /// Forms without a distinct flag pass false, so Sum("Total", "Amount") becomes Sum("Total",
        /// false, OQL.Property("Amount")).
        /// </summary>
        public static FormulaQueryProperty Sum(string alias, QueryProperty property)
        {
            return Sum(alias, false, property);
        }
        public static FormulaQueryProperty Sum(string alias, string property)
        {
            return Sum(alias, false, OQL.Property(property));
        }

        /// <summary>
        /// The Count family mirrors Sum exactly: null alias when none is given, false for distinct
        /// when it is omitted, and names converted with OQL.Property.
        /// </summary>
        public static FormulaQueryProperty Count(bool distinct, QueryProperty property)
        {
            return Count(null, distinct, property);
        }
        public static FormulaQueryProperty Count(bool distinct, string property)
        {
            return Count(null, distinct, OQL.Property(property));
        }
        /// <summary>
        /// Full Count overload; the operand check and node construction for the whole Count family
        /// happen only here.
        /// </summary>
        public static FormulaQueryProperty Count(string alias, bool distinct, QueryProperty property)
        {
            if(QueryProperty.IsNull(property))
            {
                throw new ArgumentNullException("property");
            }
            // Counting distinct values is requested through the distinct flag, not by a different
            // function name.
            return new FormulaQueryProperty("COUNT", alias, distinct, property);
        }
        public static FormulaQueryProperty Count(string alias, bool distinct, string property)
        {
            return Count(alias, distinct, OQL.Property(property));
        }
        public static FormulaQueryProperty Count(string alias, QueryProperty property)
        {
            return Count(alias, false, property);
        }
        public static FormulaQueryProperty Count(string alias, string property)
        {
            return Count(alias, false, OQL.Property(property));
        }

        /// <summary>
        /// The Avg family follows the same overload pattern as Sum and Count.
        /// </summary>
        public static FormulaQueryProperty Avg(bool distinct, QueryProperty property)
        {
            return Avg(null, distinct, property);
        }
        public static FormulaQueryProperty Avg(bool distinct, string property)
        {
            return Avg(null, distinct, OQL.Property(property));
        }
        /// <summary>
        /// Full Avg overload; the operand check and node construction for the whole Avg family
        /// happen only here.
        /// </summary>
        public static FormulaQueryProperty Avg(string alias, bool distinct, QueryProperty property)
        {
            if(QueryProperty.IsNull(property))
            {
                throw new ArgumentNullException("property");
            }
            return new FormulaQueryProperty("AVG", alias, distinct, property);
        }
        public static FormulaQueryProperty Avg(string alias, bool distinct, string property)
        {
            return Avg(alias, distinct, OQL.Property(property));
        }
        public static FormulaQueryProperty Avg(string alias, QueryProperty property)
        {
            return Avg(alias, false, property);
        }
        public static FormulaQueryProperty Avg(string alias, string property)
        {
            return Avg(alias, false, OQL.Property(property));
        }

        /// <summary>
        /// The Max family follows the same overload pattern; distinct is accepted here as well and
        /// passed on unchanged.
        /// </summary>
        public static FormulaQueryProperty Max(bool distinct, QueryProperty property)
        {
            return Max(null, distinct, property);
        }
        public static FormulaQueryProperty Max(bool distinct, string property)
        {
            return Max(null, distinct, OQL.Property(property));
        }
        /// <summary>
        /// Full Max overload; the operand check and node construction for the whole Max family
        /// happen only here.
        /// </summary>
        public static FormulaQueryProperty Max(string alias, bool distinct, QueryProperty property)
        {
            if(QueryProperty.IsNull(property))
            {
                throw new ArgumentNullException("property");
            }
            return new FormulaQueryProperty("MAX", alias, distinct, property);
        }
        public static FormulaQueryProperty Max(string alias, bool distinct, string property)
        {
            return Max(alias, distinct, OQL.Property(property));
        }
        public static FormulaQueryProperty Max(string alias, QueryProperty property)
        {
            return Max(alias, false, property);
        }
        public static FormulaQueryProperty Max(string alias, string property)
        {
            return Max(alias, false, OQL.Property(property));
        }

        /// <summary>
        /// The Min family follows the same overload pattern as the other aggregates.
        /// </summary>
        public static FormulaQueryProperty Min(bool distinct, QueryProperty property)
        {
            return Min(null, distinct, property);
        }
        public static FormulaQueryProperty Min(bool distinct, string property)
        {
            return Min(null, distinct, OQL.Property(property));
        }
        /// <summary>
        /// Full Min overload; the operand check and node construction for the whole Min family
        /// happen only here.
        /// </summary>
        public static FormulaQueryProperty Min(string alias, bool distinct, QueryProperty property)
        {
            if(QueryProperty.IsNull(property))
            {
                throw new ArgumentNullException("property");
            }
            return new FormulaQueryProperty("MIN", alias, distinct, property);
        }
        public static FormulaQueryProperty Min(string alias, bool distinct, string property)
        {
            return Min(alias, distinct, OQL.Property(property));
        }
        public static FormulaQueryProperty Min(string alias, QueryProperty property)
        {
            return Min(alias, false, property);
        }
        public static FormulaQueryProperty Min(string alias, string property)
        {
            return Min(alias, false, OQL.Property(property));
        }
        #endregion //聚集函数工厂

        #region 日期和时间函数工厂

        /// <summary>
        /// 构造一个获取 SQL Server 系统当前时间的函数。
        /// </summary>
        /// <param name="alias">表段的别名。</param>
        /// <returns>构造的 QueryProperty 类型对象。</returns>
        public static FormulaQueryProperty GetDate(string alias)
        {
            // Uses the SysDateFormulaQueryProperty subtype and passes no operand or distinct flag,
            // unlike the aggregate nodes.
            return new SysDateFormulaQueryProperty("GETDATE", alias);
        }
        /// <summary>
        /// 构造一个获取 SQL Server 系统当前时间的函数。
        /// </summary>
        /// <returns>构造的 QueryProperty 类型对象。</returns>
        public static FormulaQueryProperty GetDate()
        {
            // The parameterless form simply supplies a null alias.
            return GetDate(null);
        }

        #endregion

        #region 其他函数工厂
        /// <summary>
        /// Replacement given as a node; the alias defaults to null.
        /// </summary>
        public static FormulaQueryProperty IsNull(QueryProperty property, QueryProperty replacementValue)
        {
            return IsNull(null, property, replacementValue);
        }
        /// <summary>
        /// A raw replacement value is first converted by QueryProperty.GetQueryProperty, so
        /// constants such as 0 or "" can be passed directly.
        /// </summary>
        public static FormulaQueryProperty IsNull(QueryProperty property, object replacementValue)
        {
            return IsNull(null, property, QueryProperty.GetQueryProperty(replacementValue));
        }
        /// <summary>
        /// Full ISNULL overload; it checks both operands, and the replacement is checked after any
        /// conversion done by the callers.
        /// </summary>
        public static FormulaQueryProperty IsNull(string alias, QueryProperty property, QueryProperty replacementValue)
        {
            if (QueryProperty.IsNull(property))
            {
                throw new ArgumentNullException("property");
            }

            // A replacement that GetQueryProperty turned into a node that QueryProperty.IsNull
            // reports as missing is rejected here with the replacementValue parameter name.
            if (QueryProperty.IsNull(replacementValue))
            {
                throw new ArgumentNullException("replacementValue");
            }
            // Distinct is always false, and the operand order is fixed: the tested expression
            // first, then the replacement.
            return new FormulaQueryProperty("ISNULL", alias, false, property, replacementValue);
        }
        public static FormulaQueryProperty IsNull(string alias, QueryProperty property, object replacementValue)
        {
            return IsNull(alias, property, QueryProperty.GetQueryProperty(replacementValue));
        }
        /// <summary>
        /// The simple CASE compares one input property with each item's when value; this form
        /// passes a null else expression.
        /// </summary>
        public static FormulaQueryProperty SimpleCase(QueryProperty property, params CaseItem[] caseItems)
        {
            return SimpleCase(null, property, null, caseItems);
        }
        public static FormulaQueryProperty SimpleCase(QueryProperty property, ExpressionBase elseExpression, params CaseItem[] caseItems)
        {
            return SimpleCase(null, property, elseExpression, caseItems);
        }
        public static FormulaQueryProperty SimpleCase(string alias, QueryProperty property, params CaseItem[] caseItems)
        {
            return SimpleCase(alias, property, null, caseItems);
        }
        /// <summary>
        /// Full simple CASE overload; the input property, items and else expression go to
        /// CaseFormulaQueryProperty without any checks, so an empty item array reaches the node
        /// unchanged.
        /// </summary>
        public static FormulaQueryProperty SimpleCase(string alias, QueryProperty property, ExpressionBase elseExpression, params CaseItem[] caseItems)
        {
            return new CaseFormulaQueryProperty("CASE", alias, property, caseItems, elseExpression);
        }

        /// <summary>
        /// The searched CASE has no input property, so each CaseItem carries its own condition;
        /// with no else expression a null is passed.
        /// </summary>
        public static FormulaQueryProperty SearchCase(params CaseItem[] caseItems)
        {
            return SearchCase(null, null, caseItems);
        }
        public static FormulaQueryProperty SearchCase(ExpressionBase elseExpression, params CaseItem[] caseItems)
        {
            return SearchCase(null, elseExpression, caseItems);
        }
        public static FormulaQueryProperty SearchCase(string alias, params CaseItem[] caseItems)
        {
            return SearchCase(alias, null, caseItems);
        }
        public static FormulaQueryProperty SearchCase(string alias, ExpressionBase elseExpression, params CaseItem[] caseItems)
        {
            // Uses the CaseFormulaQueryProperty constructor that has no input-property argument,
            // which is what tells the two CASE forms apart.
            return new CaseFormulaQueryProperty("CASE", alias, caseItems, elseExpression);
        }

        /// <summary>
        /// Both parts of the item are expressions.
        /// </summary>
        public static CaseItem CaseItem(ExpressionBase whenExpression, ExpressionBase thenExpression)
        {
            return new CaseItem(whenExpression, thenExpression);
        }

        /// <summary>
        /// The when part is a raw value, which fits the simple CASE where values are compared with
        /// the input property.
        /// </summary>
        public static CaseItem CaseItem(object whenValue, ExpressionBase thenExpression)
        {
            return new CaseItem(whenValue, thenExpression);
        }

        /// <summary>
        /// The then part is a raw value returned when the when expression matches.
        /// </summary>
        public static CaseItem CaseItem(ExpressionBase whenExpression, object thenValue)
        {
            return new CaseItem(whenExpression, thenValue);
        }
        #endregion

        #region 字符串函数工厂

        /// <summary>
        /// The Length family maps to the LEN function; the alias defaults to null.
        /// </summary>
        public static FormulaQueryProperty Length(QueryProperty property)
        {
            return Length(null, property);
        }

        public static FormulaQueryProperty Length(string property)
        {
            return Length(null, OQL.Property(property));
        }

        /// <summary>
        /// Full Length overload; the operand is checked and distinct is fixed to false.
        /// </summary>
        public static FormulaQueryProperty Length(string alias, QueryProperty property)
        {
            if (QueryProperty.IsNull(property))
            {
                throw new ArgumentNullException("property");
            }

            return new FormulaQueryProperty("LEN", alias, false, property);
        }

        public static FormulaQueryProperty Length(string alias, string property)
        {
            return Length(alias, OQL.Property(property));
        }

        /// <summary>
        /// Takes any ExpressionBase, not only a property, so a subquery can serve as the source.
        /// </summary>
        public static FormulaQueryProperty SubString(ExpressionBase sourceExpression, int start, int length)
        {
            return SubString(null, sourceExpression, start, length);
        }

        public static FormulaQueryProperty SubString(string sourceProperty, int start, int length)
        {
            return SubString(null, OQL.Property(sourceProperty), start, length);
        }

        /// <summary>
        /// Full SUBSTRING overload; the only check on the source rejects a QueryCondition, and
        /// start and length are not range-checked here.
        /// </summary>
        public static FormulaQueryProperty SubString(string alias, ExpressionBase sourceExpression, int start, int length)
        {
            if (sourceExpression is QueryCondition)
            {
                //用于 SubString 的 p1 参数，如果是子查询，那么似乎只能是非布尔类型的值(字符 or 数字）
                throw new DesignException("子查询不支持条件表达式。");
            }
            // Start and length become constant operands after the source, so SubString("Code", 2,
            // 3) yields operands Property("Code"), 2 and 3.
            return new FormulaQueryProperty("SUBSTRING", alias, false, sourceExpression, new ConstantQueryProperty(start), new ConstantQueryProperty(length));
        }

        public static FormulaQueryProperty SubString(string alias, string sourceProperty, int start, int length)
        {
            return SubString(alias, OQL.Property(sourceProperty), start, length);
        }

        /// <summary>
        /// Replace accepts any ExpressionBase source, like SubString.
        /// </summary>
        public static FormulaQueryProperty Replace(ExpressionBase sourceExpression, string searchString, string replacementString)
        {
            return Replace(null, sourceExpression, searchString, replacementString);
        }

        public static FormulaQueryProperty Replace(string sourceProperty, string searchString, string replacementString)
        {
            return Replace(null, OQL.Property(sourceProperty), searchString, replacementString);
        }

        /// <summary>
        /// Full REPLACE overload; the same QueryCondition rule as SubString applies, and the search
        /// and replacement strings are not checked.
        /// </summary>
        public static FormulaQueryProperty Replace(string alias, ExpressionBase sourceExpression, string searchString, string replacementString)
        {
            if (sourceExpression is QueryCondition)
            {
                //用于 Replace 的 p1 参数，如果是子查询，那么似乎只能是非布尔类型的值(字符 or 数字）
                throw new DesignException("子查询不支持条件表达式。");
            }
            // The operand order is source, search string, replacement string, each string wrapped
            // as a constant.
            return new FormulaQueryProperty("REPLACE", alias, false, sourceExpression, new ConstantQueryProperty(searchString), new ConstantQueryProperty(replacementString));
        }

        public static FormulaQueryProperty Replace(string alias, string sourceProperty, string searchString, string replacementString)
        {
            return Replace(alias, OQL.Property(sourceProperty), searchString, replacementString);
        }

        /// <summary>
        /// The LTrim family maps to LTRIM with the same alias and name-conversion pattern.
        /// </summary>
        public static FormulaQueryProperty LTrim(QueryProperty property)
        {
            return LTrim(null, property);
        }

        public static FormulaQueryProperty LTrim(string property)
        {
            return LTrim(null, OQL.Property(property));
        }

        /// <summary>
        /// Full LTrim overload; it checks the operand and fixes distinct to false.
        /// </summary>
        public static FormulaQueryProperty LTrim(string alias, QueryProperty property)
        {
            if (QueryProperty.IsNull(property))
            {
                throw new ArgumentNullException("property");
            }
            return new FormulaQueryProperty("LTRIM", alias, false, property);
        }

        public static FormulaQueryProperty LTrim(string alias, string property)
        {
            return LTrim(alias, OQL.Property(property));
        }

        /// <summary>
        /// The RTrim family maps to RTRIM with the same alias and name-conversion pattern.
        /// </summary>
        public static FormulaQueryProperty RTrim(QueryProperty property)
        {
            return RTrim(null, property);
        }

        public static FormulaQueryProperty RTrim(string property)
        {
            return RTrim(null, OQL.Property(property));
        }

        /// <summary>
        /// Full RTrim overload; it checks the operand and fixes distinct to false.
        /// </summary>
        public static FormulaQueryProperty RTrim(string alias, QueryProperty property)
        {
            if (QueryProperty.IsNull(property))
            {
                throw new ArgumentNullException("property");
            }
            return new FormulaQueryProperty("RTRIM", alias, false, property);
        }

        public static FormulaQueryProperty RTrim(string alias, string property)
        {
            return RTrim(alias, OQL.Property(property));
        }

        public static FormulaQueryProperty Trim(QueryProperty property)
        {
            return Trim(null, property);
        }

        public static FormulaQueryProperty Trim(string property)
        {
            return Trim(null, OQL.Property(property));
        }

        /// <summary>
        /// Trim is not a function of its own; it is composed from the two one-sided trims.
        /// </summary>
        public static FormulaQueryProperty Trim(string alias, QueryProperty property)
        {
            if (QueryProperty.IsNull(property))
            {
                throw new ArgumentNullException("property");
            }

            // The inner RTrim gets no alias and only the outer LTrim carries it, so Trim("n",
            // "Name") yields LTRIM(RTRIM(Name)) aliased "n".
            return LTrim(alias, RTrim(property));
        }

        public static FormulaQueryProperty Trim(string alias, string property)
        {
            return Trim(alias, OQL.Property(property));
        }

        /// <summary>
        /// The Upper family maps to UPPER with the same alias and name-conversion pattern.
        /// </summary>
        public static FormulaQueryProperty Upper(QueryProperty property)
        {
            return Upper(null, property);
        }

        public static FormulaQueryProperty Upper(string property)
        {
            return Upper(null, OQL.Property(property));
        }

        /// <summary>
        /// Full Upper overload; it checks the operand and fixes distinct to false.
        /// </summary>
        public static FormulaQueryProperty Upper(string alias, QueryProperty property)
        {
            if (QueryProperty.IsNull(property))
            {
                throw new ArgumentNullException("property");
            }

            return new FormulaQueryProperty("UPPER", alias, false, property);
        }

        public static FormulaQueryProperty Upper(string alias, string property)
        {
            return Upper(alias, OQL.Property(property));
        }

        /// <summary>
        /// The Lower family maps to LOWER with the same alias and name-conversion pattern.
        /// </summary>
        public static FormulaQueryProperty Lower(QueryProperty property)
        {
            return Lower(null, property);
        }

        public static FormulaQueryProperty Lower(string property)
        {
            return Lower(null, OQL.Property(property));
        }

        /// <summary>
        /// Full Lower overload; it checks the operand and fixes distinct to false.
        /// </summary>
        public static FormulaQueryProperty Lower(string alias, QueryProperty property)
        {
            if (QueryProperty.IsNull(property))
            {
                throw new ArgumentNullException("property");
            }

            return new FormulaQueryProperty("LOWER", alias, false, property);
        }

        public static FormulaQueryProperty Lower(string alias, string property)
        {
            return Lower(alias, OQL.Property(property));
        }

        public static FormulaQueryProperty NewId()
        {
            return NewId(null);
        }

        /// <summary>
        /// NEWID takes no operand, so only the function name and alias are passed.
        /// </summary>
        public static FormulaQueryProperty NewId(string alias)
        {
            return new FormulaQueryProperty("NEWID", alias);
        }

        #endregion

        #region 转换函数工厂

        /// <summary>
        /// Forms without a size or scale pass 0 for each, so Cast(p, t, 50) becomes Cast(null, p,
        /// t, 50, 0).
        /// </summary>
        public static FormulaQueryProperty Cast(QueryProperty sourceProperty, GeneralDbType targetType)
        {
            return Cast(null, sourceProperty, targetType, 0, 0);
        }

        public static FormulaQueryProperty Cast(string alias, QueryProperty sourceProperty, GeneralDbType targetType)
        {
            return Cast(alias, sourceProperty, targetType, 0, 0);
        }

        public static FormulaQueryProperty Cast(QueryProperty sourceProperty, GeneralDbType targetType, int size)
        {
            return Cast(null, sourceProperty, targetType, size, 0);
        }

        public static FormulaQueryProperty Cast(string alias, QueryProperty sourceProperty, GeneralDbType targetType, int size)
        {
            return Cast(alias, sourceProperty, targetType, size, 0);
        }

        public static FormulaQueryProperty Cast(QueryProperty sourceProperty, GeneralDbType targetType, int size, byte scale)
        {
            return Cast(null, sourceProperty, targetType, size, scale);
        }

        /// <summary>
        /// Full CAST overload; it checks the source and size, then builds the node.
        /// </summary>
        public static FormulaQueryProperty Cast(string alias, QueryProperty sourceProperty, GeneralDbType targetType, int size, byte scale)
        {
            if (QueryProperty.IsNull(sourceProperty))
            {
                throw new ArgumentNullException("sourceProperty");
            }

            // A size of 0 is allowed and is what the shorter overloads send; only negative sizes
            // are refused.
            if (size < 0)
            {
                throw new ArgumentOutOfRangeException("size");
            }

            if (scale < 0)
            {
                throw new ArgumentOutOfRangeException("scale");
            }

            // The target type is packed into a DbTypeQueryProperty together with size and scale,
            // and placed before the source operand.
            return new CastFormulaQueryProperty("CAST", alias, new DbTypeQueryProperty(targetType, size, scale), sourceProperty);
        }

        #endregion

        #region 全文检索相关错
        /// <summary>
        /// Searches the given properties with no entity list, which is passed on as null.
        /// </summary>
        public static StandaloneCondition FullTextSearch(string searchText, params SimpleQueryProperty[] propertis)
        {
            return FullTextSearch(searchText, null, propertis);
        }

        /// <summary>
        /// Each name is wrapped with OQL.Property into a new array of the same length before
        /// delegating.
        /// </summary>
        public static StandaloneCondition FullTextSearch(string searchText, params string[] propertis)
        {
            SimpleQueryProperty[] simpleProperties = new SimpleQueryProperty[propertis.Length];
            for (int i = 0; i < propertis.Length; i++)
                simpleProperties[i] = OQL.Property(propertis[i]);
            return FullTextSearch(searchText, null, simpleProperties);
        }

        /// <summary>
        /// Searches whole entities; the property list passed on is null.
        /// </summary>
        public static StandaloneCondition FullTextSearch(string searchText, params QueryEntity[] entities)
        {
            return FullTextSearch(searchText, entities, null);
        }
        /// <summary>
        /// The full-text node uses the FreeText name and is wrapped in a StandaloneCondition, so
        /// the result is used as a condition, not as a selected column.
        /// </summary>
        public static StandaloneCondition FullTextSearch(string searchText, QueryEntity[] entities, params SimpleQueryProperty[] propertis)
        {
            return new StandaloneCondition(new FullTextSearchQueryProperty("FreeText", searchText, entities, propertis));
        }
        #endregion

        #region RowNumber相关工厂
        /// <summary>
        /// The ordering items are passed through unchanged, with no check for an empty or null
        /// list.
        /// </summary>
        public static FormulaQueryProperty RowNumber(string alise, params OrderByItem[] orderByItems)
        {
            return new RowNumberQueryProperty("RowNumber", alise, orderByItems);
        }
        #endregion
    }
}
