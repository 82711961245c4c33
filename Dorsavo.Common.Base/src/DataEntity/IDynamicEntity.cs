using System;
using System.ComponentModel;
using System.Data;
using Dorsavo.Collections;
using Dorsavo.Serializers;

namespace Dorsavo.DataEntity
{
    /// <summary>
    /// 表示处理属性改变前事件的方法
    /// </summary>
    /// <param name="sender">事件源</param>
    /// <param name="e">事件数据</param>
    public delegate void TelleraPropertyChangingEventHandler(object sender, TelleraPropertyChangingEventArgs e);

    /// <summary>
    /// 指示对象需要处理属性的改变通知
    /// </summary>
    public interface ITelleraNotifyPropertyChanging
    {
        /// <summary>
        /// 属性改变前时引发
        /// </summary>
        event TelleraPropertyChangingEventHandler PropertyChanging;
    }

    #region IDynamicEntity接口声明

    /// <summary>
    /// 指示实现值对象的通用对象
    /// </summary>
    public interface IDynamicEntity : ITelleraNotifyPropertyChanging, INotifyPropertyChanged, ISupportInitialize, ICloneable, IStoreBase
    {
        /// <summary>
        /// 通过完整的属性名称获取属性的值，并通过完整的属性名称设置通过完整的属性名称获取属性的值
        /// </summary>
        object this[string propertyName] { get; set; }

        /// <summary>
        /// 获取登记的数据状态
        /// </summary>
        DataRowState RowState { get; }

        /// <summary>
        /// 保存任何关联辅助数据
        /// </summary>
        object Tag { get; set; }

        /// <summary>
        /// 标示实体是只读的状态
        /// </summary>
        bool IsReadOnly { get; set; }

        /// <summary>
        /// 父级实体对象
        /// </summary>
        IDynamicEntity ParentEntity { get; }

        /// <summary>
        /// 子级实体的列表
        /// </summary>
        TelleraObservableCollection<IDynamicEntity> Children { get; }

        /// <summary>
        /// 把当前状态的数据认为是最新的原始数据
        /// </summary>
        void AcceptChanges();
        /// <summary>
        /// 放弃当前状态的改变，恢复到最原始的数据状态
        /// </summary>
        void RejectChanges();

        /// <summary>
        /// 标示实体是只读的状态
        /// </summary>
        /// <param name="dest">目标对象, 例如IDynamicEntity 的派生类或者DataRow, 不要使用基类IDynamicEntity</param>
        /// <param name="isInit"> [可选 默认FALSE]则当前实体对象将会处于修改的状态, 反之则被认为是初始状态</param>
        /// <param name="ignoreProps">其中要忽略指定属性, 指定的属性不进行互相拷贝</param>
        /// <returns>一个对象是否复制完成</returns>
        bool CopyTo(object dest, bool isInit = false, params string[] ignoreProps);

    }
    #endregion
}
