/*
 * Extends DataTable with key validation, a table-wide read-only switch, change notification and
 * rows of type TelleraDataRow. Read-only state is applied column by column and reapplied whenever
 * the column set changes; each column's own ReadOnly flag is kept in its ExtendedProperties so it
 * can be restored. CheckConstrain checks the schema and then, optionally, each live row's key
 * values against per-type empty values; KeyAllowZeroValue relaxes every value check except DBNull.
 * DataStatusChanged is raised after a row edit, a delete or a table clear, and Clone carries the
 * extra settings over.
 */
using System;
using System.Data;
using Dorsavo.DataSource;

namespace Dorsavo.DataEntity
{
    /// <summary>
    /// 更改扩展dataTable类，通常用在需要强类型dataTable轻数据).
    /// </summary>
    [Serializable]
    public class TelleraDataTable : System.Data.DataTable, IDataChanged
    {
        /// <summary>
        /// 构造方法
        /// </summary>
        public TelleraDataTable()
            : this("DataTable1")
        { }

        /// <summary>
        /// 构造方法
        /// </summary>
        public TelleraDataTable(string tableName)
            : base(tableName)
        {
            // IgnoreColumns starts as an empty array rather than null, and the handler makes
            // columns added later follow the table's read-only setting.
            this.IgnoreColumns = new string[0];
            this.Columns.CollectionChanged += new System.ComponentModel.CollectionChangeEventHandler(Columns_CollectionChanged);
        }

        /// <summary>
        /// 构造方法
        /// </summary>
        protected TelleraDataTable(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        { }


        /// <summary>
        /// 属性变更
        /// </summary>
        void Columns_CollectionChanged(object sender, System.ComponentModel.CollectionChangeEventArgs e)
        {
            // Reapplies the current setting to every column on any add, remove or refresh of the
            // column collection.
            foreach (object oCol in this.Columns)
            {
                SetColumnReadOnly((DataColumn)oCol, _isReadOnly);
            }
        }

        /// <summary>
        /// 允许主键取0值，不允许NULL值
        /// </summary>
        public bool KeyAllowZeroValue
        {
            // When false, CheckConstrain treats an empty string, an empty Guid, a zero number or a
            // date at or before DbMinValue as a missing key; DBNull is rejected either way.
            get;
            set;
        }

        /// <summary>
        /// 添加记录时是否更新表格（用于调用返回结果动态新添表信息）
        /// </summary>
        public bool InsertAsUpdate
        {
            get;
            set;
        }

        /// <summary>
        /// 是否忽略需要更新的字段
        /// </summary>
        public string[] IgnoreColumns
        {
            // Not null by default; Clone hands the clone the same array object.
            get;
            set;
        }

        /// <summary>
        /// Plain storage; unlike DynamicEntity.Tag, setting it raises no event.
        /// </summary>
        private object _tag;
        /// <summary>
        /// 应用程序级自定义Tag
        /// </summary>
        public object Tag
        {
            get
            {
                return _tag;
            }
            set
            {
                _tag = value;
            }
        }

        private object _localTag;
        /// <summary>
        /// 本地级自定义Tag
        /// </summary>
        public object LocalTag
        {
            get
            {
                return _localTag;
            }
            set
            {
                _localTag = value;
            }
        }

        #region 数据只读

        private bool _isReadOnly;
        /// <summary>
        /// 数据集只读
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                return _isReadOnly;
            }
            set
            {
                // Turning read-only off restores each column's own flag instead of clearing them
                // all, because SetColumnReadOnly keeps the original in ExtendedProperties.
                _isReadOnly = value;
                foreach (object oCol in this.Columns)
                {
                    SetColumnReadOnly((DataColumn)oCol, value);
                }
            }
        }

