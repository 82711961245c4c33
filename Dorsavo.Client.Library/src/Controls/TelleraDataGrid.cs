using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Dorsavo.Business;
using Dorsavo.Common;
using Dorsavo.Utils;

namespace Dorsavo.Controls
{
    /// <summary>
    /// WPF界面上自定义网格.
    /// </summary>
    public class TelleraDataGrid : DataGrid
    {
        private GridLayoutHelper _layoutHelper;

        static TelleraDataGrid()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TelleraDataGrid),
                new FrameworkPropertyMetadata(typeof(TelleraDataGrid)));
        }
        /// <summary>
        /// 是否有打印菜单项
        /// </summary>
        public bool HasPrintMenuItem { get; set; } = true;

        /// <summary>
        /// 初始化控件
        /// </summary>
        public TelleraDataGrid()
        {
            this.ClipboardCopyMode = System.Windows.Controls.DataGridClipboardCopyMode.ExcludeHeader;
            this.AutoGenerateColumns = false;
            this.CanUserAddRows = false;
            this.CanUserDeleteRows = false;
            this.Loaded += TelleraDataGrid_Loaded;
        }
        /// <summary>
        /// 存储列的广度带及排序等信息。
        /// </summary>
        public bool HasLayoutHelper { get; set; }
        /// <summary>
        /// Reading this before the grid has loaded builds the helper early by calling the Loaded
        /// handler directly; HasLayoutHelper must already be true, otherwise null is returned.
        /// </summary>
        public GridLayoutHelper LayoutHelper
        {
            get 
            {
                if (_layoutHelper == null && HasLayoutHelper) {
                    this.TelleraDataGrid_Loaded(null, null);
                }
                return _layoutHelper;
            }
        }
        /// <summary>
        /// 获取或设置数据源中选中记录行
        /// </summary>
        public System.Data.DataRow SelectedDataRow
        {
            get
            {
                DataRowView tempRowView = this.SelectedItem as DataRowView;
                if (tempRowView == null)
                {
                    return null;
                }
                else
                {
                    return tempRowView.Row;
                }
            }

            set
            {
                // Only DataView sources are searched; the first view whose Row is the same object
                // as value is selected and scrolled into view. No match, a null value or any other
                // kind of source leaves the selection as it was, and exceptions from selecting are
                // dropped.
                if (!(this.ItemsSource is DataView))
                {
                    return;
                }
                foreach (DataRowView tempView in (DataView)this.ItemsSource)   
                {
                    if (tempView.Row == value)
                    {
                        try
                        {
                            this.SelectedItem = tempView;
                            this.ScrollIntoView(tempView);
                        }
                        catch { 
                        }
                        break;
                    }
                }
            }
        }


        protected override void OnExecutedCopy(System.Windows.Input.ExecutedRoutedEventArgs args)
        {
            try
            {
                base.OnExecutedCopy(args);
            }
            catch { 
            }
        }

        private void TelleraDataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing first makes this run at most once, even when LayoutHelper has already
            // invoked it with null arguments.
            this.Loaded -= TelleraDataGrid_Loaded;

            if (_layoutHelper == null && this.HasLayoutHelper)
            {
                IPageBaseIntf tempPage = WpfCtrlUtils.GetParentPageFrame(this);
                // Example: page type Shop.OrderPage and grid Name gridMain give
                // Shop.OrderPage_gridMain before the digest. Without a parent page,
                // LoginUserInfo.Current.LastMenuId takes the type name's place, so grids there
                // with the same Name share one key.
                String tempUniqueKey = string.Format("{0}_{1}",
                    tempPage != null ? tempPage.GetType().FullName : LoginUserInfo.Current.LastMenuId.ToString(),
                    this.Name);
                tempUniqueKey = Algorism.MD5Digest(tempUniqueKey);
                _layoutHelper = new GridLayoutHelper(tempUniqueKey, this, true, HasPrintMenuItem);
            }
        }
        public event EventHandler DataSourceChanged;
        protected override void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            base.OnItemsSourceChanged(oldValue, newValue);
            if (DataSourceChanged != null) {
                DataSourceChanged(this, EventArgs.Empty);
            }
        }
    }
}
