/*
 * Shows a paged list of article records filtered by the Tag of the selected tab, with a detail
 * pane for the selected row. A tab change or refresh resets the cached total and asks the pager to
 * query. The querying handler fetches one page off the wait prompt, and the queried handler binds
 * the grid and selects its first row, which drives the detail loader. The add, edit, delete,
 * publish and withdraw buttons call the article service and then change the bound DataTable in
 * place rather than re-querying. Search swaps the grid source for up to 40 matches outside the
 * pager.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Dorsavo.CarSteward.Services;
using Dorsavo.Controls;
using Dorsavo.DataEntity;
using Dorsavo.DataSource;
using Dorsavo.HotService;
using Dorsavo.Windows;

namespace Dorsavo.CarSteward.Business
{
    /// <summary>
    /// 汽车管家文章采编。
    /// </summary>
    public partial class Tellera3204 : PageBase
    {
        /// <summary>
        /// Total row count returned by the last page query, passed back into each later page query;
        /// reset to -1 whenever the list is reloaded from the first query.
        /// </summary>
        private int _totalNum = -1;

        public Tellera3204()
        {
            this.InitializeComponent();
        }

        protected override void PageLoaded(RoutedEventArgs e)
        {
            // Set before subscribing so this assignment does not start a query; the explicit call
            // below runs the first load.
            tcTabControl.SelectedIndex = 0;
            tcTabControl.SelectionChanged += this.TcTabControl_SelectionChanged;

            //分页事件
            this.pcList.OnExecuteQuerying += pcList_OnExecuteQuerying;
            this.pcList.OnExecuteQueryed += pcList_OnExecuteQueryed;

            this.TcTabControl_SelectionChanged(null, null);
        }

        private void TcTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Resets the total so the new tab's query does not reuse the previous tab's count.
            _totalNum = -1;
            this.pcList.ExecuteQuery();
        }

        #region 分页事件

        void pcList_OnExecuteQuerying(ExecuteQueryingEventArgs args)
        {
            // Tab Tag holds the state filter; a missing or non-numeric Tag falls back to 0.
            int state = DbValueConvert.ToInt32((tcTabControl.SelectedItem as TelleraTabItem).Tag, 0);

            base.ShowWaitPromptAsync("加载数据...", ee =>
            {
                // Runs inside the wait prompt's work delegate; the result is a list whose first
                // item is the total and whose second is the page table.
                var list = ECS_Article_Service.DocTable_PageQuery(args.PageIndex, args.PageSize, _totalNum, state);
                ee.Result = list;

            }, ee =>
            {
                var list = ee.Result as List<object>;
                // Stored so the next page request for the same tab passes this total back to the
                // service.
                _totalNum = DbValueConvert.ToInt32(list[0], 0);
                var data = (TelleraDataTable)list[1];

                // Hands the page and total to pcList, completing the query that ExecuteQuery
                // started.
                args.QueryedCallback(data, _totalNum);
            });
        }

        void pcList_OnExecuteQueryed(DataTable dataTable)
        {
            this.dgList.ItemsSource = dataTable.DefaultView;

            // Selecting index 0 lets the selection-change handler load the first row's details.
            if (dataTable.Rows.Count > 0)
            {
                this.dgList.SelectedIndex = 0;
            }
            else
            {
                // An empty page has nothing to select, so the detail loader is called directly to
                // clear the pane and show the no-content prompt.
                this.dgList_SelectionChanged(null, null);
            }

            // Paged results replace any search result, so the search count label is hidden.
            lblCountPrompt.Visibility = Visibility.Collapsed;
        }

        #endregion

        #region 工具按钮事件

        private void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            _totalNum = -1;
            this.pcList.ExecuteQuery();
        }

        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            // Add needs a bound DataView, i.e. a list that has already been loaded by a query or
            // search.
            var dataview = this.dgList.ItemsSource as DataView;
            if (dataview == null)
                return;

            DataTable table = dataview.Table;
            // The row comes from the bound table so it can be inserted into that same table later.
            DataRow row = table.NewRow();

            #region 保存文章标题，并新增编辑

            base.ShowWaitPromptAsync("加载中...", ee =>
            {
                // A master record with placeholder title text is created on the server first so
                // the edit dialog has a real id to open.
                int docId = ECS_Article_Service.DocMasterAdd("未命名标题");
                ee.Result = docId;

            }, ee =>
            {
                int docId = DbValueConvert.ToInt32(ee.Result, 0);
                row["DOC_ID"] = docId;
                row["CREATE_TIME"] = DateTime.Now;
                row["APP_TYPE"] = 0;
                row["STATE"] = 0;
                row["TITLE"] = "";

                // Inserted at the top with default values so the new record is visible and
                // selectable even if the dialog is cancelled.
                table.Rows.InsertAt(row, 0);

                dgList.SelectedIndex = 0;

                var frm = new Tellera3204_Edit(docId);
                frm.ShowDialog();
                // Only a saved dialog overwrites the grid row and reloads the detail pane;
                // otherwise the row keeps its defaults and empty title.
                if (frm.HasSaved)
                {
                    frm.DataSet[0].Rows[0].CopyTo(row);
                    dgList_SelectionChanged(null, null);
                }
            });

            #endregion
        }

        /// <summary>
        /// 编辑
        /// </summary>
        private void EditButton_Click(object sender, RoutedEventArgs e)
        {
            var rowView = this.dgList.SelectedItem as DataRowView;
            if (rowView == null)
                return;
            int docId = DbValueConvert.ToInt32(rowView["DOC_ID"], 0);

            var frm = new Tellera3204_Edit(docId);
            frm.ShowDialog();
            if (frm.HasSaved)
            {
                frm.DataSet[0].Rows[0].CopyTo(rowView.Row);
                dgList_SelectionChanged(null, null);
            }
        }

        /// <summary>
        /// 删除
        /// </summary>
        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            var rowView = this.dgList.SelectedItem as DataRowView;
            if (rowView == null)
                return;

            // Any answer other than No, including closing the box, goes ahead.
            if (base.ShowWarning("确定删除当前选中文章吗？", "", MessageBoxButton.YesNo) == MessageBoxResult.No)
                return;

            int docId = DbValueConvert.ToInt32(rowView["DOC_ID"], 0);

            #region 删除文章

            // Captured before the async call so the selection can be restored near the same
            // position after the row is gone.
            int currIndex = this.dgList.SelectedIndex;

            base.ShowWaitPromptAsync("删除文章...", ee =>
            {
                ECS_Article_Service.DocDelete(docId);

            }, ee =>
            {
                var dataview = this.dgList.ItemsSource as DataView;

                rowView.Row.Delete();
                // Commits the deletion so the row leaves the table and the view; this also commits
                // any other pending changes in the table.
                dataview.Table.AcceptChanges();

                // Only when the grid lost its selection is a row reselected, e.g. 3 rows with
                // index 2 deleted leaves 2 rows, so currIndex 2 exceeds 1 and becomes 1.
                if (dgList.SelectedIndex == -1)
                {
                    if (dataview.Count == 0)
                    {
                        dgList_SelectionChanged(null, null);
                        return;
                    }

                    if (currIndex > dataview.Count - 1)
                    {
                        currIndex--;
                    }
                    dgList.SelectedIndex = currIndex;
                }
            });

            #endregion
        }

        /// <summary>
        /// 发布文章
        /// </summary>
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            var rowView = this.dgList.SelectedItem as DataRowView;
            if (rowView == null)
                return;

            if (base.ShowWarning("确定发布当前文章吗？", "", MessageBoxButton.YesNo) == MessageBoxResult.No)
                return;

            int docId = DbValueConvert.ToInt32(rowView["DOC_ID"], 0);

            #region 发布文章

            base.ShowWaitPromptAsync("发布文章...", ee =>
            {
                ECS_Article_Service.DocPublish(docId);

            }, ee =>
            {
                var dataview = this.dgList.ItemsSource as DataView;
                var table = dataview.Table;

                // Removes the row from the list shown under the current tab once the service call
                // returns.
                rowView.Row.Delete();
                table.AcceptChanges();

                base.ShowInformation("文章已发布。");
            });

            #endregion
        }

        /// <summary>
        /// 撤销发布文章
        /// </summary>
        private void WithdrawButton_Click(object sender, RoutedEventArgs e)
        {
            var rowView = this.dgList.SelectedItem as DataRowView;
            if (rowView == null)
                return;

            if (base.ShowWarning("确定撤销当前文章吗？", "", MessageBoxButton.YesNo) == MessageBoxResult.No)
                return;

            int docId = DbValueConvert.ToInt32(rowView["DOC_ID"], 0);

            #region 撤销发布文章

            base.ShowWaitPromptAsync("撤销文章...", ee =>
            {
                ECS_Article_Service.DocWithdraw(docId);

            }, ee =>
            {
                var dataview = this.dgList.ItemsSource as DataView;
                var table = dataview.Table;

                rowView.Row.Delete();
                table.AcceptChanges();
            });

            #endregion
        }

        #endregion

        #region 搜索

        private void btnFind_Click(object sender, RoutedEventArgs e)
        {
            // Blank or whitespace-only text leaves the current list unchanged.
            if (string.IsNullOrWhiteSpace(edtFindText.Text))
                return;

            #region 搜索

            // Upper bound on rows the search returns and the threshold for the too-many warning
            // below.
            int topCount = 40;
            int state = DbValueConvert.ToInt32((tcTabControl.SelectedItem as TelleraTabItem).Tag, 0);
            string findText = edtFindText.Text.Trim();

            this.ShowWaitPromptAsync("搜索文章...", ee =>
            {
                var table = ECS_Article_Service.QueryDocTableByFind(state, topCount, findText);
                ee.Result = table;

            }, ee =>
            {
                var table = ee.Result as DataTable;
                // With no matches the current list stays bound and only a warning is shown.
                if (table.Rows.Count == 0)
                {
                    this.ShowWarning(string.Format("没有搜索到标题包含“{0}”的文章！", findText));
                    return;
                }

                // Replaces the grid source directly, bypassing pcList, so the pager's page and
                // total no longer describe what is shown until the next refresh or tab change.
                this.dgList.ItemsSource = table.DefaultView;
                if (table.Rows.Count > 0)
                {
                    this.dgList.SelectedIndex = 0;
                }
                else
                {
                    this.dgList_SelectionChanged(null, null);
                }

                lblCountPrompt.Text = string.Format("当前搜索到 {0} 行", table.Rows.Count);
                lblCountPrompt.Visibility = System.Windows.Visibility.Visible;

                // A full result of exactly 40 rows cannot be told apart from more matches, so the
                // limit warning is shown in that case too.
                if (table.Rows.Count == topCount)
                {
                    this.ShowWarning(string.Format("满足条件的文章太多，最多只显示 {0} 行！", topCount));
                }

            });

            #endregion
        }

        private void edtFindText_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // Marked handled, and the KeyEventArgs is passed on as the RoutedEventArgs the
                // find handler takes.
                e.Handled = true;

                this.btnFind_Click(sender, e);
            }
        }

        #endregion

        #region 加载明细

        private void dgList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clears all detail content first so nothing from the previous row remains while
            // loading or when nothing is selected.
            grdMaster.DataContext = null;
            imgConver.Visibility = Visibility.Collapsed;
            lblContent.DataContext = null;
            grdAttachs.Children.Clear();
            grdAttachs.RowDefinitions.Clear();

            var rowView = this.dgList.SelectedItem as DataRowView;
            if (rowView == null)
            {
                svAttachs.Visibility = System.Windows.Visibility.Collapsed;
                lblNoPrompt.Visibility = System.Windows.Visibility.Visible;
                return;
            }

            int docId = DbValueConvert.ToInt32(rowView["DOC_ID"], 0);

            #region 获取明细

            base.ShowWaitPromptAsync("加载内容...", ee =>
            {
                var dataset = ECS_Article_Service.QueryDocDetails(docId);

                ee.Result = dataset;
            }, ee =>
            {
                svAttachs.Visibility = System.Windows.Visibility.Visible;
                lblNoPrompt.Visibility = System.Windows.Visibility.Collapsed;

                var dataset = ee.Result as TelleraDataSet;

                //Title 发布时间
                grdMaster.DataContext = dataset[0].DefaultView[0];

                //封面图
                var coverFilename = DbValueConvert.ToString(dataset[0].Rows[0]["COVER_FILENAME"], "");
                // The cover is fetched only when the master row names a file; an empty name leaves
                // the image collapsed.
                if (!string.IsNullOrEmpty(coverFilename))
                {
                    var stream = new MemoryStream();
                    // Downloads into memory rather than to disk; an empty stream leaves the cover
                    // hidden.
                    FileFtpService.DownloadFromServer(coverFilename, stream);
                    if (stream.Length > 0)
                    {
                        // Rewound so the bitmap decoder reads the downloaded bytes from the start.
                        stream.Position = 0;

                        imgConver.Visibility = System.Windows.Visibility.Visible;
                        try
                        {
                            var bitmap = new BitmapImage();
                            bitmap.BeginInit();
                            bitmap.StreamSource = stream;
                            bitmap.EndInit();
                            imgConver.Source = bitmap;
                        }
                        catch
                        {
                        }
                    }
                }

                // 文章内容
                lblContent.DataContext = dataset[0].DefaultView[0];

                //附件
                int index = 0;
                // The second table holds the attachments; index gives each one its own grid row in
                // table order.
                foreach (DataRow row in dataset[1].Rows)
                {
                    var type = DbValueConvert.ToInt32(row["ATTACH_TYPE"], 0);
                    // ATTACH_TYPE 1 is rendered as wrapped text in an auto-height row; every other
                    // value is treated as an image.
                    if (type == 1)
                    {
                        var content = DbValueConvert.ToString(row["CONTENT"], "");
                        grdAttachs.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                        var tb = new TextBlock();
                        tb.FontSize = 14;
                        Grid.SetRow(tb, index++);
                        tb.TextWrapping = TextWrapping.Wrap;
                        tb.Text = content;
                        grdAttachs.Children.Add(tb);
                    }
                    else
                    {
                        // Image rows take star height so they share the remaining space; MinHeight
                        // keeps each at least 40 high.
                        grdAttachs.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
                        var image = new AsyncImage();
                        Grid.SetRow(image, index++);
                        image.MinHeight = 40;
                        // CONTENT is passed to AsyncImage along with imgViewer for loading.
                        image.InitLoad(this.imgViewer, DbValueConvert.ToString(row["CONTENT"], ""), null);
                        grdAttachs.Children.Add(image);
                    }
                }
            });

            #endregion
        }

        #endregion
    }
}
