/*
 * Static proxy over the remote ECS_CloudFileService, built on the same pattern: a static
 * constructor fetches the shared connector, and each method sends a method name, a list of
 * parameter type names and a matching argument array. Many methods add the current login's
 * EntCode, UserId or OrganId from LoginUserInfo.Current themselves. The argument list sent to the
 * server is therefore longer than the C# signature and depends on who is logged in when the call
 * runs. Void methods use the non-generic Invoke; the rest return the reply through Invoke<T>.
 */
using Dorsavo.AppService;
using Dorsavo.Common;
using System;

namespace Dorsavo.CarSteward.Services
{
    static internal class ECS_CloudFileService
    {
        /// <summary>
        /// One connector for the whole class, assigned in the static constructor before the first
        /// call.
        /// </summary>
        static ConnectorBase _connector;

        #region 构造方法

        static ECS_CloudFileService()
        {
            _connector = ConnectorBase.GetConnector();
        }

        #endregion

        #region 调用方法



        static void Invoke(string methodName, string[] argumentTypes, object[] arguments)
        {
            _connector.Invoke(String.Empty, "ECS_CloudFileService", methodName, argumentTypes, arguments);
        }

        static T Invoke<T>(string methodName, string[] argumentTypes, object[] arguments)
        {
            return _connector.Invoke<T>(String.Empty, "ECS_CloudFileService", methodName, argumentTypes, arguments);
        }

        #endregion

        /// <summary>
        /// 获取企业私人私有云的设置
        /// </summary>
        /// <returns></returns>
        public static Dorsavo.DataEntity.TelleraDataTable GetPrivateOptions(string userId)
        {
            // The user id comes from the caller here rather than from the login.
            return Invoke<Dorsavo.DataEntity.TelleraDataTable>("GetPrivateOptions", new string[] { typeof(String).FullName}, new object[] {userId});
        }

        /// <summary>
        /// 验证企业私人私有云的访问密码能否通过
        /// </summary>
        /// <returns></returns>
        public static bool ValidPrivatePassword(string userId, string pswd)
        {
            // Sends userId and pswd as two strings and returns the server's answer as bool.
            return Invoke<bool>("ValidPrivatePassword", new string[] {
                typeof(String).FullName,typeof(String).FullName}, new object[] {
                    userId,pswd});
        }

        /// <summary>
        /// 设置企业私有云设置
        /// </summary>
        /// <returns></returns>
        public static void SetPrivateOptions(string userId, bool hasPswd, string md5_password
            , int maxTransferCount)
        {
            // Four values in this order: userId, hasPswd, md5_password, maxTransferCount. The
            // password string is passed as given, with no hashing done here.
            Invoke("SetPrivateOptions", new string[] {
                typeof(String).FullName,typeof(Boolean).FullName,typeof(String).FullName
                ,typeof(Int32).FullName}, new object[] {
                    userId,hasPswd,md5_password
                        ,maxTransferCount
                });
        }

        /// <summary>
        /// 将个人云文件转存到企业云里面
        /// </summary>
        /// <param name="userFileName"></param>
        /// <param name="fileSize"></param>
        /// <param name="commonParentId"></param>
        /// <param name="commonFileName"></param>
        /// <returns></returns>
        public static long FileShareToCommon(string userFileName, long fileSize, long commonParentId, string commonFileName)
        {
            // Six values go out although the method takes four: the current login's EntCode and
            // UserId are put in front of userFileName, fileSize, commonParentId and
            // commonFileName. The long reply is returned as is.
            return Invoke<long>("FileShareToCommon", new string[] {
                typeof(String).FullName, typeof(String).FullName,typeof(String).FullName
                ,typeof(Int64).FullName,typeof(Int64).FullName,typeof(String).FullName}, new object[] {
                     LoginUserInfo.Current.EntCode
                    , LoginUserInfo.Current.UserId,userFileName
                        ,fileSize,commonParentId,commonFileName });
        }

        /// <summary>
        /// 获取企业分享公共云的设置
        /// </summary>
        /// <returns></returns>
        public static Dorsavo.DataEntity.TelleraDataTable GetPublicOptions()
        {
            // Empty type and argument arrays make a call with no parameters.
            return Invoke<Dorsavo.DataEntity.TelleraDataTable>("GetPublicOptions", new string[] {}, new object[] {});
        }

        /// <summary>
        /// 设置分享文件的选项
        /// </summary>
        /// <param name="fileId"></param>
        /// <param name="md5_accessPswd"></param>
        /// <param name="organIds"></param>
        public static void SetPublicFileOption(long fileId, string md5_accessPswd,
             string organIds, bool isAutoDelete, DateTime autoDeleteDate)
        {
            // Five values in signature order; autoDeleteDate is sent even when isAutoDelete is
            // false.
            Invoke("SetPublicFileOption", new string[] {
                typeof(Int64).FullName,typeof(String).FullName,typeof(String).FullName
                ,typeof(Boolean).FullName,typeof(DateTime).FullName}, new object[] {
                    fileId,md5_accessPswd,organIds
                        ,isAutoDelete,autoDeleteDate});
        }


