/*
 * Shows a workflow instance's business form read-only, together with its task list. ShowViewer
 * puts the instance ID into the window context and opens the window modally. On load, PageLoaded
 * queries the instance row and LoadBusiData builds the form type named by FORM_ADDRESS, hosts it,
 * gives it this window as its main interface and shows it in Refresh mode. The IFlowMainIntf
 * members read the stored instance row, so that row must be set before the form is initialised.
 */
using System;
using System.Windows.Forms;
using System.Data;
using System.Windows;

using Dorsavo;
using Dorsavo.Common;
using Dorsavo.AppService;
using Dorsavo.DataSource;
using Dorsavo.DataEntity;
using Dorsavo.Controls;

namespace Dorsavo.Windows
{
	/// <summary>
	/// 业务流程查看器，仅供对单据查阅使用。
	/// </summary>
	public sealed partial class FlowBusiViewer : WindowBase, IFlowMainIntf
	{
		private FlowTaskList BusiTask;
		private DataRow _instRow;
		private Dorsavo.Controls.IFlowPageIntf _busiForm;

		/// <summary>
		/// 无须构造实例，直接调用该方法即可显示流程业务数据查看。
		/// </summary>
		/// <param name="instId">业务流程实例ID。</param>
		public static void ShowViewer(string instId)
		{
			FlowBusiViewer viewer = new FlowBusiViewer();
			// PageLoaded reads this same key back, so the ID must be set before ShowDialog
			// triggers loading.
			viewer.TelleraContext["INST_ID"] = instId;
			viewer.ShowDialog();
		}

		public FlowBusiViewer()
		{
			this.InitializeComponent();

			this.SelfInit();
		}

		private void SelfInit()
		{
			this.BusiTask = new FlowTaskList();
			this.tpTaskList.Content = this.BusiTask;
		}

		/// <summary>
		/// 流程ID。WF_ID
		/// </summary>
		int IFlowMainIntf.WorkflowId
		{
			get { return Dorsavo.DataSource.DbValueConvert.ToInt32(this._instRow["WF_ID"], 0); }
		}

		/// <summary>
		/// 节点ID。CURR_NODE_ID
		/// </summary>
		int IFlowMainIntf.NodeId
		{
			get { return Dorsavo.DataSource.DbValueConvert.ToInt32(this._instRow["CURR_NODE_ID"], 0); }
		}

		/// <summary>
		/// 节点类型。Start、Middle、End
		/// </summary>
		FlowNodeType IFlowMainIntf.NodeType
		{
			// Fixed as Middle whatever node the instance row holds.
			get { return FlowNodeType.Middle; }
		}

		/// <summary>
		/// 流程实例行。常用于获取正在操作的流程实例标识号等。
		/// </summary>
		DataRow IFlowMainIntf.InstanceRow
		{
			get { return this._instRow; }
		}

		bool IFlowMainIntf.DataReadOnly
		{
			get
			{
				return true;
			}
			// The assigned value is discarded, so a business form cannot make the viewer editable;
			// the getter stays true.
			set
			{
			}
		}
		
		TelleraToolBar IFlowMainIntf.ButtonBar
		{
			get { return this.tsButtonBar; } 
		}
		
		#region 加载处理

		protected override void PageLoaded(RoutedEventArgs e)
		{
			try
			{
				string instId = Dorsavo.DataSource.DbValueConvert.ToString(this.TelleraContext["INST_ID"], "");
				// Both a missing ID and a missing row throw; the catch turns either into a prompt
				// message instead of letting it propagate.
				if (!string.IsNullOrEmpty(instId))
				{
					TelleraDataTable instanceTable = ClientLibraryServices.QueryInstRowForView(instId);
					if (instanceTable.Rows.Count == 0)
					{
						throw new TelleraException("业务数据已不存在！");
					}
					DataRow instRow = instanceTable.Rows[0];
					// Stored before LoadBusiData because the form reads InstanceRow, WorkflowId
					// and NodeId through MainIntf while it initialises.
					this._instRow = instRow;
					this.LoadBusiData(instRow);
				}
				else
				{
					throw new DesignException("没有传递流程实例ID！");
				}
			}
			catch (Exception ex)
			{
				this.PageFrame.ShowRightPrompt(ex.Message);
			}
		}

