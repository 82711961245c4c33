/*
 * Lists recharge records that match a search text in a grid. Loading the window and pressing Enter
 * in the search box both run the same query handler. Each row's tool button asks the server for
 * that order's current state in the background. It then copies the first returned row over the
 * grid row.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Data;
using Dorsavo.Controls;
using Dorsavo.Windows;
using Dorsavo.DataEntity;
using Dorsavo.Utils;
using Dorsavo.CarSteward.Services;
using Dorsavo.CarSteward.Business.Services;
using Dorsavo.DataSource;
using Dorsavo.Common;

namespace Dorsavo.CarSteward.Business.Pages  {
	public partial class Tellera3203_Detail : WindowBase {
		
		private long _cardKeyId;

		// 构造函数传入参数
		public Tellera3203_Detail(long cardKeyId) {
			this.InitializeComponent();
			_cardKeyId = cardKeyId;
		}


		/// <summary>
		/// 控件及数据加载完。
		/// </summary>
		protected override void PageLoaded(RoutedEventArgs e) {
			// Passing null is fine because the handler does not use sender or e.
			this.btnQuery_Click(null, null);
		}

		//查询按钮：
		private void btnQuery_Click(object sender, RoutedEventArgs e) {
			string find = this.edtFind.Text.Trim();
			// If the query throws, its message is shown and the grid keeps its previous contents.
			try {
				TelleraDataTable dt = ECS_CarIntf_Service.YKCZ_QueryCashRecords(find, DateTime.MinValue, DateTime.MinValue);
				this.dgRecharges.ItemsSource = dt.DefaultView;
			}
			catch (Exception exp) {
				this.ShowError(exp.Message, "", MessageBoxButton.OK);
			}
		}

		private void edtFind_KeyDown(object sender, System.Windows.Input.KeyEventArgs e) {
			if (e.Key == Key.Enter) {
				this.btnQuery_Click(null, null);
			}
		}

		private void TelleraToolButton_Click(object sender, RoutedEventArgs e) {
			// The clicked button's DataContext is its grid row, which the refresh later overwrites
			// in place.
			DataRowView rv = (sender as FrameworkElement).DataContext as DataRowView;
			string orderId = DbValueConvert.ToString(rv["ORDER_ID"], "");

			// The first delegate runs while the wait prompt is shown and stores the query result
			// in ee.Result; the second then uses that result.
			this.ShowWaitPromptAsync("", ee => {
				//6.2 查询直充订单信息
				ee.Result = ECS_CarIntf_Service.YKCZ_API_StateQuery(orderId);
			}, ee => {
				TelleraDataTable dt = ee.Result as TelleraDataTable;
				// If nothing is returned, the row stays as it was and no message appears.
				if (dt.Rows.Count > 0) {
					dt.Rows[0].CopyTo(rv.Row);
					// Accepting marks the copied values as the row's original state.
					rv.Row.AcceptChanges();
					this.ShowInformation("已刷新状态。", "", MessageBoxButton.OK);
				}
			});
		}
	}
}
