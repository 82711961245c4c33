/*
 * Exports what a WPF grid currently shows to an .xls file. Each entry point follows the same path.
 * First it checks that the rows come from a DataView and asks the user for a save path. Next it
 * builds a DataTable with string columns from the grid columns' bindings and copies each visible
 * row into it, running any converter found on a binding. Then it hands the table to ExportServices
 * inside ShowWaitPromptAsync, which yields the Excel bytes in ee.Result for the completion
 * delegate to write. The template variant fills a file under "Reports\ecs\" from a start cell. The
 * DataGrid variant also handles checkbox columns and callback-described columns, and the GridView
 * variant takes its rows from a separate view.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Data;
using System.Data;
using Dorsavo.Controls;
using Dorsavo.Utils;
using Dorsavo.AppService;
using Dorsavo.DataSource;

namespace Dorsavo.CarSteward.Utils
{
    public static class ExportUtils
      {
          /// <summary>
          /// 使用模板导出
          /// </summary>
          public static bool ExportGridToExcelByTemplate(IPageBaseIntf page, DataGrid grid, string templateFileName, int eStartRowIndex, int eStartColIndex, List<string> exportColumns, Dictionary<string, string> tags)
          {
              //写入Excel
              DataView dv = grid.ItemsSource as DataView;
              // Any ItemsSource that is not a DataView, including null, is treated as "not queried
              // yet". The user sees a warning and nothing is exported.
              if (dv == null)
              {
                  page.ShowWarning("请先查询！", "", MessageBoxButton.OK);
                  return false;
              }
              // The template file name doubles as the default save name. A cancelled dialog gives
              // an empty path and returns false with no side effects.
              string filePath = FileUtils.SaveFilePath("导出到 EXCEL", "(Excel文件)*.xls|*.xls", templateFileName);
              if (string.IsNullOrWhiteSpace(filePath))
              {
                  return false;
              }
              //构造表格
              System.Data.DataTable table = new DataTable();
              // The two dictionaries are filled together under the same key, so every name found
              // in converters also has a parameter entry, even when that parameter is null.
              Dictionary<string, IValueConverter> converters = new Dictionary<string, IValueConverter>();
              Dictionary<string, object> converterParameters = new Dictionary<string, object>();
              foreach (var gridColumn in grid.Columns)
              {
                  DataGridTextColumn column = gridColumn as DataGridTextColumn;
                  // Only text columns with a Binding are exported here. Checkbox, template and
                  // other columns are dropped.
                  if (column != null)
                  {
                      Binding binding = column.Binding as Binding;
                      if (binding != null)
                      {
                          string columnName = binding.Path.Path;
                          // An empty path, such as a binding to the whole row, falls back to the
                          // ConverterParameter as the column name. That name must exist in the
                          // view's table, because the row values are read by that name.
                          if (string.IsNullOrEmpty(columnName))
                          {
                              columnName = DbValueConvert.ToString(binding.ConverterParameter, "");
                          }
                          if (!string.IsNullOrEmpty(columnName))
                          {
                              if(binding.Converter != null)
                              {
                                  converters[columnName] = binding.Converter;
                                  converterParameters[columnName] = binding.ConverterParameter;
                              }
                              // Every column is stored as a string. DataTable compares column
                              // names case-insensitively, so two grid columns that resolve to the
                              // same name make Add throw a DuplicateNameException.
                              table.Columns.Add(columnName, typeof(string));
                              table.Columns[columnName].Caption = DbValueConvert.ToString(column.Header, "");
                          }
                      }
                  }
              }
              // Reads the view, so only the rows the grid shows are exported, in the grid's
              // current filter and sort order.
              foreach (DataRowView dataRow in dv)
              {
                  DataRow row = table.NewRow();
                  foreach (DataColumn col in table.Columns)
                  {
                      IValueConverter converter;
                      if (converters.TryGetValue(col.ColumnName, out converter))
                      {
                          // The converter is called with null for both the target type and the
                          // culture, so a converter that needs either one gets nothing here.
                          row[col] = converter.Convert(dataRow[col.ColumnName], null, converterParameters[col.ColumnName], null);
                      }
                      else
                      {
                          row[col] = dataRow[col.ColumnName];
                      }
                  }
                  table.Rows.Add(row);
              }
              // The first delegate builds the bytes and stores them in ee.Result. The second
              // delegate reads them back, writes the file and offers to open it. The true returned
              // below only means that rows and a path were present.
              page.ShowWaitPromptAsync("导出中...", delegate(DoWorkEventArgs ee)
              {
                  // The captured parameter is reassigned only inside the worker, so the save
                  // dialog above had already used the bare name. For example, "Fee.xls" becomes
                  // the relative path "Reports\ecs\Fee.xls".
                  templateFileName = "Reports\\ecs\\" + templateFileName;
                  byte[] result = ExportServices.FillExcel(table, templateFileName, 0, eStartRowIndex, eStartColIndex, exportColumns, tags);
                  ee.Result = result;
              }, delegate(RunWorkerCompletedEventArgs ee)
              {
                  byte[] result = ee.Result as byte[];
                  // WriteAllBytes creates the chosen file or replaces it completely.
                  File.WriteAllBytes(filePath, result);
                  if (page.ShowQuestion("导出成功，是否打开？", "", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                  {
                      string log = "";
                      // On failure, StartProcess fills log through the ref argument, and that text
                      // becomes the warning.
                      if (!FileUtils.StartProcess(filePath, "", false, ref log, null))
                      {
                          page.ShowWarning(log, "", MessageBoxButton.OK);
                      }
                  }
              });
              return true;
          }

          /// <summary>
          /// exportColumns is passed to ExportExcel unchanged. templateColumnCallback is consulted
          /// only for columns that are neither text nor checkbox columns.
          /// </summary>
          public static bool ExportGridToExcel(IPageBaseIntf page, DataGrid grid, string title, List<string> exportColumns = null, Func<DataGridColumn,ExportTemplateInfo> templateColumnCallback = null)
        {
            //写入Excel
            DataView dv = grid.ItemsSource as DataView;
            if (dv == null)
            {
                page.ShowWarning("请先查询！", "", MessageBoxButton.OK);
                return false;
            }
            // The title also sets the default file name; for example, "Flow" becomes "Flow.xls".
            string filePath = FileUtils.SaveFilePath("导出到 EXCEL", "(Excel文件)*.xls|*.xls", string.Format("{0}.xls", title));
            if (string.IsNullOrWhiteSpace(filePath))
            {
                return false;
            }
            //构造表格
            System.Data.DataTable table = new DataTable();
            Dictionary<string, IValueConverter> converters = new Dictionary<string, IValueConverter>();
            Dictionary<string, object> converterParameters = new Dictionary<string, object>();
            foreach (var gridColumn in grid.Columns)
            {
                string columnName;
                if (gridColumn is DataGridTextColumn)
                {
                    DataGridTextColumn column = gridColumn as DataGridTextColumn;
                    // The Binding property is typed as BindingBase, so a column bound by any other
                    // binding kind is skipped.
                    if (!(column.Binding is Binding))
                    {
                        continue;
                    }
                    Binding binding = column.Binding as Binding;

                    columnName = binding.Path.Path;
                    if (string.IsNullOrEmpty(columnName))
                    {
                        columnName = DbValueConvert.ToString(binding.ConverterParameter, "");
                    }
                    if (string.IsNullOrEmpty(columnName))
                    {
                        continue;
                    }
                    if (binding.Converter != null)
                    {
                        converters[columnName] = binding.Converter;
                        converterParameters[columnName] = binding.ConverterParameter;
                    }
                }
                else if (gridColumn is DataGridCheckBoxColumn)
                {
                    DataGridCheckBoxColumn column = gridColumn as DataGridCheckBoxColumn;
                    if (!(column.Binding is Binding))
                    {
                        continue;
                    }
                    Binding binding = column.Binding as Binding;

                    columnName = binding.Path.Path;
                    if (string.IsNullOrEmpty(columnName))
                    {
                        columnName = DbValueConvert.ToString(binding.ConverterParameter, "");
                    }
                    if (string.IsNullOrEmpty(columnName))
                    {
                        continue;
                    }
                    if (binding.Converter != null)
                    {
                        converters[columnName] = binding.Converter;
                        converterParameters[columnName] = binding.ConverterParameter;
                    }
                    else
                    {
                        // A checkbox column with no converter of its own gets
                        // BoolToYesNoConverter, so its boolean values are written as text instead
                        // of raw true or false.
                        converters[columnName] = new Dorsavo.Converter.BoolToYesNoConverter();
                        converterParameters[columnName] = null;
                    }
                }
                else
                {
                    // Any other column, such as a template column, is exported only if the
                    // callback returns info with a non-empty ColumnName. A converter supplied that
                    // way is always called with a null parameter.
                    if (templateColumnCallback == null)
                    {
                        continue;
                    }
                    ExportTemplateInfo templateInfo = templateColumnCallback(gridColumn);
                    if (templateInfo == null || string.IsNullOrEmpty(templateInfo.ColumnName))
                    {
                        continue;
                    }
                    columnName = templateInfo.ColumnName;
                    if (templateInfo.Converter != null)
                    {
                        converters[columnName] = templateInfo.Converter;
                        converterParameters[columnName] = null;
                    }
                }
                // This line is reached only by branches that assigned columnName, because every
                // other path has already hit a continue.
                table.Columns.Add(columnName, typeof(string));
                table.Columns[columnName].Caption = DbValueConvert.ToString(gridColumn.Header, "");
            }
            foreach (DataRowView dataRow in dv)
            {
                DataRow row = table.NewRow();
                foreach (DataColumn col in table.Columns)
                {
                    IValueConverter converter = null;
                    if (converters.TryGetValue(col.ColumnName, out converter)
                        && converter != null)
                    {
                        row[col.ColumnName] = converter.Convert(dataRow[col.ColumnName], null, converterParameters[col.ColumnName], null);
                    }
                    else
                    {
                        row[col.ColumnName] = dataRow[col.ColumnName];
                    }
                }
                table.Rows.Add(row);
            }
            page.ShowWaitPromptAsync("导出中...", delegate(DoWorkEventArgs ee)
            {
                // Unlike the template export, no start cell is given here; the title and the
                // optional column list go to ExportExcel.
                byte[] result = ExportServices.ExportExcel(table, title, exportColumns);
                ee.Result = result;
            }, delegate(RunWorkerCompletedEventArgs ee)
            {
                byte[] result = ee.Result as byte[];
                File.WriteAllBytes(filePath, result);
                if (page.ShowQuestion("导出成功，是否打开？", "", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    string log = "";
                    if (!FileUtils.StartProcess(filePath, "", false, ref log, null))
                    {
                        page.ShowWarning(log, "", MessageBoxButton.OK);
                    }
                }
            });
            return true;
        }

        /// <summary>
        /// The rows come from the view argument, not from the grid, so view must be the DataView
        /// that the grid's columns bind to.
        /// </summary>
        public static bool ExportViewToExcel(IPageBaseIntf page, GridView grid, DataView view, string title, List<string> exportColumns = null)
        {
            //写入Excel
            if (view == null)
            {
                page.ShowWarning("请先查询！", "", MessageBoxButton.OK);
                return false;
            }
            string filePath = FileUtils.SaveFilePath("导出到 EXCEL", "(Excel文件)*.xls|*.xls", string.Format("{0}.xls", title));
            if (string.IsNullOrWhiteSpace(filePath))
            {
                return false;
            }
            //构造表格
            DataTable table = new DataTable();
            Dictionary<string, IValueConverter> converters = new Dictionary<string, IValueConverter>();
            Dictionary<string, object> converterParameters = new Dictionary<string, object>();
            foreach (var column in grid.Columns)
            {
                // Columns without a DisplayMemberBinding, for example those drawn by a
                // CellTemplate, give null here and are left out.
                Binding binding = column.DisplayMemberBinding as Binding;
                if (binding != null)
                {
                    // As in the DataGrid exports, an empty path is replaced by the
                    // ConverterParameter, and a column that still has no name is skipped.
                    string columnName = binding.Path.Path;
                    if (string.IsNullOrEmpty(columnName))
                    {
                        columnName = DbValueConvert.ToString(binding.ConverterParameter, "");
                    }
                    if (string.IsNullOrEmpty(columnName))
                    {
                        continue;
                    }
                    if (binding.Converter != null)
                    {
                        converters[columnName] = binding.Converter;
                        converterParameters[columnName] = binding.ConverterParameter;
                    }
                    table.Columns.Add(columnName, typeof(string));
                    // The column header becomes the caption, and a header that is not a string is
                    // converted by DbValueConvert.
                    table.Columns[columnName].Caption = DbValueConvert.ToString(column.Header, "");
                }
            }
            // Exports only the rows the view shows, in the view's order.
            foreach (DataRowView dataRow in view)
            {
                DataRow row = table.NewRow();
                foreach (DataColumn col in table.Columns)
                {
                    IValueConverter converter;
                    if (converters.TryGetValue(col.ColumnName, out converter))
                    {
                        row[col] = converter.Convert(dataRow[col.ColumnName], null, converterParameters[col.ColumnName], null);
                    }
                    else
                    {
                        row[col] = dataRow[col.ColumnName];
                    }
                }
                table.Rows.Add(row);
            }
            // The hand-off is the same as in the DataGrid export. The bytes from ExportExcel reach
            // the completion delegate through ee.Result and are written to filePath.
            page.ShowWaitPromptAsync("导出中...", delegate (DoWorkEventArgs ee)
            {
                byte[] result = ExportServices.ExportExcel(table, title, exportColumns);
                ee.Result = result;
            }, delegate (RunWorkerCompletedEventArgs ee)
            {
                byte[] result = ee.Result as byte[];
                File.WriteAllBytes(filePath, result);
                if (page.ShowQuestion("导出成功，是否打开？", "", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    string log = "";
                    if (!FileUtils.StartProcess(filePath, "", false, ref log, null))
                    {
                        page.ShowWarning(log, "", MessageBoxButton.OK);
                    }
                }
            });
            return true;
        }

    }

    /// <summary>
    /// Returned by the templateColumnCallback of ExportGridToExcel for a column that has no text or
    /// checkbox binding. Returning null, or info with an empty ColumnName, leaves that column out.
    /// </summary>
    public class ExportTemplateInfo
    {
        /// <summary>
        /// Must name a column of the exported DataView's table, because each row value is read by
        /// this name.
        /// </summary>
        public string ColumnName;
        /// <summary>
        /// Optional. When set, it is applied to every value in the column, with a null parameter, a
        /// null target type and a null culture.
        /// </summary>
        public IValueConverter Converter;
    }
}
