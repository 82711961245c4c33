/*
 * Represents a HAVING step after a previous node. It holds either a single condition or a
 * condition group, and each constructor sets only one of the two, leaving the other null.
 * Serialize writes a presence flag followed by type name and payload for Condition, then the same
 * for Conditions. Deserialize reads both flags in that order, so either or both may come back
 * null.
 */
using System;
using System.IO;

using Dorsavo.Serializers;

namespace Dorsavo.Query
{
    public sealed class HavingNode : QueryNode 
    {
        internal HavingNode() { }

        #region 构造函数
        /// <summary>
        /// Single-condition form; Conditions stays null and is written as a false flag.
        /// </summary>
        internal HavingNode(QueryNode pre , QueryCondition condition) : base(pre) 
        {
            if (condition == null)
                throw new ArgumentNullException("condition");
            this.Condition = condition;
        }

        /// <summary>
        /// Group form; Condition stays null and is written as a false flag.
        /// </summary>
        internal HavingNode(QueryNode pre, QueryConditionGroup conditions) : base(pre)
        {
            if (conditions == null)
                throw new ArgumentNullException("conditions");
            this.Conditions = conditions;
        }
        #endregion

        public QueryCondition Condition { get; private set; }

        public QueryConditionGroup Conditions { get; private set; }

        #region 序列化和反序列化
        /// <summary>
        /// target  serialize
        /// </summary>
        /// <param name="stream">target store stream</param>
        protected internal override void Serialize(Stream stream)
        {
            base.Serialize(stream);

            // The flag is written even when Condition is null so the reader knows whether a type
            // name follows; without it the next bool in the stream would be misread as part of
            // this entry.
            StoreBase.WriteBool(stream, Condition != null);
            if (Condition != null)
            {
                StoreBase.WriteString(stream, Condition.GetType().FullName);
                Condition.Serialize(stream);
            }
            StoreBase.WriteBool(stream, Conditions != null);
            if (Conditions != null) 
            {
                StoreBase.WriteString(stream, Conditions.GetType().FullName);
                Conditions.Serialize(stream);
            }
        }

        /// <summary>
        /// target deserialize
        /// </summary>
        /// <param name="stream">target read stream</param>
        protected internal override void Deserialize(Stream stream)
        {
            base.Deserialize(stream);

            if (StoreBase.ReadBool(stream))
            {
                string fullname;
                fullname = StoreBase.ReadString(stream);
                this.Condition = (QueryCondition)SerializeBase.CreateInstance(fullname);
                this.Condition.Deserialize(stream);
            }
            // Read second to match the write order in Serialize; swapping the two blocks would
            // decode a condition as a group.
            if (StoreBase.ReadBool(stream))
            {
                string fullname;
                fullname = StoreBase.ReadString(stream);
                this.Conditions = (QueryConditionGroup)SerializeBase.CreateInstance(fullname);
                this.Conditions.Deserialize(stream);
            }
        }
        #endregion
    }
}
