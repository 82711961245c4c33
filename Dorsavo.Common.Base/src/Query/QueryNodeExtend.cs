/*
 * Provides the fluent API for building query chains. Each extension method creates the next node
 * and passes the current one as its predecessor, so a chain reads like
 * from.InnerJoin(...).On(...).Where(...).OrderBy(...). Which type each method extends fixes the
 * allowed clause order: From follows SelectNode or UpdateNode; joins follow FromNode or
 * JoinOnNode; On follows JoinNode; Where follows FromNode, JoinOnNode, UpdateNode or DeleteNode;
 * GroupBy, Having, OrderBy and Union follow their listed predecessors; Values follows InsertNode.
 * Most methods only construct a node, leaving validation to the node constructors.
 */
using System;
using System.Collections.Generic;
using Dorsavo.Query;

namespace Dorsavo.Query
{
    /// <summary>
    /// 查询操作节点的扩展类型
    /// </summary>
    public static class QueryNodeExtend
    {
        #region 对节点的操作的扩展

        #region SelectNode的扩展

        #region From 扩展
        /// <summary>
        /// Select 查询的 From 子句，扩展方法
        /// </summary>
        /// <param name="select">Select查询节点</param>
        /// <param name="name">实体名称</param>
        /// <returns></returns>
        public static FromNode From(this SelectNode select , string name)
        {
            // Goes through FromNode's overload chain, so the entity gets a null alias and no-lock
            // on.
            return new Dorsavo.Query.FromNode(select , name);
        }

        /// <summary>
        /// Select 查询的 From 子句，扩展方法
        /// </summary>
        /// <param name="select">Select查询节点</param>
        /// <param name="name">实体名称</param>
        /// <param name="alias">实体别名</param>
        /// <returns></returns>
        public static FromNode From(this SelectNode select , string name , string alias) 
        {
            // Alias given; no-lock still defaults to true via FromNode's three-argument overload.
            return new Dorsavo.Query.FromNode(select , name , alias);
        }

        /// <summary>
        /// Select 查询的 From 子句，扩展方法
        /// </summary>
        /// <param name="select">Select查询节点</param>
        /// <param name="name">实体名称</param>
        /// <param name="isNoLock">是否无锁运行</param>
        /// <returns></returns>
        public static FromNode From(this SelectNode select , string name , bool isNoLock)
        {
            // Lets the caller choose no-lock while the alias stays null.
            return new Dorsavo.Query.FromNode(select , name , isNoLock);
        }

        /// <summary>
        /// Select 查询的 From 子句，扩展方法
        /// </summary>
        /// <param name="select"></param>
        /// <param name="name"></param>
        /// <param name="alias"></param>
        /// <param name="isNoLock"></param>
        /// <returns></returns>
        public static FromNode From(this SelectNode select , string name , string alias ,bool isNoLock) 
        {
            // Full form; every FromNode entity setting comes from the caller.
            return new Dorsavo.Query.FromNode(select , name , alias , isNoLock);
        }

        /// <summary>
        /// Select 查询的 From 子句，扩展方法
        /// </summary>
        /// <param name="select">Select查询节点</param>
        /// <param name="body"></param>
        /// <param name="alias"></param>
        /// <returns></returns>
        public static FromNode From(this SelectNode select , QueryNode body , string alias) 
        {
            // Sub-query form: body becomes the new FromNode's Body with its Owner set to that
            // node, and the alias is stored on the FromNode because there is no entity.
            return new Dorsavo.Query.FromNode(select , body , alias);
        }

        /// <summary>
        /// Update 语句的 From 子句，扩展方法
        /// </summary>
        /// <param name="update">Update节点</param>
        /// <param name="name">实体名称</param>
        /// <returns></returns>
        public static FromNode From(this UpdateNode update , string name)
        {
            // UpdateNode reuses the same FromNode overloads, so an update's FROM entity also has
            // no-lock on by default.
            return new Dorsavo.Query.FromNode(update , name);
        }