        /// <summary>
        /// 查询一个文件夹下面的所有记录
        /// </summary>
        /// <param name="parentId"></param>
        /// <param name="isOnlyDir"></param>
        /// <returns></returns>
        public static Dorsavo.DataEntity.TelleraDataTable GetDirAndFiles(
            long parentId, bool isOnlyDir)
        {
            // Puts the login's EntCode in front of parentId and isOnlyDir and its UserId and
            // OrganId after them, five values in all, so the listing is tied to whoever is logged
            // in.
            return Invoke<Dorsavo.DataEntity.TelleraDataTable>("GetDirAndFiles", new string[] {
                typeof(String).FullName,typeof(Int64).FullName,typeof(Boolean).FullName,
                typeof(String).FullName,typeof(Int64).FullName}, new object[] {
                    LoginUserInfo.Current.EntCode,parentId,isOnlyDir,LoginUserInfo.Current.UserId,LoginUserInfo.Current.OrganId});
        }

        /// <summary>
        /// 根据文件名查找文件
        /// </summary>
        /// <param name="findText"></param>
        /// <returns></returns>
        public static Dorsavo.DataEntity.TelleraDataTable FindFiles(
            string findText)
        {
            // Sends EntCode, findText, UserId and OrganId; the search text is passed unchanged.
            return Invoke<Dorsavo.DataEntity.TelleraDataTable>("FindFiles",
                new string[] { typeof(String).FullName, typeof(String).FullName,
                typeof(String).FullName,typeof(Int64).FullName}, 
                new object[] { LoginUserInfo.Current.EntCode, findText,
                LoginUserInfo.Current.UserId,LoginUserInfo.Current.OrganId });
        }

        /// <summary>
        /// 查询给定的目录ID下能上传的文件名
        /// </summary>
        /// <param name="parentId"></param>
        /// <returns></returns>
        public static bool FileIsCanUpload(long parentId,
            string fileName)
        {
            // Sends EntCode, parentId, fileName and UserId and returns the server's bool answer.
            return Invoke<bool>("FileIsCanUpload",
                new string[] { typeof(String).FullName, typeof(Int64).FullName,
                typeof(String).FullName, typeof(String).FullName},
                new object[] { LoginUserInfo.Current.EntCode, parentId,
                    fileName,LoginUserInfo.Current.UserId });
        }

        /// <summary>
        /// 添加新的记录
        /// </summary>
        /// <param name="parentId"></param>
        /// <param name="fileName"></param>
        /// <param name="isDir"></param>
        /// <param name="fileSize"></param>
        /// <param name="savePath"></param>
        /// <returns></returns>
        public static long AddFileRecord(long parentId, string fileName,
            bool isDir, long fileSize, string savePath)
        {
            // Seven values: EntCode, then the five arguments in signature order, then UserId;
            // returns the long reply.
            return Invoke<long>("AddFileRecord", new string[] {
                typeof(String).FullName,typeof(Int64).FullName,typeof(String).FullName,
                typeof(Boolean).FullName,typeof(Int64).FullName,typeof(String).FullName,
                typeof(String).FullName}, new object[] {
                    LoginUserInfo.Current.EntCode,parentId
                        ,fileName,isDir,fileSize,savePath,LoginUserInfo.Current.UserId
                });
        }

        /// <summary>
        /// 修改文件名
        /// </summary>
        /// <param name="fileId"></param>
        /// <param name="newFileName"></param>
        public static void UpdateFileName(long fileId, string newFileName)
        {
            // UpdateFileName, UpdateParentId and UpdateFileUserId send only their two arguments,
            // with no login data added.
            Invoke("UpdateFileName", new string[] { typeof(Int64).FullName,
            typeof(String).FullName}, new object[] { fileId, newFileName });
        }

        /// <summary>
        /// 修改文件的上级目录id
        /// </summary>
        /// <param name="fileId"></param>
        /// <param name="parentId"></param>
        public static void UpdateParentId(long fileId, long parentId)
        {
            Invoke("UpdateParentId", new string[] { typeof(Int64).FullName, typeof(Int64).FullName }, new object[] { fileId, parentId });
        }

        /// <summary>
        /// 更新文件户用户ID
        /// </summary>
        /// <param name="fileId"></param>
        /// <param name="newUserId"></param>
        public static void UpdateFileUserId(long fileId, string newUserId)
        {
            Invoke("UpdateFileUserId", new string[] { typeof(Int64).FullName,
            typeof(String).FullName}, new object[] { fileId, newUserId });
        }

        /// <summary>
        /// 更新文件的大小
        /// </summary>
        /// <param name="fileId"></param>
        /// <param name="fileSize"></param>
        public static void UpdateFileSize(long fileId, long fileSize)
        {
            // Unlike the other Update calls, this one appends the login's UserId after fileId and
            // fileSize.
            Invoke("UpdateFileSize", new string[] {
                typeof(Int64).FullName,typeof(Int64).FullName,typeof(String).FullName}, new object[] { fileId,fileSize,LoginUserInfo.Current.UserId});
        }

        /// <summary>
        /// 删除记录
        /// </summary>
        /// <param name="fileId"></param>
        public static void DeleteFileRecord(string entCode,long fileId, bool isDir)
        {
            // The enterprise code is a parameter here instead of being read from LoginUserInfo, so
            // the caller chooses which EntCode is sent.
            Invoke("DeleteFileRecord", new string[] { typeof(String).FullName,
                typeof(Int64).FullName,typeof(Boolean).FullName }, new object[] { entCode,fileId,isDir });
        }
    }
}
