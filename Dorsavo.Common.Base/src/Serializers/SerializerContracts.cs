using System;
using System.IO;
using System.Xml.Schema;

namespace Dorsavo.Serializers
{
    #region IObjectTypeToXsd接口声明
    /// <summary>
    /// 指示将对象类型转换为XSD架构的接口
    /// </summary>
    public interface IObjectTypeToXsd
    {
        /// <summary>
        /// 是否包含非公共成员
        /// </summary>
        bool IncludeNonPublic { get; set; }

        /// <summary>
        /// 是否自动查找列表的子类型
        /// </summary>
        bool AutoSearchListChildType { get; set; }

        /// <summary>
        /// 将指定类型转换为XSD架构
        /// </summary>
        /// <param name="pType">要转换的类型</param>
        /// <returns>XSD架构</returns>
        XmlSchema ToXsd(Type pType);

        /// <summary>
        /// 将指定类型转换为XSD架构
        /// </summary>
        /// <param name="pType">要转换的类型</param>
        /// <param name="pTypes">相关的类型集合</param>
        /// <returns>XSD架构</returns>
        XmlSchema ToXsd(Type pType, TypeCollection pTypes);
    }
    #endregion

    #region IStoreBase接口声明
    /// <summary>
    /// 指示可以保存到流及从流中读取的对象
    /// </summary>
    public interface IStoreBase
    {
        /// <summary>
        /// 保存当前对象到指定的流
        /// </summary>
        /// <param name="stream">指定的流</param>
        void SaveToStream(Stream stream);

        /// <summary>
        /// 从指定的流中读取当前对象
        /// </summary>
        /// <param name="stream">指定的流</param>
        void ReadFromStream(Stream stream);
    }
    #endregion

    #region IXmlSerializer接口声明
    /// <summary>
    /// 指示实现XML序列化的接口
    /// </summary>
    public interface IXmlSerializer
    {
        /// <summary>
        /// 是否包含非公共成员
        /// </summary>
        bool IncludeNonPublic { get; set; }

        /// <summary>
        /// 将对象序列化为XML
        /// </summary>
        /// <param name="pObject">要序列化的对象</param>
        /// <returns>XML字符串</returns>
        string Serialize(object pObject);

        /// <summary>
        /// 按指定的类型将对象序列化为XML
        /// </summary>
        /// <param name="pType">对象类型</param>
        /// <param name="pObject">要序列化的对象</param>
        /// <returns>XML字符串</returns>
        string Serialize(Type pType, object pObject);

        /// <summary>
        /// 将XML反序列化为指定类型的对象
        /// </summary>
        /// <typeparam name="T">对象类型</typeparam>
        /// <param name="pXml">XML字符串</param>
        /// <returns>反序列化的对象</returns>
        T Deserialize<T>(string pXml) where T : class, new();

        /// <summary>
        /// 将XML反序列化为指定类型的对象
        /// </summary>
        /// <param name="pType">对象类型</param>
        /// <param name="pXml">XML字符串</param>
        /// <returns>反序列化的对象</returns>
        object Deserialize(Type pType, string pXml);

        /// <summary>
        /// 将XML反序列化到指定的对象中
        /// </summary>
        /// <param name="pObject">目标对象</param>
        /// <param name="pXml">XML字符串</param>
        void Deserialize(object pObject, string pXml);
    }
    #endregion

    #region PropertySerializeMode枚举
    /// <summary>
    /// 属性序列化的方式
    /// </summary>
    public enum PropertySerializeMode
    {
        /// <summary>
        /// 序列化为XML节点
        /// </summary>
        ToXmlNode = 0,
        /// <summary>
        /// 序列化为XML属性
        /// </summary>
        ToXmlAttribute = 1
    }
    #endregion

    #region SerializeType枚举
    /// <summary>
    /// 序列化的数据类型
    /// </summary>
    public enum SerializeType
    {
        /// <summary>
        /// 空值
        /// </summary>
        Null = 0,
        /// <summary>
        /// 值类型
        /// </summary>
        Value = 1,
        /// <summary>
        /// DataTable
        /// </summary>
        DataTable = 10,
        /// <summary>
        /// DataSet
        /// </summary>
        DataSet = 11,
        /// <summary>
        /// TelleraDataTable
        /// </summary>
        TelleraDataTable = 12,
        /// <summary>
        /// TelleraDataSet
        /// </summary>
        TelleraDataSet = 13,
        /// <summary>
        /// 列表
        /// </summary>
        List = 20,
        /// <summary>
        /// 字典
        /// </summary>
        Dictionary = 21,
        /// <summary>
        /// 数组
        /// </summary>
        Array = 22,
        /// <summary>
        /// 实现IStoreBase的对象
        /// </summary>
        IStoreBase = 30,
        /// <summary>
        /// 流
        /// </summary>
        Stream = 31,
        /// <summary>
        /// JSON对象
        /// </summary>
        JsonObject = 40,
        /// <summary>
        /// 异常
        /// </summary>
        Exception = 32
    }
    #endregion
}
