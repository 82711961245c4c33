/*
 * Offers static wrappers for the remote "QRCodeService". Each method packs the .NET type names and
 * values of its arguments in matching order and sends them through one shared connector. The
 * connector is created when the class is first used.
 */
namespace Dorsavo.AppService
{
    /// <summary>
    /// 提供对产品条码的访问
    /// </summary>
    public static class QRCodeService
    {
        static ConnectorBase _connector = null;

        static QRCodeService()
        {
            _connector = ConnectorBase.GetConnector();
        }

        /// <summary>
        /// This helper is private, so only the methods below can reach the service. Every call uses
        /// an empty typeKey.
        /// </summary>
        static T Invoke<T>(string methodName, string[] argumentTypes, object[] arguments)
        {
            return _connector.Invoke<T>(string.Empty, "QRCodeService", methodName, argumentTypes, arguments);
        }


        /// <summary>
        /// 创建二维码
        /// </summary>
        /// <param name="contents">新的条码</param>
        /// <returns></returns>
        public static byte[] CreateQRCode(string contents)
        {
            // The two CreateQRCode overloads share a method name. They differ on the wire only by
            // the type-name list, here a single "System.String".
            return Invoke<byte[]>("CreateQRCode",
                new string[] { typeof(string).FullName },
                new object[] { contents });
        }
        /// <summary>
        /// 创建二维码
        /// </summary>
        /// <param name="identity">标识位</param>
        /// <param name="number">业务编号</param>
        /// <returns></returns>
        public static byte[] CreateQRCode(int identity, string number)
        {
            // This sends "System.Int32" and "System.String" in the order identity, number, so the
            // server can tell it apart from the one-string overload.
            return Invoke<byte[]>("CreateQRCode",
                new string[] { typeof(int).FullName, typeof(string).FullName },
                new object[] { identity, number });
        }

        /// <summary>
        /// 创建条码
        /// </summary>
        /// <param name="version">版本</param>
        /// <param name="identity">标识位</param>
        /// <param name="numLen">业务编号前面是否补0，0：不补</param>
        /// <param name="number">业务编号</param>
        /// <returns></returns>
        public static string GetBarCode(int version, int identity, int numLen, string number)
        {
            // Four type names and four values are sent in the same positions. The values are
            // passed through as given, with no check on version, identity or numLen.
            return Invoke<string>("GetBarCode",
                new string[] { typeof(int).FullName, typeof(int).FullName, typeof(int).FullName, typeof(string).FullName },
                new object[] { version, identity, numLen, number });
        }

        /// <summary>
        /// 检查条码是否符合统一的规则
        /// </summary>
        /// <param name="barCode">商品条码</param>
        /// <returns></returns>
        public static bool ValidBarCode(string barCode)
        {
            // Only the server's answer decides validity; nothing is checked on the client before
            // the call.
            return Invoke<bool>("ValidBarCode",
                new string[] { typeof(string).FullName },
                new object[] { barCode });
        }

        /// <summary>
        /// 获取业务编号
        /// </summary>
        /// <param name="barCode">商品条码</param>
        /// <returns></returns>
        public static string GetBusiNumber(string barCode)
        {
            // The bar code text is sent unchanged, and the server's string is returned as is.
            return Invoke<string>("GetBusiNumber",
                new string[] { typeof(string).FullName },
                new object[] { barCode });
        }
    }
}
