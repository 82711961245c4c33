using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using Dorsavo.AppService;
using Dorsavo.DataEntity;
using Dorsavo.DataSource;
using Dorsavo.Executer;
using Dorsavo.Query;
using Dorsavo.Skins;
using Dorsavo.Utils;
using Dorsavo.Windows;

namespace Dorsavo.Controls
{
    /// <summary>
    /// 数据控件接口
    /// </summary>
    public interface IDataControlIntf
    {
        /// <summary>
        /// Contract for a control that holds editable data and checks it before saving.
        /// </summary>
        bool IsDataReadOnly { get; set; }

        bool ValidateNeed { get; }

        string ValidateMessage { get; }

        /// <summary>
        /// isForce asks for validation even when ValidateNeed is false; ValidateMessage holds the
        /// text for the last failure.
        /// </summary>
        bool ValidateData(bool isForce);
    }

    /// <summary>
    /// 数据刷新控件接口
    /// </summary>
    public interface IDataRefreshIntf
    {
        /// <summary>
        /// Reloads the control's data from the given page context.
        /// </summary>
        void DataRefresh(TelleraContext context);       
    }

    /// <summary>
    /// 流程主页面接口
    /// </summary>
    public interface IFlowMainIntf
    {
        /// <summary>
        /// 工作流Id
        /// </summary>
        int WorkflowId { get;}

        /// <summary>
        /// 节点Id
        /// </summary>
        int NodeId { get;}

        /// <summary>
        /// 节点类型
        /// </summary>
        FlowNodeType NodeType { get;}

        /// <summary>
        /// 当前操作实例行
        /// </summary>
        DataRow InstanceRow { get;}

        /// <summary>
        /// 业务处理后设置数据是否只读
        /// </summary>
        bool DataReadOnly { get; set; }

        /// <summary>
        /// Tool bar of the flow main page, shared with its child flow pages.
        /// </summary>
        TelleraToolBar ButtonBar { get; }
    }

    /// <summary>
    /// 流程页面接口
    /// </summary>
    public interface IFlowPageIntf: IPageBaseIntf
    {
        /// <summary>
        /// 主页面引用
        /// </summary>
        IFlowMainIntf MainIntf { get; set; }

        /// <summary>
        /// 主页面初始化后调用
        /// </summary>
        /// <param name="args"></param>
        void MainInit(InitInterfaceEventArgs args);

        /// <summary>
        /// 主页面重置后调用
        /// </summary>
        /// <param name="args"></param>
        void MainReset(InitInterfaceEventArgs args);

        /// <summary>
        /// 业务新增
        /// </summary>
        /// <param name="args">操作参数</param>
        /// <param name="nodes">返回用于查询用户权限的节点</param>
        /// <param name="parameters">返回用于查询用户权限的参数</param>
        void BusiNewAdd(BusiOperateEventArgs args, List<QueryNode> nodes, ParameterCollection parameters);

        /// <summary>
        /// 业务复制
        /// </summary>
        /// <param name="args">操作参数</param>
        /// <param name="nodes">返回用于查询用户权限的节点</param>
        /// <param name="parameters">返回用于查询用户权限的参数</param>
        void BusiCopyAdd(BusiOperateEventArgs args, List<QueryNode> nodes, ParameterCollection parameters);

        /// <summary>
        /// 业务显示
        /// </summary>
        /// <param name="args"></param>
        void BusiShow(BusiOperateEventArgs args);

        /// <summary>
        /// 业务删除
        /// </summary>
        /// <param name="args">操作参数</param>
        /// <param name="nodes">返回用于查询用户权限的节点</param>
        /// <param name="parameters">返回用于查询用户权限的参数</param>
        void BusiDeleting(BusiOperateEventArgs args, List<QueryNode> nodes, ParameterCollection parameters);

        /// <summary>
        /// 业务删除后
        /// </summary>
        /// <param name="args">操作参数</param>
        void BusiDeleted(BusiOperateEventArgs args);

        /// <summary>
        /// 业务数据保存
        /// </summary>
        /// <param name="args">操作参数</param>
        void DataSaves(DataOperateEventArgs args);

        /// <summary>
        /// 业务数据放弃
        /// </summary>
        /// <param name="args">操作参数</param>
        void DataCancel(DataOperateEventArgs args);

        /// <summary>
        /// 业务数据打印
        /// </summary>
        /// <param name="args">操作参数</param>
        void DataPrint(DataOperateEventArgs args);

        /// <summary>
        /// 判断流程转发
        /// </summary>
        /// <param name="args"></param>
        void FlowCanRoute(FlowRoutingEventArgs args);
        
        /// <summary>
        /// 流程转发
        /// </summary>
        /// <param name="args">流程转发参数</param>
        /// <param name="nodes">返回用于查询用户权限的节点</param>
        /// <param name="parameters">返回用于查询用户权限的参数</param>
        void FlowRouting(FlowRoutingEventArgs args, List<QueryNode> nodes, ParameterCollection parameters);

