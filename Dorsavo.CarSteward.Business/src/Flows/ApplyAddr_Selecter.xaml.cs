/*
 * Dialog for editing and picking saved addresses of one kind: a dictType of 1 gives origin
 * addresses and any other value gives destination addresses. PageLoaded fills the grid from the
 * service and marks the page modified on any table change. Add and delete go to the server at
 * once, while edits to text and coordinates stay local until Save sends the whole table. Select
 * copies the chosen row into AddrContent, AddrLat and AddrLng and closes the dialog with a true
 * result, so callers read those fields after ShowDialog returns true.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Dorsavo.Windows;
using Dorsavo.DataSource;
using Dorsavo.DataEntity;
using Dorsavo.Controls;
using Dorsavo.Common;
using Dorsavo.Platform.SysMng;
using Dorsavo.CarSteward.Services;

namespace Dorsavo.CarSteward.Flows
{
    /// <summary>
    /// 常用资料字典选择
    /// </summary>
    public partial class ApplyAddr_Selecter : WindowBase
    {
        private int _dictType ;
        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="dictType"></param>
        public ApplyAddr_Selecter(int dictType )
        {
            InitializeComponent();
            // Chooses the title and the address list loaded in PageLoaded, and is sent with every
            // add and query.
            _dictType = dictType ;
        }

        /// <summary>
        /// 选中的地址名称
        /// </summary>
        public string AddrContent ;
        /// <summary>
        /// 选中地址的纬度
        /// </summary>
        public double AddrLat ;
        /// <summary>
        /// 选中地址的经度
        /// </summary>
        public double AddrLng ;


        protected override void PageLoaded(RoutedEventArgs e)
        {
            if (_dictType == 1)
            {
                Title = "始发地常用地址选择";
            }
            else
            {
                Title = "目的地常用地址选择";
            }       
            TelleraDataTable table = ECS_UseDict_Service.QueryUseAddrTable(LoginUserInfo.Current.EntCode, _dictType);
            this.dgList.ItemsSource = table.DefaultView;
            // Preselects the first row so that Select and Delete have a target without a click.
            if (table.Rows.Count > 0)
            {
                this.dgList.SelectedIndex = 0;
            }
            // The handler is attached after binding, so the first fill does not mark the page
            // modified.
            table.DataStatusChanged += new EventHandler(table_DataStatusChanged);
        }

        void table_DataStatusChanged(object sender, EventArgs e)
        {
            this.IsDataModified = true;
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            DataView view = this.dgList.ItemsSource as DataView;
            if (view == null)
            {
                return;
            }
            // The item is created on the server first so its returned id can be the new row's
            // DICT_ID key.
            long dictId = ECS_UseDict_Service.AddUseAddrItem(LoginUserInfo.Current.EntCode, _dictType, "" , 0 , 0 );
            DataTable table = view.Table;
            DataRow row = table.NewRow();
            row["DICT_ID"] = dictId;
            // Places the row after the current ones: with 3 rows shown the new row gets 4.
            row["ORDER_NUM"] = view.Count + 1;
            row["DICT_CONTENT"] = "";
            row["ADDR_LAT"] = 0;
            row["ADDR_LNG"] = 0;
            table.Rows.Add(row);
            // AcceptChanges marks the row unchanged, so Save will not insert it a second time;
            // only later edits are sent.
            row.AcceptChanges();
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            DataRowView currRow = this.dgList.SelectedItem as DataRowView;
            if (currRow == null)
            {
                return;
            }
            if (ShowQuestion("确定删除当前常用地址吗？", "", System.Windows.MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.No)
            {
                return;
            }
            DataView view = this.dgList.ItemsSource as DataView;
            DataTable table = view.Table;
            // The index is read before removal so the selection can stay near the same spot.
            int currIndex = this.dgList.SelectedIndex;
            long dictId = DbValueConvert.ToInt64(currRow["DICT_ID"]);
            this.ShowWaitPromptAsync(
                    "",
                    (ee) =>
                    {
                        ECS_UseDict_Service.DeleteUseAddrItem(dictId);
                    },
                    (ee) =>
                    {
                        // Rows.Remove drops the row outright, not as a pending delete, since the
                        // server item is already gone.
                        table.Rows.Remove(currRow.Row);
                        if (table.Rows.Count > 0)
                        {
                            if (currIndex < table.Rows.Count)
                            {
                                this.dgList.SelectedIndex = currIndex;
                            }
                            else
                            {
                                // When the last row was deleted, selection moves to the new last
                                // row: index 2 of 3 becomes index 1.
                                this.dgList.SelectedIndex = table.Rows.Count - 1;
                            }
                        }
                    }
                );

        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            DataView view = this.dgList.ItemsSource as DataView;
            if (view == null)
            {
                return;
            }
            DataRowView aRowView = this.dgList.SelectedItem as DataRowView;
            if (aRowView != null)
            {
                // Ends a pending grid edit so the typed value reaches the row and raises the
                // modified flag before it is tested.
                aRowView.EndEdit();
            }

            if (!this.IsDataModified)
            {
                return;
            }
            TelleraDataTable table = view.Table as TelleraDataTable;
            table.TableName = "ECS_USE_ADDR";
            table.SetPrimaryKey("DICT_ID");
            // Tells the save where and how to write: the target table, DICT_ID as key, and
            // ORDER_NUM left out of the saved columns.
            table.IgnoreColumns = new string[] { "ORDER_NUM" };

            this.ShowWaitPromptAsync(
                    "保存...",
                    (ee) =>
                    {
                        table.SaveToRemoteDb();
                    },
                    (ee) =>
                    {
                        // After a good save, the local changes are accepted so the next save sends
                        // only new edits.
                        table.AcceptChanges();
                        this.IsDataModified = false;
                        ShowInformation("保存成功。");
                    }
                );

        }
        /// <summary>
        /// 调用地图进行位置选择
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnMapSelect_Click(object sender, RoutedEventArgs e)
        {
            // The button lives in a grid row, so its DataContext is that row, which may not be the
            // selected one.
            DataRowView selRowView = (sender as FrameworkElement).DataContext as DataRowView;
            double oldLng = DbValueConvert.ToDouble(selRowView["ADDR_LNG"]);
            double oldLat = DbValueConvert.ToDouble(selRowView["ADDR_LAT"]);
            // The stored longitude and latitude are passed in, most likely so the map opens at the
            // current spot.
            Tellera105_AddrSelect mapSelector = new Tellera105_AddrSelect(oldLng, oldLat);
            if (mapSelector.ShowDialog() == true)
            {
                // The row is changed only if the map dialog returns true; the new values are saved
                // later by Save.
                selRowView["ADDR_LAT"] = mapSelector.AddrLat;
                selRowView["ADDR_LNG"] = mapSelector.AddrLng;
                selRowView["DICT_CONTENT"] = mapSelector.PosAddrStr;
            }
        }
        /// <summary>
        /// 确定选ie对话框按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSelect_Click(object sender, RoutedEventArgs e)
        {
            DataRowView selRowView = this.dgList.SelectedItem as DataRowView;
            if (selRowView == null)
            {
                ShowWarning("请先选择地址！", "", MessageBoxButton.OK);
                return;
            }
            // Values are read from the selected row, so unsaved edits are returned too.
            this.AddrContent = DbValueConvert.ToString(selRowView["DICT_CONTENT"]);
            // 提取经纬度
            this.AddrLat = DbValueConvert.ToDouble(selRowView["ADDR_LAT"]);
            this.AddrLng = DbValueConvert.ToDouble(selRowView["ADDR_LNG"]);
            // A true DialogResult closes the dialog and tells the caller to read the address
            // fields.
            this.DialogResult = true;
        }

    }

}
