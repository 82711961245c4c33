/*
 * A dialog that adds, edits or only views one oil card record. The constructor fills the card type
 * list and adds a title suffix for the mode. PageLoaded wraps the row in a dynamic entity bound to
 * the grid. In insert and update modes it watches that entity for changes; in view mode it locks
 * it. Submit checks the card number format and the binding target, then calls the add or edit
 * service in the background and accepts the changes once it succeeds. Closing with unsaved edits
 * rolls them back.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Data;

using Dorsavo.Common;
using Dorsavo.DataEntity;
using Dorsavo.Windows;
using Dorsavo.Controls;
using Dorsavo.CarSteward.Services;
using Dorsavo.CarSteward.Business.Services;
using Dorsavo.DataSource;

namespace Dorsavo.CarSteward.Business.Pages {
	//油卡卡号：
	public partial class Tellera3203_Edit : DialogWindow {
		#region 代码
		/// <summary>
		/// Compared with EDIT_TYPE.INSERT and EDIT_TYPE.UPDATE; any other value means view only.
		/// </summary>
		private int _editType;
		private DataRowView _dataRow;
		/// <summary>
		/// Created in PageLoaded; OnClosed and the submit handler both use it, so they rely on the
		/// page having loaded.
		/// </summary>
		private DynamicData _entityRow;

		public Tellera3203_Edit(int editType, DataRowView dataRow) {
			InitializeComponent();

			SelfInit(editType, dataRow);
		}

		private void SelfInit(int editType, DataRowView dataRow) {
			Converter.OilCardTypeToNameConverter.AddToList(cmbCardType.Items);

			_editType = editType;
			_dataRow = dataRow;

			//标题加一个后缀
			if (editType == EDIT_TYPE.INSERT) { //添加
				this.Title += " - 增加";
			} else if (editType == EDIT_TYPE.UPDATE) { //修改
				this.Title += " - 修改";
			} else { //查看
				this.Title += " - 查看";
			}
		}

		protected override void PageLoaded(RoutedEventArgs e) {
			_entityRow = DynamicBuilder.ToDynamicEntity<DynamicData>(_dataRow);
			this.grdData.DataContext = _entityRow;
			//有一个事件通知数据变化
			if (_editType == EDIT_TYPE.INSERT || _editType == EDIT_TYPE.UPDATE) {
				// Only the editable modes track changes, so IsDataModified stays false in view
				// mode.
				_entityRow.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(DataRow_PropertyChanged);
			} else {
				_entityRow.IsReadOnly = true;
				DataControlHelper.SetIsDataReadOnly(this.grdData, true);
				// In view mode the first child of the Bottom panel is hidden as well.
				this.Bottom.Children[0].Visibility = Visibility.Collapsed;
			}
		}

		//数据行编辑
		private void DataRow_PropertyChanged(object sender, PropertyChangedEventArgs e) {
			//标识修改了数据。
			this.IsDataModified = true;
		}

		//如果修改并有未提交数据，先回滚。
		protected override void OnClosed(EventArgs e) {
			// IsDataModified is set by property changes and cleared after a successful save, so
			// only unsaved edits are rejected here.
			if (this.IsDataModified) { //先回滚数据。
				_entityRow.RejectChanges();
			}
			base.OnClosed(e);
		}

		//保存
		protected override void btnSubmitClick() {
			if (!DataControlHelper.ValidateDatas(this)) {
				return;
			}

			//加油卡(类型是中石化或中石油加油卡，请检查卡号格式是否正确)：
			string cardNum = DbValueConvert.ToString(_entityRow["CARD_NUM"], "");
			int cardType = DbValueConvert.ToInt32(_entityRow["CARD_TYPE"], 0);
			// Type 1 needs exactly 19 characters beginning with "100011"; a 19-character number
			// with any other start, or an 18-character one, is refused.
			if (cardType == 1) {//中石化
				if (!(cardNum.Length == 19 && cardNum.StartsWith("100011"))) {
					this.ShowWarning("请正确输入中石化加油卡的卡号(以 100011 开头的 19 位卡号)！", "", MessageBoxButton.OK);
					return;
				}
			}
			// Type 2 needs exactly 16 characters beginning with "90". All other card types skip
			// the format check.
			if (cardType == 2) {//中石油
				if (!(cardNum.Length == 16 && cardNum.StartsWith("90"))) {
					this.ShowWarning("请正确输入中石油加油卡的卡号(以 90 开头的 16 位卡号)！", "", MessageBoxButton.OK);
					return;
				}
			}

			//绑定的记录：
			int bindType = DbValueConvert.ToInt32(_entityRow["BIND_TYPE"], 0);
			string bindId = "";
			// A bind type of 0 or less means no binding, so bindId stays "" and is sent as such.
			if (bindType > 0) {
				bindId = DbValueConvert.ToString(_entityRow["BIND_ID"], "");
				if (string.IsNullOrWhiteSpace(bindId)) {
					this.ShowWarning("需要选择绑定对象！", "", MessageBoxButton.OK);
					return;
				}
			}
			
			this.ShowWaitPromptAsync("", ee => {
				string cardTel = DbValueConvert.ToString(_entityRow["CARD_TEL"], "");
				string cardName = DbValueConvert.ToString(_entityRow["CARD_NAME"], "");
				string memo = DbValueConvert.ToString(_entityRow["MEMO"], "");
				// Read as CURRENT_AMOUNT, defaulting to 0, and passed to the service as its last
				// argument.
				double curToUp = DbValueConvert.ToDouble(_entityRow["CURRENT_AMOUNT"], 0);

				//添加
				if (_editType == EDIT_TYPE.INSERT) {
					long cardId = ECS_AppService.AddOilCard_V4(LoginUserInfo.Current.EntCode, cardTel, cardName, cardNum,
						memo, bindType, bindId, curToUp);
					// The new id is written back so that the entity, and the row it wraps, carry
					// the server's key.
					_entityRow["CARD_ID"] = cardId;

				} else { //修改
					ECS_AppService.EditOilCard_V4(DbValueConvert.ToInt64(_entityRow["CARD_ID"], 0), LoginUserInfo.Current.EntCode, cardTel, cardName, cardNum,
						memo, bindType, bindId, curToUp);
				}

			}, ee => {
				// Accepting first and then clearing IsDataModified keeps OnClosed from rejecting
				// the saved values.
				_entityRow.AcceptChanges();
				this.IsDataModified = false;
				this.DialogResult = true;
			});

		}

		//取消
		protected override void btnCnacelClick() {
			// IsDataModified is left as it is, so closing still rolls back any edits.
			this.DialogResult = false;
		}


		#endregion

	}
}