        /// <summary>
        /// Update 语句的 From 子句，扩展方法
        /// </summary>
        /// <param name="update">Update节点</param>
        /// <param name="name">实体名称</param>
        /// <param name="alias">实体别名</param>
        /// <returns></returns>
        public static FromNode From(this UpdateNode update , string name , string alias)
        {
            // Update form with alias; no-lock is again defaulted to true by FromNode.
            return new Dorsavo.Query.FromNode(update , name , alias);
        }
        #endregion

        #region join


        /// <summary>
        /// Join 查询扩展方法，进行无操作符的内连接
        /// </summary>
        /// <param name="from">from 节点</param>
        /// <param name="name">实体名称</param>
        /// <returns></returns>
        public static Query.JoinNode InnerJoin(this FromNode from , string name) 
        {
            // Builds the entity with the one-argument QueryEntity constructor, unlike From, which
            // always passes an explicit no-lock flag.
            return new JoinNode(from , new QueryEntity(name) , JoinType.Inner);
        }

        /// <summary>
        /// Join 查询扩展方法，进行无操作符的内连接
        /// </summary>
        /// <param name="from">from 节点</param>
        /// <param name="name">实体名称</param>
        /// <param name="alias">别名</param>
        /// <returns></returns>
        public static Query.JoinNode InnerJoin(this FromNode from , string name , string alias)
        {
            // The alias goes into the QueryEntity, so JoinNode.Alias stays null for entity joins.
            return new JoinNode(from , new QueryEntity(name , alias) , JoinType.Inner);
        }

        /// <summary>
        /// Join 查询扩展方法，进行无操作符的内连接
        /// </summary>
        /// <param name="from">from 节点</param>
        /// <param name="body">子From节点</param>
        /// <param name="alias">别名</param>
        /// <returns></returns>
        public static JoinNode InnerJoin(this FromNode from , QueryNode body , string alias)
        {
            // Body form: a null body throws ArgumentNullException in the JoinNode constructor, and
            // the alias is stored on the JoinNode.
            return new Dorsavo.Query.JoinNode(from , body , alias , JoinType.Inner);
        }


        /// <summary>
        /// Join 查询扩展方法，进行无操作符的左连接
        /// </summary>
        /// <param name="from">from 节点</param>
        /// <param name="name">实体名称</param>
        /// <returns></returns>
        public static Query.JoinNode LeftJoin(this FromNode from , string name)
        {
            // Same three shapes as InnerJoin, differing only in passing JoinType.Left.
            return new Dorsavo.Query.JoinNode(from , new Query.QueryEntity(name) , Query.JoinType.Left);
        }

        /// <summary>
        /// Join 查询扩展方法，进行无操作符的左连接
        /// </summary>
        /// <param name="from">from 节点</param>
        /// <param name="name">实体名称</param>
        /// <param name="alias">别名</param>
        /// <returns></returns>
        public static Query.JoinNode LeftJoin(this FromNode from , string name , string alias) 
        {
            return new Dorsavo.Query.JoinNode(from , new Query.QueryEntity(name , alias) , Query.JoinType.Left);
        }

        /// <summary>
        /// Join 查询扩展方法，进行无操作符的左连接
        /// </summary>
        /// <param name="from">from 节点</param>
        /// <param name="body">子From节点</param>
        /// <param name="alias">别名</param>
        /// <returns></returns>
        public static JoinNode LeftJoin(this FromNode from , QueryNode body , string alias) 
        {
            return new Dorsavo.Query.JoinNode(from , body , alias , Query.JoinType.Left);
        }


        /// <summary>
        /// Join 查询扩展方法，进行无操作符的右连接
        /// </summary>
        /// <param name="from">from 节点</param>
        /// <param name="name">实体名称</param>
        /// <returns></returns>
        public static JoinNode RightJoin(this FromNode from , string name) 
        {
            // Same shapes again with JoinType.Right.
            return new Dorsavo.Query.JoinNode(from , new Query.QueryEntity(name) , JoinType.Right);
        }

