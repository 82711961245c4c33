/*
 * Gates a tool button on a function permission. HasFuncRight enables or disables the button and
 * shows or collapses it. A click without the permission shows a warning box instead of running.
 * NotRightVisible is read when HasFuncRight is set and keeps a button without permission visible.
 */
using System.Windows;

namespace Dorsavo.Controls
{
    public class TelleraRightButton : TelleraToolButton
    {
        private static readonly DependencyProperty NotRightVisiblePropery;
        private bool _hasFuncRight;

        static TelleraRightButton()
        {
            NotRightVisiblePropery = DependencyProperty.Register("NotRightVisible", typeof(bool), typeof(TelleraRightButton), new PropertyMetadata(false));
        }

        public TelleraRightButton()
        {
        }

        /// <summary>
        /// 没有功能权限时是否仍然显示（只在 HasFuncRight = False 时有效）
        /// </summary>
        public bool NotRightVisible
        {
            get { return (bool)GetValue(NotRightVisiblePropery); }
            set { SetValue(NotRightVisiblePropery, value); }
        }

        /// <summary>
        /// 是否有访问此功能块的权限
        /// </summary>
        public bool HasFuncRight
        {
            get { return _hasFuncRight; }
            set
            {
                _hasFuncRight = value;
                IsEnabled = value;

                if (value)
                {
                    Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    // With NotRightVisible true the current Visibility is left as is; changing
                    // NotRightVisible later does not re-apply this choice.
                    if (!NotRightVisible)
                        Visibility = System.Windows.Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// 功能块被鼠标点击时触发的事件
        /// </summary>
        protected override void OnClick()
        {
            // _hasFuncRight starts false, so a button whose HasFuncRight was never set only shows
            // the warning.
            if (HasFuncRight)
                base.OnClick();
            else
                MessageBox.Show("您没有此功能权限，不能执行此功能！", (string)null, MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }
}
