/*
 * Pages a query result through a templated control that holds a page-size combo box, a pager and a
 * total-row label. ExecuteQuery clears the stored query and moves to page 1. The page-change
 * handler then either asks OnGetQuerySql once for a query tree and fetches each page from
 * QueryService, or, when OnExecuteQuerying has a handler, leaves the fetch to that handler and its
 * callback. Either way Call_PageChanged updates the page count and total and raises
 * OnExecuteQueryed with the rows. A query requested before the template is applied is deferred
 * until OnApplyTemplate.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using Dorsavo.AppService;
using Dorsavo.DataSource;
using Dorsavo.Query;

namespace Dorsavo.Controls
{
    /// <summary>
    /// 数据集分页模板类
    /// </summary>
    public class PagerControl : ContentControl
    {
        private TelleraComboBox cmbPageSize = null;
        private TelleraDataPager dpDataPager = null;
        private TextBlock lblTotalNum = null;
        /// <summary>
        /// Set when ExecuteQuery runs before the template parts exist, so that OnApplyTemplate runs
        /// the query once they do.
        /// </summary>
        private bool _isNeedExecute = false;
        private bool _useTopModule = false;
        private int _connNo = 0;
        /// <summary>
        /// Null means the query must be fetched again from OnGetQuerySql on the next page load;
        /// ExecuteQuery clears it to force that.
        /// </summary>
        private QueryNode _pageQueryNode = null;
        private string _primaryKey = null;
        private string _orderStr = null;
        /// <summary>
        /// Set to -1 with each new query and passed by ref to QueryService with every page request;
        /// whatever value is left there is shown as the row total and used for the page count.
        /// </summary>
        private int _totalCount = 0;

        static PagerControl()
        {
            //This OverrideMetadata call tells the system that this element wants to provide a style that is different than its base class.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PagerControl), new FrameworkPropertyMetadata(typeof(PagerControl)));
        }

        /// <summary>
        /// 该事件将在首次加载数据集时被触发
        /// </summary>
        public event Action<GetQuerySqlEventArgs> OnGetQuerySql;

        /// <summary>
        /// 该事件用于执行自定义查询，若查询后需要刷新相关控件，请使用 OnExecuteQueryed 事件
        /// </summary>
        public event Action<ExecuteQueryingEventArgs> OnExecuteQuerying;

        /// <summary>
        /// 该事件在自定义查询成功后被触发，调用该事件，或通过回调方法传递查询结果，且不能同时传递
        /// </summary>
        public event Action<DataTable> OnExecuteQueryed;

        /// <summary>
        /// 每次应用模板时都会被调用
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            ((TextBlock) this.GetTemplateChild("PART_Prompt")).Text = "每页行数 ";
            ((TextBlock) this.GetTemplateChild("PART_Prompt2")).Text = "共 ";
            ((TextBlock) this.GetTemplateChild("PART_Prompt3")).Text = " 行";
            cmbPageSize = (TelleraComboBox)this.GetTemplateChild("PART_PageSize");
            dpDataPager = (TelleraDataPager)this.GetTemplateChild("PART_DataPager");
            lblTotalNum = (TextBlock)this.GetTemplateChild("PART_TotalNum");

            // Handlers are removed before being added so that a re-applied template does not
            // subscribe them twice.
            cmbPageSize.SelectionChanged -= cmbPageSize_SelectionChanged;
            dpDataPager.PageChanged -= dpDataPager_PageChanged;

            cmbPageSize.Items.Clear();
            cmbPageSize.Items.Add(20);
            cmbPageSize.Items.Add(40);
            cmbPageSize.Items.Add(100);
            // The 40-row default is selected before SelectionChanged is subscribed, so filling the
            // combo box does not start a query.
            cmbPageSize.SelectedIndex = 1; 

            cmbPageSize.SelectionChanged += cmbPageSize_SelectionChanged;
            dpDataPager.PageChanged += dpDataPager_PageChanged; 

            // Runs the query that ExecuteQuery deferred while the template parts were missing.
            if (_isNeedExecute)
            {
                _isNeedExecute = false;
                ExecuteQuery();
            }
        }

        /// <summary>
        /// 执行查询，如条件发生变化，调用该方法刷新数据集
        /// </summary>
        public void ExecuteQuery()
        {
            // Before OnApplyTemplate the parts are null, so the request is remembered instead of
            // run.
            if ((cmbPageSize == null) || (dpDataPager == null))
            {
                _isNeedExecute = true;
                return;
            }
            // Clearing the stored query makes the next page load ask OnGetQuerySql again, so
            // changed conditions take effect.
            _pageQueryNode = null;  
            dpDataPager.PageSize = cmbPageSize.SelectedItem.ToInt32(0);
            dpDataPager.PageCount = 1;
            // Page 1 is loaded either by moving the pager to it or, when it is already there, by
            // calling the handler directly so the query still runs.
            if (dpDataPager.PageIndex != 1)
            {
                dpDataPager.PageIndex = 1;
            }
            else
            {
                this.dpDataPager_PageChanged(null, null);
            }
        }

        private void cmbPageSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ExecuteQuery();
        }

        private void dpDataPager_PageChanged(object sender, PageChangedEventArgs e)
        {
            try
            {
                // With no custom query handler, the control fetches pages itself from
                // QueryService.
                if (OnExecuteQuerying == null)
                {
                    if (this._pageQueryNode == null)
                    {
                        GetQuerySqlEventArgs args = new GetQuerySqlEventArgs();
                        if (OnGetQuerySql != null)
                        {
                            OnGetQuerySql(args);
                        }
                        // When no handler supplied a query tree there is nothing to page, and the
                        // shown data is left unchanged.
                        if (args.QueryNode == null)
                        {
                            return;
                        }
                        this._useTopModule = args.UseTopModule;
                        this._connNo = args.ConnNo;
                        // Connector numbers of zero or less fall back to 1.
                        if (this._connNo <= 0)
                        {
                            this._connNo = 1;
                        }
                        this._pageQueryNode = args.QueryNode;
                        this._primaryKey = args.PrimaryKey;
                        this._orderStr = args.OrderStr;
                        this._totalCount = -1;
                    }

                    // With a parent page frame, the fetch runs inside its wait prompt. The first
                    // callback queries and packs [table, total] into Result, and the second
                    // unpacks them for Call_PageChanged. Without a frame, the same query runs
                    // directly on the calling thread.
                    var baseFrame = this.GetParentPageFrame();
                    if (baseFrame != null)
                    {
                        baseFrame.ShowWaitPromptAsync("正在加载数据...",
                        (ee) =>
                        {
                            Dorsavo.DataEntity.TelleraDataTable dataTable; 
                            // UseTopModule selects DataPagerByTop instead of DataPagerByIdent;
                            // both receive the same arguments.
                            if (!_useTopModule)
                            {
                                dataTable= Dorsavo.AppService.QueryService.DataPagerByIdent(this._connNo, this._pageQueryNode,
                                    this._primaryKey, this._orderStr, dpDataPager.PageIndex, dpDataPager.PageSize, ref this._totalCount);
                            }
                            else
                            {
                                dataTable = Dorsavo.AppService.QueryService.DataPagerByTop(this._connNo, this._pageQueryNode,
                                    this._primaryKey, this._orderStr, dpDataPager.PageIndex, dpDataPager.PageSize, ref this._totalCount);
                            }
                            ee.Result = new List<object>() { dataTable, this._totalCount };
                        },
                        (ee) =>
                        {
                            List<object> retList = ee.Result as List<object>;
                            Call_PageChanged((Dorsavo.DataEntity.TelleraDataTable)retList[0], (int)retList[1]);
                        });
                    }
                    else
                    {
                        Dorsavo.DataEntity.TelleraDataTable dataTable;
                        if (!_useTopModule)
                        {
                            dataTable = Dorsavo.AppService.QueryService.DataPagerByIdent(this._connNo, this._pageQueryNode,
                                this._primaryKey, this._orderStr, 
                                dpDataPager.PageIndex, dpDataPager.PageSize, ref this._totalCount);
                        }
                        else
                        {
                            dataTable = Dorsavo.AppService.QueryService.DataPagerByTop(this._connNo, this._pageQueryNode,
                                this._primaryKey, this._orderStr, 
                                dpDataPager.PageIndex, dpDataPager.PageSize, ref this._totalCount);
                        }
                        Call_PageChanged(dataTable, this._totalCount); 
                    }
                }
                else
                {
                    // In custom mode the page position and size go to the handler, which reports
                    // rows and total through QueryedCallback; that callback records the total and
                    // refreshes the pager.
                    ExecuteQueryingEventArgs args = new ExecuteQueryingEventArgs(dpDataPager.PageIndex, dpDataPager.PageSize);
                    args.QueryedCallback = (dataTable, totalNum) =>
                    {
                        this._totalCount = totalNum;
                        Call_PageChanged(dataTable, this._totalCount);
                    };
                    OnExecuteQuerying(args);
                }
            }
            catch (Exception ex)
            {
                // Any exception raised while preparing or starting the query is shown as a warning
                // instead of propagating.
                WpfCtrlUtils.ShowWarning(this, ex.Message);
            }
        }

        private void Call_PageChanged(Dorsavo.DataEntity.TelleraDataTable dataTable, int totalNum)
        {
            // Example: 95 rows at 40 per page gives ceil(2.375) = 3 pages; a total of 0 gives 0
            // pages.
            dpDataPager.PageCount = (int)Math.Ceiling(totalNum / (double)dpDataPager.PageSize);
            lblTotalNum.Text = string.Format("{0}", totalNum);
            if (OnExecuteQueryed != null)
            {
                OnExecuteQueryed(dataTable);
            }
        }

    }

    /// <summary>
    /// 获取查询SQL请求参数
    /// </summary>
    public class GetQuerySqlEventArgs : EventArgs
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public GetQuerySqlEventArgs()
        {
            
        }

        /// <summary>
        /// 是否使用Top扩展函数进行查询，默认使用Ident函数
        /// </summary>
        public bool UseTopModule { get; set; }

        /// <summary>
        /// 连接器编号，默认值：1
        /// </summary>
        public int ConnNo { get; set; }

        /// <summary>
        /// 查询的SQL语句树节点
        /// </summary>
        public Dorsavo.Query.QueryNode QueryNode { get; set; }

        /// <summary>
        /// 主键字段名
        /// </summary>
        public string PrimaryKey { get; set; }

        /// <summary>
        /// 排序字符串
        /// </summary>
        public string OrderStr { get; set; }

    }

    /// <summary>
    /// 执行自定义查询事件请求参数
    /// </summary>
    public class ExecuteQueryingEventArgs : EventArgs
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="pageIndex">当前页序号</param>
        /// <param name="pageSize">分页行数</param>
        public ExecuteQueryingEventArgs(int pageIndex, int pageSize)
        {
            PageIndex = pageIndex;
            PageSize = pageSize;
        }

        /// <summary>
        /// 当前页序号
        /// </summary>
        public int PageIndex { get; private set; }

        /// <summary>
        /// 分页行数
        /// </summary>
        public int PageSize { get; private set; }

        /// <summary>
        /// 查询成功后的回调方法，若不使用回调方法请调用 PagerControl 的 OnExecuteQueryed 事件
        /// </summary>
        public Action<Dorsavo.DataEntity.TelleraDataTable,int> QueryedCallback;

    }


}
