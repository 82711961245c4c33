/*
 * A pop-up query window whose controls QueryCreator builds in LayoutRoot from the query scheme
 * held in the window's TelleraContext.
 */
using System.Windows;
using Dorsavo.Platform.Controls;
using Dorsavo.Windows;

namespace Dorsavo.Platform.Designer
{
    /// <summary>
    /// 按查询方案(上下文中的MENU_ID、SUB_ID)生成的弹出查询窗口
    /// </summary>
    public sealed partial class TelleraQueryWindow : WindowBase
    {
        private QueryCreator _queryCreator = null;

        public TelleraQueryWindow()
        {
            InitializeComponent();
        }

        protected override void PageLoaded(RoutedEventArgs e)
        {
            // The creator is built once, so later loads keep the first creator and its layout.
            if (_queryCreator == null)
            {
                _queryCreator = new QueryCreator(this, LayoutRoot, TelleraContext);
            }
        }
    }
}
