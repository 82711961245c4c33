/*
 * Serializes a TelleraDataSet or TelleraDataTable to the XML shape that DataFromXmlHelper parses.
 * A DataTable element carries the table settings as attributes, a DataColumns list, a DataRows
 * section for live rows tagged with _RowState, and a DeletedRows section holding the original
 * values of deleted rows. Each cell becomes an attribute named after its column, with text
 * produced by ValueToXml, and null cells are left out. Columns named in toMimeColumns are also
 * base64-encoded with the XmlWriter's encoding, and the list is stored on the table so the reader
 * knows which ones to decode.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using Dorsavo.DataEntity;
using System.Xml;
using System.Data;

namespace Dorsavo.Utils
{
    public static class DataToXmlHelper
    {
        /// <summary>
        /// 转为Xml有效字符串（根据数据类型自动转换日期等值）
        /// </summary>
        /// <param name="pValue"></param>
        /// <returns></returns>
        internal static string ValueToXml(GeneralDbType dbType, object pValue)
        {
            // A null result tells WriteRowValues to omit the attribute, so on read a missing
            // attribute means a null cell.
            if (pValue == null || pValue == DBNull.Value)
            {
                return null;
            }

            switch (dbType)
            {
                // Booleans become "1" or "0", and "1" is the only text XmlToValue reads back as
                // true.
                case GeneralDbType.Boolean:
                    {
                        if ((bool)pValue)
                            return "1";
                        else
                            return "0";
                    }
                case GeneralDbType.String:
                case GeneralDbType.Text:
                    {
                        return (string)pValue;
                    }
                // DateTime and Date use separate DateUtils formats, and the reader parses both
                // with StrToDateTime.
                case GeneralDbType.DateTime:
                    {
                        return DateUtils.DateTimeToStr((DateTime)pValue);
                    }
                case GeneralDbType.Date:
                    {
                        return DateUtils.DateToStr((DateTime)pValue);
                    }
                case GeneralDbType.Guid:
                    {
                        // The D format is 32 hex digits in hyphenated groups, which Guid.Parse
                        // accepts on read.
                        return ((Guid)pValue).ToString("D");
                    }
                case GeneralDbType.Blob:
                    {
                        return Convert.ToBase64String((byte[])pValue);
                    }
                default:
                    // Numbers and other types use ToString under the current culture, which the
                    // reader's Convert.ChangeType must share.
                    return pValue.ToString();
            }
        }



        /// <summary>
        /// 把数据集的数据转化为xml字符串
        /// </summary>
        /// <param name="TelleraDataSet"></param>
        /// <returns></returns>
        public static string DataSetToXml(TelleraDataSet TelleraDataSet, System.Text.Encoding encoding, string toMimeColumns = "")
        {
            // Builds the XML in memory with the requested encoding, then decodes the bytes back to
            // a string with that same encoding.
            using (var writer = new MemoryStream())
            {
                var settings = new XmlWriterSettings();
                settings.Encoding = encoding;
                using (var ms = XmlWriter.Create(writer, settings))
                {
                    DataSetToXml(ms, TelleraDataSet, toMimeColumns);
                    // Closing flushes the writer's buffered output into the MemoryStream before
                    // its bytes are taken.
                    ms.Close();
                }
                // An encoding that emits a preamble puts a byte order mark into the bytes, which
                // decodes to a leading U+FEFF character. It is trimmed so the string starts with
                // the XML declaration.
                return encoding.GetString(writer.ToArray()).TrimStart('\uFEFF');
            }

        }
        /// <summary>
        /// Writes a DataSet root with one DataTable element per table, all sharing the same
        /// toMimeColumns list.
        /// </summary>
        public static void DataSetToXml(XmlWriter writer, TelleraDataSet dataSet, string toMimeColumns = "")
        {
            writer.WriteStartElement("DataSet");
            foreach (var table in dataSet)
            {
                DataTableToXml(writer, table, toMimeColumns);
            }

            writer.WriteEndElement();
        }


        public static string DataTableToXml(TelleraDataTable dataTable, System.Text.Encoding encoding, string toMimeColumns = "")
        {
            using (var writer = new MemoryStream())
            {
                var settings = new XmlWriterSettings();
                settings.Encoding = encoding;
                using (var ms = XmlWriter.Create(writer, settings))
                {
                    DataTableToXml(ms, dataTable, toMimeColumns);
                    ms.Close();
                }
                return encoding.GetString(writer.ToArray()).TrimStart('\uFEFF');
            }

        }

        public static void DataTableToXml(XmlWriter writer, TelleraDataTable dataTable, string toMimeColumns = "")
        {
            writer.WriteStartElement("DataTable");

            writer.WriteAttributeString("TableName", dataTable.TableName);
            var tmpStr = "";
            // DataTable.PrimaryKey returns an empty array when no key is set, giving ""; otherwise
            // the keys are joined with semicolons.
            foreach (DataColumn key in dataTable.PrimaryKey)
            {
                if (tmpStr != "") tmpStr += ";";
                tmpStr += key.ColumnName;
            }
            // Every table attribute is written even when empty, because the reader takes each
            // attribute's Value without a null check.
            writer.WriteAttributeString("PrimaryKey", tmpStr);
            writer.WriteAttributeString("KeyAllowZeroValue", dataTable.KeyAllowZeroValue ? "1" : "0");
            writer.WriteAttributeString("InsertAsUpdate", dataTable.InsertAsUpdate ? "1" : "0");
            writer.WriteAttributeString("IgnoreColumns", string.Join(";", dataTable.IgnoreColumns));
            // The raw list is stored so the reader splits it the same way, on commas or
            // semicolons.
            writer.WriteAttributeString("ToMimeColumns", toMimeColumns);
            #region 列
            writer.WriteStartElement("DataColumns");
            foreach (DataColumn col in dataTable.Columns)
            {
                writer.WriteStartElement("DataColumn");
                writer.WriteAttributeString("ColumnName", col.ColumnName);
                // Caption is always written, empty when it equals the name, because the reader
                // requires the attribute.
                if (col.Caption != col.ColumnName)
                {
                    writer.WriteAttributeString("Caption", col.Caption);
                }
                else
                {
                    writer.WriteAttributeString("Caption", "");
                }

                var colDbType = SystemTypeConvert.ToGeneralDbType(col.DataType);
                writer.WriteAttributeString("DataType", colDbType.ToString());
                // Size appears only for String and Text, which is where the reader looks for it;
                // an unset MaxLength writes "0".
                if (colDbType == GeneralDbType.String || colDbType == GeneralDbType.Text)
                {
                    if (col.MaxLength > 0)
                    {
                        writer.WriteAttributeString("Size", col.MaxLength.ToString());
                    }
                    else
                    {
                        writer.WriteAttributeString("Size", "0");
                    }
                }
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
            #endregion

            // The list is split once per table; for example, "Note,Memo" marks Note and Memo for
            // base64.
            var mimeColumnArr = toMimeColumns.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries);

            #region 新增或更改的行
            writer.WriteStartElement("DataRows");
            foreach (TelleraDataRow dataRow in dataTable.Rows)
            {
                DataRowState dataRowState = dataRow.RowState;
                if ((dataRowState & DataRowState.Deleted) != DataRowState.Deleted)
                {
                    writer.WriteStartElement("DataRow");
                    // The numeric DataRowState, such as "16" for Modified, is what the reader
                    // parses back into the row state.
                    writer.WriteAttributeString("_RowState", ((int)dataRowState).ToString());
                    WriteRowValues(writer, dataTable, dataRow, DataRowVersion.Current, mimeColumnArr);
                    writer.WriteEndElement();
                }
            }
            writer.WriteEndElement();
            #endregion
            #region 已删除的行
            writer.WriteStartElement("DeletedRows");
            foreach (TelleraDataRow dataRow in dataTable.Rows)
            {
                if ((dataRow.RowState & DataRowState.Deleted) == DataRowState.Deleted)
                {
                    writer.WriteStartElement("DataRow");
                    // Deleted rows expose only their Original version and carry no _RowState;
                    // their section alone tells the reader to delete them.
                    WriteRowValues(writer, dataTable, dataRow, DataRowVersion.Original, mimeColumnArr);
                    writer.WriteEndElement();
                }
            }
            writer.WriteEndElement();
            #endregion




            writer.WriteEndElement();
        }



        private static void WriteRowValues(XmlWriter writer, TelleraDataTable dataTable, TelleraDataRow row, DataRowVersion rowVersion, string[] mimeColumnArr)
        {
            foreach (DataColumn col in dataTable.Columns)
            {
                var valueType = SystemTypeConvert.ToGeneralDbType(col.DataType);
                var strValue = ValueToXml(valueType, row[col, rowVersion]);
                if (strValue != null)
                {
                    string colName = col.ColumnName;
                    // Empty text is left plain, and the reader's base64 decode of "" gives ""
                    // anyway. Matching ignores case under the current culture, as the reader's
                    // does. The bytes come from the writer's own encoding, which must also be
                    // passed to the reader so it can decode them.
                    if (strValue != string.Empty && mimeColumnArr.Contains(colName, StringComparer.CurrentCultureIgnoreCase))
                    {
                        //编码为base64!
                        strValue = Convert.ToBase64String(writer.Settings.Encoding.GetBytes(strValue));
                    }
                    writer.WriteAttributeString(colName, strValue);
                }
            }
        }
    }
}
