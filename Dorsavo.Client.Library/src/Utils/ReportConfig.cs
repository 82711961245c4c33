/*
 * Keeps one configuration string per report name in an in-memory DataTable and persists it to a
 * binary file named after the start path with extension .rptcfg. The static constructor builds the
 * table and loads the file once. GetConfigValue reads only from the table, while SetConfigValue
 * inserts or updates a row and then rewrites the whole file through SaveToFile. File and table
 * errors are swallowed everywhere, so a failed load or save gives no notice.
 */
using System;
using System.Linq;
using Dorsavo.Serializers;
using Dorsavo.DataSource;
using System.Data;
using System.IO;
using System.Xml.Serialization;

namespace Dorsavo.Utils
{
    /// <summary>
    /// 报表配置参数
    /// </summary>
    public static class ReportConfig
    {
        #region 变量

        /// <summary>
        /// Set only by SetConfigValue. SaveToFile writes nothing while it is false and clears it in
        /// finally even after a failed write, so a failed save is dropped rather than left pending.
        /// </summary>
        private static bool _isChanged = false;

        private static string CfgFilePath;
        private static DataTable CfgTable;

        #endregion

        #region 初始化和保存

        /// <summary>
        /// 静态构造函数
        /// </summary>
        static ReportConfig()
        {
            // Only the extension of StartPath changes; for example, if StartPath were
            // ...\Client.exe, the config file would be ...\Client.rptcfg in the same folder.
            CfgFilePath = Path.ChangeExtension(Common.ClientEntry.StartPath, ".rptcfg");

            CfgTable = new DataTable();
            CfgTable.Columns.Add("REPORT_NAME", typeof(string));
            CfgTable.Columns.Add("CONFIG_VALUE", typeof(string));
            // The primary key is what lets Rows.Find look rows up by name, and it makes adding a
            // second row with an existing REPORT_NAME throw.
            CfgTable.PrimaryKey = new DataColumn[] { CfgTable.Columns["REPORT_NAME"] };

            LoadFromFile();
        }

        /// <summary>
        /// File layout is the "TELLERA" marker, then a row count, then one name/value string pair per
        /// row. A file with another marker is ignored.
        /// </summary>
        private static void LoadFromFile()
        {
            try
            {
                if (File.Exists(CfgFilePath))
                {
                    using (FileStream fs = new FileStream(CfgFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        string fileFlag = StoreBase.ReadString(fs);
                        if (fileFlag != "TELLERA") return;

                        int rowNum = StoreBase.ReadInt(fs);
                        for (int i = 0; i < rowNum; i++)
                        {
                            string reportName = StoreBase.ReadString(fs);
                            string configValue = StoreBase.ReadString(fs);
                            // A duplicate name or a truncated file makes this loop throw; the
                            // catch then ends loading and keeps the rows already added.
                            CfgTable.Rows.Add(reportName, configValue);
                        }
                    }
                }
                // Marks the loaded rows as unchanged. It is skipped when loading throws and also
                // on the early return for a wrong marker, because that return leaves the method.
                CfgTable.AcceptChanges();
            }
            catch {}
        }

        internal static void SaveToFile()
        {
            if (!_isChanged) return;
            try
            {
                // The whole file image is built in memory first and written in a single
                // WriteAllBytes call, so an error while serializing rows never touches the
                // existing file.
                using (MemoryStream ms = new MemoryStream())
                {
                    StoreBase.WriteString(ms, "TELLERA");
                    StoreBase.WriteInt(ms, CfgTable.Rows.Count);
                    foreach (DataRow row in CfgTable.Rows)
                    {
                        StoreBase.WriteString(ms, DbValueConvert.ToString(row["REPORT_NAME"], ""));
                        StoreBase.WriteString(ms, DbValueConvert.ToString(row["CONFIG_VALUE"], ""));
                    }

                    byte[] buf = ms.ToArray();
                    if (File.Exists(CfgFilePath))
                    {
                        // The read-only attribute is cleared first because WriteAllBytes cannot
                        // overwrite a read-only file.
                        FileUtils.RemoveReadOnly(CfgFilePath);
                    }
                    File.WriteAllBytes(CfgFilePath, buf);
                }
            }
            catch {}
            finally
            {
                _isChanged = false;
            }
        }

        #endregion

        #region 读写

        /// <summary>
        /// A missing row and a stored empty value both fall back to defParams; for example, a row
        /// whose CONFIG_VALUE is "" returns defParams, not "".
        /// </summary>
        public static string GetConfigValue(string reportName, string defParams)
        {
            string retValue = null;

            DataRow abRow = CfgTable.Rows.Find(reportName);
            if (abRow != null)
            {
                retValue = DbValueConvert.ToString(abRow["CONFIG_VALUE"], "");
            }

            if (string.IsNullOrEmpty(retValue))
            {
                retValue = defParams;
            }

            return retValue;
        }

        /// <summary>
        /// Every call rewrites the entire file, even when the value is unchanged; any exception,
        /// including a failed save, is swallowed.
        /// </summary>
        public static void SetConfigValue(string reportName, string setupParams)
        {
            try
            {
                DataRow abRow = CfgTable.Rows.Find(reportName);
                if (abRow == null)
                {
                    abRow = CfgTable.NewRow();
                    abRow["REPORT_NAME"] = reportName;
                    CfgTable.Rows.Add(abRow);
                }

                abRow["CONFIG_VALUE"] = setupParams;

                _isChanged = true;
                SaveToFile();
            }
            catch {}
        }

        #endregion
    }
}
