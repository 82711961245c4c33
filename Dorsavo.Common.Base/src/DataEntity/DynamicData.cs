/*
 * Extends DynamicEntity with the table metadata a save needs: table name, primary key column
 * names, an insert-as-update flag and columns to ignore. The metadata comes either from defaults
 * or from a DataRow and its table. The metadata is written to the stream after the base entity's
 * data, read back in the same order, and carried over by Clone.
 */
using Dorsavo.Collections;
using Dorsavo.Serializers;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.IO;
using Dorsavo.DataSource;

namespace Dorsavo.DataEntity
{
    public class DynamicData : DynamicEntity, IDynamicData
    {
        /// <summary>
        /// The null is cast so the call binds to the dictionary constructor rather than the DataRow
        /// one; a bare null would match both.
        /// </summary>
        public DynamicData()
            : this((Dictionary<String, Object>)null)
        {
        }

        /// <summary>
        /// Defaults are no key columns, InsertAsUpdate true and no ignored columns; TableName stays
        /// null.
        /// </summary>
        public DynamicData(Dictionary<String, Object> source)
            : base(source)
        {
            PrimaryKey = new String[] { };
            InsertAsUpdate = true;
            IgnoreColumns = new String[] { };
        }

        public DynamicData(DataRow dataRow)
            : base(dataRow)
        {
            if (dataRow != null)
            {
                TableName = dataRow.Table.TableName;
                // Key column names come from the row's table, so rows of one table share the same
                // key definition.
                PrimaryKey = dataRow.Table.GetPrimaryKey();
                // Rows that are detached or newly added get InsertAsUpdate set to true. For other
                // rows, an TelleraDataTable may still turn the flag on, but it never turns it off.
                if (dataRow.RowState == DataRowState.Detached || dataRow.RowState == DataRowState.Added)
                {
                    InsertAsUpdate = true;
                }
                else
                {
                    InsertAsUpdate = false;
                }
                if (dataRow.Table is TelleraDataTable)
                {
                    if (!InsertAsUpdate)
                    {
                        InsertAsUpdate = ((TelleraDataTable)dataRow.Table).InsertAsUpdate;
                    }
                    // Takes the table's IgnoreColumns array itself rather than a copy.
                    IgnoreColumns = ((TelleraDataTable)dataRow.Table).IgnoreColumns;
                }
                else
                {
                    IgnoreColumns = new String[] { };
                }
            }
            else
            {
                // A null row gets the same defaults as the dictionary constructor.
                PrimaryKey = new String[] { };
                InsertAsUpdate = true;
                IgnoreColumns = new String[] { };
            }
        }


        public String TableName { get; set; }

        public String[] PrimaryKey { get; set; }

        /// <summary>
        /// 是否插入为更新
        /// </summary>
        public Boolean InsertAsUpdate { get; set; }

        public String[] IgnoreColumns { get; set; }



        /// <summary>
        /// Appends four fields after the base data in fixed order, with arrays joined by commas; an
        /// empty array is written as an empty string. ReadFromStream must read in exactly this
        /// order.
        /// </summary>
        public override void SaveToStream(Stream stream)
        {
            base.SaveToStream(stream);
            StoreBase.WriteString(stream, this.TableName);
            StoreBase.WriteString(stream, String.Join(",", this.PrimaryKey));
            StoreBase.WriteBool(stream, this.InsertAsUpdate);
            StoreBase.WriteString(stream, String.Join(",", this.IgnoreColumns));
        }

        public override void ReadFromStream(Stream stream)
        {
            base.ReadFromStream(stream);
            this.TableName = StoreBase.ReadString(stream);
            String priStr = StoreBase.ReadString(stream);
            // Empty entries are dropped, as for IgnoreColumns.
            this.PrimaryKey = priStr.Split(new Char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            this.InsertAsUpdate = StoreBase.ReadBool(stream);
            String ignoreColumns = StoreBase.ReadString(stream);
            // Splitting on commas means a column name that contains a comma would come back as two
            // entries.
            this.IgnoreColumns = ignoreColumns.Split(new Char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Copies the metadata onto the base clone; the PrimaryKey and IgnoreColumns arrays are
        /// assigned by reference, so the clone and the original share them.
        /// </summary>
        public override object Clone()
        {
            DynamicData dd = (DynamicData)base.Clone();
            dd.TableName = this.TableName;
            dd.PrimaryKey = this.PrimaryKey;
            dd.InsertAsUpdate = this.InsertAsUpdate;
            dd.IgnoreColumns = this.IgnoreColumns;
            return dd;
        }
    }
}
