/*
 * A formula property that also carries an optional ordered list of OrderByItem sort clauses. The
 * constructor hands name and alias to FormulaQueryProperty together with false and null.
 * Serialization writes the base data first, then a flag and the clauses, so a null list and an
 * empty list both survive a round trip.
 */
namespace Dorsavo.Query
{
    using System;
    using System.Collections.ObjectModel;
    using System.IO;

    internal sealed class RowNumberQueryProperty : FormulaQueryProperty
    {
        internal RowNumberQueryProperty() { }
        public RowNumberQueryProperty(string name, string alise, params OrderByItem[] orderByclauses)
            : base(name, alise, false, null)
        {
            if (orderByclauses != null)
            {
                // With no clauses, params gives an empty array and so an empty collection; an
                // explicit null leaves the property null. ReadOnlyCollection wraps the caller's
                // array without copying it, so later changes to that array show through.
                this.OrderByClauses = new ReadOnlyCollection<OrderByItem>(orderByclauses);
            }
        }

        /// <summary>
        /// 排序条件集合。
        /// </summary>
        public ReadOnlyCollection<OrderByItem> OrderByClauses { get; private set; }

        protected internal override void Serialize(Stream stream)
        {
            base.Serialize(stream);
            bool haveOrderBy = OrderByClauses != null;
            // Writes a presence flag so that Deserialize can tell a null list apart from an empty
            // one.
            Dorsavo.Serializers.StoreBase.WriteBool(stream, haveOrderBy);
            if (haveOrderBy)
            {
                Dorsavo.Serializers.StoreBase.WriteInt(stream, this.OrderByClauses.Count);
                foreach (var o in OrderByClauses)
                {
                    // Each clause is written as its type name followed by its data, mirroring how
                    // QueryConditionGroup stores its children.
                    Dorsavo.Serializers.StoreBase.WriteString(stream, o.GetType().FullName);
                    o.Serialize(stream);
                }
            }
        }

        protected internal override void Deserialize(Stream stream)
        {
            base.Deserialize(stream);

            bool haveOrderBy = Dorsavo.Serializers.StoreBase.ReadBool(stream);
            if (haveOrderBy)
            {
                int count = Dorsavo.Serializers.StoreBase.ReadInt(stream);
                // The count read from the stream sizes the array directly; a negative value would
                // make this allocation throw.
                OrderByItem[] items = new OrderByItem[count];
                for (int i = 0; i < count; i++)
                {
                    var typeName = Dorsavo.Serializers.StoreBase.ReadString(stream);
                    items[i] = SerializeBase.CreateInstance(typeName) as OrderByItem;
                    items[i].Deserialize(stream);
                }
                // When the flag is false, OrderByClauses keeps its default value of null.
                this.OrderByClauses = new ReadOnlyCollection<OrderByItem>(items);
            }
        }
    }
}
