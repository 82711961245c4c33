/*
 * Keeps per-user and global option strings in an in-memory DataTable keyed by user ID and option
 * name. The table is loaded from ClientStorage.dat in the start directory when the class is first
 * used, and WriteToFile saves it back only after a change. Global options use an empty user ID;
 * user options use the logged-in user's ID, or an empty ID before login, so they then share slots
 * with the global options. Values are saved with ToString and read back through
 * DbValueConvert.ToValue. Every read, write and conversion error is swallowed, and the caller gets
 * the default value or no change.
 */
using System;
using System.Linq;
using System.Data;
using Dorsavo.Serializers;
using Dorsavo.DataSource;
using Dorsavo.Utils;
using System.IO;

namespace Dorsavo.Common
{
    public static class ClientStorage
    {
        /// <summary>
        /// SetOptionValue sets this flag. WriteToFile clears it in its finally block, even when the
        /// write failed, so a failed save is not retried until the next change.
        /// </summary>
        private static bool _isChanged;
        private static string StorageFile;
        private static DataTable StorageTable;

        static ClientStorage()
        {
            StorageTable = new DataTable("CLIENT_STORAGE");
            StorageTable.Columns.Add("USER_ID", typeof(string));
            StorageTable.Columns.Add("OPTION_NAME", typeof(string));
            StorageTable.Columns.Add("OPTION_VALUE", typeof(string));
            // The composite key lets Rows.Find look rows up by (userId, optionName) in this order.
            // It also makes Rows.Add throw on a duplicate pair.
            StorageTable.PrimaryKey = new DataColumn[] { StorageTable.Columns["USER_ID"], StorageTable.Columns["OPTION_NAME"] };
            // The path must be set before ReadFromFile, which reads it.
            StorageFile = StringUtils.PathCombine(ClientEntry.StartDir, "ClientStorage.dat");
            ReadFromFile();
        }

