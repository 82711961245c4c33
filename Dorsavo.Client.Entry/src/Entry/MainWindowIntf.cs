/*
 * Holds the main window's context menu, tray menu, banner, toolbar, menu tree, left column, left
 * bar and status bar as plain settable properties. The main window fills them in, and pages use
 * them through IMainWindow.
 */
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Dorsavo.Controls;
using Dorsavo.Windows;

namespace Dorsavo.Client.Entry
{
    /// <summary>
    /// The parts of the main window that pages reach through PageBase.MainWindow.
    /// </summary>
    internal sealed class MainWindowIntf : IMainWindow
    {
        public ContextMenu WinMainMenu { get; set; }
        public System.Windows.Forms.ContextMenuStrip WinTrayMenu { get; set; }
        public Grid TopBanner { get; set; }
        public StackPanel TopToolBar { get; set; }
        public TelleraTreeView LeftMenuTree { get; set; }
        public ColumnDefinition LeftColumn { get; set; }
        public TabControl LeftBar { get; set; }
        public StatusBar StatusBar { get; set; }
    }
}
