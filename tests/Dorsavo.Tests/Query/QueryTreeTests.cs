/*
 * Builds OQL query trees with the fluent builders, writes them through SerializeBase and reads
 * them back. Each tree is a chain of nodes linked by Previous, from the last clause back to the
 * Select node, so the tests walk it backwards and check each clause's content. A read-back tree
 * counts as equal when writing it again gives the same bytes as the first write. The last test
 * checks that the builders refuse shapes they do not support and that the reader refuses an
 * unregistered type name.
 */
using System;
using System.IO;
using System.Linq;
using Dorsavo.Query;
using Xunit;

namespace Dorsavo.Tests.Query
{
    public class QueryTreeTests
    {
        static byte[] Bytes(SerializeBase node)
        {
            return SerializeBase.SerializeObject(node).ToArray();
        }

        static SerializeBase RoundTrip(SerializeBase node, out byte[] written)
        {
            // The first write is kept so the caller can compare it with a second write of the
            // read-back tree.
            written = Bytes(node);
            // A fresh stream over the bytes starts at position 0, so the reader sees the whole
            // tree.
            return SerializeBase.DeserializeObject(new MemoryStream(written));
        }

        [Fact]
        public void SelectWithJoinWhereGroupOrderAndPagingReadsBackEqual()
        {
            // A sub-query that IN uses below; it reads back as a Where node inside the condition.
            var sub = OQL.Select("DEPT_ID").From("DEPT").Where(OQL.Property("ACTIVE") == 1);
            // The == and & operators on properties build conditions and condition groups rather
            // than evaluating anything.
            var select = OQL.Select(OQL.Property("a.DEPT_ID"), Formulas.Count("CNT", "a.USER_ID"))
                .From("SYS_USER", "a")
                .InnerJoin("DEPT", "d").On(OQL.Property("d.DEPT_ID") == OQL.Property("a.DEPT_ID"))
                .Where(OQL.Property("a.STATE").In(1, 2, 3)
                    & OQL.Property("a.CREATETIME").Between(new DateTime(2020, 1, 1), new DateTime(2020, 12, 31))
                    & OQL.Property("a.DEPT_ID").In(sub)
                    & OQL.Property("a.LEAVE_DATE").IsNull())
                .GroupBy(OQL.Property("a.DEPT_ID"))
                .Having(Formulas.Count(false, "a.USER_ID") > 2)
                .OrderBy(OQL.OrderBy("a.DEPT_ID", QuerySortType.Desc));

            byte[] written;
            // Paging wraps the whole select; start 10 and end 19 are kept as given, the end not
            // being below the start.
            var paging = (PagingNode)RoundTrip(OQL.Paging(select, 10, 19), out written);
            // Writing the read-back tree again must give exactly the bytes of the first write.
            Assert.Equal(written, Bytes(paging));
            Assert.Equal(10, paging.StartIndex);
            Assert.Equal(19, paging.EndIndex);

            var orderBy = (OrderByNode)paging.Select;
            Assert.Equal("a.DEPT_ID", orderBy.Items[0].Property.Name);
            Assert.Equal(QuerySortType.Desc, orderBy.Items[0].SortType);

            var having = (HavingNode)orderBy.Previous;
            // The > 2 becomes a GreaterThan condition on a COUNT formula with the constant 2 on
            // its right.
            Assert.Equal(CompareOperator.GreaterThan, having.Condition.Operator);
            Assert.Equal("COUNT", ((FormulaQueryProperty)having.Condition.Property).Name);
            Assert.Equal(2, ((ConstantQueryProperty)having.Condition.Right).Value);

            var groupBy = (GroupByNode)having.Previous;
            Assert.Equal("a.DEPT_ID", ((SimpleQueryProperty)groupBy.Groups[0]).Name);

            // ((In & Between) & In sub-query) & IS NULL
            var where = (WhereNode)groupBy.Previous;
            // The & operators group left to right, so the last condition sits on the right of the
            // outermost group.
            var isNull = (QueryCondition)where.Conditions.Right;
            Assert.Equal(CompareOperator.IsNull, isNull.Operator);
            Assert.Null(isNull.Right);
            var g2 = (QueryConditionGroup)where.Conditions.Left;
            var inSub = (QueryCondition)g2.Right;
            Assert.Equal(CompareOperator.In, inSub.Operator);
            // An IN with a sub-query keeps the sub-query's Where node as its right side.
            var subWhere = (WhereNode)inSub.Right;
            Assert.Equal("DEPT", ((FromNode)subWhere.Previous).Entity.Name);
            Assert.Equal(1, ((ConstantQueryProperty)subWhere.Condition.Right).Value);
            var g1 = (QueryConditionGroup)g2.Left;
            Assert.Equal(LogicalOperator.And, g1.Logic);
            var inList = (QueryCondition)g1.Left;
            // An IN list keeps its values in Values, not in Right.
            Assert.Equal(new object[] { 1, 2, 3 }, inList.Values.Select(v => ((ConstantQueryProperty)v).Value).ToArray());
            var between = (QueryCondition)g1.Right;
            Assert.Equal(CompareOperator.Between, between.Operator);
            var end = (ConstantQueryProperty)between.Values[1];
            Assert.Equal(new DateTime(2020, 12, 31), end.Value);
            // A DateTime constant is typed Date.
            Assert.Equal(GeneralDbType.Date, end.DbType);

            // Before the Where node come JoinOn, Join, From and Select, in that order when walking
            // back.
            var on = (JoinOnNode)where.Previous;
            var join = (JoinNode)on.Previous;
            Assert.Equal(JoinType.Inner, join.JoinType);
            Assert.Equal("d", join.JoinEntity.Alias);
            Assert.Equal("d.DEPT_ID", ((SimpleQueryProperty)((QueryCondition)on.OnCondition).Property).Name);
            var from = (FromNode)join.Previous;
            Assert.Equal("a", from.Entity.Alias);
            var head = (SelectNode)from.Previous;
            Assert.Equal("CNT", head.Properties[1].Alias);
        }

