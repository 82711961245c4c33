using System;
using System.Data;

namespace Dorsavo.DataEntity
{
    #region DataStatus-数据状态枚举
    /// <summary>
    /// 指示在将 DataRow 应用到数据表时相应的状态。
    /// </summary>
    public enum DataStatus
    {
        /// <summary>
        /// 记录为原始记录，原始状态
        /// </summary>
        Original = 0,
        /// <summary>
        /// 已被编辑
        /// </summary>
        Changed = 1
    }

    #endregion

    #region IDataChanged接口声明

    /// <summary>
    /// 指示对象是否被修改的接口
    /// </summary>
    public interface IDataChanged
    {
        /// <summary>
        /// 获取数据的状态。
        /// </summary>
        /// <returns>
        /// DataStatus Enumeration
        /// </returns>
        /// <filterpriority>2</filterpriority>
        DataStatus DataStatus { get; }
        /// <summary>
        /// 数据状态发生更改时的事件
        /// </summary>
        event EventHandler DataStatusChanged;
    }
    #endregion

    #region IDynamicData接口声明

    /// <summary>
    /// 指示实现原数据访问的通用对象
    /// </summary>
    public interface IDynamicData : IDynamicEntity
    {

        /// <summary>
        /// 表名称
        /// </summary>
        string TableName { get; set; }

        /// <summary>
        /// 主键，可以多个
        /// </summary>
        string[] PrimaryKey { get; set; }

        /// <summary>
        /// 如果是新增的，那么使用更新的存储过程（存储过程带@OldID参数）
        /// </summary>
        bool InsertAsUpdate { get; set; }

        /// <summary>
        /// 序列化时，忽略的列
        /// </summary>
        string[] IgnoreColumns { get; set; }
    }
    #endregion
}
