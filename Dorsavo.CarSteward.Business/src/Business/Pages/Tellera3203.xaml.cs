/*
 * Manages the company's oil cards: lists them in a list or tile view, adds, edits, views and
 * deletes cards, opens recharge and detail dialogs, and searches by text. _oilCardTable is the
 * table behind lvList; RefreshList and the search replace it, and the insert handler rebinds to
 * it. PageLoaded loads nothing for users without authorization, and otherwise sets the view mode
 * before the first load.
 */
using Dorsavo.CarSteward.Services;
using Dorsavo.DataEntity;
using Dorsavo.DataSource;
using Dorsavo.Windows;
using System;
using System.ComponentModel;
using System.Data;
using System.Windows;
using Dorsavo.Common;

namespace Dorsavo.CarSteward.Business.Pages
{
    public partial class Tellera3203 : PageBase
    {
        public Tellera3203()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Bound to lvList through its DefaultView, and replaced whenever the list is reloaded or
        /// searched.
        /// </summary>
        private TelleraDataTable _oilCardTable = null;

        #region 页面事件==============================================

        protected override void PageLoaded(RoutedEventArgs e)
        {
            // Users without authorization only see a prompt, and the list stays unloaded.
            if (!LoginUserInfo.Current.HasAuthorize)
            {
                this.ShowRightPrompt("只有单位管理员才能操作！");
                return;
            }

            // With the button's Tag not yet "ViewList", this first call switches the list to list
            // mode.
            btnViewMode_Click(null, null);
            RefreshList();
        }

        //刷新列表
        private void RefreshList()
        {
            // Runs on the UI thread, unlike the search, which loads in the background.
            _oilCardTable = ECS_AppService.QueryOilCardTable(LoginUserInfo.Current.EntCode);

            lvList.ItemsSource = _oilCardTable.DefaultView;
            // An empty table shows the no-card panel instead of selecting a row.
            if (_oilCardTable.Rows.Count > 0)
            {
                pnlNoCarInfo.Visibility = Visibility.Collapsed;
                lvList.SelectedIndex = 0;
            }
            else
            {
                pnlNoCarInfo.Visibility = Visibility.Visible;
            }

            ShowOilCardCount(_oilCardTable);
        }

        //显示油卡数目至图标按钮右边
        private void ShowOilCardCount(DataTable carTable)
        {
            lblTotalCount.Text = carTable.Rows.Count.ToString();
        }

        //查看模式按钮事件（列表模式与卡片模式的切换）
        private void btnViewMode_Click(object sender, RoutedEventArgs e)
        {
            // Tag holds the current mode, and one value picks both the view resource and the icon;
            // e.g. "ViewTile" loads resource ViewTile and Images/ViewTile.png.
            string viewTag = DbValueConvert.ToString(btnViewMode.Tag, "");
            if (viewTag == "ViewList")
            {
                btnViewMode.Tag = viewTag = "ViewTile";
                btnViewMode.ToolTip = "卡片模式";
            }
            else
            {
                btnViewMode.Tag = viewTag = "ViewList";
                btnViewMode.ToolTip = "列表模式";
            }
            lvList.View = (System.Windows.Controls.ViewBase)lvList.Resources[viewTag];
            imgViewMode.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Dorsavo.CarSteward.Business;component/Images/" + viewTag + ".png", UriKind.Relative));
        }

        //添加按钮点击事件
        private void Button_Insert_Click(object sender, RoutedEventArgs e)
        {
            DataView view = lvList.ItemsSource as DataView;
            if (view == null)
                return;

            // AddNew creates a pending row with defaults that the edit dialog fills in.
            DataRowView drv = view.AddNew();
            drv["CARD_ID"] = 0;
            drv["CARD_NAME"] = "";
            drv["CARD_TEL"] = "";
            drv["CARD_NUM"] = "";
            drv["CURRENT_AMOUNT"] = 0d;
            drv["BIND_TYPE"] = 0;

            Tellera3203_Edit editPage = new Tellera3203_Edit(EDIT_TYPE.INSERT, drv);
            bool? ret = editPage.ShowDialog();

            // On confirm the list is rebound so the new row appears, it is selected, and the count
            // is recomputed from the table.
            if (ret == true)
            {
                lvList.ItemsSource = null;
                lvList.ItemsSource = _oilCardTable.DefaultView;
                lvList.SelectedItem = drv;

                ShowOilCardCount(view.Table);
            }
            else
            {
                // On cancel, deleting the pending row removes it from the table.
                drv.Delete();
            }
        }