        /// <summary>
        /// Join 查询扩展方法，进行无操作符的右连接
        /// </summary>
        /// <param name="from">from 节点</param>
        /// <param name="name">实体名称</param>
        /// <param name="alias">别名</param>
        /// <returns></returns>
        public static JoinNode RightJoin(this FromNode from , string name , string alias) 
        {
            return new Dorsavo.Query.JoinNode(from , new Query.QueryEntity(name , alias) , JoinType.Right);
        }

        /// <summary>
        /// Join 查询扩展方法，进行无操作符的右连接
        /// </summary>
        /// <param name="from">from 节点</param>
        /// <param name="body">子From节点</param>
        /// <param name="alias">别名</param>
        /// <returns></returns>
        public static JoinNode RightJoin(this FromNode from , QueryNode body , string alias) 
        {
            return new Dorsavo.Query.JoinNode(from , body , alias , JoinType.Right);
        }


        /// <summary>
        /// Join 查询扩展方法，进行无操作符的全连接
        /// </summary>
        /// <param name="from">from 节点</param>
        /// <param name="name">实体名称</param>
        /// <returns></returns>
        public static JoinNode FullJoin(this FromNode from , string name) 
        {
            // Same shapes again with JoinType.Full.
            return new Dorsavo.Query.JoinNode(from , new Query.QueryEntity(name) , JoinType.Full);
        }

        /// <summary>
        /// Join 查询扩展方法，进行无操作符的全连接
        /// </summary>
        /// <param name="from">from 节点</param>
        /// <param name="name">实体名称</param>
        /// <param name="alias">别名</param>
        /// <returns></returns>
        public static JoinNode FullJoin(this FromNode from , string name , string alias) 
        {
            return new Dorsavo.Query.JoinNode(from , new Query.QueryEntity(name , alias) , JoinType.Full);
        }

        /// <summary>
        /// Join 查询扩展方法，进行无操作符的全连接
        /// </summary>
        /// <param name="from">from 节点</param>
        /// <param name="body">子From节点</param>
        /// <param name="alias">别名</param>
        /// <returns></returns>
        public static JoinNode FullJoin(this FromNode from , QueryNode body , string alias) 
        {
            return new Dorsavo.Query.JoinNode(from , body , alias , JoinType.Full);
        }


        /// <summary>
        /// The JoinOnNode overloads let joins chain: after On(...) another join can start with the
        /// JoinOnNode as predecessor, e.g. from.InnerJoin("A").On(c1).LeftJoin("B").On(c2).
        /// </summary>
        public static JoinNode InnerJoin(this JoinOnNode joinOn , string name) 
        {
            return new Dorsavo.Query.JoinNode(joinOn , new Dorsavo.Query.QueryEntity(name) , JoinType.Inner);
        }

        public static JoinNode InnerJoin(this JoinOnNode joinOn , string name , string alias) 
        {
            return new Dorsavo.Query.JoinNode(joinOn , new Dorsavo.Query.QueryEntity(name , alias) , JoinType.Inner);
        }

        public static JoinNode InnerJoin(this JoinOnNode joinOn , QueryNode body , string alias) 
        {
            return new Dorsavo.Query.JoinNode(joinOn , body , alias , JoinType.Inner);
        }

        /// <summary>
        /// Left join after an ON condition, same entity and body shapes as the FromNode versions.
        /// </summary>
        public static JoinNode LeftJoin(this JoinOnNode joinOn , string name) 
        {
            return new Dorsavo.Query.JoinNode(joinOn , new Dorsavo.Query.QueryEntity(name) , JoinType.Left);
        }

        public static JoinNode LeftJoin(this JoinOnNode joinOn , string name , string alias) 
        {
            return new Dorsavo.Query.JoinNode(joinOn , new Dorsavo.Query.QueryEntity(name , alias) , JoinType.Left);
        }

        public static JoinNode LeftJoin(this JoinOnNode joinOn , QueryNode body , string alias) 
        {
            return new Dorsavo.Query.JoinNode(joinOn , body , alias , JoinType.Left);
        }

        /// <summary>
        /// Right join after an ON condition.
        /// </summary>
        public static JoinNode RightJoin(this JoinOnNode joinOn , string name) 
        {
            return new Dorsavo.Query.JoinNode(joinOn , new Dorsavo.Query.QueryEntity(name) , JoinType.Right);
        }

