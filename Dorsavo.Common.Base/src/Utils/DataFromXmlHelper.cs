/*
 * Parses the XML produced by DataToXmlHelper back into a TelleraDataSet or a TelleraDataTable. The
 * text is loaded with DTD processing prohibited and whitespace ignored. Each DataTable element
 * supplies table settings as attributes, a DataColumns list, and DataRows and DeletedRows
 * sections. Every row is an element whose attributes are cell values keyed by column name, plus a
 * _RowState attribute on live rows. XmlToValue turns cell text into typed values, after base64
 * decoding for the columns listed in the table's ToMimeColumns attribute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using Dorsavo.DataEntity;
using Dorsavo.DataSource;
using System.Xml.Linq;
using System.Data;
using System.Xml;

namespace Dorsavo.Utils
{
    /// <summary>
    /// 把Xml组装为数据集对象
    /// </summary>
    public static class DataFromXmlHelper
    {
        /// <summary>
        /// Only direct DataTable children of the root are read. The encoding decodes only the base64
        /// text of the columns listed in ToMimeColumns; the document is read from the string as is.
        /// </summary>
        public static TelleraDataSet XmlToDataSet(string xmlDataStr, Encoding encoding)
        {

            using (var reader = new StringReader(xmlDataStr))
            {
                var xml = LoadXml(reader);
                var tables = xml.Elements("DataTable");
                var rtnSet = new TelleraDataSet();
                foreach (var tableNode in tables)
                {
                    var dt = XmlToDataTable(tableNode, encoding);
                    rtnSet.Add(dt);
                }

                return rtnSet;
            }

        }


        public static TelleraDataTable XmlToDataTable(string xmlDataStr, Encoding encoding)
        {
            using (var reader = new StringReader(xmlDataStr))
            {
                var xml = LoadXml(reader);
                // Accepts either a bare DataTable root or a DataSet root, with the name compared
                // ignoring case. For a DataSet root only the first table is read, and a DataSet
                // with no DataTable child makes First throw.
                if (string.Compare(xml.Name.LocalName, "DataSet", true) == 0)
                {
                    xml = xml.Elements("DataTable").First();
                }

                return XmlToDataTable(xml, encoding);
            }

        }


        private static XElement LoadXml(TextReader reader)
        {
            var settings = new XmlReaderSettings();
            // A DOCTYPE declaration in the input makes the reader throw an XmlException instead of
            // loading.
            settings.DtdProcessing = DtdProcessing.Prohibit;
            settings.XmlResolver = null;
            // Dropping whitespace keeps indentation text nodes out of the loaded tree.
            settings.IgnoreWhitespace = true;
            using (var xmlReader = XmlReader.Create(reader, settings))
            {
                return XElement.Load(xmlReader);
            }
        }


        private static TelleraDataTable XmlToDataTable(XElement tableNode, Encoding encoding)
        {
            string attrStr;

            // DataTable
            var dtName = tableNode.Attribute("TableName").Value;
            // Every table attribute read here is required, since .Value is taken without a null
            // check. DataTableToXml always writes each of them, empty or not.
            var tableKeys = tableNode.Attribute("PrimaryKey").Value;

            var dataTable = new TelleraDataTable(dtName);

            // A flag is true only for "1". Any other non-empty text sets it false, and an empty
            // value leaves the table's default.
            attrStr = tableNode.Attribute("KeyAllowZeroValue").Value;
            if (!string.IsNullOrEmpty(attrStr))
                dataTable.KeyAllowZeroValue = (attrStr == "1");

            attrStr = tableNode.Attribute("InsertAsUpdate").Value;
            if (!string.IsNullOrEmpty(attrStr))
                dataTable.InsertAsUpdate = (attrStr == "1");

            attrStr = tableNode.Attribute("IgnoreColumns").Value;
            if (!string.IsNullOrEmpty(attrStr))
                dataTable.IgnoreColumns = attrStr.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries);

            // The ToMimeColumns list is split once and shared by both row sections below.
            var mimeColumnStr = tableNode.Attribute("ToMimeColumns").Value;
            var mimeColumnArr = mimeColumnStr.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries);

            //DataColumns
            foreach (XElement colNode in tableNode.Element("DataColumns").Elements("DataColumn"))
            {
                var colName = colNode.Attribute("ColumnName").Value;
                var colCaption = colNode.Attribute("Caption").Value;
                // DataType holds the enum name written by GeneralDbType.ToString and is parsed
                // ignoring case; an unknown name throws.
                var colDbType = (GeneralDbType)Enum.Parse(typeof(GeneralDbType), colNode.Attribute("DataType").Value, true);
                var col = new DataColumn(colName, SystemTypeConvert.ToSystemType(colDbType));
                if (!string.IsNullOrEmpty(colCaption))
                    col.Caption = colCaption;
                if (colDbType == GeneralDbType.String || colDbType == GeneralDbType.Text)
                {
                    attrStr = colNode.Attribute("Size").Value;
                    // Only a positive size sets MaxLength, so "0" means no limit was recorded.
                    int colSize = DbValueConvert.ToInt32(attrStr, 0);
                    if (colSize > 0)
                        col.MaxLength = colSize;
                }

                dataTable.Columns.Add(col);
            }
            // Set after the columns exist. An empty key attribute yields an empty key array.
            dataTable.SetPrimaryKey(tableKeys.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries));  // 主键

            //DataRows
            // 新增或更改的行
            IEnumerable<XElement> rowsNode;
            // Both the DataRows and DeletedRows elements must be present; otherwise Element
            // returns null and the Elements call on it fails.
            rowsNode = tableNode.Element("DataRows").Elements("DataRow");
            AddDataRows(dataTable, rowsNode, true, encoding, mimeColumnArr);
            //已删除的行
            rowsNode = tableNode.Element("DeletedRows").Elements("DataRow");
            AddDataRows(dataTable, rowsNode, false, encoding, mimeColumnArr);


            return dataTable;
        }



        private static void AddDataRows(TelleraDataTable dataTable, IEnumerable<XElement> xmlRows, bool isNormal, Encoding encoding, string[] mimeColumnArr)
        {
            foreach (var rowNode in xmlRows)
            {
                var row = dataTable.NewRow();
                var dataRowState = DataRowState.Unchanged;
                // Cells come from attributes, so a column with no attribute keeps the new row's
                // default value; this is how null cells travel.
                foreach (var atr in rowNode.Attributes())
                {
                    var colName = atr.Name.LocalName;
                    // _RowState is matched ignoring case and is never treated as a column. Deleted
                    // rows have none and stay Unchanged until Delete.
                    if (string.Equals(colName, "_RowState", StringComparison.CurrentCultureIgnoreCase))
                        dataRowState = (DataRowState)int.Parse(atr.Value);
                    else
                    {
                        var colDataType = dataTable.Columns[colName].DataType;
                        var strValue = atr.Value;
                        object dataValue;
                        // A listed column holds base64 of its text in the given encoding. For
                        // example, "aGk=" decodes to the bytes 0x68 0x69, which UTF-8 turns into
                        // "hi" before the type conversion.
                        if (mimeColumnArr.Contains(colName, StringComparer.CurrentCultureIgnoreCase))
                        {
                            byte[] mimeBytes = Convert.FromBase64String(strValue);
                            strValue = encoding.GetString(mimeBytes);
                        }
                        dataValue = XmlToValue(colDataType, strValue);

                        row[colName] = dataValue;
                    }
                }

                dataTable.Rows.Add(row);
                // Accepting first puts the row in Unchanged, so SetAdded or SetModified can run
                // and Delete marks the row Deleted instead of removing it.
                row.AcceptChanges();

                if (isNormal)
                {
                    if ((dataRowState & DataRowState.Added) == DataRowState.Added)
                        row.SetAdded();
                    else if ((dataRowState & DataRowState.Modified) == DataRowState.Modified)
                        row.SetModified();
                }
                else
                    row.Delete();
            }

        }


        /// <summary>
        /// Reverses ValueToXml by target CLR type. Booleans are true only for "1", dates go through
        /// DateUtils, GUIDs through Guid.Parse and byte arrays through base64. Any other type goes
        /// through Convert.ChangeType, which parses with the current culture, so a number such as
        /// 1.5 reads back correctly only under a culture matching the writer's.
        /// </summary>
        internal static object XmlToValue(Type sysType, string pValue)
        {
            if (typeof(bool) == sysType)
            {
                return pValue == "1";
            }
            else if (typeof(DateTime) == sysType)
            {
                return DateUtils.StrToDateTime(pValue);
            }
            else if (typeof(Guid) == sysType)
            {
                return Guid.Parse(pValue);
            }
            else if (typeof(byte[]) == sysType)
            {
                return Convert.FromBase64String(pValue);
            }
            else
            {
                return Convert.ChangeType(pValue, sysType);
            }
        }
    }
}
