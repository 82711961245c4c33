using System.Windows.Controls;
using Dorsavo.Controls;
using Dorsavo.DataEntity;
using Dorsavo.DataSource;

namespace Dorsavo.CarSteward.Business.Pages.OAFlow
{
    /// <summary>
    /// 审批任务列表: the tasks of one instance, oldest first; the last one is the current step.
    /// </summary>
    public partial class Tellera3602_TaskList : UserControl
    {
        private TelleraDataTable _taskTable;

        public Tellera3602_TaskList()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 绑定任务列表; a null table clears the list.
        /// </summary>
        public void SetBindTasks(IPageBaseIntf page, TelleraDataTable taskTable)
        {
            _taskTable = taskTable;
            lstTasks.ItemsSource = taskTable == null ? null : taskTable.DefaultView;
        }

        /// <summary>
        /// 当前(最后一个)任务的处理意见是否必须填写
        /// </summary>
        public bool LastIsNeedRemark
        {
            get
            {
                if (_taskTable == null || _taskTable.Rows.Count == 0)
                    return false;
                return DbValueConvert.ToBoolean(_taskTable.Rows[_taskTable.Rows.Count - 1]["REMARK_NEED"], false);
            }
        }
    }
}
