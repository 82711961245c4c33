/*
 * Moves one category under a new parent. The constructor builds a tree of all categories from the
 * passed table. On load, the category's current parent is remembered in _parentId and preselected.
 * On OK, the chosen node is rejected if it is the current parent, the category itself or one of
 * its descendants. Otherwise a new code under the chosen parent is taken from the tree, and
 * SysMngMiscService.Tellera114_SetParent receives the type, ENT_CODE, and the old and new codes.
 */
using Dorsavo.Windows;
using Dorsavo.Controls;
using System.Windows;
using Dorsavo.Platform.SysMng.Services;
using Dorsavo.DataEntity;
using Dorsavo.Utils;
using Dorsavo.AppService;
using Dorsavo.Query;
using Dorsavo.DataSource;
using System.Data;
using System.Windows.Controls;

namespace Dorsavo.Platform.SysMng
{
	/// <summary>
	/// 自用户定义类设置父类节点界面
	/// </summary>
	public partial class Tellera114_SetParent : DialogWindow
	{
		private int _categoryId;

		private DataTable _categoryTable;

		private string _parentId;

		/// <summary>
		/// 自用户定义类设置父类节点界面
		/// </summary>
		/// <param name="categoryId">自用户定义类ID</param>
		/// <param name="categoryTable">自用户定义类型对照表</param>
		public Tellera114_SetParent(int categoryId, DataTable categoryTable)
		{
			InitializeComponent();
			HasBottom = false;

			_categoryId = categoryId;
			_categoryTable = categoryTable;
			// Nodes take their TreeId from CATEGORY_ID, so later lookups by the category ID string
			// find the node being moved.
			DbUtils.BuildCodeTree(tvParentCity, categoryTable, "333333", "CATEGORY_ID", "CATEGORY_CODE", "CATEGORY_NAME", "0", false, "", null, true);
		}

		/// <summary>
		/// 页面加载
		/// </summary>
		protected override void PageLoaded(RoutedEventArgs e)
		{
			// 选取当前节点
			TelleraTreeViewItem item = tvParentCity.GetNodeByTreeId(_categoryId.ToString());
			// A top-level category has no parent, so _parentId stays null and nothing is
			// preselected.
			if (item.ParentItem != null)
			{
				_parentId = item.ParentItem.TreeId;
				item.ParentItem.IsExpanded = true;
				tvParentCity.SetSelectedItem(_parentId);
			}

			// 显示当前节点
			lblCityName.Text = DbValueConvert.ToString(item.Header, "");
		}

		/// <summary>
		/// 按下确定按钮
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btnYes_Click(object sender, RoutedEventArgs e)
		{
			TelleraTreeViewItem parentItem = tvParentCity.SelectedItem;
			if (parentItem == null)
			{
				return;
			}
			// The checks run in order: same parent, then the category itself, then its
			// descendants. The first match warns and stops.
			if (parentItem.TreeId == _parentId) // 如果选择的是父类节点本身
			{
				WpfCtrlUtils.ShowWarning(this, "新的父类不能为选择类的当前父类！", "", MessageBoxButton.OK);
				return;
			}
			if (parentItem.TreeId == _categoryId.ToString()) // 如果选择的是类本身
			{
				WpfCtrlUtils.ShowWarning(this, "新的父类不能为选择的类本身！", "", MessageBoxButton.OK);
				return;
			}
			// Choosing a descendant as the new parent would put the category under its own
			// subtree.
			if (DbUtils.IsChildFormNode(parentItem, tvParentCity.GetNodeByTreeId(_categoryId.ToString())))
			{
				WpfCtrlUtils.ShowWarning(this, "新的父类不能为选择的类本身的子类！", "", MessageBoxButton.OK);
				return;
			}

			// TYPE_ID and ENT_CODE are read from the first row, so they are taken as shared by
			// every category in the table.
			int typeId = DbValueConvert.ToInt32(_categoryTable.Rows[0]["TYPE_ID"], 0);
			string entCode = DbValueConvert.ToString(_categoryTable.Rows[0]["ENT_CODE"], "");

			// 获得新代码值
			TelleraTreeViewItem item = tvParentCity.GetNodeByTreeId(_categoryId.ToString());
			// The category's old code comes from its node. The new code is computed by
			// GetTreeNextCode from the chosen parent within this tree.
			string currCode = item.TreeCode;
			string newCode = DbUtils.GetTreeNextCode("333333", "001001001001001001", "001001001001001001",
				tvParentCity, parentItem, false);

			// 执行修改
			ShowWaitPrompt("", () =>
				{
					SysMngMiscService.Tellera114_SetParent(typeId, entCode, currCode, newCode);
					DialogResult = true;
				});
		}

		/// <summary>
		/// 按下取消按钮
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = false;
		}
	}
}