        [Fact]
        public void FormulaColumnsAndFullTextConditionReadBackEqual()
        {
            // Six select columns, each a different kind of formula or expression, so each kind is
            // written and read back.
            var select = OQL.Select(
                    Formulas.SimpleCase("STATE_NAME", OQL.Property("STATE"), OQL.Constant("other"),
                        Formulas.CaseItem(1, OQL.Constant("open")), Formulas.CaseItem(2, OQL.Constant("closed"))),
                    Formulas.Cast("CODE_TEXT", OQL.Property("CODE"), GeneralDbType.String, 20),
                    Formulas.GetDate("NOW"),
                    Formulas.RowNumber("RN", OQL.OrderBy("CODE", QuerySortType.Asc)),
                    OQL.Arithmetic("PRICE", 2, ArithmeticOperators.Mulit, "DOUBLE_PRICE"),
                    Formulas.SubString("CODE", 1, 3))
                .From("GOODS")
                .Where(Formulas.FullTextSearch("red car", "NAME", "NOTE") & (OQL.Property("CODE") == OQL.Parameter("CODE")));

            byte[] written;
            var where = (WhereNode)RoundTrip(select, out written);
            // The same byte comparison as above covers all six columns and the full-text
            // condition.
            Assert.Equal(written, Bytes(where));

            var columns = ((SelectNode)where.Previous.Previous).Properties;
            var caseColumn = (CaseFormulaQueryProperty)columns[0];
            Assert.Equal("STATE", ((SimpleQueryProperty)caseColumn.InputProperty).Name);
            // Case items keep their order: index 1 is the second item, 2 to closed.
            Assert.Equal("closed", ((ConstantQueryProperty)caseColumn.CaseItems[1].Then).Value);
            Assert.Equal("other", ((ConstantQueryProperty)caseColumn.ElseExpression).Value);
            var cast = (CastFormulaQueryProperty)columns[1];
            Assert.Equal(GeneralDbType.String, cast.TargetType.DbType);
            Assert.Equal(20, cast.TargetType.Size);
            Assert.IsType<SysDateFormulaQueryProperty>(columns[2]);
            Assert.Equal("RN", columns[3].Alias);
            var arithmetic = (ArithmeticQueryProperty)columns[4];
            Assert.Equal(ArithmeticOperators.Mulit, arithmetic.Operator);
            Assert.Equal(2, ((ConstantQueryProperty)arithmetic.Right).Value);
            var substring = (FormulaQueryProperty)columns[5];
            // Skipping the first argument, the column, leaves the two numbers 1 and 3 as
            // constants.
            Assert.Equal(new object[] { 1, 3 }, substring.Arguments.Skip(1).Select(a => ((ConstantQueryProperty)a).Value).ToArray());

            // A full-text search is not a comparison, so it stands alone as a StandaloneCondition
            // holding the expression.
            var fullText = (FullTextSearchQueryProperty)((StandaloneCondition)where.Conditions.Left).Expression;
            Assert.Equal("red car", fullText.SearchText);
            Assert.Equal(new[] { "NAME", "NOTE" }, fullText.Properties.Select(p => p.Name).ToArray());
            // No entities were named, so Entities reads back as null rather than as an empty list.
            Assert.Null(fullText.Entities);
            Assert.Equal("CODE", ((ParameterQueryProperty)((QueryCondition)where.Conditions.Right).Right).Name);
        }

        [Fact]
        public void UnsupportedTreesAreRefused()
        {
            var from = OQL.Select("CODE").From("GOODS");
            // ORDER BY and GROUP BY take no aliased columns.
            Assert.Throws<DesignException>(() => from.OrderBy(OQL.OrderBy(OQL.Property("CODE", "C"), QuerySortType.Asc)));
            Assert.Throws<DesignException>(() => from.GroupBy(OQL.Property("CODE", "C")));
            // A condition cannot be the source string of SUBSTRING.
            Assert.Throws<DesignException>(() => Formulas.SubString(OQL.Property("CODE") == 1, 1, 2));
            // A start index after the end index, 20 against 19, is out of range.
            Assert.Throws<ArgumentOutOfRangeException>(() => OQL.Paging(from, 20, 19));

            // A stream naming a type that is not registered is not read.
            var stream = new MemoryStream();
            // Only a type name is written; the reader fails on that name before reading anything
            // else.
            Dorsavo.Serializers.StoreBase.WriteString(stream, "Dorsavo.Query.UnknownNode");
            stream.Position = 0;
            Assert.Throws<TelleraException>(() => SerializeBase.DeserializeObject(stream));
        }
    }
}