		private void LoadBusiData(DataRow instRow)
		{
			try
			{
				this._busiForm = GetBusiForm(instRow);
				int busiId = Dorsavo.DataSource.DbValueConvert.ToInt32(instRow["BUSI_ID"], 0);

				this.InitMainIntf(this._busiForm, busiId);  //要先初始化接口，比如获取当前流程数据上下文

				string instId = Dorsavo.DataSource.DbValueConvert.ToString(instRow["INST_ID"], "");
				string entityId = Dorsavo.DataSource.DbValueConvert.ToString(instRow["ENTITY_ID"], "");
				BusiOperateEventArgs e = new BusiOperateEventArgs(busiId, instId, entityId, BusiOperateMode.Refresh);
				this._busiForm.BusiShow(e);

				//显示执行动作任务列表
				this.BusiTask.QueryTaskList(instId);
			}
			catch (Exception ex)
			{
				// On any load failure, the business tab is hidden and a prompt label is shown
				// instead; the finally block closes the wait prompt on success too.
				this.lblBusiPrompt.Visibility = System.Windows.Visibility.Visible;
				this.tcBusiMain.Visibility = System.Windows.Visibility.Hidden;

				this.ShowError(ex.Message);
			}
			finally
			{
				this.CloseWaitPrompt();
			}
		}

		/// <summary>
		/// 加载业务界面。
		/// </summary>
		private Dorsavo.Controls.IFlowPageIntf GetBusiForm(System.Data.DataRow busiRow)
		{
			// Two semicolon-separated parts are needed; for example, "X;Y" gives addrBusi "X" and
			// addrSub "Y". A value without a semicolon makes addrs[1] throw, which LoadBusiData
			// catches.
			string[] addrs = Dorsavo.DataSource.DbValueConvert.ToString(busiRow["FORM_ADDRESS"], "").Split(';');
			string addrBusi = addrs[0];
			string addrSub = addrs[1];
			System.Type busiType = Dorsavo.Common.ClientEntry.GetBusiClassType(addrBusi, addrSub, true);

			object obj = System.Activator.CreateInstance(busiType);
			Dorsavo.Controls.IFlowPageIntf busiForm = obj as Dorsavo.Controls.IFlowPageIntf;
			if (busiForm == null)
			{
				throw new TelleraException(
					"设计时错误：业务界面必须继承自 BusiPageBase 界面类！\r\n\r\n" +
					"也可继承自 UserControl 并且实现 IBusiDataIntf 接口。");
			}

			busiForm.Title = this.Title; //界面标题
			// Merging passes this window's context, including INST_ID, on to the form.
			busiForm.TelleraContext.Merge(this.TelleraContext); //上下文数据

			return busiForm;
		}

		/// <summary>
		/// 初始化主界面的接口。设置好业务界面，是为了能获取到主界面的信息。
		/// </summary>
		private void InitMainIntf(Dorsavo.Controls.IFlowPageIntf dataIntf, int busiId)
		{
			this.grdBusiPage.Children.Clear();
			this.grdBusiPage.Children.Add(dataIntf as FlowPageBase);

			// Set before DataRefresh and MainInit so the form can already reach this window during
			// both calls.
			dataIntf.MainIntf = this;
			if (dataIntf is PageBase)
			{
				(dataIntf as PageBase).DataRefresh(null);
			}

			InitInterfaceEventArgs e = new InitInterfaceEventArgs(busiId);
			e.PrintButton = this.btnPrints;
			dataIntf.MainInit(e);
		}

		#endregion

		#region 按钮处理

		private void btnClose_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		#endregion
	}
}
