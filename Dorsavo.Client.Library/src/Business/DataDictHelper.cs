/*
 * Deletes data-dictionary entries and other associated records through one stored procedure on the
 * remote data service, and opens the dictionary editing window. DictDelete and AssociateDelete
 * build the same call to SP_SYS_ASSOCIATE_DELETE. They differ only in which values fill its union
 * parameters and in the IS_DATADICT flag. Their overloads taking an IPageBaseIntf wrap the plain
 * call in the owner's wait prompt.
 */
using System;
using System.Data;
using System.Linq;
using Dorsavo.Query;
using Dorsavo.DataSource;
using System.Windows;
using Dorsavo.Controls;

namespace Dorsavo.Business
{
    /// <summary> 
    /// 基础资料辅助类
    /// </summary>
    public static class DataDictHelper
    {
        /// <summary> 
        /// 显示数据字典维护窗口
        /// </summary>
        public static bool ShowDictEditor(Window owner, int dictType, DataTable dictTable)
        {
            //查询数据字典类别
            QueryNode query = OQL.Select(OQL.AllProperty("SYS_DICTMASTER")).From("SYS_DICTMASTER")
                                 .Where(OQL.Property("TYPE_ID") == dictType);
            // Takes the first row of the SYS_DICTMASTER lookup for this type; if the query returns
            // no rows, indexing Rows[0] throws and no window opens.
            DataRow dictInfo = AppService.QueryService.ExecuteSelect(query).Rows[0];

            WindowDictEditor wnd = new WindowDictEditor(dictInfo, dictTable);
            // Returns true only when ShowDialog reports true; any other result gives false.
            if (wnd.ShowDialog(owner))
                return true;
            else
                return false;
        }

        /// <summary> 
        /// 删除数据字典相关
        /// </summary>
        public static void DictDelete(int dictType, int dictId, string entCode)
        {
            using (DbRemoteExecutor query = new DbRemoteExecutor())
            {
                query.BusinessType = BusinessType.SqlProc;
                query.RunType = RunType.Execute;
                query.SqlText = "SP_SYS_ASSOCIATE_DELETE";
                query.InParams.Add("UNION_TABLE", GeneralDbType.String, 50, "SYS_DICTITEMS");
                // For dictionary deletes the dictionary type goes into UNION_FIELD and the item id
                // into UNION_VALUE, with UNION_TABLE fixed to SYS_DICTITEMS and IS_DATADICT set to
                // true on the next lines.
                query.InParams.Add("UNION_FIELD", GeneralDbType.String, 50, dictType);
                query.InParams.Add("UNION_VALUE", GeneralDbType.String, 50, dictId);
                query.InParams.Add("IS_DATADICT", GeneralDbType.Boolean, true);
                query.InParams.Add("ENT_CODE", GeneralDbType.String, 40, entCode);
                // Any return other than 0 is treated as failure and the executor's LastException
                // is rethrown; the using block still disposes the executor.
                if (query.Execute() != 0)
                    throw query.LastException;
            }  	
        }

        /// <summary> 
        /// 带异步操作窗口的删除数据字典相关
        /// </summary>
        public static void DictDelete(IPageBaseIntf owner, string prompt, int dictType, int dictId, string entCode)
        {
            // The prompt is shown before the delete starts and closed in finally, so it closes
            // even when the delete throws; the exception still reaches the caller.
            owner.ShowWaitPrompt(prompt);
            try
            {
                DictDelete(dictType, dictId, entCode);
            }
            finally
            {
                owner.CloseWaitPrompt();
            }
        }

        /// <summary> 
        /// 删除关联表记录
        /// </summary>
        public static void AssociateDelete(string unionTable, string unionField, string unionValue, string entCode = "")
        {
            using (DbRemoteExecutor query = new DbRemoteExecutor())
            {
                query.BusinessType = BusinessType.SqlProc;
                query.RunType = RunType.Execute;
                query.SqlText = "SP_SYS_ASSOCIATE_DELETE";
                query.InParams.Add("UNION_TABLE", GeneralDbType.String, 50, unionTable);
                query.InParams.Add("UNION_FIELD", GeneralDbType.String, 50, unionField);
                query.InParams.Add("UNION_VALUE", GeneralDbType.String, 50, unionValue);
                // Same procedure as DictDelete, but the caller supplies table, field and value and
                // IS_DATADICT is false; entCode defaults to an empty string.
                query.InParams.Add("IS_DATADICT", GeneralDbType.Boolean, false);
                query.InParams.Add("ENT_CODE", GeneralDbType.String, 40, entCode);
                if (query.Execute() != 0)
                    throw query.LastException;
            }	                
        }

        /// <summary> 
        /// 带异步操作窗口的删除关联表记录
        /// </summary>
        public static void AssociateDelete(IPageBaseIntf owner, string prompt, string unionTable, string unionField, string unionValue, string entCode = "")
        {
            // Same pattern as the dictionary overload: a wait prompt around the synchronous
            // delete, closed in finally.
            owner.ShowWaitPrompt(prompt);
            try
            {
                AssociateDelete(unionTable, unionField, unionValue, entCode);
            }
            finally
            {
                owner.CloseWaitPrompt();
            }
        }
    }
}
