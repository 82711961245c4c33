/*
 * Approval statistics page with two tabs: counts grouped by flow node, and sums over business data
 * fields. PageLoaded fills both tabs' filters (flow list, organization tree, user picker, a date
 * range from one month ago to now) and then runs the first tab's query. Once that query completes,
 * a one-shot tab SelectionChanged handler is attached, so the second tab's query runs the first
 * time the tabs change. btnQuery_Click and btnExport_Click pick the tab by their sender. The
 * second tab's grid and summary panel are rebuilt from each result's columns after the first
 * three.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Dorsavo.DataEntity;
using Dorsavo.CarSteward.Services;
using Dorsavo.DataSource;
using Dorsavo.Utils;
using Dorsavo.AppService;
using Dorsavo.Common;
using Dorsavo.Windows;
using System.Data;
using System.Windows.Media;

namespace Dorsavo.CarSteward.Business {
	/// <summary>
	/// 审批次数统计
	/// </summary>
    public partial class Tellera3604 : PageBase {
        #region + Fields ..
        /// <summary>
        /// Dates of the last first-tab query; they are kept as fields because the first tab's
        /// export sends them again, so an export uses the dates of that query, not the pickers'
        /// current values.
        /// </summary>
        DateTime _startTime, _endTime;
        #endregion

        #region + Constructor ..

        public Tellera3604 () {
            this.InitializeComponent ();
        }

        #endregion

        #region + Event Handlers ..

        protected override void PageLoaded (RoutedEventArgs e) {
            //加载流程列表
            TelleraDataTable flowTable = ECS_OAFlow_Service.AppQueryFlowConfigs (true);
            // Adds an extra top row with FLOW_ID 0 as the first tab's "all" choice; the value 0 is
            // what the query then sends.
            DataRow row = flowTable.NewRow ();
            row["FLOW_ID"] = 0;
            row["FLOW_NAME"] = "<全部>";
            row["FLOW_ICON"] = 0;
            flowTable.Rows.InsertAt (row, 0);
            // Accepts the inserted row so the table carries no pending Added row.
            flowTable.AcceptChanges ();
            cmbFlowList.ItemsSource = flowTable.DefaultView;
            cmbFlowList.SelectedIndex = 0;

            //加载机构列表
            TelleraDataTable organTable = GlobalService.GetOrganTable ( LoginUserInfo.Current.EntCode,"" );
            // The same organization table feeds both tabs' combo boxes.
            DbUtils.AddOrganTreeToItems ( cmbOrgan.Items, organTable, 0, true );
            cmbOrgan.SelectedIndex = 0;

            edtUserId.Tag = "";

            edtStartTime.Value = DateTime.Now.AddMonths(-1);
            edtEndTime.Value = DateTime.Now;

            //加载流程列表
            flowTable = ECS_OAFlow_Service.AppQueryFlowConfigs (true);
            cmbFlowList2.ItemsSource = flowTable.DefaultView;
            cmbFlowList2.SelectedIndex = 0;

            //加载机构列表
            DbUtils.AddOrganTreeToItems ( cmbOrgan2.Items, organTable, 0, true );
            cmbOrgan2.SelectedIndex = 0;

            edtUserId2.Tag = "";

            edtStartTime2.Value = DateTime.Now.AddMonths(-1);
            edtEndTime2.Value = DateTime.Now;

            tcTabControl.SelectedIndex = 0;
            // Passes btnQuery as the sender so the first-tab branch runs.
            btnQuery_Click(btnQuery, null);
        }

        void TcTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            // One-shot: it removes itself and then loads the second tab with btnQuery2 as the
            // sender.
            tcTabControl.SelectionChanged -= TcTabControl_SelectionChanged;
            btnQuery_Click(btnQuery2,null);
        }

        private void btnQuery_Click(object sender, RoutedEventArgs e) {
            // Any sender other than btnQuery runs the second-tab branch.
            if (sender == btnQuery) { //按节点统计
                #region + 按节点统计 ..

                int flowId = DbValueConvert.ToInt32(cmbFlowList.SelectedValue,0);
                long organId = DbValueConvert.ToInt64(cmbOrgan.SelectedValue,0);
                string createUserId = edtUserId.SelectedUserIds;

                // A picker with no value yields DateTime.MinValue, which is passed to the service
                // unchanged.
                _startTime = DateTime.MinValue;
                if (edtStartTime.Value.HasValue) {
                    _startTime = edtStartTime.Value.Value;
                }
                _endTime = DateTime.MinValue;
                if (edtEndTime.Value.HasValue) {
                    _endTime = edtEndTime.Value.Value;
                }

                // The first delegate runs the query and stores the table in Result; the second
                // binds it and updates the labels.
                ShowWaitPromptAsync("加载数据...",
                    ee => {
                        ee.Result = ECS_OAFlow_Service.FlowInstCountStat(flowId,organId,createUserId,
                            _startTime ,_endTime);
                    }
                    , ee => {
                        var dt = ee.Result as TelleraDataTable;
                        dgList.ItemsSource = dt.DefaultView;
                        if (dt.Rows.Count > 0) {
                            pnlNoPrompt.Visibility = Visibility.Collapsed;

                            // The summary labels are read from the last row of the result.
                            lblProcessing.Text = DbValueConvert.ToString( dt.Rows[dt.Rows.Count -1]["PROCESSING"], "");
                            lblProcessed.Text = DbValueConvert.ToString(dt.Rows[dt.Rows.Count -1]["PROCESSED"], "");
                            lblCanceled.Text = DbValueConvert.ToString(dt.Rows[dt.Rows.Count -1]["CANCELED"], "");

                            dgList.SelectedIndex = 0;
                        } else {
                            pnlNoPrompt.Visibility = Visibility.Visible;

                            lblProcessing.Text = "0";
                            lblProcessed.Text = "0";
                            lblCanceled.Text = "0";
                        }
                        // Removing before adding keeps exactly one subscription however often the
                        // query reruns; attaching only here means a tab change before the first
                        // result arrives does not load the second tab.
                        tcTabControl.SelectionChanged -= TcTabControl_SelectionChanged;
                        tcTabControl.SelectionChanged += TcTabControl_SelectionChanged;
                    }
                    , null);
                #endregion
            }
            else { //按业务数据统计
                #region + 按业务数据统计 ..

                int flowId = DbValueConvert.ToInt32(cmbFlowList2.SelectedValue,0);
                long organId = DbValueConvert.ToInt64(cmbOrgan2.SelectedValue,0);
                string createUserId = edtUserId2.SelectedUserIds;
                // Locals here, unlike the first branch, because this tab's export reads the grid
                // rather than the dates.
                DateTime startTime = DateTime.MinValue;
                if (edtStartTime2.Value.HasValue) {
                    startTime = edtStartTime2.Value.Value;
                }
                DateTime endTime = DateTime.MinValue;
                if (edtEndTime2.Value.HasValue) {
                    endTime = edtEndTime2.Value.Value;
                }

                ShowWaitPromptAsync ("加载数据..."
                ,ee=> {
                    ee.Result = ECS_OAFlow_Service.FlowInstDataStat (flowId, organId,createUserId, startTime, endTime);
                }
                , ee => { 
                    var dt = ee.Result as TelleraDataTable;
                    // The grid's first three columns are fixed. All later ones are removed and
                    // rebuilt from result columns 3 onward; a five-column result, for example,
                    // gives two dynamic columns.
                    while (dgList2.Columns.Count > 3) {
                        dgList2.Columns.RemoveAt (3);
                    }
                    // The panel's first two children are fixed; the field sums added below are
                    // cleared before each rebuild.
                    while (pnlBusiSum.Children.Count > 2) {
                        pnlBusiSum.Children.RemoveAt (2);
                    }
                    for (int i =3; i < dt.Columns.Count; i++) {
                        string caption = dt.Columns[i].Caption;

                        dgList2.Columns.Add ( CreateTextColumn(dt.Columns[i].ColumnName, caption));
                    }
                    dgList2.ItemsSource = dt.DefaultView;
                    if (dt.Rows.Count > 0) {
                        pnlNoPrompt2.Visibility = Visibility.Collapsed;
                        lblInstCount.Text = DbValueConvert.ToString(dt.Rows[dt.Rows.Count -1]["INST_COUNT"],"");

                        // For each dynamic column, adds two text blocks: the caption after a
                        // full-width comma, then that column's value from the last row in blue.
                        for (int i =3; i < dt.Columns.Count; i++) {
                            pnlBusiSum.Children.Add ( new TextBlock {
                                Text = "， " + dt.Columns[i].Caption,
                                FontSize =16,
                                VerticalAlignment = VerticalAlignment.Center,
                            } );
                            pnlBusiSum.Children.Add ( new TextBlock {
                                Text = string.Format (" {0} ", dt.Rows[dt.Rows.Count -1][i]),
                                FontSize =16,
                                VerticalAlignment = VerticalAlignment.Center,
                                Foreground = new SolidColorBrush(Colors.Blue),
                            } );
                        }

                        dgList2.SelectedIndex = 0;
                    } else {
                        pnlNoPrompt2.Visibility = Visibility.Visible;

                        lblInstCount.Text = "0";

                    }
                }, null);
                #endregion
			}
		}

        DataGridTextColumn CreateTextColumn(string columnName, string caption) {
            // A star width of 1 makes the dynamic columns share the remaining width equally.
            return new DataGridTextColumn {
                Width = new DataGridLength (1, DataGridLengthUnitType.Star),
                Header = caption,
                Binding = new System.Windows.Data.Binding( columnName),
            };
        }

        private void btnExport_Click(object sender, RoutedEventArgs e) {
            if (sender == btnExport) {
                #region + 导出按节点统计 ..
                var view = dgList.ItemsSource as System.Data.DataView;
                // There is no view before a first-tab query has completed.
                if (view == null) return;

                string filePath = FileUtils.SaveFilePath ("导出到 EXCEL","(Excel文件)*.xls|*.xls", "审批次数统计报表.xls");
                // An empty or blank path, such as from a cancelled dialog, stops the export.
                if (string.IsNullOrWhiteSpace (filePath)) return;

                ShowWaitPromptAsync ("导出中..."
                ,ee=> {
                    // Sends the bound table and the stored query dates; the service returns the
                    // file bytes, which the completion delegate writes to the chosen path.
                    ee.Result = ECS_OAFlow_Service.FlowInstCountExport (view.Table as TelleraDataTable, _startTime, _endTime);
                }
                , ee => {
                    var datas = ee.Result as byte[];
                    // WriteAllBytes replaces any existing file at the chosen path.
                    System.IO.File.WriteAllBytes (filePath, datas);

                    if (ShowQuestion ("导出成功，是否打开？", "", MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.Yes) {
                        string msg = "";
                        // If the file cannot be opened, StartProcess fills msg, which is then
                        // shown as a warning.
                        if ( !FileUtils.StartProcess ( filePath, "", false, ref msg, null) ) {
                            ShowWarning (msg);
                        }
                    }
                }, null);
                #endregion
            } else {
                #region + 导出按业务数据统计 ..
                //按gridview导出
                CarSteward.Utils.ExportUtils.ExportGridToExcel ( this, dgList2,"审批业务统计报表");
                #endregion
            }
        }
		#endregion
    }
}
