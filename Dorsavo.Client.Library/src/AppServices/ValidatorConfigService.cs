/*
 * Sends a ValidatorContext to the remote "IValidatorConfigService" through a connector created
 * once in the static constructor, and returns its untyped answer.
 */
using Dorsavo.AppService;
using Dorsavo.DynamicConfigs;

namespace Dorsavo.AppServices
{
    public static class ValidatorConfigService
    {
        private static ConnectorBase _connector;
        static ValidatorConfigService()
        { 
            _connector = ConnectorBase.GetConnector();
        }

        public static T Invoke<T>(string methodName, string[] argumentTypes, params object[] arguments)
        {
            return _connector.Invoke<T>(string.Empty, "IValidatorConfigService", methodName, argumentTypes, arguments);
        }

        /// <summary>
        /// 根据动态验证器上下文，验证动态表达式
        /// </summary>
        /// <param name="context">动态验证器上下文</param>
        /// <returns>如果成功，返回空，如果失败，返回错误消息。</returns>
        public static object Validate(ValidatorContext context)
        {
            // The one-element type array matches the single context argument; a second parameter
            // would need its own type name in the same position.
            return Invoke<object>("Validate", new string[] { typeof(ValidatorContext).FullName }, context);
        }
    }
}
