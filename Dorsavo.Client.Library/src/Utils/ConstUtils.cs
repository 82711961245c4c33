namespace Dorsavo.Utils
{
    /// <summary>
    /// 通讯报文头的参数名(HSCommClient.CommHeadParams 的键)及公共常量
    /// </summary>
    public static class ConstUtils
    {
        /// <summary>登录令牌的参数名</summary>
        public const string TokenName = "DORSAVO_TOKEN";

        /// <summary>用户Id的参数名</summary>
        public const string UserIdName = "DORSAVO_USERID";

        /// <summary>当前菜单Id的参数名</summary>
        public const string MenuIdName = "DORSAVO_MENUID";

        /// <summary>客户端IP的参数名</summary>
        public const string ClientIpName = "DORSAVO_CLIENTIP";

        /// <summary>文件服务的默认目标名</summary>
        public const string FILEFTP_TARGETNAME = "Files";
    }
}
