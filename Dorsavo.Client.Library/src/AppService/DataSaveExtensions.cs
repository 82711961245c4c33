/*
 * Saves pending changes to the remote database. A single table must be a TelleraDataTable; it is
 * wrapped in a new TelleraDataSet and saved the same way. Changes are accepted only after
 * DataService.DataSaves returns, so if the save throws they stay pending.
 */
using System.Data;
using Dorsavo.AppService;
using Dorsavo.DataEntity;

namespace Dorsavo.DataSource
{
    /// <summary>
    /// 将数据表的更改保存到远程数据库（由 DataService.DataSaves 在一个事务中执行）
    /// </summary>
    public static class DataSaveExtensions
    {
        public static void SaveToRemoteDb(this DataTable table, int connNo = 0)
        {
            TelleraDataSet dataSet = new TelleraDataSet();
            dataSet.Add((TelleraDataTable)table);
            dataSet.SaveToRemoteDb(connNo);
        }

        public static void SaveToRemoteDb(this TelleraDataSet dataSet, int connNo = 0)
        {
            DataService.DataSaves(connNo, true, null, dataSet);
            dataSet.AcceptChanges();
        }
    }
}
