/*
 * Client-side proxy for the remote SysMessageService. Each public method packs its arguments into
 * two arrays, one of .NET type names and one of values, and passes them with a method name to the
 * shared connector through one of the two Invoke helpers. The methods cover system messages, awake
 * messages, bulletins, app pushes and mobile SMS codes. The class keeps no state beyond the
 * connector, so its calls need no particular order. Typed results (long, string, TelleraDataTable
 * or SMSResultCode) come through Invoke<T>, and methods that return nothing use the non-generic
 * Invoke.
 */
using System;
using System.Runtime.CompilerServices;

using Dorsavo.DataEntity;

namespace Dorsavo.AppService
{
    /// <summary>
    /// 系统消息接口
    /// </summary>
    public static class SysMessageService
    {
        /// <summary>
        /// Single connector used by every call in this class; only the static constructor writes
        /// it, so all methods reach the server through the same instance.
        /// </summary>
        private static ConnectorBase _connector;

        /// <summary>
        /// Runs once, before the first member of this class is used. If GetConnector throws here,
        /// the runtime wraps the failure in a TypeInitializationException, and every later use of
        /// this class fails the same way for the life of the application domain.
        /// </summary>
        static SysMessageService()
        {
            _connector = ConnectorBase.GetConnector();
        }
        /// <summary>
        /// 调用webService方法
        /// </summary>
        /// <param name="methodName">方法名称</param>
        /// <param name="argumentTypes">参数类型列表</param>
        /// <param name="arguments">参数值列表</param>
        public static void Invoke(string methodName, string[] argumentTypes, object[] arguments)
        {
            // The empty first argument and the fixed service name are the same on every call; only
            // the method name and the two arrays vary. This overload returns nothing and backs the
            // void wrappers below, such as the view-flag setters and DeleteAwarkeMessage.
            _connector.Invoke(string.Empty, "SysMessageService", methodName, argumentTypes, arguments);
        }
        /// <summary>
        /// 调用webService方法
        /// </summary>
        /// <param name="methodName">方法名称</param>
        /// <param name="argumentTypes">参数类型列表</param>
        /// <param name="arguments">参数值列表</param>
        public static T Invoke<T>(string methodName, string[] argumentTypes, object[] arguments)
        {
            // Same routing as the void overload, but the connector is asked for a result of type
            // T. For example, AddAwakeMessage calls Invoke<long> and receives the message id as a
            // long; converting the reply to T is left to the connector.
            return _connector.Invoke<T>(string.Empty, "SysMessageService", methodName, argumentTypes, arguments);
        }

        /// <summary>
        /// 发布系统短信消息
        /// </summary>
        public static long PublishSysMessage(int sysId, long msgId, string userId, string userName, string recvEntCode, int msgType, int regApp, int pubState, string title, string content)
        {
            // Ten values, so ten type names. Position 0 is sysId as System.Int32, position 1 is
            // msgId as System.Int64, and so on down to content as the last System.String.
            // Reordering one array without the other would send a value under the wrong type name.
            return Invoke<long>("PublishSysMessage", new string[] { "System.Int32", "System.Int64", "System.String", "System.String", "System.String", "System.Int32", "System.Int32", "System.Int32", "System.String", "System.String" }, new object[] { sysId, msgId, userId, userName, recvEntCode, msgType, regApp, pubState, title, content });
        }
        /// <summary>
        /// 查询系统消息列表
        /// </summary>
        public static TelleraDataTable QuerySysMessageTable(long lastMsgId, int topCount, int sysId, string entCode)
        {
            // lastMsgId is sent as System.Int64 and topCount as System.Int32, followed by sysId
            // and entCode. The reply is requested directly as a TelleraDataTable.
            return Invoke<TelleraDataTable>("QuerySysMessageTable", new string[] { "System.Int64", "System.Int32", "System.Int32", "System.String" }, new object[] { lastMsgId, topCount, sysId, entCode });
        }
        /// <summary>
        /// 查询发布回执信息
        /// </summary>
        public static TelleraDataTable QueryPCVerMsgTable(long msgId)
        {
            // A single-argument call still needs one-element arrays: msgId as the only value, with
            // System.Int64 as its only type name.
            return Invoke<TelleraDataTable>("QueryPCVerMsgTable", new string[] { "System.Int64" }, new object[] { msgId });
        }
        /// <summary>
        /// 获取系统消息内容
        /// </summary>
        public static string GetSysMessageContent(long msgId)
        {
            return Invoke<string>("GetSysMessageContent", new string[] { "System.Int64" }, new object[] { msgId });
        }

