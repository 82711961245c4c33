/*
 * Checks that SelectBuilder turns a table, an equality filter and a sort column into a clause
 * chain that is walked backward through Previous.
 */
using Dorsavo.Query;
using Dorsavo.Structure;
using Xunit;

namespace Dorsavo.Tests.SysMng
{
    public class SelectBuilderTests
    {
        [Fact]
        public void RegionQueryFiltersByEnterpriseAndSortsByCode()
        {
            SelectBuilder sb = new SelectBuilder();
            sb.SelectFrom("SYS_CITYCODE");
            sb.SetWhere("ENT_CODE", OP.EQ, "E01");
            sb.AddOrderBy("CITY_CODE");

            OrderByNode orderBy = Assert.IsType<OrderByNode>((QueryNode)sb);
            Assert.Equal("CITY_CODE", orderBy.Items[0].Property.Name);
            // AddOrderBy given only a column name is expected to sort ascending.
            Assert.Equal(QuerySortType.Asc, orderBy.Items[0].SortType);
            WhereNode where = Assert.IsType<WhereNode>(orderBy.Previous);
            Assert.Equal(CompareOperator.Equal, where.Condition.Operator);
            Assert.Equal("ENT_CODE", ((SimpleQueryProperty)where.Condition.Property).Name);
            // The compared value is held as a constant operand, not as a column.
            Assert.Equal("E01", Assert.IsType<ConstantQueryProperty>(where.Condition.Right).Value);
            Assert.Equal("SYS_CITYCODE", Assert.IsType<FromNode>(where.Previous).Entity.Name);
        }
    }
}
