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
		/// 显示警告框，标题为空时用产品名
		/// </summary>
		public static DialogResult ShowWarning(this Control owner, string text, string title = "", MessageBoxButtons buttons = MessageBoxButtons.OK)
		{
			if (string.IsNullOrWhiteSpace(title))
			{
				title = AboutUtils.AssemblyProduct;
			}
			return MessageBox.Show(owner, text, title, buttons, MessageBoxIcon.Exclamation);
		}
	}
}