        /// <summary>
        /// 发布异步传唤系统消息
        /// </summary>
        /// <param name="sysId">主站点Id</param>
        /// <param name="recvUserId">接收用户编号</param>
        /// <param name="handleUrl">处理链接地址</param>
        /// <param name="content">消息内容</param>
        /// <param name="pushTag">推送标签（指定发送消息给终端）</param>
        /// <param name="busiType">业务类型（0-业务消息(默认)；1-UK消息；2-作业消息）</param>
        /// <returns>返回消息Id</returns>
        public static long AddAwakeMessage(int sysId, string recvUserId, string handleUrl, string content, string pushTag = "", int busiType = 0)
        {
            // Optional parameters are always transmitted. A caller that omits them still sends
            // pushTag as an empty string and busiType as 0, so the server always receives six
            // values. For example, AddAwakeMessage(1, "u1", url, text) sends {1, "u1", url, text,
            // "", 0}.
            return Invoke<long>("AddAwakeMessage", new string[] { "System.Int32", "System.String", "System.String", "System.String", "System.String", "System.Int32" }, new object[] { sysId, recvUserId, handleUrl, content, pushTag, busiType });
        }
        /// <summary>
        /// 查询用户异步传唤列表
        /// </summary>
        public static TelleraDataTable QueryAwarkeMessageTable(long lastMsgId, int topCount, string userId)
        {
            // The string literal, not the C# method name, is what reaches the connector. Renaming
            // this C# method changes nothing remotely, while editing the literal changes which
            // server method is named.
            return Invoke<TelleraDataTable>("QueryAwarkeMessageTable", new string[] { "System.Int64", "System.Int32", "System.String" }, new object[] { lastMsgId, topCount, userId });
        }
        /// <summary>
        /// 设置用户是否查看异步传唤状态
        /// </summary>
        public static void SetAwarkeMessageViewFlag(string userId, long msg_id)
        {
            // userId comes first as System.String and msg_id second as System.Int64. This is the
            // reverse of QueryAwarkeMessageTable, where userId is the last argument.
            Invoke("SetAwarkeMessageViewFlag", new string[] { "System.String", "System.Int64" }, new object[] { userId, msg_id });
        }
        /// <summary>
        /// 删除异步传唤消息
        /// </summary>
        public static void DeleteAwarkeMessage(string userId, long msg_id)
        {
            // Same argument layout as SetAwarkeMessageViewFlag; only the method name differs.
            Invoke("DeleteAwarkeMessage", new string[] { "System.String", "System.Int64" }, new object[] { userId, msg_id });
        }
        /// <summary>
        /// 发布公告信息
        /// </summary>
        public static long PublishBulletin(int sysId
            , long bi_id
            , string userId
            , int pubState
            , string title
            , string content
            , int dayCount
            , bool expireCanView
            , bool isAutoPopup
            , int recvUserType
            , string recvIds)
        {
            // Eleven values and eleven type names. The two bool flags go as System.Boolean, and
            // recvIds, a single string, comes last. PublishBulletin_V2 repeats exactly this
            // layout, so a change here has to be mirrored there.
            return Invoke<long>("PublishBulletin", new string[]{"System.Int32",
                                                                "System.Int64",
                                                                "System.String",
                                                                "System.Int32",
                                                                "System.String",
                                                                "System.String",
                                                                "System.Int32",
                                                                "System.Boolean",
                                                                "System.Boolean",
                                                                "System.Int32",
                                                                "System.String"}, new object[] { sysId, bi_id, userId, pubState, title, content, dayCount, expireCanView, isAutoPopup, recvUserType, recvIds });
        }
        /// <summary>
        /// 发布公告信息
        /// </summary>
        public static long PublishBulletin_V2(int sysId
            , long bi_id
            , string userId
            , int pubState
            , string title
            , string content
            , int dayCount
            , bool expireCanView
            , bool isAutoPopup
            , int recvUserType
            , string recvIds
            , TelleraDataTable attachTable)
        {
            // This is the same layout as PublishBulletin with one more entry at the end. The
            // attachment table's type name comes from typeof, so it follows the TelleraDataTable type.
            return Invoke<long>("PublishBulletin_V2", new string[]{"System.Int32",
                                                                "System.Int64",
                                                                "System.String",
                                                                "System.Int32",
                                                                "System.String",
                                                                "System.String",
                                                                "System.Int32",
                                                                "System.Boolean",
                                                                "System.Boolean",
                                                                "System.Int32",
                                                                "System.String",
                                                                typeof(TelleraDataTable).FullName}, new object[] { sysId, bi_id, userId, pubState, title, content, dayCount, expireCanView, isAutoPopup, recvUserType, recvIds, attachTable });
        }
        /// <summary>
        /// 查询用户相关公告列表
        /// </summary>
        public static TelleraDataTable QueryBulletinTable(long last_biid, int topCount, string userId)
        {
            // last_biid is a long bulletin id and topCount an int, matching the first two slots of
            // QuerySysMessageTable. Here they are followed by userId instead of sysId and entCode.
            return Invoke<TelleraDataTable>("QueryBulletinTable", new string[] { "System.Int64", "System.Int32", "System.String" }, new object[] { last_biid, topCount, userId });
        }
        /// <summary>
        /// 查询公告附件列表
        /// </summary>
        public static TelleraDataTable QueryBulletinAttachs(long bi_id)
        {
            // The bulletin id is sent as System.Int64. Attachment rows come back as a
            // TelleraDataTable, the same type that PublishBulletin_V2 sends as attachTable.
            return Invoke<TelleraDataTable>("QueryBulletinAttachs", new string[] { "System.Int64" }, new object[] { bi_id });
        }
        /// <summary>
        /// 获取公告信息内容
        /// </summary>
        public static string GetBulletinContent(long bi_id)
        {
            // Returns just the content string for one bulletin id, kept separate from the list
            // returned by QueryBulletinTable.
            return Invoke<string>("GetBulletinContent", new string[] { "System.Int64" }, new object[] { bi_id });
        }
        /// <summary>
        /// 设置公告查看状态
        /// </summary>
        public static void SetBulletinViewFlag(string userId, long bi_id)
        {
            // Same layout as SetAwarkeMessageViewFlag, with the bulletin id in the Int64 slot.
            Invoke("SetBulletinViewFlag", new string[] { "System.String", "System.Int64" }, new object[] { userId, bi_id });
        }

