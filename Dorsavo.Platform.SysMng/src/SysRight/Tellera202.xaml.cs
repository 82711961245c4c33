/*
 * A WPF page for managing roles. On load it checks that the user may see roles and holds authorize
 * rights, then lists enterprises: all of them for an admin, only the user's own otherwise.
 * Choosing an enterprise builds a RoleCodeTreeModel from that enterprise's role table and shows it
 * in a tree grid. The add, edit, delete, permission and find handlers all work on the selected
 * tree node and keep the model's DataTable, the tree children and the count labels in step. Roles
 * nest by ROLE_CODE prefix, and code rule index 3 drives both the tree building and new-code
 * generation.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Collections.Generic;
using System.Data;
using Dorsavo.AppService;
using Dorsavo.Business;
using Dorsavo.Collections;
using Dorsavo.Common;
using Dorsavo.DataEntity;
using Dorsavo.DataSource;
using Dorsavo.Query;
using Dorsavo.Utils;
using Dorsavo.Windows;
using Dorsavo.Platform.SysMng.Services;
using Dorsavo.Controls;

namespace Dorsavo.Platform.SysRight
{
	/// <summary>
	/// 角色管理
	/// </summary>
	public partial class Tellera202 : PageBase
	{
		#region Private Fields
		/// <summary>
		/// Replaced on every LoadData call; holds the DataTable and the tree root that the handlers
		/// and ShowTotalCount read, so those rely on an enterprise having been loaded first.
		/// </summary>
		private RoleCodeTreeModel _treeModel;
		#endregion

		public Tellera202()
		{
			InitializeComponent();
		}

		#region Private Methods
		/// <summary>
		/// A non-admin with RoleId 0, or any user without HasAuthorize, gets a prompt and nothing
		/// is queried.
		/// </summary>
		protected override void PageLoaded(RoutedEventArgs e)
		{
			if (!LoginUserInfo.Current.IsAdmin && LoginUserInfo.Current.RoleId == 0)
			{
				ShowRightPrompt("您当前所属角色为空，不能显示！");
				return;
			}
			if (!LoginUserInfo.Current.HasAuthorize)
			{
				ShowRightPrompt("您没有授权权限，不能进行角色管理！");
				return;
			}
			// ENT_CODE from these rows is read later by LoadData and by the add handler for the
			// new row.
			FromNode from = OQL.Select(new string[] { "ENT_CODE", "CITY_ID", "ENT_NAME" }).From("SYS_ENTERPRISEINFO");
			QueryNode query;
			if (LoginUserInfo.Current.IsAdmin)
				query = from.OrderBy(new OrderByItem(OQL.Property("CREATETIME"), QuerySortType.Desc));
			else
			{
				query = from.Where(OQL.Property("ENT_CODE") == OQL.Constant(LoginUserInfo.Current.EntCode))
					.OrderBy(new OrderByItem(OQL.Property("CREATETIME"), QuerySortType.Desc));
			}
			var dt = QueryService.ExecuteSelect(query);
			lvEntList.ItemsSource = dt.DefaultView;
			// With exactly one enterprise, the list is hidden and its grid column is set to zero
			// width, so only the roles remain visible.
			if (dt.Rows.Count == 1)
			{
				lvEntList.Visibility = Visibility.Collapsed;
				grdEntList.ColumnDefinitions[0].Width = new GridLength(0);
			}
			// Selecting the first row raises lvEntList_SelectionChanged, which loads that
			// enterprise's roles.
			lvEntList.SelectedIndex = 0;
		}

		private void LoadData(int currRoleId)
		{
			var row = lvEntList.SelectedItem as DataRowView;
			// Admins pass an empty user id to GetRoleTable; other users pass their own UserId.
			string userId = LoginUserInfo.Current.IsAdmin ? "" : LoginUserInfo.Current.UserId;
			var dt = GlobalService.GetRoleTable(row["ENT_CODE"].ToString(), userId);
			dt.TableName = "SYS_ROLE";
			dt.SetPrimaryKey("ROLE_ID");
			dt.IgnoreColumns = new string[] { "HOMEPAGE_NAME" };
			// currRoleId is the role to preselect; if the model finds no such entity, the first
			// row is selected when the table has rows.
			tgvRoles.Model = _treeModel = new RoleCodeTreeModel(dt, currRoleId);
			// 当前选中
			if (_treeModel.CurrentEntity != null)
				tgvRoles.SelectedDataItem = _treeModel.CurrentEntity;
			else if (_treeModel.DataTable.Rows.Count > 0)
				tgvRoles.SelectedIndex = 0;
			ShowTotalCount();
		}

		private void lvEntList_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			LoadData(0);
		}

		private void tgvRoles_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			ShowTotalCount();
		}

		/// <summary>
		/// lblSubTotalCount counts every descendant at any depth, meaning every row whose code is
		/// longer than the selected code and starts with it. For example, with "001" selected and
		/// the codes "001", "001001", "001002", "001001001" and "002", the count is 3.
		/// </summary>
		private void ShowTotalCount()
		{
			lblTotalCount.Text = _treeModel.DataTable.Rows.Count.ToString();
			pnlNoInfo.Visibility = _treeModel.DataTable.Rows.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
			if (tgvRoles.SelectedDataItem == null)
			{
				lblSubTotalCount.Text = "0";
				return;
			}
			var rc = (tgvRoles.SelectedDataItem as RoleCodeData);
			string code = rc.ROLE_CODE;
			int count = _treeModel.DataTable.AsEnumerable().Where(r => ((string)r["ROLE_CODE"]).Length > code.Length &&
				((string)r["ROLE_CODE"]).Substring(0, code.Length) == code).Count();
			lblSubTotalCount.Text = count.ToString();
		}

		/// <summary>
		/// 增加角色
		/// </summary>
		private void btnAdd_Click(object sender, EventArgs e)
		{
			// The menu items route to miAdd_Brother_Click, with their Tag choosing a sibling or a
			// child.
			cmAddMenu.IsOpen = true;
		}

		/// <summary>
		/// 增加上下级
		/// </summary>
		private void miAdd_Brother_Click(object sender, RoutedEventArgs e)
		{
			if (_treeModel == null)
				return;
			try
			{
				// A Tag of 0 means add a sibling; any other value means add a child. parentCode
				// "0" stands for the top level.
				int fromMenu = (sender as FrameworkElement).Tag.ToInt32(0);
				string parentCode = "0";
				RoleCodeData parentRow = null;
				if (fromMenu == 0)			// 增加兄弟代码
				{
					if (tgvRoles.SelectedDataItem != null)
					{
						var dataItem = (tgvRoles.SelectedNode.DataItem as RoleCodeData);
						parentRow = (dataItem.ParentEntity as RoleCodeData);
						if (parentRow != null)
							parentCode = parentRow.ROLE_CODE;
						// For a sibling of a top-level role, an admin keeps the top level. A
						// non-admin instead gets a child of the selected role, so non-admins never
						// place a role at the top level.
						if (string.IsNullOrEmpty(parentCode) || parentCode == "0")
						{
							if (!LoginUserInfo.Current.IsAdmin)
							{
								parentCode = dataItem.ROLE_CODE;
								parentRow = dataItem;
							}
						}
					}
				}
				else if (tgvRoles.SelectedDataItem != null)								// 增加下级代码
				{
					parentRow = (tgvRoles.SelectedNode.DataItem as RoleCodeData);
					parentCode = parentRow.ROLE_CODE;
				}
				DataRow newRow = _treeModel.DataTable.NewRow();
				newRow["ENT_CODE"] = (lvEntList.SelectedItem as DataRowView)["ENT_CODE"];
				// The child code is generated from rule 3's pattern, seed and increment, over the
				// existing ROLE_CODE values under parentCode.
				newRow["ROLE_CODE"] = DbUtils.GetTableChildCode(DbUtils.CodeRules[3].CodeRule, DbUtils.CodeRules[3].CodeSeed,
					DbUtils.CodeRules[3].CodeInc, _treeModel.DataTable, "ROLE_CODE", parentCode, true);
				newRow["HOMEPAGE_NUM"] = 0;
				// The new ROLE_ID is taken from element 1 of the returned list, with 0 as the
				// fallback.
				List<object> idList = GlobalService.GetSequenceMaxId(1);
				newRow["ROLE_ID"] = DbValueConvert.ToInt64(idList[1], 0);

				RoleCodeData recordData = new RoleCodeData(newRow);
				bool onlyEntHome = DbValueConvert.ToBoolean(this.TelleraContext["OnlyEntHome"], false);
				// 打开编辑窗口
				if (Tellera202_Edit.ShowForm(null, onlyEntHome, 1, recordData))
				{
					if (parentRow != null)
						parentRow.Children.Add(recordData);
					else
						_treeModel.Root.Children.Add(recordData);
					tgvRoles.SelectedDataItem = recordData;
					_treeModel.DataTable.AcceptChanges();
					tgvRoles.UpdateLayout();
					ShowTotalCount();
				}
			}
			catch (Exception ex)
			{
				// Any failure discards the pending table changes before the message is shown.
				_treeModel.DataTable.RejectChanges();
				ShowWarning(ex.Message, "", MessageBoxButton.OK);
			}
		}

		/// <summary>
		/// 编辑角色
		/// </summary>
		private void btnEdit_Click(object sender, EventArgs e)
		{
			var row = (tgvRoles.SelectedDataItem as RoleCodeData);
			if (row == null)
				return;
			// A non-admin may not edit the role they belong to.
			if (!LoginUserInfo.Current.IsAdmin && LoginUserInfo.Current.RoleId == row.ROLE_ID)
			{
				ShowWarning("只能由上级管理员修改您所属角色信息！", "", MessageBoxButton.OK);
				return;
			}
			bool onlyEntHome = DbValueConvert.ToBoolean(this.TelleraContext["OnlyEntHome"], false);
			// 打开编辑窗口
			if (Tellera202_Edit.ShowForm(null, onlyEntHome, 2, row))
			{
				// DataEntities is cleared first so that DataSaves persists only this edited role.
				DataEntities.Clear();
				DataEntities.Add(row);
				DataSaves();
			}
		}

		/// <summary>
		/// 删除角色
		/// </summary>
		private void btnDelete_Click(object sender, EventArgs e)
		{
			RoleCodeData row = (tgvRoles.SelectedDataItem as RoleCodeData);
			if (row == null)
				return;
			if (!LoginUserInfo.Current.IsAdmin && LoginUserInfo.Current.RoleId == row.ROLE_ID)
			{
				ShowWarning("您不能删除您所属角色！", "", MessageBoxButton.OK);
				return;
			}
			// Only roles without child roles can be deleted.
			if (tgvRoles.SelectedDataItem.Children.Count > 0)
			{
				ShowWarning("当前角色包含子角色！", "角色管理", MessageBoxButton.OK);
				return;
			}
			if (ShowWarning("确定要删除当前角色吗？", "角色管理", MessageBoxButton.YesNo) == MessageBoxResult.No)
				return;
			// The parent is captured before the deletion so it can be selected and detached from
			// afterwards.
			RoleCodeData parentRow = (tgvRoles.SelectedDataItem.ParentEntity as RoleCodeData);
			long roleId = row.ROLE_ID;
			string entCode = row.ENT_CODE;
			// The first delegate does the associated database delete using the copied ROLE_ID and
			// ENT_CODE. The second removes the row from the local table, commits it, selects the
			// parent and removes the node from its parent or from the root.
			ShowWaitPromptAsync("", args => {
				DataDictHelper.AssociateDelete("SYS_ROLE", "ROLE_ID", roleId.ToString(), entCode);
			}, args => {
				row.DataRow.Delete();
				_treeModel.DataTable.AcceptChanges();
				tgvRoles.SelectedDataItem = parentRow;
				if (parentRow != null)
					parentRow.Children.Remove(row);
				else
					_treeModel.Root.Children.Remove(row);
				ShowTotalCount();
			});
		}

		/// <summary>
		/// 设置角色权限
		/// </summary>
		private void btnSetRight_Click(object sender, RoutedEventArgs e)
		{
			var row = (tgvRoles.SelectedDataItem as RoleCodeData);
			if (row == null)
				return;
			try
			{
				// A non-admin may not change permissions on their own role.
				if (!LoginUserInfo.Current.IsAdmin && LoginUserInfo.Current.RoleId == row.ROLE_ID)
				{
					ShowWarning("您不能更改您当前所属角色的权限！", "", MessageBoxButton.OK);
					return;
				}
				bool hideFlowSet = DbValueConvert.ToBoolean(this.TelleraContext["HideFlowSet"], false);
				Tellera202_RightSet.ShowForm(row, false, hideFlowSet);
			}
			catch (Exception ex)
			{
				ShowWarning(ex.Message, "", MessageBoxButton.OK);
			}
		}

		/// <summary>
		/// 输入框中按下Enter
		/// </summary>
		private void edtFindName_KeyDown(object sender, KeyEventArgs e)
		{
			// Enter is marked handled in every case, but it triggers a search only when the text
			// is not blank.
			if (e.Key == Key.Return)
			{
				e.Handled = true;
				if (!string.IsNullOrWhiteSpace(edtFindName.Text))
				{
					btnFind_Click(sender, e);
				}
			}
		}

		/// <summary>
		/// 查找角色名称
		/// </summary>
		private void btnFind_Click(object sender, EventArgs e)
		{
			if (_treeModel == null)
				return;
			if (string.IsNullOrWhiteSpace(edtFindName.Text))
			{
				ShowWarning("请输入名称查找！", "", MessageBoxButton.OK);
				edtFindName.Focus();
				return;
			}
			ShowWaitPrompt("", () =>
				{
					RoleCodeData item = FindItemByFind(_treeModel.Root.Children, edtFindName.Text);
					if (item == null)
					{
						ShowWarning(string.Format("角色“{0}”不存在！", edtFindName.Text), "", MessageBoxButton.OK);
						edtFindName.Focus();
						return;
					}
					tgvRoles.SelectedDataItem = item;
				});
		}

		/// <summary>
		/// Searches depth-first, checking each role before its children and earlier siblings before
		/// later ones, and returns the first ROLE_NAME containing the text. Matching is
		/// case-sensitive. For example, searching "Sales" returns a top-level "Sales" before its
		/// child "Sales East".
		/// </summary>
		private RoleCodeData FindItemByFind(TelleraObservableCollection<IDynamicEntity> items, string name)
		{
			foreach (RoleCodeData item in items)
			{
				if (item.ROLE_NAME.Contains(name))
					return item;
				if (item.Children.Count > 0)
				{
					RoleCodeData itemx = FindItemByFind(item.Children, name);
					if (itemx != null)
						return itemx;
				}
			}
			return null;
		}
		#endregion
	}

	#region Helper Class
	/// <summary>
	/// Typed accessors over the entity's named fields; getters fall back to 0 or an empty string as
	/// their defaults.
	/// </summary>
	class RoleCodeData : DynamicData
	{
		public RoleCodeData()
		{
		}

		public RoleCodeData(DataRow row)
			: base(row)
		{
		}

		public Int64 ROLE_ID
		{
			get { return this["ROLE_ID"].ToInt64(0); }
			set { this["ROLE_ID"] = value; }
		}
		public string ENT_CODE
		{
			get { return this["ENT_CODE"].ToString(""); }
			set { this["ENT_CODE"] = value; }
		}
		public string ROLE_CODE
		{
			get { return this["ROLE_CODE"].ToString(""); }
			set { this["ROLE_CODE"] = value; }
		}
		public string ROLE_NAME
		{
			get { return this["ROLE_NAME"].ToString(""); }
			set { this["ROLE_NAME"] = value; }
		}
		public int HOMEPAGE_NUM
		{
			get { return this["HOMEPAGE_NUM"].ToInt32(0); }
			set { this["HOMEPAGE_NUM"] = value; }
		}
		public string HOMEPAGE_NAME
		{
			get { return this["HOMEPAGE_NAME"].ToString(""); }
			set { this["HOMEPAGE_NAME"] = value; }
		}
		public string ROLE_DESC
		{
			get { return this["ROLE_DESC"].ToString(""); }
			set { this["ROLE_DESC"] = value; }
		}
	}

	/// <summary>
	/// 代码类型树列表模型
	/// </summary>
	class RoleCodeTreeModel : TreeListModel<RoleCodeData>
	{
		/// <summary>
		/// Builds the tree from code rule 3's pattern and its id, code and text fields, the same
		/// rule used to generate new codes, so new roles nest where their codes say. currRoleId is
		/// passed as a string to mark the current entity.
		/// </summary>
		public RoleCodeTreeModel(TelleraDataTable roleTable, Int64 currRoleId)
			: base(roleTable, DbUtils.CodeRules[3].CodeRule, DbUtils.CodeRules[3].IdField,
			DbUtils.CodeRules[3].CodeField, DbUtils.CodeRules[3].TextField, currRoleId.ToString())
		{
		}
	}
	#endregion
}
