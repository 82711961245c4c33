/*
 * Edits one menu record, either new (operType 1) or existing (2), by binding two grids to a
 * dynamic entity and saving it through DataSaves. The icon is kept apart from the bound fields in
 * an ImageTag on the entity's LocalTag. The browse and clear buttons set its bytes and mark it
 * modified. On submit, a modified tag adds an UPDATE of MENU_IMAGE, keyed by MENU_ID, as the SQL
 * that runs after the save. For an existing menu the image is queried only when the entity has no
 * tag yet.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using Dorsavo.DataEntity;
using Dorsavo.DataSource;
using Dorsavo.Query;
using Dorsavo.Utils;
using Dorsavo.Windows;
using System.IO;
using Dorsavo.AppService;
using Dorsavo.Controls;

namespace Dorsavo.Platform.SysMng
{
	/// <summary>
	/// 菜单点增加与修改界面
	/// </summary>
	public partial class Tellera104_MenuEdit : DialogWindow
	{
		/// <summary>
		/// 操作类型：1增加，2修改
		/// </summary>
		private int _operType;

		/// <summary>
		/// 菜单操作实体
		/// </summary>
		private DynamicData _menuEntity;

		/// <summary>
		/// 菜单对照表
		/// </summary>
		private DataTable _menuTable;

		/// <summary>
		/// 菜单点增加与修改界面
		/// </summary>
		/// <param name="operType">操作类型：1增加，2修改</param>
		/// <param name="menuEntity">菜单实体</param>
		/// <param name="menuTable">菜单对照表表</param>
		public Tellera104_MenuEdit(int operType, DynamicData menuEntity, DataTable menuTable)
		{
			InitializeComponent();
			_operType = operType;
			_menuEntity = menuEntity;
			_menuTable = menuTable;

			// These values match the grid column list in Tellera104, so both screens give the same
			// name for each MENU_TYPE.
			List<TextValueItem<int>> menuMuTypes = new List<TextValueItem<int>> 
			{
				new TextValueItem<int>("正常菜单", 0),
				new TextValueItem<int>("网页菜单", 1),
				new TextValueItem<int>("主流程菜单", 2),
				new TextValueItem<int>("流程节点菜单", 3)
			};
			edtMenuType.ItemsSource = menuMuTypes;
		}

		/// <summary>
		/// 页面加载
		/// </summary>
		protected override void PageLoaded(RoutedEventArgs e)
		{
			grdNormal.DataContext = _menuEntity;
			grdAdvanced.DataContext = _menuEntity;
			DataEntities.Add(_menuEntity);
			if (_operType == 1)
			{
				Title += " - 增加";
				// A new menu starts with an unmodified, empty tag, so no image SQL is added unless
				// browse or clear is used.
				_menuEntity.LocalTag = new ImageTag();
			}
			else
			{
				Title += " - 修改";
				// The ID cannot be changed while editing, so the image UPDATE below matches the
				// existing row.
				edtMenuID.IsReadOnly = true;
				ImageTag tag = _menuEntity.LocalTag as ImageTag;
				// The image is fetched by MENU_ID only when no tag is cached on the entity, and
				// the result is stored on the entity.
				if (tag == null)
				{
					_menuEntity.LocalTag = tag = new ImageTag();
					tag.ImgBytes = DbValueConvert.ToBlob(QueryService.ExecuteScalar(
						OQL.Select("MENU_IMAGE").From("SYS_MENUS").Where(OQL.Property("MENU_ID") == OQL.Constant(_menuEntity["MENU_ID"]))));
				}
				// The clear button is enabled only when there is an image to clear.
				if (tag.ImgBytes != null)
				{
					btnClearImg.IsEnabled = true;
					this.imgMenuIcon.Source = ImageUtils.CreateBitmapImage(tag.ImgBytes);
				}
				else
				{
					btnClearImg.IsEnabled = false;
				}
			}
		}

		/// <summary>
		/// 点击“菜单图片”的浏览按钮
		/// </summary>
		private void btnMenuIcoBrowse_Click(object sender, RoutedEventArgs e)
		{
			String filter = "所有图象文件(*.jpg,*.png)|*.jpg;*.jpeg;*.png|JPG图象文件(*.jpg)|*.jpg;*.jpeg|PNG图象文件(*.png)|*.png";
			String fileName = FileUtils.SelectFilePath("选择图像文件", filter, this.edtMenuImg.Text);
			if (String.IsNullOrEmpty(fileName))
			{
				return;
			}
			this.edtMenuImg.Text = fileName;

			// Only the decoding step is guarded. If CreateBitmapImage throws, the tag keeps its
			// previous bytes and the user is asked to choose another file.
			byte[] bytes = File.ReadAllBytes(fileName);
			try
			{
				this.imgMenuIcon.Source = ImageUtils.CreateBitmapImage(bytes);
				ImageTag tag = _menuEntity.LocalTag as ImageTag;
				tag.IsModified = true;
				tag.ImgBytes = bytes;
				btnClearImg.IsEnabled = true;
			}
			catch
			{
				WpfCtrlUtils.ShowError(null, "图片文件格式不对，请重新选择！");
			}
		}

		/// <summary>
		/// 点击“清除图像”的按钮处理
		/// </summary>
		private void btnClearImg_Click(object sender, RoutedEventArgs e)
		{
			ImageTag tag = _menuEntity.LocalTag as ImageTag;
			tag.IsModified = true;
			// Null bytes with IsModified set make the save write a null MENU_IMAGE, which removes
			// the stored icon.
			tag.ImgBytes = null;
			imgMenuIcon.Source = null;
			btnClearImg.IsEnabled = false;
		}

		/// <summary>
		/// 点击确定按钮的事件处理，保存
		/// </summary>
		protected override void btnSubmitClick()
		{
			// The checks run in order: a positive ID, then the site, then the name. The first
			// failure warns and stops, so text such as "abc" converts to 0 and is rejected.
			int menuId = DbValueConvert.ToInt32(_menuEntity["MENU_ID"], 0);
			if (menuId <= 0)
			{
				this.ShowWarning("请输入菜单ID(只能为大于零的数)！");
				return;
			}
			if (string.IsNullOrWhiteSpace(DbValueConvert.ToString(_menuEntity["MENU_SITE"], "")))
			{
				this.ShowWarning("请输入菜单位置！");
				return;
			}
			if (string.IsNullOrWhiteSpace(DbValueConvert.ToString(_menuEntity["MENU_NAME"], "")))
			{
				this.ShowWarning("请输入菜单名称！");
				return;
			}

			// When the image is untouched, the after-SQL stays empty and the parameters stay null,
			// so only the bound fields are saved.
			string afterSql = "";
			List<EDbParameter> ps = null;
			ImageTag tag = _menuEntity.LocalTag as ImageTag;
			// 保存图片
			if (tag.IsModified)
			{
				afterSql = "UPDATE SYS_MENUS SET MENU_IMAGE = @MENU_IMAGE WHERE MENU_ID = @MENU_ID";
				ps = new List<EDbParameter>();
				ps.Add(new EDbParameter("MENU_ID", GeneralDbType.Int32, menuId));
				ps.Add(new EDbParameter("MENU_IMAGE", GeneralDbType.Blob, tag.ImgBytes));
			}

			ShowWaitPrompt("", () =>
			{
				DataSaves(0, "", afterSql, ps);
				// DialogResult is set only after DataSaves returns inside the wait prompt.
				DialogResult = true;
			});
		}

		protected override void btnCnacelClick()
		{
			DialogResult = false;
		}

		/// <summary>
		/// IsModified tells "unchanged" apart from "cleared", because both can have null ImgBytes.
		/// </summary>
		private class ImageTag
		{
			public bool IsModified;
			public byte[] ImgBytes;
		}
	}
}
