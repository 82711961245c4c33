/*
 * Implements the vehicle usage register: ItemControl_10 plugs into ItemControlBase with item id
 * 10, a wrapper grid and edit windows, and gates edit, delete, archive and return (收车) by each
 * row's STATE and OPER_USERID. The wrapper keeps a reference to its parent so its import link can
 * use the parent's page prompts and then rerun the parent's query. STATE 0 is the only value that
 * allows a return, 1 the only value that allows archiving, and 10 blocks editing and deleting.
 * Print menu items carry a Tag of 1 or 2, which selects the report template.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Data;
using System.Data.Common;
using Dorsavo;
using Dorsavo.Common;
using Dorsavo.Controls;
using Dorsavo.DataEntity;
using Dorsavo.DataSource;
using Dorsavo.Utils;
using Dorsavo.CarSteward.Services;

namespace Dorsavo.CarSteward.StandingBook.Controls
{
	/// <summary>
	/// 子界面的表格控件。
	/// </summary>
	public partial class ItemControl_10_DataGrid : Grid
	{
		/// <summary>
		/// Set in the constructor and used by the import handler for its _page and btnQuery_Click,
		/// so it must be non-null.
		/// </summary>
		private ItemControl_10 _parent = null;

		public ItemControl_10_DataGrid(ItemControl_10 parent)
		{
			InitializeComponent();
			this._parent = parent;
		}

		private void lblImportRecord_Click(object sender, RoutedEventArgs e)
		{
			// Only an explicit No cancels; any other answer goes on to the import.
			MessageBoxResult answer = this._parent._page.ShowWarning("确定要导入用车申请记录到台账模块吗？", "", MessageBoxButton.YesNo);
			if (answer == MessageBoxResult.No)
			{
				return;
			}

			// The import runs in the first callback. After success, the second callback reports
			// completion and refreshes the list through the parent's query. On failure, the third
			// callback shows the error and invites the user to click again.
			this._parent._page.ShowWaitPromptAsync("导入中，请耐心等待...", 
				ee =>
				{
					ECS_StandingBook_Service.ImportAllRecord(LoginUserInfo.Current.EntCode);
				}, 
				ee =>
				{
					this._parent._page.ShowInformation("导入完成。", "", MessageBoxButton.OK);

					//刷新列表
					this._parent.btnQuery_Click(null, null);

				}, ex =>
				{
					this._parent._page.ShowWarning(ex.Message + "\r\n\r\n可再次点击继续导入。", "", MessageBoxButton.OK);
				});
		}
	}


	/// <summary>
	/// 车辆使用登记
	/// </summary>
	public class ItemControl_10 : ItemControlBase
	{
		/// <summary>
		/// Assigned in CreateDataGrid. OnQueryed reads its pnlNoInfo, so a query must not complete
		/// before the grid has been created.
		/// </summary>
		private ItemControl_10_DataGrid _contentCtrl = null;

		public ItemControl_10()
		{

		}

		/// <summary>
		/// 是否根据“是否存在车辆信息”显示无数据提示
		/// </summary>
		protected override bool IsCanShowNoInfo
		{
			get
			{
				// The no-data panel is allowed only when _carDataRow is null and the current user
				// is authorized.
				return this._carDataRow == null && LoginUserInfo.Current.HasAuthorize;
			}
		}

		#region 实现父类的接口（为实现方法或属性操作，所需要修改的地方很少）

		/// <summary>
		/// 获取当前子项的标识。
		/// </summary>
		public override int ItemId
		{
			get { return 10; }
		}

		/// <summary>
		/// 登记的单据或者记录的标题。
		/// </summary>
		public override string RecordTitle
		{
			get { return "车辆使用登记"; }
		}

		/// <summary>
		/// 创建一个表格控件。如果需要创建自定义的表格控件，需要重载此方法。
		/// </summary>
		protected override FrameworkElement CreateDataGrid(ref TelleraDataGrid dgList)
		{
			//创建表格控件
			this._contentCtrl = new ItemControl_10_DataGrid(this);
			// The inner grid goes back through ref so the base class binds data to it, while the
			// wrapper, which holds the import link and the no-info panel, is what gets placed in
			// the layout.
			dgList = this._contentCtrl.dgList;

			return this._contentCtrl;
		}

		/// <summary>
		/// 加载完成后调用
		/// </summary>
		/// <param name="table"></param>
		protected override void OnQueryed(TelleraDataTable table)
		{
			// Any rows hide the panel. With zero rows, the panel appears only if IsCanShowNoInfo
			// holds.
			if (table.Rows.Count > 0)
			{
				this._contentCtrl.pnlNoInfo.Visibility = Visibility.Collapsed;
				return;
			}

			if (this.IsCanShowNoInfo)
			{
				this._contentCtrl.pnlNoInfo.Visibility = Visibility.Visible;
			}
			else
			{
				this._contentCtrl.pnlNoInfo.Visibility = Visibility.Collapsed;
			}
		}

		/// <summary>
		/// 在初始化控件或界面时，调用一次，进行一些个性化操作。
		/// </summary>
		protected override void InitControl()
		{
			this.btnAdd.Content = "出车";
			this.btnSubmit.Content = "收车";
			this.btnSubmit.Visibility = Visibility.Visible;
			this.btnArchive.Visibility = Visibility.Visible;

			this.pnlAudit.Visibility = Visibility.Collapsed;
			this.btnAudit.IsEnabled = false;

			//--------------

			this.pnlPrintPanel.Visibility = Visibility.Visible;
			// Cleared first so that running InitControl again does not duplicate the menu items.
			this.pnlPrintItems.Children.Clear();

			MenuItem mItem = new MenuItem { Header = "打印出车单", Tag = 1 };
			mItem.Click += new RoutedEventHandler(this.PrintItem_Click);
			this.pnlPrintItems.Children.Add(mItem);

			this.pnlPrintItems.Children.Add(new Separator());

			mItem = new MenuItem { Header = "打印收车单", Tag = 2 };
			mItem.Click += new RoutedEventHandler(this.PrintItem_Click);
			this.pnlPrintItems.Children.Add(mItem);
		}

		//打印
		private void PrintItem_Click(object sender, RoutedEventArgs e)
		{
			DataRowView row = this.dgList.SelectedItem as DataRowView;
			if (row == null) return;

			// Tag 1 yields 出车单; any other value, including the default 0 for an unconvertible tag,
			// yields 收车单. Example: Tag 2 gives the path ecs\收车单.ert.
			int slipKind = DbValueConvert.ToInt32((sender as MenuItem).Tag, 0);
			string reportName = (slipKind == 1) ? "出车单" : "收车单";
			string templatePath = string.Format("ecs\\{0}.ert", reportName);

			Dictionary<string, object> dictParList = new Dictionary<string, object>();
			dictParList["LIC_TYPE"] = LoginUserInfo.Current.EntInfo.LicType;
			dictParList["ENT_CODE"] = LoginUserInfo.Current.EntCode;
			dictParList["ENT_NAME"] = LoginUserInfo.Current.EntInfo.EntName;

			// A missing or unconvertible RECORD_ID is passed as 0.
			dictParList["RECORD_ID"] = DbValueConvert.ToInt64(row["RECORD_ID"], 0);

			dictParList["CURR_USERNAME"] = LoginUserInfo.Current.UserName;  //当前登录用户名

			ReportPrinter.PreviewReport(this._page, reportName, 4, templatePath, dictParList, true, false, true);

		}

		/// <summary>
		/// 列表中数据行选择改变后调用
		/// </summary>
		protected override void dgList_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			DataRowView curr = this.dgList.SelectedItem as DataRowView;
			string operUserId = curr != null ? DbValueConvert.ToString(curr["OPER_USERID"], "") : "";
			// With no selection, state is -1 and the user id is empty, so Submit and Archive stay
			// disabled; Edit and Delete then depend only on the user id comparison.
			int state = curr != null ? DbValueConvert.ToInt32(curr["STATE"], 0) : -1;

			// Example: for a row owned by the current user, STATE 0 enables Edit, Delete and
			// Submit; STATE 1 enables Edit, Delete and Archive; STATE 10 enables none of them.
			this.btnEdit.IsEnabled = state != 10 && operUserId == LoginUserInfo.Current.UserId;
			this.btnDelete.IsEnabled = this.btnEdit.IsEnabled;
			this.btnArchive.IsEnabled = state == 1 && operUserId == LoginUserInfo.Current.UserId;
			this.btnSubmit.IsEnabled = state == 0 && operUserId == LoginUserInfo.Current.UserId;

			this.btnAudit.Visibility = Visibility.Collapsed;
		}

		/// <summary>
		/// 创建新的编辑窗口对象。
		/// </summary>
		/// <param name="editType">编辑类型，1 为添加、2 为修改。</param>
		/// <param name="row">行对象。</param>
		/// <returns></returns>
		public override ItemControlBase_Edit CreateEditWindow(int editType, System.Data.DataRow row)
		{
			return new ItemControl_10_Edit(editType, row);
		}

		/// <summary>
		/// 在单击按钮或菜单项时，进行的动作。如果不进行重载，则显示编辑窗口。
		/// </summary>
		protected override void btnEdit_Click(object sender, RoutedEventArgs e)
		{
			DataRowView row = this.dgList.SelectedItem as DataRowView;
			if (row == null) return;
			// These are the same rules as in dgList_SelectionChanged, rechecked here with a
			// specific warning for each failure.
			int state = DbValueConvert.ToInt32(row["STATE"], 0);
			string operUserId = DbValueConvert.ToString(row["OPER_USERID"], "");

			if (state == 10)
			{
				this._page.ShowWarning("只能对出车中或收车中记录进行修改！", "", MessageBoxButton.OK);
				return;
			}
			if (operUserId != LoginUserInfo.Current.UserId)
			{
				this._page.ShowWarning("只能对自己操作的记录进行修改！", "", MessageBoxButton.OK);
				return;
			}

			bool? bRes = this.CreateEditWindow(ItemControlBase_Edit.Const_EditType_Update, row.Row).ShowDialog();
			if (bRes == true)
			{
				// Runs only when the dialog returns true, marking the row unchanged; a false or
				// null result leaves the row as it is.
				row.Row.AcceptChanges();
			}
		}

		/// <summary>
		/// 执行删除操作时，进行的动作。
		/// </summary>
		protected override void btnDelete_Click(object sender, RoutedEventArgs e)
		{
			DataRowView row = this.dgList.SelectedItem as DataRowView;
			if (row == null) return;

			int state = DbValueConvert.ToInt32(row["STATE"], 0);
			string operUserId = DbValueConvert.ToString(row["OPER_USERID"], "");
			if (state == 10)
			{
				this._page.ShowWarning("已存档记录不能删除！", "", MessageBoxButton.OK);
				return;
			}
			if (operUserId != LoginUserInfo.Current.UserId)
			{
				this._page.ShowWarning("只能删除自己添加的记录！", "", MessageBoxButton.OK);
				return;
			}

			if (this._page.ShowWarning("确定要删除当前记录吗？", "", MessageBoxButton.YesNo) == MessageBoxResult.No) return;

			string tableName = row.Row.Table.TableName;
			// Only the first primary key column is used, and the key value falls back to 0 if it
			// cannot be converted.
			string primaryKey = row.Row.Table.GetPrimaryKey()[0];
			long keyId = DbValueConvert.ToInt64(row[primaryKey], 0);

			this._page.ShowWaitPromptAsync("",
			ee =>
			{
				//删除数据
				ECS_StandingBook_Service.DeleteTableRecord(tableName, primaryKey, keyId);

			}, ee =>
			{
				// The row is removed locally only after the service delete has succeeded. The
				// button states are then recomputed for whatever row is now selected.
				row.Row.Table.Rows.Remove(row.Row);

				//刷新当前选项
				this.dgList_SelectionChanged(null, null);
			});
		}

		/// <summary>
		/// 执行收车操作时，进行的动作。
		/// </summary>
		protected override void btnSubmit_Click(object sender, RoutedEventArgs e)
		{
			DataRowView row = this.dgList.SelectedItem as DataRowView;
			if (row == null) return;
			int state = DbValueConvert.ToInt32(row["STATE"], 0);
			string operUserId = DbValueConvert.ToString(row["OPER_USERID"], "");

			if (state != 0)
			{
				this._page.ShowWarning("只能对出车中记录进行收车操作！", "", MessageBoxButton.OK);
				return;
			}
			if (operUserId != LoginUserInfo.Current.UserId)
			{
				this._page.ShowWarning("只能对自己操作的出车记录进行收车操作！", "", MessageBoxButton.OK);
				return;
			}

			//更新状态
			row.Row["STATE"] = 1;

			Dorsavo.Windows.DialogWindow editWindow = this.CreateEditWindow(ItemControlBase_Edit.Const_EditType_New, row.Row);

			bool? bRes = editWindow.ShowDialog();
			if (bRes == true)
			{
				row.Row.AcceptChanges();

				//刷新当前选项
				this.dgList_SelectionChanged(null, null);
			}
			else
			{
				// On cancel, RejectChanges restores STATE to 0 and discards any edits made in the
				// window.
				row.Row.RejectChanges();
			}
		}

		#endregion
	}

}
