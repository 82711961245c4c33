/*
 * Edits one system record, new (operType 1) or existing (2), by binding the layout to a dynamic
 * entity and adding it to DataEntities in both modes. In edit mode SYS_ID is read-only. Submit
 * requires a positive SYS_ID and a non-blank name, then saves with no extra SQL. It closes with
 * DialogResult true, which Tellera104 checks before updating its tree.
 */
using System.Data;
using Dorsavo.DataEntity;
using Dorsavo.DataSource;
using Dorsavo.Utils;
using Dorsavo.Windows;
using Dorsavo.Controls;
using System.Windows;

namespace Dorsavo.Platform.SysMng
{
	/// <summary>
	/// 系统点增加与修改界面
	/// </summary>
	public partial class Tellera104_SysEdit : DialogWindow
	{
		/// <summary>
		/// 操作类型：1增加，2修改
		/// </summary>
		private int _operType;

		/// <summary>
		/// 系统操作实体
		/// </summary>
		private DynamicData _sysEntity;

		/// <summary>
		/// 系统对照表
		/// </summary>
		private DataTable _sysTable;

		/// <summary>
		/// 系统点增加与修改界面
		/// </summary>
		/// <param name="operType">操作类型：1增加，2修改</param>
		/// <param name="sysEntity">系统实体</param>
		/// <param name="sysTable">系统对照表表</param>
		public Tellera104_SysEdit(int operType, DynamicData sysEntity, DataTable sysTable)
		{
			InitializeComponent();
			_operType = operType;
			_sysEntity = sysEntity;
			_sysTable = sysTable;
		}

		/// <summary>
		/// 页面加载
		/// </summary>
		protected override void PageLoaded(RoutedEventArgs e)
		{
			LayoutRoot.DataContext = _sysEntity;
			if (_operType == 1)
			{
				Title += " - 增加";
				DataEntities.Add(_sysEntity);
			}
			else
			{
				Title += " - 修改";
				DataEntities.Add(_sysEntity);
				edtSysId.IsReadOnly = true;
			}
		}

		/// <summary>
		/// 点击确定按钮的事件处理，保存
		/// </summary>
		protected override void btnSubmitClick()
		{
			// An empty or non-numeric ID converts to 0 and is rejected, just as 0 or a negative
			// number is.
			if (DbValueConvert.ToInt32(_sysEntity["SYS_ID"], 0) <= 0)
			{
				this.ShowWarning("请输入系统ID(只能为大于零的数)！");
				return;
			}
			if (string.IsNullOrWhiteSpace(DbValueConvert.ToString(_sysEntity["SYS_NAME"], "")))
			{
				this.ShowWarning("请输入系统名称！");
				return;
			}
			ShowWaitPrompt("", () =>
			{
				// No after-SQL or parameters are passed, so only the bound entity fields are
				// saved.
				DataSaves(0, "", "", null);
				DialogResult = true;
			});
		}

		/// <summary>
		/// 点击取消按钮的事件处理
		/// </summary>
		protected override void btnCnacelClick()
		{
			DialogResult = false;
		}
	}
}