        private static void ReadFromFile()
        {
            // With no file, or when the marker string does not match, the table stays empty and
            // every getter returns its default.
            if (File.Exists(StorageFile))
            {
                try
                {
                    using (FileStream fs = new FileStream(StorageFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        //记录每条记录前面用户ID与字段名，是为了方便以后改为多列多行的存储方式。
                        if (StoreBase.ReadString(fs) != "TELLERA") return;
                        // The file layout is a marker string, a row count, then three strings per
                        // row. A truncated file or a duplicate key throws partway through, which
                        // is caught, and the rows added before that point are kept.
                        int length = StoreBase.ReadInt(fs);
                        for (int i = 0; i < length; i++)
                        {
                            string userId = StoreBase.ReadString(fs);
                            string optionName = StoreBase.ReadString(fs);
                            string optionValue = StoreBase.ReadString(fs);
                            StorageTable.Rows.Add(new object[] { userId, optionName, optionValue });
                        }
                    }
                }
                catch
                {
                    //忽略
                }
            }
        }

        /// <summary>
        /// Does nothing unless an option was set since the last save.
        /// </summary>
        internal static void WriteToFile()
        {
            if (!_isChanged) return;
            try
            {
                // The whole content is built in memory first, so an error while serializing leaves
                // the existing file untouched.
                using (MemoryStream ms = new MemoryStream())
                {
                    StoreBase.WriteString(ms, "TELLERA");
                    StoreBase.WriteInt(ms, StorageTable.Rows.Count);
                    foreach (DataRow dr in StorageTable.Rows)
                    {
                        // Columns are written in the same order ReadFromFile reads them, with ""
                        // as the fallback passed to DbValueConvert.ToString.
                        StoreBase.WriteString(ms, DbValueConvert.ToString(dr["USER_ID"], ""));
                        StoreBase.WriteString(ms, DbValueConvert.ToString(dr["OPTION_NAME"], ""));
                        StoreBase.WriteString(ms, DbValueConvert.ToString(dr["OPTION_VALUE"], ""));
                    }
                    var buffer = ms.ToArray();

                    if (File.Exists(StorageFile))
                    {
                        // The read-only attribute is cleared first so that File.WriteAllBytes can
                        // overwrite the file.
                        FileUtils.RemoveReadOnly(StorageFile);
                    }
                    File.WriteAllBytes(StorageFile, buffer);
                }
            }
            catch
            {
            }
            finally
            {
                _isChanged = false;
            }
        }

        /// <summary>
        /// A missing row, or any exception during lookup or conversion, returns defValue.
        /// </summary>
        private static T GetOptionValue<T>(string userId, string optionName, T defValue)
        {
            try
            {
                DataRow row = StorageTable.Rows.Find(new object[] { userId, optionName });
                if (row == null) return defValue;
                return DbValueConvert.ToValue<T>(row["OPTION_VALUE"]);
            }
            catch
            {
                return defValue;
            }
        }

        public static T GetGlobalOptionValue<T>(string optionName, T defValue)
        {
            return GetOptionValue<T>(string.Empty, optionName, defValue);
        }

        /// <summary>
        /// Before login the empty user ID is used, which is the same key as GetGlobalOptionValue.
        /// </summary>
        public static T GetUserOptionValue<T>(string optionName, T defValue)
        {
            string userId = string.Empty;
            if (LoginUserInfo.Current.IsLogin)
            {
                userId = LoginUserInfo.Current.UserId;
            }
            return GetOptionValue<T>(userId, optionName, defValue);
        }

        /// <summary>
        /// Adds the row if the key pair is new, otherwise overwrites its value. A null value throws
        /// at ToString, which is caught, so nothing is stored and the changed flag stays as it was.
        /// </summary>
        private static void SetOptionValue<T>(string userId, string optionName, T value)
        {
            try
            {
                DataRow row = StorageTable.Rows.Find(new object[] { userId, optionName });
                if (row == null)
                {
                    row = StorageTable.NewRow();
                    row["USER_ID"] = userId;
                    row["OPTION_NAME"] = optionName;
                    StorageTable.Rows.Add(row);
                }
                // Stored as text. For example, UserLockInterval = 15 stores "15", which
                // GetOptionValue later converts back with ToValue<int>.
                row["OPTION_VALUE"] = value.ToString();
                // The change lives only in memory until WriteToFile runs.
                _isChanged = true;
            }
            catch
            {
            }
        }

        public static void SetGlobalOptionValue<T>(string optionName, T value)
        {
            SetOptionValue<T>(string.Empty, optionName, value);
        }

        public static void SetUserOptionValue<T>(string optionName, T value)
        {
            string userId = string.Empty;
            if (LoginUserInfo.Current.IsLogin)
            {
                userId = LoginUserInfo.Current.UserId;
            }
            SetOptionValue<T>(userId, optionName, value);
        }

        /// <summary>
        /// 退出时是否提示. (仅为界面参数存储)
        /// </summary>
        public static bool UserIsExitPrompt
        {
            get
            {
                // Returns true when there is no stored entry for the current user ID.
                return ClientStorage.GetUserOptionValue("IsExitPrompt", true);
            }
            set
            {
                ClientStorage.SetUserOptionValue("IsExitPrompt", value);
            }
        }

        /// <summary>
        /// 是否开启多页界面显示(多XP/单XP界面切换).
        /// </summary>
        public static bool UserIsMultiPage
        {
            get
            {
                // Returns false when there is no stored entry.
                return ClientStorage.GetUserOptionValue("IsMultiPage", false);
            }
            set
            {
                ClientStorage.SetUserOptionValue("IsMultiPage", value);
            }
        }

        /// <summary>
        /// 是否开启自动锁定界面.
        /// </summary>
        public static bool UserIsAutoLock
        {
            get
            {
                return ClientStorage.GetUserOptionValue("IsAutoLock", true);
            }
            set
            {
                ClientStorage.SetUserOptionValue("IsAutoLock", value);
            }
        }

        /// <summary>
        /// 锁定界面的时间间隔(分钟).
        /// </summary>
        public static int UserLockInterval
        {
            get
            {
                // Returns 10 when there is no entry or the stored text cannot be converted to int.
                return ClientStorage.GetUserOptionValue("LockInterval", 10);
            }
            set
            {
                ClientStorage.SetUserOptionValue("LockInterval", value);
            }
        }
    }
}
