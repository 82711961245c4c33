using System.Windows;
using System.Windows.Controls;
using Dorsavo.Controls;

namespace Dorsavo.Windows
{
    /// <summary>
    /// 框架主窗口接口
    /// </summary>
    public interface IMainWindow
    {
        /// <summary>
        /// 主菜单的菜单栏
        /// </summary>
        ContextMenu WinMainMenu { get; }

        /// <summary>
        /// 右下角任务栏菜单
        /// </summary>
        System.Windows.Forms.ContextMenuStrip WinTrayMenu { get; }

        /// <summary>
        /// 顶部的Banner栏
        /// </summary>
        Grid TopBanner { get; }

        /// <summary>
        /// 顶部的工具栏
        /// </summary>
        StackPanel TopToolBar { get; }

        /// <summary>
        /// 左侧自定义菜单树
        /// </summary>
        TelleraTreeView LeftMenuTree { get; }

        /// <summary>
        /// 左侧菜单栏所在列
        /// </summary>
        ColumnDefinition LeftColumn { get; }

        /// <summary>
        /// 左侧标签栏
        /// </summary>
        TabControl LeftBar { get; }

        /// <summary>
        /// 状态栏
        /// </summary>
        System.Windows.Controls.Primitives.StatusBar StatusBar { get; }
    }
}
