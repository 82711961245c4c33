/*
 * Shows one drop-down choice field of a flow form. Its options come from the row's SELECT_DICTS
 * text, split on '|'. Each option uses the same string as both its text and its value. The field
 * row becomes the DataContext, so the XAML binding stores the selected value in the row.
 */
using System;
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
using Dorsavo.Common;

namespace Dorsavo.CarSteward.Business.Pages.OAFlow {
	/// <summary>
	/// 下拉选择
	/// </summary>
	public partial class Tellera3602_MultiBox : UserControl, Tellera3602_FieldIntf {
		#region 代码
		public Tellera3602_MultiBox() {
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
			this.cmbFieldValue.ToolTip = DbValueConvert.ToString(dataRow["FIELD_HINT"], "");

			//查询枚举字典
			string dicts = DbValueConvert.ToString(dataRow["SELECT_DICTS"], "");
			// For example, "A||B|" gives the two items A and B, because empty entries are dropped.
			// An empty or null SELECT_DICTS gives no items. Items are appended, so a second call
			// on the same control would list each option twice.
			foreach (string value in dicts.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries)) {
				TextValueItem item = new TextValueItem(value, value);
				this.cmbFieldValue.Items.Add(item);
			}

			// The combo is disabled to make it read-only, rather than having IsReadOnly set.
			this.cmbFieldValue.IsEnabled = !isReadOnly;
			this.LayoutRoot.DataContext = dataRow;
		}

		//必填的设置的内容是否合法
		public bool FieldNeedIsOK(ref string errMsg) {
			if (this.lblFieldNeed.Visibility == Visibility.Visible) {
				// This checks the shown text, so whitespace-only text fails like no selection.
				if (!string.IsNullOrWhiteSpace(this.cmbFieldValue.Text)) {
					return true;
				} else {
					errMsg = string.Format("请选择{0}！", this.lblFieldName.Text);
					return false;
				}
			} else {
				return true;
			}
		}
		#endregion
	}
}
