/*
 * Client proxy for the remote UserService. Each public method builds a type-name array and a value
 * array and passes them through Invoke<T> to the connector obtained once in the static
 * constructor. Only the generic Invoke exists here, so every call returns a value: a string from
 * GetNewUserId and a bool from each check and from the password change.
 */
using System;

namespace Dorsavo.AppService
{
    /// <summary>
    /// 用户服务类
    /// </summary>
    public static class UserService
    {
        /// <summary>
        /// Shared by all calls and assigned once. If GetConnector throws in the static constructor,
        /// every member of this class then throws TypeInitializationException.
        /// </summary>
        private static ConnectorBase _connector;

        static UserService()
        {
            _connector = ConnectorBase.GetConnector();
        }
        /// <summary>
        /// 调用webService方法
        /// </summary>
        /// <param name="methodName">方法名称</param>
        /// <param name="argumentTypes">参数类型列表</param>
        /// <param name="arguments">参数值列表</param>
        public static T Invoke<T>(string methodName, string[] argumentTypes, object[] arguments)
        {
            return _connector.Invoke<T>(string.Empty, "UserService", methodName, argumentTypes, arguments);
        }

        /// <summary>
        /// 获取新的用户标识
        /// </summary>
        /// <returns>用户编号</returns>
        public static string GetNewUserId()
        {
            // No arguments, so both arrays are empty rather than null.
            return Invoke<string>("GetNewUserId", new string[] {}, new object[] {});
        }
        /// <summary>
        /// 检查密码是否符合密码策略
        /// </summary>
        /// <param name="password">待检查的密码</param>
        /// <returns>符合/不符合</returns>
        public static bool IsPasswordPolicy(string password)
        {
            return Invoke<bool>("IsPasswordPolicy", new string[] { "System.String" }, new object[] { password });
        }
        /// <summary>
        /// 检查指定用户是否存在
        /// </summary>
        /// <param name="userId">用户编号</param>
        /// <returns>存在/不存在</returns>
        public static bool IsExists(string userId)
        {
            return Invoke<bool>("IsExists", new string[] { "System.String" }, new object[] { userId });
        }
        /// <summary>
        /// 更新用户密码
        /// </summary>
        /// <param name="userId">待修改用户编号</param>
        /// <param name="oldPswd">原密码</param>
        /// <param name="newPswd">新密码</param>
        /// <returns>修改成功/修改失败</returns>
        public static bool UpdatePassword(string userId, string oldPswd, string newPswd)
        {
            // Three System.String values in the order userId, oldPswd, newPswd. The bool reply
            // reports whether the update succeeded.
            return Invoke<bool>("UpdatePassword", new string[] { "System.String", "System.String", "System.String" }, new object[] { userId, oldPswd, newPswd });
        }
        /// <summary>
        /// 验证用户登录密码
        /// </summary>
        /// <param name="userId">用户编号</param>
        /// <param name="userPswd">用户密码</param>
        /// <returns>正确/不正确</returns>
        public static bool VerifyUserPswd(string userId, string userPswd)
        {
            // The password is sent as a string argument and checked remotely; nothing is compared
            // locally.
            return Invoke<bool>("VerifyUserPswd", new string[] { "System.String", "System.String" }, new object[] { userId, userPswd });
        }
    }
}
