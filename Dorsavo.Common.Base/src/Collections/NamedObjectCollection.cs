/*
 * Keys a KeyedCollection by each item's Name and adds a non-throwing lookup. The
 * INamedObjectCollection indexer uses that lookup, so a missing name there yields default(T).
 */
using System;
using Dorsavo.Common;
using System.Collections.ObjectModel;
using System.Collections.Generic;

namespace Dorsavo.Collections
{
    [Serializable]
    public class NamedObjectCollection<T> : KeyedCollection<string, T>, INamedObjectCollection<T> where T : INamedObject
    {
        #region IItemCollection<T> 成员

        public bool TryGet(string name, out T item)
        {
            // A null name returns false here instead of the ArgumentNullException a keyed lookup
            // would throw.
            if (name == null)
            {
                item = default(T);
                return false;
            }
            // Dictionary is null while KeyedCollection has no lookup table built, so the items are
            // scanned using the same Comparer the table would use.
            if (Dictionary == null)
            {
                foreach (T listItem in this.Items)
                {
                    if (Comparer.Equals(GetKeyForItem(listItem), name))
                    {
                        item = listItem;
                        return true;
                    }
                }
                item = default(T);
                return false;
            }
            else
            {
                return Dictionary.TryGetValue(name, out item);
            }
        }

        #endregion

        #region 子类重写和新方法

        protected override string GetKeyForItem(T item)
        {
            return item.Name;
        }

        #endregion


        #region INamedObjectCollection<T> 成员

        bool INamedObjectCollection<T>.Contains(string name)
        {
            return this.Contains(name);
        }

        T INamedObjectCollection<T>.this[string name]
        {
            get
            {
                // Unlike the public string indexer, which throws KeyNotFoundException, this
                // returns default(T) for an unknown name.
                T item;
                TryGet(name, out item);
                return item;
            }
        }

        #endregion
    }

}
