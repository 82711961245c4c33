/*
 * Forwards dynamic-expression requests to a remote service through one connector created in the
 * static constructor and shared by every call. Each public method packs its arguments with
 * matching type names and sends them through Invoke.
 */
using Dorsavo.AppService;
using Dorsavo.DynamicConfigs;

namespace Dorsavo.AppServices
{
    public static class DynamicExprService
    {
        private static ConnectorBase _connector;
        static DynamicExprService()
        { 
            _connector = ConnectorBase.GetConnector();
        }

        public static T Invoke<T>(string methodName, string[] argumentTypes, params object[] arguments)
        {
            // The target name here is "DynamicExprService", with no leading I, and the first
            // connector argument is an empty string; only this string decides where calls go.
            return _connector.Invoke<T>(string.Empty, "DynamicExprService", methodName, argumentTypes, arguments);
        }

        /// <summary>
        /// 根据动态表达式架构，运算动态表达式
        /// </summary>
        /// <param name="exprId">动态表达式编号</param>
        /// <param name="tagConvertContext">标记变换上下文对象</param>
        /// <returns>返回表达式运算结果</returns>
        public static object Execute(string exprId, TagConvertContext tagConvertContext)
        {
            // The type names line up one-to-one with the arguments that follow, and
            // TagConvertContext is named by its full type name.
            return Invoke<object>("Execute", new string[] { "System.String", typeof(TagConvertContext).FullName }, exprId, tagConvertContext);
        }

        /// <summary>
        /// 获取表达架构配置表达式
        /// </summary>
        /// <param name="exprId">表达式编号</param>
        /// <returns>返回动态表达式</returns>
        public static string GetStatement(string exprId)
        {
            return Invoke<string>("GetStatement", new string[] { "System.String" }, exprId);
        }
    }
}
