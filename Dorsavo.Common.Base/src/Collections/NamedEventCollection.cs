/*
 * Adds change notification to the name-keyed collection. Every insert, replace, remove and clear
 * raises CollectionChanging before the base collection is modified and CollectionChanged after it,
 * both with the same NamedCollectionChangeEventArgs instance. The args record the kind of change
 * plus NewIndex and OldIndex, using -1 for whichever index does not apply.
 * ObjectDictionaryCollection is a name-to-object dictionary built on NamedDictionaryCollection.
 */
using System;
using System.Collections.Generic;
using Dorsavo.Common;

namespace Dorsavo.Collections
{
    public class NamedEventCollection<T> : NamedObjectCollection<T> where T : INamedObject
    {
        public event NamedCollectionChangeEventHandler CollectionChanging;
        public event NamedCollectionChangeEventHandler CollectionChanged;

        protected virtual void OnCollectionChanging(NamedCollectionChangeEventArgs e)
        {
            if (CollectionChanging != null)
            {
                CollectionChanging(this, e);
            }
        }

        protected virtual void OnCollectionChanged(NamedCollectionChangeEventArgs e)
        {
            if (CollectionChanged != null)
            {
                CollectionChanged(this, e);
            }

        }

        #region 重载KeyedCollection父类的方法

        protected override void InsertItem(int index, T item)
        {
            // KeyedCollection.Add inserts at Count, so adding to a three-item collection reports
            // NewIndex 3.
            NamedCollectionChangeEventArgs e = new NamedCollectionChangeEventArgs(NamedCollectionChangeType.Add, index);
            OnCollectionChanging(e);
            // If the base call throws, CollectionChanged is not raised, although
            // CollectionChanging already was.
            base.InsertItem(index, item);
            OnCollectionChanged(e);
        }

        protected override void SetItem(int index, T item)
        {
            NamedCollectionChangeEventArgs e = new NamedCollectionChangeEventArgs(NamedCollectionChangeType.Replace, index);
            OnCollectionChanging(e);
            base.SetItem(index, item);
            OnCollectionChanged(e);
        }

        protected override void RemoveItem(int index)
        {
            // Removal reports the removed position as OldIndex and -1 as NewIndex.
            NamedCollectionChangeEventArgs e = new NamedCollectionChangeEventArgs(NamedCollectionChangeType.Remove, -1, index);
            OnCollectionChanging(e);
            base.RemoveItem(index);
            OnCollectionChanged(e);
        }

        protected override void ClearItems()
        {
            // Clear reports Reset with both indexes at -1; listeners get no per-item removal
            // events.
            NamedCollectionChangeEventArgs e = new NamedCollectionChangeEventArgs(NamedCollectionChangeType.Reset);
            OnCollectionChanging(e);
            base.ClearItems();
            OnCollectionChanged(e);
        }

        #endregion

    }

    public class NamedCollectionChangeEventArgs : EventArgs
    {
        private NamedCollectionChangeType changeType;
        private int newIndex;
        private int oldIndex;

        /// <summary>
        /// Both indexes default to -1.
        /// </summary>
        public NamedCollectionChangeEventArgs(NamedCollectionChangeType changeType)
            : this(changeType, -1, -1)
        {
        }

        public NamedCollectionChangeEventArgs(NamedCollectionChangeType changeType, int newIndex)
            : this(changeType, newIndex, -1)
        {
        }

        public NamedCollectionChangeEventArgs(NamedCollectionChangeType changeType, int newIndex, int oldIndex)
        {
            this.changeType = changeType;
            this.newIndex = newIndex;
            this.oldIndex = oldIndex;
        }

        public NamedCollectionChangeType ChangeType
        {
            get { return changeType; }
        }

        public int NewIndex
        {
            get { return newIndex; }
        }

        public int OldIndex
        {
            get { return oldIndex; }
        }
    }



    public class ObjectDictionaryCollection : NamedDictionaryCollection<object>
    {
    }
}
