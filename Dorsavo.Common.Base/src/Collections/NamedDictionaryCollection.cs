/*
 * Stores name/value pairs in a collection keyed by name, giving dictionary-style access on top of
 * NamedObjectCollection. Each NameValuePair is an INamedObject whose Name is the key, so lookups
 * by name go through the base KeyedCollection, while IndexOf, Keys and Values walk the items in
 * index order. The indexers hide the base ones and return the bare value instead of the pair. A
 * missing name or out-of-range index reads as default(TValue) rather than throwing; only the
 * integer setter throws. Pair equality and hashing use the Name alone.
 */
using System;
using System.Collections.Generic;
using Dorsavo.Common;
using System.Collections.ObjectModel;

namespace Dorsavo.Collections
{
    public class NamedDictionaryCollection<TValue> : NamedObjectCollection<NameValuePair<TValue>>
    {
        #region 动态属性方法

        public void Add(string name, TValue value)
        {
            // Goes through KeyedCollection.Add, which throws ArgumentException if a pair with the
            // same name is already present.
            this.Add(new NameValuePair<TValue>(name, value));
        }

        public bool ContainsKey(string name)
        {
            return this.Contains(name);
        }

        public int IndexOf(string name)
        {
            // Linear scan by position, comparing names with ordinal string equality; returns -1
            // when no item matches.
            for (int i = 0; i < this.Items.Count; i++)
            {
                if (base[i].Name == name)
                {
                    return i;
                }
            }
            return -1;
        }

        public bool TryGetValue(string name, out TValue value)
        {
            NameValuePair<TValue> item;
            // A missing name leaves value at default(TValue), for example 0 for int, so the bool
            // result is the only way to tell absence from a stored default.
            if (this.TryGet(name, out item))
            {
                value = item.Value;
                return true;
            }
            else
            {
                value = default(TValue);
                return false;
            }
        }

        public IList<string> Keys
        {
            get
            {
                // Builds a fresh snapshot on every call, in index order; editing the returned list
                // does not change the collection.
                var keys = new Collection<string>();
                foreach (var item in this.Items)
                {
                    keys.Add(item.Name);
                }
                return keys;
            }
        }

        public IList<TValue> Values
        {
            get
            {
                // Also a new snapshot per call, with values in the same order as Keys.
                var values = new Collection<TValue>();
                foreach (var item in this.Items)
                {
                    values.Add(item.Value);
                }
                return values;
            }
        }

        #endregion


        public new TValue this[int index]
        {
            get
            {
                // Out-of-range reads return default(TValue) instead of throwing, while the setter
                // below does throw.
                if (index < 0 || index >= Count)
                {
                    return default(TValue);
                }
                return base[index].Value;
            }
            set
            {
                if (index < 0 || index >= Count)
                {
                    throw new ArgumentOutOfRangeException("index");
                }
                // Mutates the existing pair in place, so the base SetItem is not called for it.
                base[index].Value = value;
            }
        }

        public new TValue this[string key]
        {
            get
            {
                if (!this.Contains(key))
                {
                    return default(TValue);
                }
                return base[key].Value;
            }
            set
            {
                // Setting an unknown name first adds a pair holding a default value, then assigns
                // the value, so this setter works as add-or-update.
                if (!this.Contains(key))
                {
                    NameValuePair<TValue> item = new NameValuePair<TValue>(key);
                    base.Add(item);
                }
                base[key].Value = value;
            }
        }
    }


    public class NameValuePair<TValue> : INamedObject
    {
        public NameValuePair()
            : this(string.Empty)
        {
        }

        public NameValuePair(string name)
            : this(name, default(TValue))
        {
        }

        public NameValuePair(string name, TValue value)
        {
            Name = name;
            Value = value;
        }

        #region INamedObject 成员

        public string Name
        {
            get;
            private set;
        }

        private string _displayName;
        public string DisplayName
        {
            get
            {
                // Falls back to Name when no display name, or an empty one, has been set.
                if (string.IsNullOrEmpty(_displayName))
                {
                    return this.Name;
                }
                return _displayName;
            }
            set
            {
                _displayName = value;
            }
        }

        #endregion

        public TValue Value { get; set; }

        /// <summary>
        /// Two pairs are equal when their Names match; Value is not compared.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is NameValuePair<TValue>))
            {
                return false;
            }
            if (object.ReferenceEquals(this, obj))
            {
                return true;
            }
            if (this.Name == ((NameValuePair<TValue>)obj).Name)
            {
                return true;
            }
            return false;
        }

        public override int GetHashCode()
        {
            // The hash comes from Name alone, matching Equals, so Name must not be null here.
            return this.Name.GetHashCode();
        }

        public override string ToString()
        {
            // For Name "Age" and Value 30 this gives "Age: 30".
            return string.Concat(this.Name, ": ", Value);
        }
    }
}