        public static JoinNode RightJoin(this JoinOnNode joinOn , string name , string alias) 
        {
            return new Dorsavo.Query.JoinNode(joinOn , new Dorsavo.Query.QueryEntity(name , alias) , JoinType.Right);
        }

        public static JoinNode RightJoin(this JoinOnNode joinOn , QueryNode body , string alias)
        {
            return new Dorsavo.Query.JoinNode(joinOn , body , alias , JoinType.Right);
        }

        /// <summary>
        /// Full join after an ON condition.
        /// </summary>
        public static JoinNode FullJoin(this JoinOnNode joinOn , string name) 
        {
            return new Dorsavo.Query.JoinNode(joinOn , new Dorsavo.Query.QueryEntity(name) , JoinType.Full);
        }

        public static JoinNode FullJoin(this JoinOnNode joinOn , string name , string alias) 
        {
            return new Dorsavo.Query.JoinNode(joinOn , new Dorsavo.Query.QueryEntity(name , alias) , JoinType.Full);
        }

        public static JoinNode FullJoin(this JoinOnNode joinOn , QueryNode body , string alias) 
        {
            return new Dorsavo.Query.JoinNode(joinOn , body , alias , JoinType.Full);
        }


        /// <summary>
        /// On is available only on a JoinNode; the condition may be any ExpressionBase, and a null
        /// one throws in the JoinOnNode constructor.
        /// </summary>
        public static Query.JoinOnNode On(this JoinNode join , Query.ExpressionBase conditon)
        {
            return new JoinOnNode(join , conditon);
        }
        #endregion

        #region where
        /// <summary>
        /// Each predecessor has two Where overloads, one for a single QueryCondition and one for a
        /// QueryConditionGroup, and both forward their argument unchanged to WhereNode.
        /// </summary>
        public static Query.WhereNode Where(this FromNode from, Query.QueryCondition condition)
        {
            return new Dorsavo.Query.WhereNode(from, condition);
        }

        public static Query.WhereNode Where(this FromNode from, Query.QueryConditionGroup conditions)
        {
            return new Dorsavo.Query.WhereNode(from, conditions);
        }

        /// <summary>
        /// Where after an ON condition, for filtering a joined query.
        /// </summary>
        public static Query.WhereNode Where(this JoinOnNode joinOn, Query.QueryCondition condition)
        {
            return new Dorsavo.Query.WhereNode(joinOn, condition);
        }

        public static Query.WhereNode Where(this JoinOnNode joinOn, Query.QueryConditionGroup conditions)
        {
            return new Dorsavo.Query.WhereNode(joinOn, conditions);
        }


        /// <summary>
        /// Update statements reuse the same WhereNode, with the UpdateNode as predecessor.
        /// </summary>
        public static Query.WhereNode Where(this Query.UpdateNode update, Query.QueryCondition condition) 
        {
            return new Dorsavo.Query.WhereNode(update, condition);
        }

        public static Query.WhereNode Where(this Query.UpdateNode update, Query.QueryConditionGroup conditions) 
        {
            return new Dorsavo.Query.WhereNode(update, conditions);
        }


        /// <summary>
        /// Delete statements likewise attach WhereNode directly to the DeleteNode.
        /// </summary>
        public static Query.WhereNode Where(this Query.DeleteNode delete, Query.QueryCondition condition)
        {
            return new Dorsavo.Query.WhereNode(delete, condition);
        }

        public static Query.WhereNode Where(this Query.DeleteNode delete, Query.QueryConditionGroup conditions)
        {
            return new Dorsavo.Query.WhereNode(delete, conditions);
        }
        #endregion
        #region OrderByNode
        /// <summary>
        /// Ordering can follow FromNode directly without a Where step; OrderByNode enforces a
        /// non-empty, alias-free item list.
        /// </summary>
        public static Query.OrderByNode OrderBy(this FromNode from , params Query.OrderByItem[] items) 
        {
            return new Dorsavo.Query.OrderByNode(from , items);
        }


