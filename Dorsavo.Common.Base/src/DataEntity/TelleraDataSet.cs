/*
 * Holds TelleraDataTable instances in a list and applies accept, reject and change extraction
 * across all of them; tables are found by name, ignoring case.
 */
using System;
using System.Collections.Generic;

namespace Dorsavo.DataEntity
{
    /// <summary>
    /// 更改扩展DataSet类，通常用在需要强类型DataSet轻数据).
    /// </summary>
    [Serializable]
    public class TelleraDataSet : System.Collections.Generic.List<TelleraDataTable>
    {
        /// <summary>
        /// 构造方法
        /// </summary>
        public TelleraDataSet()
        { }
         
        public TelleraDataTable this[string name]
        {
            get
            {
                foreach (var item in this)
                {
                    // The comparison ignores case under the current culture; the first matching
                    // table is returned, or null if none matches.
                    if (string.Compare(item.TableName, name, true) == 0)
                    {
                        return item;
                    }
                }
                return null;
            }
        }

        #region 扩展事件支持

        /// <summary>
        /// 执行数据集更改调用
        /// </summary>
        public void AcceptChanges()
        {
            foreach (var item in this)
            {
                // Delegates to each table in list order; a table that throws stops the remaining
                // ones.
                item.AcceptChanges();
            }
        }

        /// <summary>
        /// 执行数据集回滚调用
        /// </summary>
        public void RejectChanges()
        {
            foreach (var item in this)
            {
                item.RejectChanges();
            }
        }

        /// <summary>
        /// 获取数据集变更项
        /// </summary>
        public TelleraDataSet GetChanges()
        {
            TelleraDataSet result = new TelleraDataSet();
            
            foreach(TelleraDataTable dt in this)
            {
                //优先复制更改的数据
                TelleraDataTable changeTable = (TelleraDataTable)dt.GetChanges();
                // DataTable.GetChanges returns null when a table has no changes, and an empty
                // schema clone takes its place. The result therefore holds one table per source
                // table, in the same order.
                if (changeTable == null)
                {
                    changeTable = (TelleraDataTable)dt.Clone();
                }
                result.Add(changeTable); 
            }
            return result;
        }
        #endregion
    }
}
