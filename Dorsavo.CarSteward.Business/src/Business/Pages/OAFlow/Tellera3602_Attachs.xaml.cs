/*
 * Shows one image-attachment field of a flow form and saves its attachments to the server.
 * SetBindData reads the field row for the label, the required marker and the hint, then loads the
 * instance's attachment table by INST_ID and DATA_ID and binds it to the attachment editor. It
 * keeps both the row and the table in fields, so StartUpAttach only works after SetBindData has
 * run. StartUpAttach deletes removed attachments, starts the upload, saves the table to the server
 * and then accepts its changes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

using Dorsavo.Controls;
using Dorsavo.Windows;
using Dorsavo.DataEntity;
using Dorsavo.DataSource;
using Dorsavo.Utils;
using System.Data;
using Dorsavo.CarSteward.Services;

namespace Dorsavo.CarSteward.Business.Pages.OAFlow {
	/// <summary>
	/// 车辆照片
	/// </summary>
	public partial class Tellera3602_Attachs : UserControl, Tellera3602_FieldIntf {
		#region 代码
		/// <summary>
		/// Kept from SetBindData so that StartUpAttach can read FLOW_ID, INST_ID and DATA_ID again
		/// when saving.
		/// </summary>
		private DataRow _dataRow;
		private TelleraDataTable _attachTable;
		public Tellera3602_Attachs() {
			InitializeComponent();
			this.edtAttachs.IsOnlySelectImage = true;
		}

		//绑定数据
		public void SetBindData(IPageBaseIntf page, DataRowView dataRow, bool isReadOnly) {
			_dataRow = dataRow.Row;
			this.lblFieldName.Text = DbValueConvert.ToString(dataRow["FIELD_NAME"], "");
			//是否必填
			if (DbValueConvert.ToBoolean(dataRow["FIELD_NEED"], false)) {
				this.lblFieldNeed.Visibility = Visibility.Visible;
			} else {
				this.lblFieldNeed.Visibility = Visibility.Collapsed;
			}

			//提示
			this.edtAttachs.ToolTip = DbValueConvert.ToString(dataRow["FIELD_HINT"], "");
			this.edtAttachs.IsReadOnly = isReadOnly;
			
			//附件绑定
			long instId = DbValueConvert.ToInt64(dataRow["INST_ID"],0);
			long dataId = DbValueConvert.ToInt64(dataRow["DATA_ID"], 0);
			// Missing or null ids become 0 before the query.
			_attachTable = ECS_OAFlow_Service.AppQueryInstAttachs(instId, dataId);
			this.edtAttachs.BindAttachTable(page, _attachTable);
		}

		//必填的设置的内容是否合法
		public bool FieldNeedIsOK(ref string errMsg) {
			if (this.lblFieldNeed.Visibility == Visibility.Visible) {
				// CheckAttachInfo returns 0 on success; any other result fails the check, and the
				// editor fills errMsg.
				if (this.edtAttachs.CheckAttachInfo(true, ref errMsg) != 0) {
					return false;
				} else {
					return true;
				}
			} else {
				return true;
			}
		}

		//开启上传线程
		public void StartUpAttach() {
			this.edtAttachs.DeleteAttachs();
			// The count and step callbacks ignore the progress they receive.
			this.edtAttachs.StartUpAttach(count => { return; }, step => { return; });

			//保存附件到服务器
			int flowId = DbValueConvert.ToInt32(_dataRow["FLOW_ID"], 0);
			long instId = DbValueConvert.ToInt64(_dataRow["INST_ID"], 0);
			long dataId = DbValueConvert.ToInt64(_dataRow["DATA_ID"], 0);
			ECS_OAFlow_Service.AppSaveInstAttachs(flowId, instId, dataId, _attachTable);
			// Runs after the server save, so the table's row states are cleared only once saving
			// has returned.
			_attachTable.AcceptChanges();
		}

		#endregion

	}
}
