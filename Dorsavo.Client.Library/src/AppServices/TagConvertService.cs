/*
 * Forwards tag requests to the remote "ITagConvertService" through one connector created in the
 * static constructor and reused by every call. GetTagNames returns a category's tag names as
 * TextValueItem entries, and Execute sends a whole TagConvertContext and hands back the untyped
 * result.
 */
using Dorsavo.AppService;
using Dorsavo.DynamicConfigs;
using Dorsavo.Utils;
using System.Collections.Generic;

namespace Dorsavo.AppServices
{
    public static class TagConvertService
    {
        private static ConnectorBase _connector;
        static TagConvertService()
        { 
            _connector = ConnectorBase.GetConnector();
        }

        public static T Invoke<T>(string methodName, string[] argumentTypes, params object[] arguments)
        {
            // Renaming this class leaves the target untouched; only the service-name string
            // decides where calls go.
            return _connector.Invoke<T>(string.Empty, "ITagConvertService", methodName, argumentTypes, arguments);
        }

        /// <summary>
        /// 按核心系统准备和标记类别获取该类别的标记名集合
        /// </summary>
        /// <param name="sysId">核心系统编号</param>
        /// <param name="typeKey">标记类别KEY</param>
        /// <returns>TagName标记名列表。</returns>
        public static List<TextValueItem> GetTagNames(int sysId, string typeKey)
        {
            return Invoke<List<TextValueItem>>("GetTagNames", new string[] { "System.Int32", "System.String" }, sysId, typeKey);
        }

        /// <summary>
        /// 根据动态变量上下文，转换标记内容
        /// </summary>
        /// <param name="context">动态变量上下文</param>
        /// <returns>返回转换结果</returns>
        public static object Execute(TagConvertContext context)
        {
            // One type name for the single argument; adding a parameter means adding its type name
            // in the same position.
            return Invoke<object>("Execute", new string[] { typeof(TagConvertContext).FullName }, context);
        }
    }
}
