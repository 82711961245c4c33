using System.Collections.Generic;
using Dorsavo.Common;

namespace Dorsavo.Collections
{
    #region INamedObjectCollection
    /// <summary>
    /// 指示实现按名称命名的对象集合
    /// </summary>
    /// <typeparam name="T">集合中的对象类型，必须继承至INamedObject</typeparam>
    public interface INamedObjectCollection<T> : IEnumerable<T> where T : INamedObject
    {
        /// <summary>
        /// 集合中的对象数量
        /// </summary>
        int Count { get; }
        /// <summary>
        /// 是否包含指定的对象
        /// </summary>
        /// <param name="item">要检查的目标对象</param>
        /// <returns>若包含指示的对象则返回True，反之返回False</returns>
        bool Contains(T item);
        /// <summary>
        /// 按名称检查集合中是否包含指定的对象
        /// </summary>
        /// <param name="name">要检查的目标对象名称</param>
        /// <returns>若包含指示的对象则返回True，反之返回False</returns>
        bool Contains(string name);
        /// <summary>
        /// 按名称获取指示集合中该名称的对象，若成功返回True，若失败返回False，并将返回的item设置为Null
        /// </summary>
        /// <param name="name">要查找的对象名称</param>
        /// <param name="item">返回的结果对象</param>
        /// <returns>如果获取成功返回True，反之返回False</returns>
        bool TryGet(string name, out T item);
        /// <summary>
        /// 将集合中指定起始索引的对象逐个复制到数据中
        /// </summary>
        /// <param name="array">目标数据</param>
        /// <param name="arrayIndex">目标数据中的起始索引</param>
        void CopyTo(T[] array, int arrayIndex);
        /// <summary>
        /// 按从0开始的索引获取或设置集合中的对象，如果没找到则返回null
        /// </summary>
        /// <param name="index">从0开始的索引值</param>
        /// <returns>要获取或设置的对象</returns>
        T this[int index] { get; }
        /// <summary>
        /// 按指定的名称获取或设置集合中的对象，如果没找到则返回null
        /// </summary>
        /// <param name="name">要获取或设置的对象的名称</param>
        /// <returns>要获取或设置的对象</returns>
        T this[string name] { get; }
        /// <summary>
        /// 获取指定对象在集合中的索引
        /// </summary>
        /// <param name="item">目标对象</param>
        /// <returns>对象所在的索引值</returns>
        int IndexOf(T item);
        
    }
    #endregion

    /// <summary>
    /// 指示对象集合中要引发的事件的方法。
    /// </summary>
    /// <param name="sender">The source of the event. </param>
    /// <param name="e">被指的 <see cref="Dorsavo.Collections.NamedCollectionChangeEventArgs"/> 包含事件数据.</param>
    public delegate void NamedCollectionChangeEventHandler(object sender, NamedCollectionChangeEventArgs e);
}