        #region 推送系统消息
        /// <summary>
        /// 以企业的方式给用户推送消息
        /// </summary>
        /// <param name="sysId">子系统Id</param>
        /// <param name="recvUserId">推送消息的用户Id</param>
        /// <param name="recvEntCode">推送消息的企业</param>
        /// <param name="busiType">业务类型</param>
        /// <param name="busiId">业务编号</param>
        /// <param name="title">消息标题</param>
        /// <param name="content">消息内容</param>
        public static void PushAppMessage(int sysId, string recvUserId, string recvEntCode, int busiType, string busiId, string title, string content)
        {
            // Seven values. recvEntCode and busiId are strings while busiType is System.Int32. C#
            // resolves any seven-argument call to this overload.
            Invoke("PushAppMessage", new string[] { "System.Int32", "System.String", "System.String", "System.Int32", "System.String", "System.String", "System.String" }, new object[] { sysId, recvUserId, recvEntCode, busiType, busiId, title, content });
        }
        /// <summary>
        /// 以企业的方式给用户推送消息
        /// </summary>
        /// <param name="msgType">公告类型：1-公告，2-消息，3-问卷</param>
        /// <param name="sysId">子系统Id</param>
        /// <param name="recvUserId">推送消息的用户Id</param>
        /// <param name="recvEntCode">推送消息的企业</param>
        /// <param name="busiType">业务类型</param>
        /// <param name="busiId">业务编号</param>
        /// <param name="title">消息标题</param>
        /// <param name="content">消息内容</param>
        public static void PushAppMessage(int msgType, int sysId, string recvUserId, string recvEntCode, int busiType, string busiId, string title, string content)
        {
            // Both overloads send the method name PushAppMessage; this one prepends msgType as an
            // extra leading System.Int32, making eight entries. C# picks it only for eight
            // arguments, so PushAppMessage(1, 2, "u", "e", 0, "b", "t", "c") sends msgType 1 and
            // sysId 2.
            Invoke("PushAppMessage", new string[] { "System.Int32", "System.Int32", "System.String", "System.String", "System.Int32", "System.String", "System.String", "System.String" }, new object[] { msgType, sysId, recvUserId, recvEntCode, busiType, busiId, title, content });
        }
        #endregion

