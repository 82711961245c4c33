/*
 * Shows one date field of a flow form. SetBindData sets the label, the required marker, the
 * watermark and the read-only state, then binds the value through the field row. FieldNeedIsOK
 * uses the marker's visibility as the required flag.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

using Xceed.Wpf.Toolkit.Primitives;

using Dorsavo.Controls;
using Dorsavo.Windows;
using Dorsavo.DataEntity;
using Dorsavo.Utils;
using Dorsavo.DataSource;
using System.Data;
using Dorsavo.CarSteward.Services;

namespace Dorsavo.CarSteward.Business.Pages.OAFlow {
	/// <summary>
	/// 发货日期
	/// </summary>
	public partial  class Tellera3602_DateTime  : UserControl, Tellera3602_FieldIntf {

		#region 代码
		public Tellera3602_DateTime() {
			InitializeComponent();
		}

		//绑定数据
		public void SetBindData(IPageBaseIntf page, DataRowView dataRow, bool isReadOnly) {
			this.lblFieldName.Text = DbValueConvert.ToString(dataRow["FIELD_NAME"], "");
			//是否必填
			if(DbValueConvert.ToBoolean(dataRow["FIELD_NEED"], false)) {
				this.lblFieldNeed.Visibility = Visibility.Visible;
			} else {
				this.lblFieldNeed.Visibility = Visibility.Collapsed;
			}

			//输入提示
			this.edtFieldValue.Watermark = DbValueConvert.ToString(dataRow["FIELD_HINT"], "");
			this.edtFieldValue.IsReadOnly = isReadOnly;
			
			// The XAML bindings read and write the date through this row.
			this.LayoutRoot.DataContext = dataRow;
		}

		//必填的设置的内容是否合法
		public bool FieldNeedIsOK(ref string errMsg) {
			if (this.lblFieldNeed.Visibility == Visibility.Visible) {
				// A date counts as entered only if it is later than DateUtils.DbMinValue, so a
				// date equal to that minimum fails like an empty one.
				if (this.edtFieldValue.Value.HasValue && this.edtFieldValue.Value.Value > DateUtils.DbMinValue) {
					return true;
				} else {
					// With the label "发货日期", the message becomes "请输入发货日期！".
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
