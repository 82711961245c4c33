/*
 * Rebuilds a TelleraDataSet or a single TelleraDataTable from the binary layout that
 * DataToBytesHelper writes, reading every field through StoreBase in exactly the order it was
 * written. A table block holds its name, key list, two flags, ignored columns and column
 * definitions. These are followed by a counted run of live rows, each led by its row state, and
 * then a counted run of deleted rows with no state. Each cell is a presence flag followed, when
 * set, by a value read by ReadRowValue_V1 or ReadRowValue_V2. isFullType and dateIsStr must match
 * the values the writer used, or every later read falls out of step.
 */
using System;
using System.IO;
using Dorsavo.DataEntity;
using Dorsavo.DataSource;
using Dorsavo.Serializers;
using System.Data;


namespace Dorsavo.Utils
{
    public static class DataFromBytesHelper
    {
        /// <summary>
        /// The buffer starts with a table count, and the tables follow back to back in one shared
        /// stream, so each BytesToDataTable call must leave the position at the start of the next
        /// table.
        /// </summary>
        public static TelleraDataSet BytesToDataSet(byte[] dataBytes, bool isFullType, bool dateIsStr)
        {
            using (var reader = new MemoryStream(dataBytes))
            {
                var rtnSet = new TelleraDataSet();
                int tableCount = StoreBase.ReadInt(reader);
                for (int i = 0; i < tableCount; i++)
                {
                    var dt = BytesToDataTable(reader, isFullType, dateIsStr);
                    rtnSet.Add(dt);
                }
                return rtnSet;
            }
        }

        /// <summary>
        /// Expects a buffer holding one table block with no leading table count, the form
        /// DataTableToBytes writes for a single table.
        /// </summary>
        public static TelleraDataTable BytesToDataTable(byte[] dataBytes, bool isFullType, bool dateIsStr)
        {
            using (var reader = new MemoryStream(dataBytes))
            {
                return BytesToDataTable(reader, isFullType, dateIsStr);
            }

        }

        /// <summary>
        /// 从流中读取一个数据集表对象
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        private static TelleraDataTable BytesToDataTable(Stream stream, bool isFullType, bool dateIsStr)
        {

            var dtName = StoreBase.ReadString(stream);
            var tableKeys = StoreBase.ReadString(stream);
            var keyAllowZeroValue = StoreBase.ReadBool(stream);
            var insertAsUpdate = StoreBase.ReadBool(stream);
            var ignoreColumns = StoreBase.ReadString(stream);

            var dataTable = new TelleraDataTable(dtName);
            dataTable.KeyAllowZeroValue = keyAllowZeroValue;
            dataTable.InsertAsUpdate = insertAsUpdate;
            if (!string.IsNullOrEmpty(ignoreColumns))
            {
                // Names may be separated by commas or semicolons, and empty pieces are dropped, so
                // "A;;B" yields A and B.
                dataTable.IgnoreColumns = ignoreColumns.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
            }
            var columnCount = StoreBase.ReadInt(stream);
            for (int j = 0; j < columnCount; j++)
            {
                var colName = StoreBase.ReadString(stream);
                var colCaption = StoreBase.ReadString(stream);
                // The stored integer is cast straight to GeneralDbType and then mapped to the CLR
                // type the column is created with.
                var colDbType = (GeneralDbType)StoreBase.ReadInt(stream);
                var col = new DataColumn(colName, SystemTypeConvert.ToSystemType(colDbType));
                if (!string.IsNullOrEmpty(colCaption))
                    col.Caption = colCaption;
                // Only String and Text columns carry a size field; a size of 0 or less leaves
                // MaxLength at its default.
                if (colDbType == GeneralDbType.String || colDbType == GeneralDbType.Text)
                {
                    var colSize = StoreBase.ReadInt(stream);
                    if (colSize > 0)
                        col.MaxLength = colSize;
                }

                dataTable.Columns.Add(col);
            }
            // The key is set only after all columns are added, because it names them; the same
            // comma or semicolon splitting applies.
            if (!string.IsNullOrWhiteSpace(tableKeys))
                dataTable.SetPrimaryKey(tableKeys.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries));

