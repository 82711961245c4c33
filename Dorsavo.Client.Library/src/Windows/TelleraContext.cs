/*
 * Holds the named parameters a window is opened with, with keys matched ignoring case under the
 * current culture. WindowBase merges a caller's context into its own and reads "MENU_ID" from it
 * at load. GetId flattens the entries into a string, and Equals compares two contexts by that
 * string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorsavo.DataSource;

namespace Dorsavo.Windows
{
    /// <summary>
    /// 打开界面的环境参数类
    /// </summary>
    public sealed class TelleraContext
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public TelleraContext()
        {
            // With this comparer, "menu_id" and "MENU_ID" address the same entry.
            List = new Dictionary<string, object>(StringComparer.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// 获取环境变量列表值
        /// </summary>
        public IDictionary<string, object> List { get; private set; }

        /// <summary>
        /// 与其他环境变量值合并
        /// </summary>
        /// <param name="context">其他的环境变量</param>
        public void Merge(TelleraContext context)
        {
            if (context != null)
            {
                // Entries from the other context overwrite same-named entries here; a null context
                // leaves this one unchanged.
                foreach (var key in context.List.Keys)
                {
                    this[key] = context[key];
                }
            }
        }

        /// <summary>
        /// 获取或设置环境变量
        /// </summary>
        /// <param name="name">变量名</param>
        /// <returns>变量值</returns>
        public object this[string name]
        {
            get
            {
                object value;
                // A missing key yields null, just like a key stored with a null value.
                return List.TryGetValue(name, out value) ? value : null;
            }
            set
            {
                // Replaces the value of an existing key, otherwise adds a new entry, so the setter
                // never throws on duplicates.
                if (List.Keys.Contains(name))
                {
                    List[name] = value;
                }
                else
                {
                    List.Add(name, value);
                }
            }
        }

        /// <summary>
        /// 是否等于另外一个对象
        /// </summary>
        /// <param name="obj">另外一个对象</param>
        /// <returns>判断结果</returns>
        public bool Equals(TelleraContext obj)
        {
            return GetId() == obj.GetId();
        }

        /// <summary>
        /// 获取允许标示此对象的唯一的字符串值
        /// </summary>
        /// <returns>唯一字符数值</returns>
        public string GetId()
        {
            // Joins entries as key=value separated by "|" in the dictionary's enumeration order.
            // For example, A=1 and B=x give "A=1|B=x", and an empty context gives an empty string.
            string id = String.Empty;
            foreach (var item in List)
            {
                if (id != String.Empty)
                {
                    id += "|";
                }
                id += item.Key + "=" + DbValueConvert.ToString(item.Value);
            }
            return id;
        }
    }
}
