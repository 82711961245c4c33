/*
 * Supplies the vehicle maintenance record item (item 20) of the vehicle ledger. The base class
 * gets its grid through CreateDataGrid and its editor through CreateEditWindow, while this class
 * fixes the item id and the record title.
 */
using Dorsavo.CarSteward.Controls;
using Dorsavo.CarSteward.Services;
using Dorsavo.CarSteward.Utils;
using Dorsavo.Common;
using Dorsavo.DataEntity;
using System.Data;
using System.Windows;
using System.Windows.Controls;

namespace Dorsavo.CarSteward.StandingBook.Controls
{
    /// <summary>
    /// ItemControl_20_DataGrid.xaml 的交互逻辑
    /// </summary>
    public partial class ItemControl_20_DataGrid : Dorsavo.Controls.TelleraDataGrid
    {
        public ItemControl_20_DataGrid()
        {
            InitializeComponent();
        }
    }

    /// <summary>
    /// 车辆台帐台帐的子控件
    /// 车辆保养记录
    /// </summary>
    public class ItemControl_20 : ItemControlBase
    {
        public ItemControl_20()
        {
        }

        #region override

        /// <summary>
        /// 主键
        /// </summary>
        public override int ItemId { get { return 20; } }

        /// <summary>
        /// 记录标题
        /// </summary>
        public override string RecordTitle { get { return "车辆保养记录"; } }

        #endregion override

        /// <summary>
        /// Assigns the new grid to the ref argument and returns the same instance, so the caller
        /// gets it both in its typed grid variable and as the element to place.
        /// </summary>
        protected override FrameworkElement CreateDataGrid(ref Dorsavo.Controls.TelleraDataGrid dgList)
        {
            return dgList = new ItemControl_20_DataGrid();
        }

        /// <summary>
        /// 创建编辑窗体
        /// </summary>
        /// <returns></returns>
        public override ItemControlBase_Edit CreateEditWindow(int editType, DataRow row)
        {
            // Passes the edit type and the row through unchanged to the item 20 editor.
            return new ItemControl_20_Edit(editType, row);
        }
    }
}
