using Newtonsoft.Json;

namespace Dorsavo.AppService
{
    /// <summary>
    /// 云平台短信服务返回结果
    /// </summary>
    [JsonObject]
    public class SMSResultCode
    {
        /// <summary>
        /// 返回结果码
        /// </summary>
        public int code;
        /// <summary>
        /// 返回消息
        /// </summary>
        public string msg;
        /// <summary>
        /// 返回附加数据
        /// </summary>
        public string obj;
    }
}
