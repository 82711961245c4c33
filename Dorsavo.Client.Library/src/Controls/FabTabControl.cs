/*
 * Tab control whose generated tabs are FabTabItem containers, each carrying this control's handler
 * on its TabClosing routed event. When a tab raises TabClosing, the handler first re-raises it so
 * the item's other listeners can cancel by setting Handled. It then asks TabItemClosing
 * subscribers, and only if none cancel does it remove the tab via CloseTab and raise
 * TabItemClosed. Items added directly as FabTabItem objects are wired in OnItemsChanged, generated
 * ones in GetContainerForItemOverride.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Dorsavo.Controls
{
    public class FabTabControl : TabControl
    {
        static FabTabControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(FabTabControl), new FrameworkPropertyMetadata(typeof(FabTabControl)));
        }

        public FabTabControl()
		{
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            // Items that are already FabTabItem objects serve as their own tabs, so no container
            // is generated for them and OnItemsChanged has to wire their handler instead.
            return item is FabTabItem;
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            FabTabItem tabItem = new FabTabItem();
            tabItem.TabClosing += this.newClosableTabItem_TabClosing;
            return tabItem;
        }

        private void newClosableTabItem_TabClosing(object sender, RoutedEventArgs e)
        {
            if (e.Handled)
                return;
            FabTabItem tabItem = e.OriginalSource as FabTabItem;
            #region 如果设了事件处理函数那么先触发，用户可以选择性的放弃关闭
            // 存在代码重入，先准备个空的 EventHandler，然后用户订阅的事件都会被忽略，使用完毕后再恢复
            tabItem.RemoveHandler(e.RoutedEvent, new RoutedEventHandler(this.newClosableTabItem_TabClosing));
            tabItem.RaiseEvent(e);
            tabItem.AddHandler(e.RoutedEvent, new RoutedEventHandler(this.newClosableTabItem_TabClosing));
            #endregion

            // Both events pass the tab as sender; a TabItemClosing subscriber that sets e.Handled
            // stops the removal, and TabItemClosed is then not raised.
            if (tabItem != null && !e.Handled)
            {
                if (TabItemClosing != null)
                {
                    TabItemClosing(tabItem, e);
                    if (e.Handled) return;
                }
				CloseTab(tabItem);
				if (TabItemClosed != null)
				{
					TabItemClosed(tabItem, e);
				}
            }
        }

        protected override void OnItemsChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
            {
                // 如果添加就设置TabItem的TabClosing的事件处理函数
                FabTabItem item = e.NewItems[0] as FabTabItem;
                if (item == null)
                {
                    item = ItemContainerGenerator.ContainerFromItem(e.NewItems[0]) as FabTabItem;
                }

                if (item != null)
                {
                    // Removing before adding keeps a single subscription when the same item is
                    // added again; if its container is not generated yet, ContainerFromItem yields
                    // null and nothing is wired here.
                    item.TabClosing -= this.newClosableTabItem_TabClosing;
                    item.TabClosing += this.newClosableTabItem_TabClosing;
                }
            }
        }

        public event RoutedEventHandler TabItemClosing;
        public event RoutedEventHandler TabItemClosed;

        /// <summary>
        /// 关闭Tab
        /// 外部可以调用此方法
        /// </summary>
        /// <param name="tab"></param>
        public void CloseTab(TabItem tab)
        {
            if (tab != null)
            {
                // A tab that is itself an item is removed directly; otherwise it is treated as a
                // generated container whose Content holds the data item, and that item is removed
                // from Items instead.
                if (Items.Contains(tab))
                {
                    Items.Remove(tab);
                }
                else
                {
                    Items.Remove(tab.Content);
                }
            }
        }
    }
}
