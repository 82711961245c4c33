/*
 * Shows one money field of a flow form. SetBindData sets the label, the required marker, the
 * watermark and the read-only state, then binds the value through the field row. FieldNeedIsOK
 * treats a visible marker as "required".
 */
using System.Windows.Controls;
using System.Windows.Media.Animation;

using Xceed.Wpf.Toolkit;
using Xceed.Wpf.Toolkit.Primitives;

using Dorsavo.Controls;
using Dorsavo.Windows;
using Dorsavo.DataEntity;
using Dorsavo.DataSource;
using Dorsavo.Utils;
using System.Data;
using System.Windows;

namespace Dorsavo.CarSteward.Business.Pages.OAFlow {
	/// <summary>
	/// 送货运费
	/// </summary>
	public partial class Tellera3602_Money : UserControl, Tellera3602_FieldIntf {

		#region 代码

		public Tellera3602_Money() {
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

			// The XAML bindings read and write the amount through this row.
			this.LayoutRoot.DataContext = dataRow;
		}

		//必填的设置的内容是否合法
		public bool FieldNeedIsOK(ref string errMsg) {
			if (this.lblFieldNeed.Visibility == Visibility.Visible) {
				// Any entered number passes, including 0 and negative amounts; only an empty value
				// fails.
				if (this.edtFieldValue.Value.HasValue) {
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