        /// <summary>
        /// 流程完成
        /// </summary>
        /// <param name="args">流程转发参数</param>
        /// <param name="nodes">返回用于查询用户权限的节点</param>
        /// <param name="parameters">返回用于查询用户权限的参数</param>
        void FlowCompleting(FlowRoutingEventArgs args, List<QueryNode> nodes, ParameterCollection parameters);

        /// <summary>
        /// 流程作废
        /// </summary>
        /// <param name="args">流程转发参数</param>
        /// <param name="nodes">返回用于查询用户权限的节点</param>
        /// <param name="parameters">返回用于查询用户权限的参数</param>
        void FlowCancelling(FlowRoutingEventArgs args, List<QueryNode> nodes, ParameterCollection parameters);
    }

    /// <summary>
    /// 业务页面接口
    /// </summary>
    public interface IPageBaseIntf
    {
        // 使用hanlde来区分不同的窗体。说明：一个菜单可以对应多个窗口，所以切换标签时用控件来区分可能会有问题。
        IntPtr Handle { get; }

        // 窗口标题
        string Title { get; set; }

        // 窗体环境。这样可以简化很多逻辑。
        TelleraContext TelleraContext { get; }

        // 标签内是否可回车控制Tab的焦点移动
        bool IsEnterToTab { get; set; }

        // 是否禁止最大化
        bool IsForbidMax { get; }

        // 是否可以关闭
        bool IsCanClose();

        // 窗口关闭
        void Close();

        /// <summary>
        /// 状态栏右侧权限提示信息
        /// </summary>
        /// <param name="rightMessage">可接受的值有：“操作前复查”，“操作后复查”</param>
        void ShowRightPrompt(string rightMessage);

        /// <summary>
        /// 操作窗口权限的复查
        /// </summary>
        /// <param name="menuId"></param>
        void ReviewRight(int menuId);

        /// <summary>
        /// 操作窗口权限的复查并显示提示信息
        /// </summary>
        /// <param name="menuId"></param>
        /// <param name="rightMessage">可接受的值有：“操作前复查”，“操作后复查”</param>
        void ReviewRight(int menuId, string rightMessage);

        // 是否显示处理提示
        bool IsShowWait { get; set; }

        // 显示工作提示
        void ShowWaitPrompt(string promptText = "");

        // 处理提示，执行回调函数
        void ShowWaitPrompt(string promptText, Action callback, Action<Exception> errorCallback = null);

        // 处理中提示
        void ShowWaitPromptAsync(string promptText, Action<System.ComponentModel.DoWorkEventArgs> workCallback,
            Action<System.ComponentModel.RunWorkerCompletedEventArgs> completedCallback, Action<Exception> errorCallback = null);

        // 关闭工作提示
        void CloseWaitPrompt();

        /// <summary>
        /// Message helpers return the button the user chose; an empty title is allowed.
        /// </summary>
        MessageBoxResult ShowInformation(string text, string title = "", MessageBoxButton buttons = MessageBoxButton.OK);

        /// <summary>
        /// Defaults to Yes and No buttons, unlike the other helpers, which default to OK.
        /// </summary>
        MessageBoxResult ShowQuestion(string text, string title = "", MessageBoxButton buttons = MessageBoxButton.YesNo);

        MessageBoxResult ShowWarning(string text, string title = "", MessageBoxButton buttons = MessageBoxButton.OK);

        MessageBoxResult ShowError(string text, string title = "", MessageBoxButton buttons = MessageBoxButton.OK);

        #region 数据管理操作

        // 数据是否已经修改
        bool IsDataModified { get; set; }

        // 数据变化事触发此事件，参数是判断数据是否有改变，需要在调用自动寻录和自动保存时调用
        event Action<bool> DataChanged;

        // 数据对象，记录内部类型DataItem或ValidatorContext或TableCache/TableDetail
        List<DynamicData> DataEntities { get; }

        // 界面包含的数据表集合
        TelleraDataSet DataTables { get; }

        // 通过数据事务机制恢复数据原始值
        void DataRejectChanges();

        // 保存数据 
        bool DataSaves(int connNo = 0, string beforeSql = "", string afterSql = "", List<EDbParameter> sqlParameters = null);

        // 保存数据并刷新
        void DataSaveWithWait(int connNo = 0, string beforeSql = "", string afterSql = "", List<EDbParameter> sqlParameters = null);

        #endregion

        /// <summary>
        /// 主题皮肤切换触发
        /// </summary>
        /// <param name="skin"></param>
        void OnSkinChanged(ISkinIntf skin);
    }

    /// <summary>
    /// 用户自定义模型结构
    /// </summary>
    public interface ITreeListModel
    {
        /// <summary>
        /// Supplies icon, text and child items for each entity shown in a tree list.
        /// </summary>
        string GetIconUrl(IDynamicEntity dataItem);

        object GetNodeText(IDynamicEntity dataItem);

        /// <summary>
        /// HasChildren should agree with GetChildren so expand markers match the real content.
        /// </summary>
        System.Collections.IEnumerable GetChildren(IDynamicEntity parent);

        bool HasChildren(IDynamicEntity parent);
    }
}
