/*
 * Shows the systems from SYS_SYSTEM as a tree under one root node and loads the selected system's
 * menus into a grid through SysMngMiscService. The system table and the current menu table live in
 * fields and are passed, with a dynamic entity built from one row, to the system or menu edit
 * dialogs; when a dialog closes with OK, the page updates the tree header or the grid selection.
 * The selection handler is attached only after the tree is filled. _lastSysItem records which
 * system's menus are on screen, and the menu add button takes the new row's SYS_ID from it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Dorsavo.Common;
using Dorsavo.DataEntity;
using Dorsavo.Platform.SysMng.Services;
using Dorsavo.Utils;
using Dorsavo.Windows;
using Dorsavo.Query;
using Dorsavo.DataSource;
using Dorsavo.AppService;
using Dorsavo.Controls;

namespace Dorsavo.Platform.SysMng
{
	/// <summary>
	/// 系统菜单维护界面
	/// </summary>
	public partial class Tellera104 : PageBase
	{
		/// <summary>
		/// 当前操作的系统列表
		/// </summary>
		private DataTable _sysTable;

		/// <summary>
		/// _menuTable
		/// </summary>
		private DataTable _menuTable;

		/// <summary>
		/// _menuDynamicTable
		/// </summary>
		private DataView _menuDynamicTable;

		/// <summary>
		/// _lastSysItem
		/// </summary>
		private TelleraTreeViewItem _lastSysItem;

		/// <summary>
		/// 系统菜单维护界面
		/// </summary>
		public Tellera104()
		{
			InitializeComponent();

			// Clears the tree and gives the grid's MENU_TYPE column its list of type names.
			SelfInit();
		}

		/// <summary>
		/// SelfInit
		/// </summary>
		private void SelfInit()
		{
			tvSystem.Items.Clear();
			List<TextValueItem<int>> menuMuTypes = new List<TextValueItem<int>> 
			{
				new TextValueItem<int>("正常菜单", 0),
				new TextValueItem<int>("网页菜单", 1),
				new TextValueItem<int>("主流程菜单", 2),
				new TextValueItem<int>("流程节点菜单", 3)
			};
			// These type values must stay the same as the list in Tellera104_MenuEdit, or the grid and
			// the editor will show different names for one MENU_TYPE.
			this.colMenuType.ItemsSource = menuMuTypes;
		}

		/// <summary>
		/// 页面加载.
		/// </summary>
		protected override void PageLoaded(RoutedEventArgs e)
		{
			// Non-admins are stopped before any query, so _sysTable stays null and the tree stays
			// empty with no selection handler attached.
			if (!LoginUserInfo.Current.IsAdmin)
			{
				this.ShowRightPrompt("您不是系统管理员，不能进行此操作！");
				return;
			}
			// 加载系统
			OrderByNode sql = OQL.Select(OQL.AllProperty("SYS_SYSTEM")).From("SYS_SYSTEM").OrderBy(OQL.OrderBy(OQL.Property("SYS_ID"), QuerySortType.Asc));
			try
			{
				// The table is named after its source table and keyed on SYS_ID, and the same
				// table object is later passed to the system edit dialog.
				_sysTable = QueryService.ExecuteSelect(sql);
				_sysTable.TableName = "SYS_SYSTEM";
				_sysTable.SetPrimaryKey("SYS_ID");
				TelleraTreeViewItem firstItem = null;
				// The systems hang under one root node (id "0"), which is neither edited nor loaded.
				TelleraTreeViewItem rootItem = new TelleraTreeViewItem("所有系统");
				rootItem.TreeId = "0";
				tvSystem.Items.Add(rootItem);
				foreach (DataRow dr in _sysTable.Rows)
				{
					// The header reads "name(id)", for example "Sales(3)" with TreeId "3".
					// TelleraTag keeps the DataRow, so the edit handler and the selection handler
					// read the system's values from it.
					TelleraTreeViewItem item = new TelleraTreeViewItem(String.Format("{0}({1})", dr["SYS_NAME"], dr["SYS_ID"]));
					item.TreeId = DbValueConvert.ToString(dr["SYS_ID"], "");
					item.TelleraTag = dr;
					rootItem.Items.Add(item);
					if (firstItem == null)
					{
						firstItem = item;
					}
				}
				// 添加事件
				tvSystem.SelectedItemChanged += new RoutedPropertyChangedEventHandler<object>(tvSystem_SelectedItemChanged);
				// With no systems, nothing is selected and the menu grid stays unbound.
				if (firstItem != null)
				{
					tvSystem.SetSelectedItem(firstItem.TreeId);
				}
			}
			catch (Exception ex)
			{
				// A failed query or load shows only a warning, and the tree may be left partly
				// filled.
				WpfCtrlUtils.ShowWarning(null, ex.Message, "", MessageBoxButton.OK);
			}
		}

		/// <summary>
		/// tvSystem_SelectedItemChanged
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void tvSystem_SelectedItemChanged(object sender, EventArgs e)
		{
			TelleraTreeViewItem item = tvSystem.SelectedItem;
			// The root node (TreeId "0") has no DataRow to read. Choosing the system that is
			// already shown skips the reload.
			if (item == null || item.TreeId == "0" || item == _lastSysItem)
			{
				return;
			}
			DataRow sysRow = item.TelleraTag as DataRow;

			// 加载选择系统的菜单列表
			try
			{
				// A SYS_ID that cannot be converted is sent as 0.
				_menuTable = SysMngMiscService.Tellera104_tvSystem_SelectedItemChanged(DbValueConvert.ToInt32(sysRow["SYS_ID"], 0));
				_menuTable.TableName = "SYS_MENUS";
				_menuTable.SetPrimaryKey("MENU_ID");
				// The grid is bound to the table's DefaultView, and the same view is kept so that
				// rows added through it by the add button appear in the grid at once.
				dgMenu.ItemsSource = (_menuDynamicTable = _menuTable.DefaultView);
				if (_menuTable.Rows.Count > 0)
				{
					dgMenu.SelectedIndex = 0;
				}
				// This is set only after a successful load, so choosing the same system again
				// after a failure retries the load.
				_lastSysItem = item;
			}
			catch (Exception ex)
			{
				WpfCtrlUtils.ShowWarning(null, ex.Message, "", MessageBoxButton.OK);
			}
		}

		/// <summary>
		/// 点击“添加系统”的按钮的处理
		/// </summary>
		private void btnSysAdd_Click(object sender, RoutedEventArgs e)
		{
			// NewRow gives a row with the system table's columns. The dialog fills it through the
			// dynamic entity, and the code below reads SYS_NAME and SYS_ID back from it.
			DataRow newRow = _sysTable.NewRow();
			DynamicData newEntity = DynamicBuilder.ToDynamicEntity<DynamicData>(newRow);
			Tellera104_SysEdit sysEditWin = new Tellera104_SysEdit(1, newEntity, _sysTable);
			if (sysEditWin.ShowDialog() == true)
			{
				TelleraTreeViewItem item = new TelleraTreeViewItem(String.Format("{0}({1})", newRow["SYS_NAME"],
					newRow["SYS_ID"]));
				item.TreeId = DbValueConvert.ToString(newRow["SYS_ID"], "");
				item.TelleraTag = newRow;
				(tvSystem.Items[0] as TelleraTreeViewItem).Items.Add(item);
				tvSystem.SetSelectedItem(item.TreeId);
			}
		}

		/// <summary>
		/// 点击“修改系统”的按钮的处理
		/// </summary>
		private void btnSysEdit_Click(object sender, RoutedEventArgs e)
		{
			TelleraTreeViewItem item = tvSystem.SelectedItem;
			// Level 0 is the root node, which holds no system row.
			if (item == null || item.Level == 0)
			{
				return;
			}
			DataRow row = item.TelleraTag as DataRow;
			DynamicData entity = DynamicBuilder.ToDynamicEntity<DynamicData>(row);
			Tellera104_SysEdit sysEditWin = new Tellera104_SysEdit(2, entity, _sysTable);
			if (sysEditWin.ShowDialog() == true)
			{
				// The dialog edits the row through the entity, so the header is rebuilt from the
				// row with the new name.
				item.Header = String.Format("{0}({1})", row["SYS_NAME"], row["SYS_ID"]);
			}
		}

		/// <summary>
		/// “增加菜单”的点击处理
		/// </summary>
		private void btnMenuAdd_Click(object sender, RoutedEventArgs e)
		{
			// AddNew on the bound view starts a pending row. Its SYS_ID is the TreeId string of
			// the system whose menus are on screen.
			DataRowView newRow = _menuDynamicTable.AddNew();
			newRow["SYS_ID"] = _lastSysItem.TreeId;
			DynamicData entity = DynamicBuilder.ToDynamicEntity<DynamicData>(newRow);

			Tellera104_MenuEdit editWin = new Tellera104_MenuEdit(1, entity, _menuTable);
			if (editWin.ShowDialog() == true)
			{
				dgMenu.SelectedItem = newRow;
			}
			else
			{
				// On cancel the pending row is removed. In both cases AcceptChanges then marks the
				// table unchanged.
				newRow.Delete();
			}
			_menuDynamicTable.Table.AcceptChanges();
		}

		/// <summary>
		/// “编辑菜单”的点击处理
		/// </summary>
		private void btnMenuEdit_Click(object sender, RoutedEventArgs e)
		{
			DataRowView row = dgMenu.SelectedItem as DataRowView;
			if (row == null)
			{
				return;
			}
			DynamicData entity = DynamicBuilder.ToDynamicEntity<DynamicData>(row);
			Tellera104_MenuEdit editWin = new Tellera104_MenuEdit(2, entity, _menuTable);
			// The dialog result is not checked because the grid row is the row the dialog edits.
			editWin.ShowDialog();
		}
	}
}