        /// <summary>
        /// Ordering after a Where step.
        /// </summary>
        public static OrderByNode OrderBy(this WhereNode where , params OrderByItem[] items)
        {
            return new Dorsavo.Query.OrderByNode(where , items);
        }


        /// <summary>
        /// Ordering after grouping, with no Having step in between.
        /// </summary>
        public static Query.OrderByNode OrderBy(this GroupByNode groupBy, params Query.OrderByItem[] items)
        {
            return new Dorsavo.Query.OrderByNode(groupBy, items);
        }


        /// <summary>
        /// Ordering after a Having step, the latest point in the chain where OrderBy is offered.
        /// </summary>
        public static Query.OrderByNode OrderBy(this HavingNode having, params Query.OrderByItem[] items)
        {
            return new Dorsavo.Query.OrderByNode(having, items);
        }
        #endregion
        #region group by
        /// <summary>
        /// group by to return group node
        /// </summary>
        /// <param name="from"></param>
        /// <param name="properties"></param>
        /// <returns></returns>
        public static GroupByNode GroupBy(this FromNode from, params string[] properties)
        {
            // These checks run before any SimpleQueryProperty is built, so a null or empty name
            // list fails here rather than in GroupByNode.
            if (from == null)
                throw new ArgumentNullException("from");
            if (properties == null || properties.Length == 0)
                throw new ArgumentNullException("properties");
            List<QueryProperty> items = new List<QueryProperty>();
            // Each name becomes a SimpleQueryProperty in argument order; e.g. GroupBy("Dept",
            // "Year") yields two properties, and GroupByNode then rejects any that carries an
            // alias.
            foreach (string property in properties)
            {
                SimpleQueryProperty sp = new SimpleQueryProperty(property);
                items.Add(sp);
            }
            return new GroupByNode(from, items.ToArray());
        }


        /// <summary>
        /// The QueryProperty array is passed through unchanged, so the caller's array becomes
        /// GroupByNode.Groups.
        /// </summary>
        public static GroupByNode GroupBy(this FromNode from, params QueryProperty[] properties)
        {
            if (from == null)
                throw new ArgumentNullException("from");
            if (properties == null || properties.Length == 0)
                throw new ArgumentNullException("properties");
            return new GroupByNode(from, properties);
        }


        /// <summary>
        /// Same name-to-SimpleQueryProperty conversion as the FromNode string form, with the
        /// JoinOnNode as predecessor.
        /// </summary>
        public static GroupByNode GroupBy(this JoinOnNode joinOn, params string[] properties)
        {
            if (joinOn == null)
                throw new ArgumentNullException("joinOn");
            if (properties == null || properties.Length == 0)
                throw new ArgumentNullException("properties");
            List<QueryProperty> items = new List<QueryProperty>();
            foreach (string property in properties)
            {
                SimpleQueryProperty sp = new SimpleQueryProperty(property);
                items.Add(sp);
            }
            return new GroupByNode(joinOn, items.ToArray());
        }


        /// <summary>
        /// Passes the caller's properties through unchanged after the same null and empty checks.
        /// </summary>
        public static GroupByNode GroupBy(this JoinOnNode joinOn, params QueryProperty[] properties)
        {
            if (joinOn == null)
                throw new ArgumentNullException("joinOn");
            if (properties == null || properties.Length == 0)
                throw new ArgumentNullException("properties");
            return new GroupByNode(joinOn, properties);
        }


        /// <summary>
        /// After WhereNode only the QueryProperty form exists; there is no string overload for this
        /// predecessor.
        /// </summary>
        public static GroupByNode GroupBy(this WhereNode where, params QueryProperty[] properties)
        {
            if (where == null)
                throw new ArgumentNullException("where");
            if (properties == null || properties.Length == 0)
                throw new ArgumentNullException("properties");
            return new GroupByNode(where, properties);
        }
        #endregion
        #region having
        /// <summary>
        /// Having is offered only on GroupByNode, in single-condition and group forms that map to
        /// HavingNode's two constructors.
        /// </summary>
        public static Query.HavingNode Having(this GroupByNode groupBy, Query.QueryCondition condition) 
        {
            return new Dorsavo.Query.HavingNode(groupBy, condition);
        }

