using Dorsavo.AppService;

namespace Dorsavo.AppServices
{
    /// <summary>
    /// Client proxy for the remote payment service that returns signed payment data and checks
    /// whether a payment has been made.
    /// </summary>
    public static class DorsavoPayService
    {
        private static ConnectorBase _connector;
        static DorsavoPayService()
        {
            _connector = ConnectorBase.GetConnector();
        }

        /// <summary>
        /// Calls go to the service name "IDorsavoPayService"; renaming the class does not affect
        /// it, but changing this string does.
        /// </summary>
        public static T Invoke<T>(string methodName, string[] argumentTypes, params object[] arguments)
        {
            return _connector.Invoke<T>(string.Empty, "IDorsavoPayService", methodName, argumentTypes, arguments);
        }

        /// <summary>
        /// 【支付宝支付】按核心系统编号获取支付宝支付签名数据包
        /// </summary>
        /// <param name="sysId">核心系统编号</param>
        /// <param name="bizContent">交易数据</param>
        /// <returns>返回交易签名</returns>
        public static string AliPayGetSignInfo(int sysId, string bizContent)
        {
            // The type names "System.Int32" and "System.String" must stay in step with the int and
            // string arguments, or the server cannot match the method.
            return Invoke<string>("AliPayGetSignInfo", new string[] { "System.Int32", "System.String" }, sysId, bizContent);
        }

        /// <summary>
        /// 【支付宝支付】按核心系统编号和使用用户编号，检查支付宝支付交易是否支付成功
        /// </summary>
        /// <param name="sysId">核心系统编号</param>
        /// <param name="userId">使用用户编号</param>
        /// <param name="paymentId">支付宝支付交易编号</param>
        /// <returns>如果支付交易状态为支付成功，返回true，否则，返回false</returns>
        public static bool AliPayIsPaid(int sysId, string userId, string paymentId)
        {
            // The payment check is made with the user id; it returns false unless the server
            // reports the payment as paid.
            return Invoke<bool>("AliPayIsPaid", new string[] { "System.Int32", "System.String", "System.String" }, sysId, userId, paymentId);
        }

        /// <summary>
        /// 【微信支付】按核心系统编号获取微信支付签名数据包
        /// </summary>
        /// <param name="sysId">核心系统编号</param>
        /// <param name="bizContent">交易数据</param>
        /// <returns>返回交易签名</returns>
        public static string WXPayGetSignInfo(int sysId, string bizContent)
        {
            return Invoke<string>("WXPayGetSignInfo", new string[] { "System.Int32", "System.String" }, sysId, bizContent);
        }

        /// <summary>
        /// 【微信支付】按核心系统编号和使用用户编号，检查微信支付交易是否支付成功
        /// </summary>
        /// <param name="sysId">核心系统编号</param>
        /// <param name="userId">使用用户编号</param>
        /// <param name="paymentId">微信支付交易编号</param>
        /// <returns>如果支付交易状态为支付成功，返回true，否则，返回false</returns>
        public static bool WXPayIsPaid(int sysId, string userId, string paymentId)
        {
            // Same contract as AliPayIsPaid, using the WeChat Pay method name on the server.
            return Invoke<bool>("WXPayIsPaid", new string[] { "System.Int32", "System.String", "System.String" }, sysId, userId, paymentId);
        }
    }
}
