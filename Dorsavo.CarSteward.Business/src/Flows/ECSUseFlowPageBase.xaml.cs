/*
 * Binds the base flow page to the vehicle-use tables ECS_USE_MASTER and ECS_USE_ATTACHS. USE_NUM
 * serves as both the master key and the detail foreign key, and ATTACHID as the detail key. It
 * also hands the base page the attachment control declared in this page's XAML.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Dorsavo.CarSteward.Flows
{
    public partial class ECSUseFlowPageBase : ECSFlowPageBase
    {
        #region 构造函数

        /// <summary>
        /// 构造函数
        /// </summary>
        public ECSUseFlowPageBase()
        {
            // Must run before CreateBusiControl, which returns the attachControl field that the
            // XAML creates.
            InitializeComponent();
        }

        #endregion

        /// <summary>
        /// 主表序号
        /// </summary>
        protected override int MasterSequenceNum
        {
            get { return 0; }
        }

        /// <summary>
        /// 主表名称
        /// </summary>
        public override string MasterTableName
        {
            get { return "ECS_USE_MASTER"; }
        }

        /// <summary>
        /// 主表主键
        /// </summary>
        public override string MasterPrimaryKey
        {
            get { return "USE_NUM"; }
        }

        /// <summary>
        /// 明细表名称
        /// </summary>
        protected override string AttachTableName
        {
            get { return "ECS_USE_ATTACHS"; }
        }

        /// <summary>
        /// 明细表主键
        /// </summary>
        protected override string AttachPrimaryKey
        {
            get { return "ATTACHID"; }
        }

        /// <summary>
        /// 明细表外键
        /// </summary>
        protected override string AttachForeignKeyName
        {
            // Matches MasterPrimaryKey, so the copy REPLACE and the delete by foreign key both use
            // the USE_NUM value.
            get { return "USE_NUM"; }
        }

        /// <summary>
        /// 创建业务控件
        /// </summary>
        /// <param name="ac"></param>
        protected override void CreateBusiControl(out Dorsavo.Controls.AttachControl ac)
        {
            // Returns the control declared in XAML instead of creating one, so the base page uses
            // the instance shown on screen.
            ac = this.attachControl;
        }
    }
}
