/*
 * Checks, grants and revokes user rights, and assigns module managers, through the remote service
 * named "ECS_UserRightService". The connector is obtained once in the static constructor. Each
 * public method pairs an array of type names with a same-order array of values and passes them to
 * a private Invoke helper. Queries return a bool, a string or a TelleraDataTable, and changes
 * return nothing.
 */
using System;
using Dorsavo.AppService;
using Dorsavo.DataEntity;

namespace Dorsavo.CarSteward.Services {
    /// <summary>
    /// 用任务权限管理
    /// </summary>
    public static class ECS_UserRightService {

        /// <summary>
        /// Set once in the static constructor and shared by every call in this class.
        /// </summary>
        private static ConnectorBase _connector;
        static ECS_UserRightService() {
            _connector = ConnectorBase.GetConnector();
        }

        /// <summary>
        /// 调用WCF服务
        /// </summary>
        /// <param name="methodName">方法名</param>
        /// <param name="argumentTypes">参数类型</param>
        /// <param name="arguments">参数值</param>     
        private static void Invoke(string methodName, string[] argumentTypes, object[] arguments) {
            // Fixes string.Empty and the service name so that each method supplies only the
            // operation, types and values.
            _connector.Invoke(string.Empty, "ECS_UserRightService", methodName, argumentTypes, arguments);
        }


        /// <summary>
        /// The caller chooses T, and the connector's result and exceptions pass through unchanged.
        /// </summary>
        private static T Invoke<T>(string methodName, string[] argumentTypes, object[] arguments) {
            return _connector.Invoke<T>(string.Empty, "ECS_UserRightService", methodName, argumentTypes, arguments);
        }

        #region 用户权限

        /// <summary>
        /// 查询是否有指定权限
        /// </summary>
        /// <param name="userId">用户Id</param>
        /// <param name="entCode">机构编码</param>
        /// <param name="rightType">权限类型</param>
        /// <returns></returns>
        public static bool HasUseRight(string userId, string entCode, int rightType) {
            // The answer comes back from the service as a bool.
            return Invoke<bool>("HasUseRight", new string[]{"System.String","System.String","System.Int32"}, new object[] { userId, entCode, rightType });
        }

        /// <summary>
        /// 获取企业权限人员
        /// </summary>
        /// <param name="entCode"></param>
        /// <param name="rightType"></param>
        /// <returns></returns>
        public static TelleraDataTable GetRightUsers(string entCode, int rightType) {
            // rightType is sent as System.Int32 after entCode.
            return Invoke<TelleraDataTable>("GetRightUsers", new string[]{"System.String","System.Int32"}, new object[]{entCode,rightType});
        }

        /// <summary>
        /// 经描述
        /// </summary>
        /// <param name="entCode"></param>
        /// <param name="rightType"></param>
        /// <returns></returns>
        public static string GetRightDesc(string entCode, int rightType) {
            // Same arguments as GetRightUsers, but the result is a string.
            return Invoke<string>("GetRightDesc", new string[] { "System.String", "System.Int32" }, new object[] { entCode, rightType });
        }

        /// <summary>
        /// 赋予权限人员
        /// </summary>
        /// <param name="entCode"></param>
        /// <param name="rightType"></param>
        /// <param name="userIds"></param>
        public static void AddRightUser(string entCode, int rightType,string userIds) {
            // userIds is a single string, so several users travel in one value.
            Invoke("AddRightUser", new string[] { "System.String", "System.Int32", "System.String" }, new object[] { entCode,rightType,userIds});
        }
        /// <summary>
        /// 取消权限人员
        /// </summary>
        /// <param name="entCode"></param>
        /// <param name="rightType"></param>
        /// <param name="userIds"></param>
        public static void RemoveRightUser(string entCode, int rightType, string userIds) {
            // Same argument layout as AddRightUser, sent to a different operation.
            Invoke("RemoveRightUser", new string[] { "System.String", "System.Int32", "System.String" }, new object[] { entCode,rightType,userIds});
        }

        /// <summary>
        /// 移交车辆管理权限
        /// </summary>
        /// <param name="currUserId">当前用户ID</param>
        /// <param name="newUserId">将要拥有车辆管理权限的用户Id</param>
        public static void HandOverManageRight(string currUserId, string newUserId) {
            // Two user-id strings and no entCode, so the handover is named by user ids only.
            Invoke("HandOverManageRight", new string[] { "System.String", "System.String" }, new object[] { currUserId, newUserId});
        }

        /// <summary>
        /// 获取有模块管理权限的用户
        /// </summary>
        /// <param name="entCode"></param>
        /// <returns></returns>
        public static TelleraDataTable QueryModelUserTable(string entCode) {
            // Single System.String argument, entCode.
            return Invoke<TelleraDataTable>("QueryModelUserTable", new string[] { "System.String" }, new object[] { entCode});
        }

        /// <summary>
        /// 设置模块管理员
        /// </summary>
        /// <param name="entCode"></param>
        /// <param name="modelUserId"></param>
        /// <param name="modelType"></param>
        public static void SetModelUser(string entCode, string modelUserId,int modelType) {
            // modelUserId is a string and modelType is sent last as System.Int32.
            Invoke("SetModelUser", new string[] { "System.String", "System.String", "System.Int32" }, new object[] { entCode, modelUserId, modelType});
        }
        #endregion 

    }
}
