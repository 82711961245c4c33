/*
 * Buttons for a message window: each one, when clicked, writes its fixed MessageBoxResult onto the
 * MessageWindow that contains it and closes that window. The base class captures the label and
 * result in its constructor, and the four subclasses pick the label, width and icon for OK,
 * Cancel, Yes and No.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Dorsavo.Controls;

namespace Dorsavo.Windows
{
    internal class WindowMessageBoxButtonBase : TelleraToolButton
    {

        /// <summary>
        /// Order is only stored here; nothing in these classes reads it.
        /// </summary>
        public int Order
        {
            get;
            set;
        }

        public WindowMessageBoxButtonBase(string text, MessageBoxResult result)
        {
            Height = 28;
            Content = text;
            Click += new RoutedEventHandler(delegate(object o, RoutedEventArgs e)
            {
                MessageWindow messageWindow = Window.GetWindow(this) as MessageWindow;
                // The result is set before Close so it is already in place when the window
                // finishes closing.
                messageWindow.MessageBoxResult = result;
                messageWindow.Close();
            });
        }
    }

    internal class WindowMessageBoxOkButton : WindowMessageBoxButtonBase
    {
        public WindowMessageBoxOkButton()
            : base("确定", MessageBoxResult.OK)
        {
            Width = 70;
            IconType = TelleraIconType.Return;
        }
    }
    internal class WindowMessageBoxCancelButton : WindowMessageBoxButtonBase
    {
        public WindowMessageBoxCancelButton()
            : base("取消", MessageBoxResult.Cancel)
        {
            Width = 70;
            IconType = TelleraIconType.Cancel;
        }
    }
    internal class WindowMessageBoxYesButton : WindowMessageBoxButtonBase
    {
        public WindowMessageBoxYesButton()
            : base("是", MessageBoxResult.Yes)
        {
            Width = 65;
            IconType = TelleraIconType.Confirm;
        }
    }
    internal class WindowMessageBoxNoButton : WindowMessageBoxButtonBase
    {
        public WindowMessageBoxNoButton()
            : base("否", MessageBoxResult.No)
        {
            Width = 65;
            IconType = TelleraIconType.Close;
        }
    }
}
