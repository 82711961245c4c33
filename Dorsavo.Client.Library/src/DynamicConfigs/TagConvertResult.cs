/*
 * Flattens an object's readable, non-indexed properties into a case-insensitive dictionary keyed
 * by property name, so the result can be stored through StoreBase. Reference-typed values become
 * nested instances, while a PythonDictionary value is spread out, its keys becoming entries here
 * instead of the property name. A per-thread list of objects on the current conversion path turns
 * a cycle into null. SaveToStream and ReadFromStream write and read the entries in the same
 * count-then-pairs order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Dorsavo.Serializers;
using IronPython.Runtime;

namespace Dorsavo.DynamicConfigs
{
    public class TagConvertResult : IStoreBase
    {
        private Dictionary<string, object> _dicts;

        /// <summary>
        /// Starts null on each thread, so ConvertNested creates it on first use.
        /// </summary>
        [ThreadStatic]
        private static List<object> _converting;

        /// <summary>
        /// Matches by reference, not Equals, so distinct but equal objects still convert; the
        /// finally pops the last entry so the list tracks recursion depth even if a constructor
        /// throws.
        /// </summary>
        private static object ConvertNested(object item)
        {
            if (_converting == null) _converting = new List<object>();
            foreach (var seen in _converting)
            {
                if (ReferenceEquals(seen, item)) return null;
            }
            _converting.Add(item);
            try
            {
                return new TagConvertResult(item);
            }
            finally
            {
                _converting.RemoveAt(_converting.Count - 1);
            }
        }

        public TagConvertResult()
        {
            // Keys ignore case under the current culture, so "Name" and "NAME" reach the same
            // entry.
            _dicts = new Dictionary<string, object>(StringComparer.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// Flattens other at once; other must not be null, since CopyPropertiesFrom reads its type.
        /// </summary>
        public TagConvertResult(object other) : this()
        {
            CopyPropertiesFrom(other);
        }

        public Dictionary<string, object> InternalDicts
        {
            get { return _dicts; }
            set { _dicts = value; }
        }

        /// <summary>
        /// A missing key reads as null, just like a key stored with a null value.
        /// </summary>
        public object this[string propertyName]
        {
            get
            {
                object val;
                if (!_dicts.TryGetValue(propertyName, out val))
                {
                    return null;
                }
                else
                {
                    return val;
                }
            }
            set
            {
                _dicts[propertyName] = value;
            }
        }

        /// <summary>
        /// True only for non-null reference-type values other than string; these are the values
        /// that get flattened into nested results instead of being stored as they are.
        /// </summary>
        internal static bool IsClass(object other)
        {
            if (other == null) return false;
            if (other is string || other is Guid) return false;
            if (!other.GetType().IsClass)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Non-public properties are read too. Later writes overwrite earlier ones, so a
        /// PythonDictionary key that matches another property name keeps whichever value is written
        /// last.
        /// </summary>
        internal void CopyPropertiesFrom(object other)
        {
            PropertyInfo[] propertyInfos = other.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            foreach (PropertyInfo pro in propertyInfos)
            {
                // Indexed properties are skipped because GetValue passes no index arguments.
                if (!pro.CanRead || pro.GetIndexParameters().Length > 0) continue;
                var val = pro.GetValue(other, null);
                if (IsClass(val))
                {
                    var dict = val as PythonDictionary;
                    if (dict != null)
                    {
                        foreach (string key in dict.Keys)
                        {
                            var item = dict[key];
                            if (IsClass(item))
                            {
                                // An object already being converted further up is stored as null,
                                // so an object graph that refers back to itself still ends.
                                _dicts[key] = ConvertNested(item);
                            }
                            else
                            {
                                _dicts[key] = item;
                            }
                        }
                    }
                    else
                    {
                        _dicts[pro.Name] = ConvertNested(val);
                    }
                }
                else
                {
                    _dicts[pro.Name] = val;
                }
            }
        }

        public void SaveToStream(Stream stream)
        {
            // Layout is an int count, then each key string followed by its value in StoreBase's
            // value format.
            StoreBase.WriteInt(stream, _dicts.Count);
            foreach (var item in _dicts)
            {
                StoreBase.WriteString(stream, item.Key);
                StoreBase.WriteValue(stream, item.Value);
            }
        }

        public void ReadFromStream(Stream stream)
        {
            var count = StoreBase.ReadInt(stream);
            // Old entries are dropped first; Add throws if the stream holds two keys equal when
            // case is ignored.
            _dicts.Clear();
            for (int i = 0; i < count; i++)
            {
                var key = StoreBase.ReadString(stream);
                var val = StoreBase.ReadValue(stream, (object)null);
                _dicts.Add(key, val);
            }
        }
    }
}