        public static Query.HavingNode Having(this GroupByNode groupBy, Query.QueryConditionGroup conditions)
        {
            return new Dorsavo.Query.HavingNode(groupBy, conditions);
        }
        #endregion
        #region union
        /// <summary>
        /// The two-argument Union passes false for optionAll; the bool overloads forward the
        /// caller's value.
        /// </summary>
        public static Query.UnionNode Union(this Query.FromNode from, Query.QueryNode body)
        {
            return new Dorsavo.Query.UnionNode(from, body, false);
        }

        public static Query.UnionNode Union(this Query.FromNode from, Query.QueryNode body, bool optionAll)
        {
            return new Dorsavo.Query.UnionNode(from, body, optionAll);
        }


        /// <summary>
        /// Union after a Where step, same optionAll handling.
        /// </summary>
        public static Query.UnionNode Union(this Query.WhereNode where, Query.QueryNode body)
        {
            return new Dorsavo.Query.UnionNode(where, body, false);
        }

        public static Query.UnionNode Union(this Query.WhereNode where, Query.QueryNode body, bool optionAll)
        {
            return new Dorsavo.Query.UnionNode(where, body, optionAll);
        }


        /// <summary>
        /// Union after an ON condition.
        /// </summary>
        public static Query.UnionNode Union(this Query.JoinOnNode joinOn, Query.QueryNode body)
        {
            return new Dorsavo.Query.UnionNode(joinOn, body, false);
        }

        public static Query.UnionNode Union(this Query.JoinOnNode joinOn, Query.QueryNode body, bool optionAll)
        {
            return new Dorsavo.Query.UnionNode(joinOn, body, optionAll);
        }


        /// <summary>
        /// Union on a UnionNode lets unions chain: a.Union(b).Union(c) builds a second UnionNode
        /// whose predecessor is the first.
        /// </summary>
        public static Query.UnionNode Union(this Query.UnionNode union, Query.QueryNode body)
        {
            return new Dorsavo.Query.UnionNode(union, body, false);
        }

        public static Query.UnionNode Union(this Query.UnionNode union, Query.QueryNode body, bool optionAll)
        {
            return new Dorsavo.Query.UnionNode(union, body, optionAll);
        } 
        #endregion

        #endregion

        #region InsertNode的扩展
        #region Values扩展

        /// <summary>
        /// 插入语句VALUE子句扩展方法
        /// </summary>
        /// <param name="insert">生成插入语句的插入节点</param>
        /// <param name="properties">需要插入值的列对象</param>
        /// <returns>插入VALUE子句节点</returns>
        public static InsertValuesNode Values(this InsertNode insert , params QueryProperty[] properties) 
        {
            // Typed form: the array goes to InsertValuesNode, which wraps it in a
            // ReadOnlyCollection without copying.
            return new InsertValuesNode(insert , properties);
        }

        /// <summary>
        /// 插入多条数据体的扩展方法
        /// </summary>
        /// <param name="insert">生成插入语句的插入节点</param>
        /// <param name="properties">需要插入值的列对象</param>
        /// <returns>插入VALUE子句节点</returns>
        public static InsertValuesNode Values(this InsertNode insert, params object[] properties)
        {
            // Mixed form: an argument that is already a QueryProperty is kept, and any other value
            // is converted through QueryProperty.GetQueryProperty into a ConstantQueryProperty.
            // For example, Values(1, "x", p) with p a QueryProperty yields two constants followed
            // by p. When every argument is statically a QueryProperty, the compiler picks the
            // typed overload instead.
            List<QueryProperty> list = new List<QueryProperty>();
            foreach (object i in properties) 
            {
                if (!(i is QueryProperty)) 
                {
                    ConstantQueryProperty item = QueryProperty.GetQueryProperty(i);
                    list.Add(item);
                }
                else 
                {
                    list.Add((QueryProperty)i);
                }
            }
            // The list keeps argument order, and its array becomes the node's values.
            return new InsertValuesNode(insert, list.ToArray());
        }
        #endregion
        #endregion

        #endregion
    }

}
