/*
 * Shows one free-text field of a flow form. SetBindData sets the label, the required marker, the
 * watermark and the read-only state, then binds the text through the field row. FieldNeedIsOK
 * fails only for a required field whose text is blank.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Data;
using Dorsavo.Controls;
using Dorsavo.Windows;
using Dorsavo.DataEntity;
using Dorsavo.Utils;
using Dorsavo.DataSource;
using Dorsavo.CarSteward.Services;
using Xceed.Wpf.Toolkit;
using Xceed.Wpf.Toolkit.Primitives;
using System.Windows.Resources;

namespace Dorsavo.CarSteward.Business.Pages.OAFlow {
	/// <summary>
	/// 文本框
	/// </summary>
	public partial  class Tellera3602_MultiTextBox  : UserControl, Tellera3602_FieldIntf {
		#region 代码
		public Tellera3602_MultiTextBox() {
			InitializeComponent();
		}

		//绑定数据
		public void SetBindData(IPageBaseIntf page, DataRowView dataRow, bool isReadOnly) {
			this.lblFieldName.Text = DbValueConvert.ToString(dataRow["FIELD_NAME"], "");
			//是否必填
			if (DbValueConvert.ToBoolean(dataRow["FIELD_NEED"], false)) {
				this.lblFieldNeed.Visibility = Visibility.Visible;
			} else {
				this.lblFieldNeed.Visibility = Visibility.Collapsed;
			}

			//输入提示
			this.edtFieldValue.Watermark = DbValueConvert.ToString(dataRow["FIELD_HINT"], "");
			this.edtFieldValue.IsReadOnly = isReadOnly;

			// The XAML bindings read and write the text through this row.
			this.LayoutRoot.DataContext = dataRow;
		}

		//必填的设置的内容是否合法
		public bool FieldNeedIsOK(ref string errMsg) {
			if (this.lblFieldNeed.Visibility == Visibility.Visible) {
				// Whitespace-only text counts as empty.
				if (!string.IsNullOrWhiteSpace(this.edtFieldValue.Text)) {
					return true;
				} else {
					errMsg = string.Format("请输入{0}！", this.lblFieldName.Text);
					return false;
				}
			} else {
				return true;
			}
		}
		#endregion

	}
}
