/*
 * Writes a TelleraDataSet or TelleraDataTable to the compact binary layout that
 * DataFromBytesHelper reads, using StoreBase primitives. The set form writes a table count
 * followed by each table. A table writes its settings and column definitions, then the live rows
 * and the deleted rows as two counted runs. Because each count must come before its rows, the rows
 * are scanned once to count and again for each run. WriteRowValues emits a presence flag per cell
 * and hands present values to WriteRowValue_V1 or WriteRowValue_V2, chosen by isFullType, which
 * the reader must be given too, together with dateIsStr.
 */
using System;
using System.Linq;
using System.IO;
using Dorsavo.DataEntity;
using Dorsavo.Serializers;
using System.Data;

namespace Dorsavo.Utils
{
    public static class DataToBytesHelper
    {
        /// <summary>
        /// Buffers the whole set in memory and returns the bytes, which begin with the table count.
        /// </summary>
        public static byte[] DataSetToBytes(TelleraDataSet dataSet, bool isFullType, bool dateIsStr)
        {
            using (var writer = new MemoryStream())
            {
                DataSetToBytes(writer, dataSet, isFullType, dateIsStr);
                return writer.ToArray();
            }
        }

        /// <summary>
        /// Writes into the caller's stream at its current position and leaves the position after
        /// the last table; the stream is not closed here.
        /// </summary>
        public static void DataSetToBytes(Stream writer, TelleraDataSet dataSet, bool isFullType, bool dateIsStr)
        {
            StoreBase.WriteInt(writer, dataSet.Count);
            foreach (var table in dataSet)
            {
                DataTableToBytes(writer, table, isFullType, dateIsStr);
            }
        }

        /// <summary>
        /// Produces a single table block with no leading count, the form BytesToDataTable(byte[])
        /// expects.
        /// </summary>
        public static byte[] DataTableToBytes(TelleraDataTable dataTable, bool isFullType, bool dateIsStr)
        {
            using (var writer = new MemoryStream())
            {
                DataTableToBytes(writer, dataTable, isFullType, dateIsStr);
                return writer.ToArray();
            }

        }

        public static void DataTableToBytes(Stream writer, TelleraDataTable dataTable, bool isFullType, bool dateIsStr)
        {
            string tmpStr;

            //table详细信息
            StoreBase.WriteString(writer, dataTable.TableName);
            // Key columns are joined with semicolons, so columns Id and Code give "Id;Code"; with
            // no key an empty string is written.
            tmpStr = "";
            if ((dataTable.PrimaryKey != null) && (dataTable.PrimaryKey.Length != 0))
            {
                foreach (DataColumn key in dataTable.PrimaryKey)
                {
                    if (tmpStr != "") tmpStr += ";";
                    tmpStr += key.ColumnName;
                }
            }
            StoreBase.WriteString(writer, tmpStr);
            StoreBase.WriteBool(writer, dataTable.KeyAllowZeroValue);
            StoreBase.WriteBool(writer, dataTable.InsertAsUpdate);
            StoreBase.WriteString(writer, string.Join(";", dataTable.IgnoreColumns));

            //columns
            StoreBase.WriteInt(writer, dataTable.Columns.Count);
            foreach (DataColumn col in dataTable.Columns)
            {
                StoreBase.WriteString(writer, col.ColumnName);
                // A caption equal to the column name is stored as empty. The reader then leaves
                // the column's default caption, which is the name itself.
                if (col.Caption != col.ColumnName)
                {
                    StoreBase.WriteString(writer, col.Caption);
                }
                else
                {
                    StoreBase.WriteString(writer, "");
                }

                var colDbType = SystemTypeConvert.ToGeneralDbType(col.DataType);
                StoreBase.WriteInt(writer, (int)colDbType);
                // Only String and Text columns get a size field, and the reader expects it only
                // for those types. An unset MaxLength of -1 is written as 0.
                if (colDbType == GeneralDbType.String || colDbType == GeneralDbType.Text)
                {
                    if (col.MaxLength > 0)
                    {
                        StoreBase.WriteInt(writer, col.MaxLength);
                    }
                    else
                    {
                        StoreBase.WriteInt(writer, 0);
                    }
                }
            }

            //rows
            int rowCount = 0, deletedRowCount = 0;
            // The first pass counts deleted and other rows separately, because each run is
            // prefixed by its count.
            foreach (TelleraDataRow row in dataTable.Rows)   //统计行数
            {
                if ((row.RowState & DataRowState.Deleted) == DataRowState.Deleted)
                    deletedRowCount++;
                else
                    rowCount++;
            }
            //写入新增或更改的行
            StoreBase.WriteInt(writer, rowCount);
            foreach (TelleraDataRow row in dataTable.Rows)
            {
                var rowState = row.RowState;
                if ((rowState & DataRowState.Deleted) != DataRowState.Deleted)
                {
                    // The raw DataRowState value is stored, for example 4 for Added or 16 for
                    // Modified, so the reader can restore it.
                    StoreBase.WriteInt(writer, (int)rowState);
                    WriteRowValues(writer, dataTable, row, DataRowVersion.Current, isFullType, dateIsStr);
                }
            }

            //写入已删除的行
            StoreBase.WriteInt(writer, deletedRowCount);
            foreach (TelleraDataRow row in dataTable.Rows)
            {
                if ((row.RowState & DataRowState.Deleted) == DataRowState.Deleted)
                {
                    // Deleted rows have no Current version, so their Original values are written,
                    // and they carry no state field.
                    WriteRowValues(writer, dataTable, row, DataRowVersion.Original, isFullType, dateIsStr);
                }
            }
        }



