/*
 * Adds a Control extension that shows a warning message box owned by that control, titled with
 * AboutUtils.AssemblyProduct.
 */
using System.Windows.Forms;
using Dorsavo.Utils;

namespace Dorsavo.Windows
{
	/// <summary>
	/// WinForms控件助手类
	/// </summary>
	public static class WinCtrlUtils
	{
		/// <summary>
		/// 显示警告框，标题为产品名
		/// </summary>
		public static DialogResult ShowWarning(this Control owner, string text)
		{
			return MessageBox.Show(owner, text, AboutUtils.AssemblyProduct, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
		}
	}
}
