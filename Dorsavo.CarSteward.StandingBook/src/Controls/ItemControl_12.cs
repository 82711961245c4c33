using System.Windows;
using System.Windows.Controls;
using System.Data;
using System.Data.Common;
using Dorsavo.Controls;
using Dorsavo.DataSource;

namespace Dorsavo.CarSteward.StandingBook.Controls
{
	/// <summary>
	/// 子界面的表格控件。
	/// </summary>
	public partial class ItemControl_12_DataGrid : TelleraDataGrid
	{
		public ItemControl_12_DataGrid()
		{
			InitializeComponent();
		}
	}


	/// <summary>
	/// 其它费用记录
	/// </summary>
	public class ItemControl_12 : ItemControlBase
	{
		/// <summary>
		/// Other-costs ledger screen: only the item id, title, grid and edit window differ from the
		/// shared base behaviour.
		/// </summary>
		public ItemControl_12()
		{

		}

		#region 实现父类的接口（为实现方法或属性操作，所需要修改的地方很少）

		/// <summary>
		/// 获取当前子项的标识。
		/// </summary>
		public override int ItemId
		{
			get { return 12; }
		}

		/// <summary>
		/// 登记的单据或者记录的标题。
		/// </summary>
		public override string RecordTitle
		{
			get { return "其他费用登记"; }
		}

		/// <summary>
		/// 创建一个表格控件。如果需要创建自定义的表格控件，需要重载此方法。
		/// </summary>
		protected override FrameworkElement CreateDataGrid(ref TelleraDataGrid dgList)
		{
			// Assigning through ref gives the base class its grid reference; the same object is
			// returned as the visual element.
			return dgList = new ItemControl_12_DataGrid();
		}

		/// <summary>
		/// 创建新的编辑窗口对象。
		/// </summary>
		/// <param name="editType">编辑类型，1 为添加、2 为修改。</param>
		/// <param name="row">行对象。</param>
		/// <returns></returns>
		public override ItemControlBase_Edit CreateEditWindow(int editType, DataRow row)
		{
			return new ItemControl_12_Edit(editType, row);
		}

		#endregion
	}

}