        /// <summary>
        /// Writes one cell per column in column order, the same order in which the reader walks its
        /// columns. Each cell is a bool presence flag followed, only when true, by the value.
        /// </summary>
        private static void WriteRowValues(Stream writer, TelleraDataTable dataTable, TelleraDataRow row, DataRowVersion rowVersion, bool isFullType, bool dateIsStr)
        {
            foreach (DataColumn col in dataTable.Columns)
            {
                var dbValue = row[col, rowVersion];
                // null and DBNull both count as absent, so no value bytes follow and the reader
                // leaves the cell at its default.
                bool valueExist = (dbValue != null) && (dbValue != DBNull.Value);
                //写入该列是否有值
                StoreBase.WriteBool(writer, valueExist);
                if (valueExist)
                {
                    // The type comes from the column, not the value, so the casts below rely on
                    // the value already having the column's type.
                    var valueType = SystemTypeConvert.ToGeneralDbType(col.DataType);
                    if (isFullType)
                        WriteRowValue_V2(valueType, writer, dbValue, dateIsStr);
                    else
                        WriteRowValue_V1(valueType, writer, dbValue, dateIsStr);
                }
            }
        }
        /// <summary>
        /// In compact mode, types without a case here, such as numbers, are written as ToString
        /// text and read back as strings.
        /// </summary>
        private static void WriteRowValue_V1(GeneralDbType dbType, Stream writer, object dbValue, bool dateIsStr)
        {
            switch (dbType)
            {
                case GeneralDbType.Boolean:
                    StoreBase.WriteBool(writer, (bool)dbValue);
                    break;
                case GeneralDbType.String:
                case GeneralDbType.Text:
                    StoreBase.WriteString(writer, (string)dbValue);
                    break;
                case GeneralDbType.DateTime:
                case GeneralDbType.Date:
                    StoreBase.WriteDateTime(writer, (DateTime)dbValue, dateIsStr);
                    break;
                case GeneralDbType.Guid:
                    StoreBase.WriteGuid(writer, (Guid)dbValue);
                    break;
                case GeneralDbType.Blob:
                    StoreBase.WriteBytes(writer, (byte[])dbValue);
                    break;
                default:
                    StoreBase.WriteString(writer, dbValue.ToString());
                    break;
            }
        }




        /// <summary>
        /// Full-type mode writes Int32 and Int64 natively and must stay case for case aligned with
        /// ReadRowValue_V2.
        /// </summary>
        private static void WriteRowValue_V2(GeneralDbType dbType, Stream writer, object dbValue, bool dateIsStr)
        {
            switch (dbType)
            {
                case GeneralDbType.Boolean:
                    StoreBase.WriteBool(writer, (bool)dbValue);
                    break;
                case GeneralDbType.Int32:
                    StoreBase.WriteInt(writer, (int)dbValue);
                    break;
                case GeneralDbType.Int64:
                    StoreBase.WriteLong(writer, (long)dbValue);
                    break;
                case GeneralDbType.String:
                case GeneralDbType.Text:
                    StoreBase.WriteString(writer, (string)dbValue);
                    break;
                case GeneralDbType.Decimal:
                    // A decimal passes through its text form into a double; for example, 12.50m
                    // becomes "12.50" and then 12.5.
                    StoreBase.WriteDouble(writer, double.Parse(dbValue.ToString()));
                    break;
                case GeneralDbType.DateTime:
                case GeneralDbType.Date:
                    StoreBase.WriteDateTime(writer, (DateTime)dbValue, dateIsStr);
                    break;
                case GeneralDbType.Guid:
                    StoreBase.WriteGuid(writer, (Guid)dbValue);
                    break;
                case GeneralDbType.Blob:
                    StoreBase.WriteBytes(writer, (byte[])dbValue);
                    break;
                default:
                    // Any other type goes out as text, which ReadRowValue_V2 reads back through
                    // its string fallback.
                    StoreBase.WriteString(writer, dbValue.ToString());
                    break;
            }
        }


    }
}
