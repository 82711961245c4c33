using System.Collections.Generic;
using Dorsavo.Common;

namespace Dorsavo.Collections
{
    #region INamedObjectList
    /// <summary>
    /// 指示实现按名称命名的对象列表
    /// </summary>
    /// <typeparam name="T">集合中的对象类型，必须继承至INamedObject</typeparam>
    public interface INamedObjectList<T> : INamedObjectCollection<T>, IEnumerable<T> where T : INamedObject
    {
        /// <summary>
        /// 在末尾添加一个指定的对象
        /// </summary>
        /// <param name="item">要添加的对象</param>
        void Add(T item);
        /// <summary>
        /// 在指定的索引处插入一个指定的对象
        /// </summary>
        /// <param name="index">指定的索引位置</param>
        /// <param name="item">要添加的对象</param>
        void Insert(int index, T item);
        /// <summary>
        /// 清除集合中的所有数据
        /// </summary>
        void Clear();
        /// <summary>
        /// 从集合中移除指定的对象，如果集合中存在多个，只移除第一个
        /// </summary>
        /// <param name="item">要移除的对象</param>
        /// <returns>移除成功返回True，反之则返回False</returns>
        bool Remove(T item);
        /// <summary>
        /// 从集合中移除指定索引的对象
        /// </summary>
        /// <param name="index">要移除的对象索引</param>
        void RemoveAt(int index);
    }
    #endregion
}
