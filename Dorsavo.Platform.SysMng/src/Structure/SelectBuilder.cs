using System.Collections.Generic;
using Dorsavo.Query;

namespace Dorsavo.Structure
{
    /// <summary>
    /// 条件比较方式
    /// </summary>
    public enum OP
    {
        EQ = CompareOperator.Equal
    }

    /// <summary>
    /// 单表查询构造器: one entity, an optional condition and ascending sort columns, handed to
    /// QueryService as the equivalent OQL query.
    /// </summary>
    public class SelectBuilder
    {
        private string _entityName;
        private QueryCondition _where;
        private readonly List<OrderByItem> _orderBy = new List<OrderByItem>();

        public void SelectFrom(string entityName)
        {
            this._entityName = entityName;
        }

        /// <summary>
        /// Replaces any earlier condition; the value goes into the query as a constant.
        /// </summary>
        public void SetWhere(string propertyName, OP oper, object value)
        {
            this._where = new QueryCondition(OQL.Property(propertyName), OQL.Constant(value), (CompareOperator)oper);
        }

        public void AddOrderBy(string propertyName)
        {
            this._orderBy.Add(OQL.OrderBy(propertyName, QuerySortType.Asc));
        }

        private QueryNode ToQueryNode()
        {
            FromNode from = OQL.SelectFrom(this._entityName);
            if (this._where == null)
            {
                return (this._orderBy.Count == 0) ? (QueryNode)from : from.OrderBy(this._orderBy.ToArray());
            }
            WhereNode where = from.Where(this._where);
            return (this._orderBy.Count == 0) ? (QueryNode)where : where.OrderBy(this._orderBy.ToArray());
        }

        public static implicit operator QueryNode(SelectBuilder builder)
        {
            return builder.ToQueryNode();
        }
    }
}