            #region 添加新增或更改的行
            var tmpCount = StoreBase.ReadInt(stream);  //行数
            for (int i = 0; i < tmpCount; i++)
            {
                AddDataRows(dataTable, stream, true, isFullType, dateIsStr);
            }
            #endregion
            #region 添加已删除的行
            tmpCount = StoreBase.ReadInt(stream);
            for (int i = 0; i < tmpCount; i++)
            {
                AddDataRows(dataTable, stream, false, isFullType, dateIsStr);
            }
            #endregion
            return dataTable;
        }



        private static void AddDataRows(TelleraDataTable dataTable, Stream stream, bool isNormal, bool isFullType, bool dateIsStr)
        {
            // Deleted rows carry no stored state and start as Unchanged.
            var dataRowState = DataRowState.Unchanged;
            if (isNormal)
                dataRowState = (DataRowState)StoreBase.ReadInt(stream); //数据行状态

            var row = dataTable.NewRow();
            foreach (DataColumn col in dataTable.Columns)
            {
                bool valueExist = StoreBase.ReadBool(stream);
                if (valueExist)
                {
                    // Columns typed object are read as strings. In V1 mode, types with no case of
                    // their own, such as numbers, are also read as strings and assigned to the
                    // typed column in that form.
                    var valueType = col.DataType == typeof(object) ? GeneralDbType.String : SystemTypeConvert.ToGeneralDbType(col.DataType);
                    object rowValue = DBNull.Value;
                    if (isFullType)
                        rowValue = ReadRowValue_V2(valueType, stream, dateIsStr);
                    else
                        rowValue = ReadRowValue_V1(valueType, stream, dateIsStr);
                    row[col] = rowValue;
                }
            }

            dataTable.Rows.Add(row);
            // AcceptChanges puts the new row in Unchanged, which SetAdded and SetModified require.
            // It also keeps Delete from dropping the row outright, as deleting an Added row would,
            // so the row stays as Deleted.
            row.AcceptChanges();

            if (isNormal)
            {
                // States are tested as flags: a stored 4 (Added) calls SetAdded, 16 (Modified)
                // calls SetModified, and 2 (Unchanged) leaves the row as accepted.
                if ((dataRowState & DataRowState.Added) == DataRowState.Added)
                    row.SetAdded();
                else if ((dataRowState & DataRowState.Modified) == DataRowState.Modified)
                    row.SetModified();
            }
            else
                row.Delete();
        }

        /// <summary>
        /// Compact mode has binary forms only for booleans, strings, dates, GUIDs and byte arrays.
        /// Every other type falls through to a string read, matching the ToString fallback in
        /// WriteRowValue_V1.
        /// </summary>
        private static object ReadRowValue_V1(GeneralDbType dbType, Stream stream, bool dateIsStr)
        {
            switch (dbType)
            {
                case GeneralDbType.Boolean: return StoreBase.ReadBool(stream);
                case GeneralDbType.String:
                case GeneralDbType.Text: return StoreBase.ReadString(stream);
                case GeneralDbType.DateTime:
                case GeneralDbType.Date: return StoreBase.ReadDateTime(stream, dateIsStr);
                case GeneralDbType.Guid: return StoreBase.ReadGuid(stream);
                case GeneralDbType.Blob: return StoreBase.ReadBytes(stream);

            }
            return StoreBase.ReadString(stream);

        }

        /// <summary>
        /// Full-type mode adds binary Int32, Int64 and Decimal and must stay case for case aligned
        /// with WriteRowValue_V2. Decimal values are stored as doubles, so they come back as
        /// doubles.
        /// </summary>
        private static object ReadRowValue_V2(GeneralDbType dbType, Stream stream, bool dateIsStr)
        {
            switch (dbType)
            {
                case GeneralDbType.Boolean: return StoreBase.ReadBool(stream);
                case GeneralDbType.Int32: return StoreBase.ReadInt(stream);
                case GeneralDbType.Int64: return StoreBase.ReadLong(stream);
                case GeneralDbType.String:
                case GeneralDbType.Text: return StoreBase.ReadString(stream);
                case GeneralDbType.Decimal: return StoreBase.ReadDouble(stream);
                case GeneralDbType.DateTime:
                case GeneralDbType.Date: return StoreBase.ReadDateTime(stream, dateIsStr);
                case GeneralDbType.Guid: return StoreBase.ReadGuid(stream);
                case GeneralDbType.Blob: return StoreBase.ReadBytes(stream);

            }
            return StoreBase.ReadString(stream);
        }


    }
}
