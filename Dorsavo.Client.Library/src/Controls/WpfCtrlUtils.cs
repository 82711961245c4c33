/*
 * Extension helpers for WPF screens. They search the visual tree down for named or typed children
 * and up for a parent of a given type. They also filter numeric keystrokes, decide when Enter or
 * an arrow key should move focus, and focus a control after selecting every tab that contains it.
 * Validation helpers warn through the message-box wrappers at the end of the file. The input-box
 * overloads all reduce to one object-array dialog call, converting strings in and out around it.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Dorsavo.Windows;
using System.Windows.Controls;

using Xceed.Wpf.Toolkit;
using Xceed.Wpf.Toolkit.Primitives;

namespace Dorsavo.Controls
{
	public static class WpfCtrlUtils
	{
		/// <summary>
		/// 查找子对象
		/// </summary>
		public static IEnumerable<T> FindChildren<T>(this DependencyObject parent) where T : DependencyObject
		{
			int count = VisualTreeHelper.GetChildrenCount(parent);
			if (count > 0)
			{
				for (int i = 0; i < count; i++)
				{
					var child = VisualTreeHelper.GetChild(parent, i);
					if (child is T)
					{
						yield return child as T;
					}
					foreach (var childOfChild in child.FindChildren<T>())
					{
						yield return childOfChild;
					}
				}
			}
			else if (parent is ContentControl)
			{
				var cnt = ((ContentControl)parent).Content;
				if (cnt is T)
				{
					yield return (T)cnt;
				}
				if (cnt is DependencyObject)
				{
					foreach (var childOfChild in ((DependencyObject)cnt).FindChildren<T>())
					{
						yield return childOfChild;
					}
				}
			}
		}

		/// <summary>
		/// 根据名称获取子对象
		/// </summary>
		public static FrameworkElement GetChildren(this DependencyObject parent, string name)
		{
			return GetChildren<FrameworkElement>(parent, name);
		}

		/// <summary>
		/// Returns the first element in the depth-first order of FindChildren whose type is T and
		/// whose Name, converted to text, equals name. Returns null if nothing matches.
		/// </summary>
		public static T GetChildren<T>(this DependencyObject parent, string name) where T : DependencyObject
		{
			foreach (var child in parent.FindChildren<DependencyObject>())
			{
				if (child is T && Dorsavo.DataSource.DbValueConvert.ToString(child.GetValue(FrameworkElement.NameProperty), "") == name)
				{
					return (T)child;
				}
			}
			return null;
		}

		/// <summary>
		/// Leaves the key unhandled, so it reaches the control, for digits 0-9 on the main row or
		/// the numpad without Shift, for PageUp through Down in the Key enum (page, Home/End and
		/// arrow keys), and for Back, Tab and Delete. Marking every other key handled suppresses
		/// it, so Shift+5, '.' and '-' are all blocked.
		/// </summary>
		public static void Numberic_KeyDown(KeyEventArgs e)
		{
			if (
				(e.Key >= Key.D0 && e.Key <= Key.D9 && (Keyboard.Modifiers & ModifierKeys.Shift) == 0)
				|| (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9 && (Keyboard.Modifiers & ModifierKeys.Shift) == 0)
				|| (e.Key >= Key.PageUp && e.Key <= Key.Down)
				|| (e.Key == Key.Back || e.Key == Key.Tab || e.Key == Key.Delete)
			)
			{
				e.Handled = false;
			}
			else
			{
				e.Handled = true;
			}
		}

		/// <summary>
		/// 是否可以下一个控件
		/// </summary>
		/// <param name="e"></param>
		public static bool IsCanSelectNext(KeyEventArgs e)
		{
			if (e.Key == Key.Enter || e.Key == Key.Down || e.Key == Key.Up)
			{
				TraversalRequest tReq = new TraversalRequest(FocusNavigationDirection.Next);
				var current = Keyboard.FocusedElement as UIElement;
				if (current == null)
				{
					return false;
				}
				else if (current is System.Windows.Controls.RichTextBox)
				{
					return false;
				}
				else if (current is Xceed.Wpf.Toolkit.RichTextBox)
				{
					return false;
				}
				else if (current is System.Windows.Controls.Primitives.TextBoxBase && ((System.Windows.Controls.Primitives.TextBoxBase)current).AcceptsReturn)
				{
					return false;
				}
				else if (current is System.Windows.Controls.ComboBox && (e.Key == Key.Down || e.Key == Key.Up))
				{
					return false;
				}
				else if (current is System.Windows.Controls.CheckBox && e.Key == Key.Enter)
				{
					return false;
				}
				else
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// 选择下一个控件
		/// </summary>
		public static bool SelectNextControl()
		{
			TraversalRequest tReq = new TraversalRequest(FocusNavigationDirection.Next);
			var current = Keyboard.FocusedElement as UIElement;
			if (current == null)
			{
				return false;
			}
			return current.MoveFocus(tReq);
		}

		/// <summary>
		/// 设置焦点
		/// </summary>
		/// <param name="ctrl"></param>
		public static void SetControlFocus(this System.Windows.Controls.Control ctrl)
		{
			// Each enclosing TabItem is selected on the way up, so nested tab pages all become
			// visible. UpdateLayout then runs layout before Focus is called on the control.
			DependencyObject pa = GetFocusParent(ctrl);
			while (pa != null)
			{
				var item = pa as System.Windows.Controls.TabItem;
				if (item != null)
				{
					((System.Windows.Controls.TabControl)(item.Parent)).SelectedItem = item;
				}
				pa = GetFocusParent(pa);
			}
			ctrl.UpdateLayout();
			ctrl.Focus();
		}

		private static DependencyObject GetFocusParent(DependencyObject child)
		{
			// Non-visual elements, and visual elements with no visual parent, fall back to the
			// logical parent, so the walk can cross content and popup boundaries.
			DependencyObject parent = (child is Visual || child is System.Windows.Media.Media3D.Visual3D) ? VisualTreeHelper.GetParent(child) : null;
			return parent ?? LogicalTreeHelper.GetParent(child);
		}

		/// <summary>
		/// Checks the element itself first, then each visual ancestor, for a page implementing
		/// IPageBaseIntf.
		/// </summary>
		public static IPageBaseIntf GetParentPageFrame(this UIElement ctrl)
		{
			DependencyObject dp = ctrl;
			while (dp != null)
			{
				if (dp is IPageBaseIntf)
				{
					return (IPageBaseIntf)dp;
				}
				dp = VisualTreeHelper.GetParent(dp);
			}
			return null;
		}

		/// <summary>
		/// Unlike GetParentPageFrame, this skips the starting element and tests only its ancestors.
		/// </summary>
		public static T GetParent<T>(this DependencyObject ctrl) where T : DependencyObject
		{
			DependencyObject dp = ctrl;
			while (dp != null)
			{
				dp = VisualTreeHelper.GetParent(dp);
				if (dp is T)
				{
					return (T)dp;
				}
			}
			return null;
		}

		/// <summary>
		/// 获取父窗口
		/// </summary>
		/// <param name="ctrl"></param>
		public static Window GetParentWindow(this UIElement ctrl)
		{
			return Window.GetWindow(ctrl);
		}

		public static bool IsModal(this Window window)
		{
			// Reads Window's non-public dialog flag through reflection; returns false if that
			// field does not exist.
			var fieldInfo = typeof(Window).GetField("_showingAsDialog", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
			return fieldInfo != null && (bool)fieldInfo.GetValue(window);
		}

		/// <summary>
		/// 提示验证内容为空
		/// </summary>
		/// <param name="textBox"></param>
		/// <param name="prompt"></param>
		/// <param name="title"></param>
		public static bool ContentIsNull(this Window owner, System.Windows.Controls.TextBox textBox, string prompt, string title)
		{
			return ContentIsNull(owner, textBox, string.Empty, prompt, title);
		}

		public static bool ContentIsNull(this Window owner, System.Windows.Controls.TextBox textBox, string checkValue, string prompt, string title)
		{
			if (string.IsNullOrWhiteSpace(textBox.Text) || textBox.Text == checkValue)
			{
				textBox.SetControlFocus();
				owner.ShowWarning("请输入" + prompt + "！", title, MessageBoxButton.OK);
				return true;
			}
			return false;
		}

		public static bool ContentIsNull(this Window owner, InputBase textBox, string prompt, string title)
		{
			// For numeric toolkit inputs, the text "0" also counts as no input.
			if (string.IsNullOrWhiteSpace(textBox.Text) || textBox.Text == "0")
			{
				textBox.SetControlFocus();
				owner.ShowWarning("请输入" + prompt + "！", title, MessageBoxButton.OK);
				return true;
			}
			return false;
		}

		public static bool ContentIsNull(this Window owner, System.Windows.Controls.ComboBox textBox, string prompt, string title)
		{
			if (string.IsNullOrWhiteSpace(textBox.Text))
			{
				textBox.SetControlFocus();
				owner.ShowWarning("请输入" + prompt + "！", title, MessageBoxButton.OK);
				return true;
			}
			return false;
		}

		public static void ShowInputBoxs(this Window owner, string caption, string[] labels, string[] values, bool[] readonlys, Action<bool, string[]> callback)
		{
			// No field is a password field here; the array is sized by labels, not values.
			bool[] isPasswords = new bool[labels.Length];
			for (int i = 0; i < isPasswords.Length; i++)
			{
				isPasswords[i] = false;
			}
			object[] temp = new object[values.Length];
			for (int i = 0; i < values.Length; i++)
			{
				temp[i] = values[i];
			}
			// The string values are boxed into objects for the core overload, and its results are
			// turned back into strings, with "" as the second argument to the conversion.
			owner.ShowInputBoxs(caption, labels, temp, readonlys, isPasswords, (flag, retArr) =>
				{
					var retStr = new string[retArr.Length];
					for (int i = 0; i < retArr.Length; i++)
					{
						retStr[i] = Dorsavo.DataSource.DbValueConvert.ToString(retArr[i], "");
					}
					callback(flag, retStr);
				});
		}

		public static void ShowInputBoxs(this Window owner, string caption, string[] labels, object[] values, bool[] readonlys, Action<bool, object[]> callback)
		{
			bool[] isPasswords = new bool[labels.Length];
			for (int i = 0; i < isPasswords.Length; i++)
			{
				isPasswords[i] = false;
			}
			owner.ShowInputBoxs(caption, labels, values, readonlys, isPasswords, callback);
		}

		public static void ShowInputBoxs(this Window owner, string caption, string[] labels, string[] values, bool[] readonlys, bool[] isPasswords, Action<bool, string[]> callback)
		{
			object[] temp = new object[values.Length];
			for (int i = 0; i < values.Length; i++)
			{
				temp[i] = values[i];
			}
			owner.ShowInputBoxs(caption, labels, temp, readonlys, isPasswords, (flag, retArr) =>
				{
					var retStr = new string[retArr.Length];
					for (int i = 0; i < retArr.Length; i++)
					{
						retStr[i] = Dorsavo.DataSource.DbValueConvert.ToString(retArr[i], "");
					}
					callback(flag, retStr);
				});
		}

		public static void ShowInputBoxs(this Window owner, string caption, string[] labels, object[] values, bool[] readonlys, bool[] isPasswords, Action<bool, object[]> callback)
		{
			Windows.InputBoxWindow box = new InputBoxWindow(caption, labels, values, readonlys, isPasswords);
			// The call blocks until the dialog closes, so the callback runs synchronously with the
			// dialog result and the window's edited contents.
			var ret = box.ShowDialog(owner);
			callback(ret, box._newContents);
		}

		public static void ShowInputBox(this Window owner, string caption, string hint, string value, Action<bool, string> callback)
		{
			// new bool[1] gives one field that is neither read-only nor a password field.
			owner.ShowInputBoxs(caption, new string[] { hint }, new string[] { value }, new bool[1], new bool[1], (flag, rets) =>
				{
					callback(flag, rets[0]);
				});
		}

		public static void ShowPasswordBox(this Window owner, string caption, string hint, Action<bool, string> callback)
		{
			// Starts empty, and the single field is flagged as a password.
			owner.ShowInputBoxs(caption, new string[] { hint }, new string[] { string.Empty }, new bool[1], new bool[] { true }, (flag, rets) =>
			{
				callback(flag, rets[0]);
			});
		}

		public static void SuppressScriptErrors(this System.Windows.Controls.WebBrowser webBrowser, bool hide)
		{
			// Sets Silent on the underlying COM browser object through reflection. It does nothing
			// if the private field is missing or the browser object has not been created yet.
			var fiComWebBrowser = typeof(System.Windows.Controls.WebBrowser).GetField("_axIWebBrowser2", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
			if (fiComWebBrowser == null)
				return;
			var objComWebBrowser = fiComWebBrowser.GetValue(webBrowser);
			if (objComWebBrowser == null)
				return;
			objComWebBrowser.GetType().InvokeMember("Silent",
			   System.Reflection.BindingFlags.SetProperty, null, objComWebBrowser, new object[] { hide });
		}

		public static MessageBoxResult ShowInformation(this UIElement owner, string text, string title = "", MessageBoxButton buttons = MessageBoxButton.OK)
		{
			// A null owner falls back to the main window, and a blank title falls back to the
			// assembly's product name. The message window is parented to the window that holds
			// owner.
			if (owner == null) owner = WindowBase.MainWindow;
			if (string.IsNullOrWhiteSpace(title))
			{
				title = Dorsavo.Utils.AboutUtils.AssemblyProduct;
			}
			return MessageWindow.Show(owner.GetParentWindow(), text, title, buttons, MessageBoxImage.Asterisk);
		}
		public static MessageBoxResult ShowQuestion(this UIElement owner, string text, string title = "", MessageBoxButton buttons = MessageBoxButton.YesNo)
		{
			// Same fallbacks as ShowInformation, with a question icon and Yes/No buttons by
			// default.
			if (owner == null) owner = WindowBase.MainWindow;
			if (string.IsNullOrWhiteSpace(title))
			{
				title = Dorsavo.Utils.AboutUtils.AssemblyProduct;
			}
			return MessageWindow.Show(owner.GetParentWindow(), text, title, buttons, MessageBoxImage.Question);
		}
		public static MessageBoxResult ShowWarning(this UIElement owner, string text, string title = "", MessageBoxButton buttons = MessageBoxButton.OK)
		{
			// Same fallbacks as ShowInformation, with an exclamation icon; the ContentIsNull
			// overloads use this for their prompts.
			if (owner == null) owner = WindowBase.MainWindow;
			if (string.IsNullOrWhiteSpace(title))
			{
				title = Dorsavo.Utils.AboutUtils.AssemblyProduct;
			}
			return MessageWindow.Show(owner.GetParentWindow(), text, title, buttons, MessageBoxImage.Exclamation);
		}
		public static MessageBoxResult ShowError(this UIElement owner, string text, string title = "", MessageBoxButton buttons = MessageBoxButton.OK)
		{
			// Same fallbacks as ShowInformation, with the Hand (error) icon.
			if (owner == null) owner = WindowBase.MainWindow;
			if (string.IsNullOrWhiteSpace(title))
			{
				title = Dorsavo.Utils.AboutUtils.AssemblyProduct;
			}
			return MessageWindow.Show(owner.GetParentWindow(), text, title, buttons, MessageBoxImage.Hand);
		}
	}
}