        #region 移动短信服务相关接口

        /// <summary>
        /// 发送短信消息
        /// </summary>
        /// <param name="sysId">子系统Id</param>
        /// <param name="templateId">短信模板Id</param>
        /// <param name="recvMobile">接收的手机号</param>
        public static SMSResultCode SendMobileCheckCode(int sysId, int templateId, string recvMobile)
        {
            // The result is requested as an SMSResultCode carrying code, msg and obj.
            // SendMobileCheckCodeForApp sends identical arrays but asks for a string instead.
            return Invoke<SMSResultCode>("SendMobileCheckCode", new string[] { "System.Int32", "System.Int32", "System.String" }, new object[] { sysId, templateId, recvMobile });
        }
        /// <summary>
        /// 发送短信消息（户外App使用）
        /// </summary>
        /// <param name="sysId">子系统Id</param>
        /// <param name="templateId">短信模板Id</param>
        /// <param name="recvMobile">接收的手机号</param>
        public static string SendMobileCheckCodeForApp(int sysId, int templateId, string recvMobile)
        {
            // Same three arguments as SendMobileCheckCode, but T is string, so the caller gets the
            // reply as text and has to interpret it itself.
            return Invoke<string>("SendMobileCheckCodeForApp", new string[] { "System.Int32", "System.Int32", "System.String" }, new object[] { sysId, templateId, recvMobile });
        }
        /// <summary>
        /// 校验短信验证码
        /// </summary>
        /// <param name="sysId">子系统Id</param>
        /// <param name="recvMobile">接收的手机号</param>
        /// <param name="checkCode">短信验证码</param>
        public static SMSResultCode CheckMobileCheckCode(int sysId, string recvMobile, string checkCode)
        {
            // The argument order differs from the send methods: there is no templateId, and
            // recvMobile and checkCode follow sysId as two System.String values.
            return Invoke<SMSResultCode>("CheckMobileCheckCode", new string[] { "System.Int32", "System.String", "System.String" }, new object[] { sysId, recvMobile, checkCode });
        }
        /// <summary>
        /// 校验短信验证码（户外App使用）
        /// </summary>
        /// <param name="sysId">子系统Id</param>
        /// <param name="recvMobile">接收的手机号</param>
        /// <param name="checkCode">短信验证码</param>
        public static string CheckMobileCheckCodeForApp(int sysId, string recvMobile, string checkCode)
        {
            // Identical arrays to CheckMobileCheckCode; only the method name and the string result
            // type differ.
            return Invoke<string>("CheckMobileCheckCodeForApp", new string[] { "System.Int32", "System.String", "System.String" }, new object[] { sysId, recvMobile, checkCode });
        }
        /// <summary>
        /// 发送短信模板消息
        /// </summary>
        /// <param name="sysId">子系统Id</param>
        /// <param name="templateId">短信模板Id</param>
        /// <param name="recvMobiles">接收的手机号序列集合</param>
        public static SMSResultCode SendMobileTemplateMsg(int sysId, int templateId, string recvMobiles)
        {
            // recvMobiles is one string holding the whole set of numbers. This method passes it on
            // unchanged, without splitting or checking it.
            return Invoke<SMSResultCode>("SendMobileTemplateMsg", new string[] { "System.Int32", "System.Int32", "System.String" }, new object[] { sysId, templateId, recvMobiles });
        }
        /// <summary>
        /// 发送短信模板消息（户外App使用）
        /// </summary>
        /// <param name="sysId">子系统Id</param>
        /// <param name="templateId">短信模板Id</param>
        /// <param name="recvMobiles">接收的手机号序列集合</param>
        public static string SendMobileTemplateMsgForApp(int sysId, int templateId, string recvMobiles)
        {
            // Same arrays as SendMobileTemplateMsg, with the reply requested as a string.
            return Invoke<string>("SendMobileTemplateMsgForApp", new string[] { "System.Int32", "System.Int32", "System.String" }, new object[] { sysId, templateId, recvMobiles });
        }


        #endregion
    }
}