        /// <summary>
        /// 设置字段只读
        /// </summary>
        private static void SetColumnReadOnly(DataColumn col, bool isReadOnly)
        {
            // The first call stores the column's own ReadOnly under "_ReadOnly", and later calls
            // combine that stored value with isReadOnly. Example: a column that starts writable
            // becomes read-only when the table does and writable again afterwards, while one that
            // starts read-only stays read-only.
            if (!col.ExtendedProperties.ContainsKey("_ReadOnly"))
            {
                col.ExtendedProperties["_ReadOnly"] = col.ReadOnly;
                col.ReadOnly = col.ReadOnly || isReadOnly;
            }
            else
            {
                var oReadOnly = col.ExtendedProperties["_ReadOnly"];
                bool bReadOnly = DbValueConvert.ToBoolean(oReadOnly, false);
                col.ReadOnly = bReadOnly || isReadOnly;
            }
        }

        #endregion

        /// <summary>
        /// 验证表格主键完整性
        /// </summary>
        /// <param name="isCheckData">是否检查表格数据</param>
        /// <param name="message">错误信息</param>
        public bool CheckConstrain(bool isCheckData, ref string message)
        {
            // Stops at the first problem and puts its text in message; on success, message is left
            // unchanged. The schema checks come first and always run.
            if(string.IsNullOrEmpty(this.TableName))
            {
                message = "表名不能为空！";
                return false;
            }
            if (this.PrimaryKey.Length == 0)
            {
                message = string.Format("表\"{0}\"未设置主键！", this.TableName);
                return false;
            }
            foreach (DataColumn pkCol in this.PrimaryKey)
            {
                if (pkCol == null)
                {
                    message = string.Format("表\"{0}\"主键不能为空！", this.TableName);
                    return false;
                }
                // A key column that is not in this table's Columns fails.
                if (this.Columns.IndexOf(pkCol) == -1)
                {
                    message = string.Format("表\"{0}\"主键\"{1}\"不存在！", this.TableName, pkCol.ColumnName);
                    return false;
                }
            }
            // With isCheckData false, only the schema is checked.
            if (!isCheckData)
            {
                return true;
            }
            foreach (DataColumn pkCol in this.PrimaryKey)
            {
                // Auto-increment key columns are not checked row by row.
                if (pkCol.AutoIncrement)
                {
                    continue;
                }
                foreach (DataRow row in this.Rows)
                {
                    // Deleted rows are skipped, because reading a deleted row's current value
                    // would throw.
                    if (row.RowState != DataRowState.Deleted)
                    {
                        if (row.IsNull(pkCol))
                        {
                            message = string.Format("表\"{0}\"不允许主键\"{1}\"值为空！", this.TableName, pkCol.ColumnName);
                            return false;
                        }
                        var pkVal = row[pkCol];
                        if (pkVal is string && (string)pkVal == string.Empty && !KeyAllowZeroValue)
                        {
                            message = string.Format("表\"{0}\"不允许主键\"{1}\"值为空！", this.TableName, pkCol.ColumnName);
                            return false;
                        }
                        // Maps the column's .NET type to a GeneralDbType category, which picks the
                        // empty-value test below. A type that matches none of the tests passes
                        // once the DBNull and empty-string checks are done.
                        GeneralDbType gDbType = SystemTypeConvert.ToGeneralDbType(pkCol.DataType);
                        if (gDbType == GeneralDbType.Guid
                            && ((Guid)Convert.ChangeType(pkVal, typeof(Guid), System.Globalization.CultureInfo.CurrentCulture)) == Guid.Empty
                            && !KeyAllowZeroValue)
                        {
                            message = string.Format("表\"{0}\"不允许主键\"{1}\"值为空！", this.TableName, pkCol.ColumnName);
                            return false;
                        }
                        // Int32 and Int64 keys are unboxed directly, so the stored value must be
                        // exactly an int or a long, as a column of that DataType holds.
                        if ((gDbType == GeneralDbType.Int32 && (int)pkVal == 0) || (gDbType == GeneralDbType.Int64 && (long)pkVal == (long)0))
                        {
                            if (!KeyAllowZeroValue)
                            {
                                message = string.Format("表\"{0}\"不允许主键\"{1}\"值为空！", this.TableName, pkCol.ColumnName);
                                return false;
                            }
                        }
                        if (gDbType == GeneralDbType.DateTime || gDbType == GeneralDbType.Date)
                        {
                            // Dates at or before DateUtils.DbMinValue count as empty.
                            if ((DateTime)Convert.ChangeType(pkVal, typeof(DateTime), System.Globalization.CultureInfo.CurrentCulture) <= Dorsavo.Utils.DateUtils.DbMinValue && !KeyAllowZeroValue)
                            {
                                message = string.Format("表\"{0}\"不允许主键\"{1}\"值为空！", this.TableName, pkCol.ColumnName);
                                return false;
                            }
                        }
                        if (gDbType == GeneralDbType.Decimal
                            && ((decimal)Convert.ChangeType(pkVal, typeof(decimal), System.Globalization.CultureInfo.CurrentCulture)) == 0m
                            && !KeyAllowZeroValue)
                        {
                            message = string.Format("表\"{0}\"不允许主键\"{1}\"值为空！", this.TableName, pkCol.ColumnName);
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// 数据状态
        /// </summary>
        public DataStatus DataStatus
        {
            get 
            {
                // Any row that is Added, Modified or Deleted makes the table Changed; an empty
                // table is Original.
                foreach (DataRow dr in this.Rows)
                {
                    if (dr.RowState != DataRowState.Unchanged)
                    {
                        return DataStatus.Changed;
                    }
                }
                return DataStatus.Original;
            }
        }

        /// <summary>
        /// 数据集状态变化开始
        /// </summary>
        public event EventHandler DataStatusChanged;

        /// <summary>
        /// 数据集状态变化开始
        /// </summary>
        protected virtual void OnDataStatusChanged(EventArgs e)
        {
            if (this.DataStatusChanged != null)
            {
                this.DataStatusChanged(this, e);
            }
        }

        /// <summary>
        /// 用已经克隆的模式创建新实例
        /// </summary>
        public override DataTable Clone()
        {
            // The cast holds because DataTable.Clone creates an instance of the runtime type. Only
            // the schema is copied, and Tag, LocalTag and IsReadOnly are not carried over.
            TelleraDataTable clone = (TelleraDataTable)base.Clone();
            clone.KeyAllowZeroValue = this.KeyAllowZeroValue;
            clone.InsertAsUpdate = this.InsertAsUpdate;
            clone.IgnoreColumns = this.IgnoreColumns;
            return clone;
        }

        /// <summary>
        /// 获取DataRow类型
        /// </summary>
        protected override Type GetRowType()
        {
            // GetRowType and NewRowFromBuilder must agree, so that every new row is an TelleraDataRow,
            // which DynamicEntity reads LocalTag from.
            return typeof(TelleraDataRow);
        }

        /// <summary>
        /// 从生成器创建DataRow对象
        /// </summary>
        protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
        {
            // Builds the TelleraDataRow that GetRowType announces.
            return new TelleraDataRow(builder);
        }

        /// <summary>
        /// 激发行变化中事件
        /// </summary>
        /// <param name="e">System.Data.DataRowChangeEventArgs</param>
        protected override void OnRowChanging(DataRowChangeEventArgs e)
        {
            base.OnRowChanging(e);
        }

        /// <summary>
        /// 激发行变化后事件
        /// </summary>
        /// <param name="e">System.Data.DataRowChangeEventArgs</param>
        protected override void OnRowChanged(DataRowChangeEventArgs e)
        {
            base.OnRowChanged(e);
            // Only in-place edits raise DataStatusChanged here; adds, commits and rollbacks do
            // not.
            if (e.Action == DataRowAction.Change)
            {
                OnDataStatusChanged(e);
            }
        }

        /// <summary>
        /// 激发行删除后事件
        /// </summary>
        /// <param name="e">System.Data.DataRowChangeEventArgs</param>
        protected override void OnRowDeleted(DataRowChangeEventArgs e)
        {
            base.OnRowDeleted(e);
            // Deletes and clears always raise DataStatusChanged.
            OnDataStatusChanged(e);
        }

        /// <summary>
        /// 激发表格清空后事件
        /// </summary>
        /// <param name="e">System.Data.DataTableClearEventArgs</param>
        protected override void OnTableCleared(DataTableClearEventArgs e)
        {
            base.OnTableCleared(e);
            OnDataStatusChanged(e);
        }
    }
}