        //修改按钮点击事件
        private void Button_Update_Click(object sender, RoutedEventArgs e)
        {
            //获取当前选中行
            DataRowView drv = lvList.SelectedItem as DataRowView;
            if (drv == null)
                return;

            Tellera3203_Edit editPage = new Tellera3203_Edit(EDIT_TYPE.UPDATE, drv);
            bool? ret = editPage.ShowDialog();

            if (ret == true)
            {
                // The dialog edits the bound row directly, so only the layout needs refreshing.
                lvList.UpdateLayout();
            }
        }

        //删除按钮点击事件
        private void Button_Delete_Click(object sender, RoutedEventArgs e)
        {
            //获取当前选中行
            DataRowView rowView = lvList.SelectedItem as DataRowView;
            if (rowView == null)
                return;

            //确认
            if (ShowQuestion("确定删除该油卡吗？") == MessageBoxResult.No)
                return;

            // The table and card id are captured now, because the selection may change before the
            // background call finishes.
            DataTable table = rowView.Row.Table;
            long cardId = DbValueConvert.ToInt64(rowView["CARD_ID"], 0);

            this.ShowWaitPromptAsync("正在删除...", delegate(DoWorkEventArgs ee)
            {
                ECS_AppService.DeleteOilCard(cardId, LoginUserInfo.Current.EntCode);
            }, delegate(RunWorkerCompletedEventArgs ee)
            {
                // The row is removed locally only after the service call completes, and
                // AcceptChanges makes the deletion final so the row leaves the table and the count
                // drops.
                rowView.Row.Delete();
                table.AcceptChanges();

                ShowOilCardCount(table);
            });
        }

        //充值按钮点击事件
        private void Button_Recharge_click(object sender, RoutedEventArgs e)
        {
            DataRowView drv = lvList.SelectedItem as DataRowView;
            // With nothing selected, the recharge dialog receives card id 0.
            long cardId = 0;
            if (drv != null)
            {
                cardId = DbValueConvert.ToInt64(drv["CARD_ID"], 0);
            }

            Tellera3101_OilRecharge editPage = new Tellera3101_OilRecharge(cardId);
            bool? ret = editPage.ShowDialog();

            // After a confirmed recharge the whole list is reloaded from the service.
            if (ret == true)
            {
                //刷新列表
                RefreshList();
            }
        }

        //明细按钮点击事件
        private void Button_Detail_click(object sender, RoutedEventArgs e)
        {
            DataRowView drv = lvList.SelectedItem as DataRowView;
            if (drv == null)
                return;

            long cardId = DbValueConvert.ToInt64(drv["CARD_ID"], 0);

            Tellera3203_Detail editPage = new Tellera3203_Detail(cardId);
            editPage.ShowDialog();
        }

        private void lvList_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            DataRowView drv = lvList.SelectedItem as DataRowView;
            if (drv == null)
                return;

            // VIEW mode opens the same edit dialog for display only.
            Tellera3203_Edit editPage = new Tellera3203_Edit(EDIT_TYPE.VIEW, drv);
            editPage.ShowDialog();
        }

        #endregion

        #region 查找功能

        //按回车执行查找操作
        private void edtFind_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Enter runs the same search as the Find button.
            if (e.Key == System.Windows.Input.Key.Enter)
            {
                btnFind_Click(null, null);
            }
        }

        //查找按钮单击事件
        private void btnFind_Click(object sender, RoutedEventArgs e)
        {
            // The trimmed text is sent even when empty.
            string findText = edtFind.Text.Trim();

            this.ShowWaitPromptAsync("正在查找...", delegate(DoWorkEventArgs ee)
            {
                // The field is reassigned here, so later inserts and rebinds use the search result
                // table.
                _oilCardTable = ECS_AppService.QueryOilCardTable_V2(LoginUserInfo.Current.EntCode, findText);
                ee.Result = _oilCardTable;
            }, delegate(RunWorkerCompletedEventArgs ee)
            {
                DataTable table = ee.Result as DataTable;
                lvList.ItemsSource = table.DefaultView;

                if (table.Rows.Count == 0)
                {
                    // The message quotes the untrimmed box text, not the trimmed text that was
                    // searched.
                    ShowWarning(string.Format("没有查找到名称为【{0}】的油卡！", edtFind.Text));
                }

                ShowOilCardCount(table);
            });
        }

        #endregion

    }
}
