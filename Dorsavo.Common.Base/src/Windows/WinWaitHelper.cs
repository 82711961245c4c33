/*
 * Overlays a fixed-size waiting panel with a prompt on a control, switches that control to the
 * wait cursor, and removes both again, either through explicit calls or around a callback. The
 * panel is found by a constant control name, so repeated show calls reuse one panel and only
 * change its text, and a single close removes it however many shows preceded it. The callback
 * wrappers run the work synchronously on the calling thread, show the panel first and close it in
 * a finally block, even when the work throws.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Threading;


namespace Dorsavo.Windows
{
    /// <summary>
    /// 等待界面工具类
    /// </summary>
    public static class WinWaitHelper
    {
        /// <summary>
        /// 等待面板名称
        /// </summary>
        private const string PanelName = "_WinPanelWait_";

        /// <summary>
        /// 显示等待界面
        /// </summary>
        /// <param name="owner"></param>
        /// <param name="promptText"></param>
        public static void ShowWait(this Control owner, string promptText)
        {
            // The null check sits outside the try so it reaches the caller; every later failure is
            // swallowed by the empty catch.
            if (owner == null) { throw new ArgumentNullException("owner"); }

            try
            {
                WinPanelWait panel;
                if (owner.Controls.ContainsKey(PanelName))
                {
                    panel = (WinPanelWait)owner.Controls[PanelName];
                }
                else
                {
                    panel = new WinPanelWait();
                    panel.Name = PanelName;
                    panel.Parent = owner;
                    // Centres the 280 by 60 panel in the owner: for an 800 by 600 owner it lands
                    // at 260, 270, and an owner smaller than the panel gives negative offsets.
                    panel.SetBounds((owner.Width - 280) / 2, (owner.Height - 60) / 2, 280, 60);
                    panel.Show();
                    panel.BringToFront();
                }
                owner.Cursor = Cursors.WaitCursor;
                // Explicit refreshes paint the cursor and text at once, since a synchronous
                // callback that follows keeps the message loop from painting.
                owner.Refresh();
                // A null prompt gets the built-in default text; an empty string is shown as is.
                panel.lblPrompt.Text = promptText ?? "处理中请等待．．．";
                panel.Refresh();
                Thread.Sleep(1);
            }
            catch { }
        }

        /// <summary>
        /// 关闭等待界面
        /// </summary>
        /// <param name="owner"></param>
        /// <returns></returns>
        public static void CloseWait(this Control owner)
        {
            if (owner == null) { throw new ArgumentNullException("owner"); }

            try
            {
                if (owner.Controls.ContainsKey(PanelName))
                {
                    // Disposing the panel also detaches it from the owner's Controls, so a later
                    // ShowWait creates a fresh one; the cursor is reset only when a panel was
                    // found.
                    WinPanelWait panel = (WinPanelWait)owner.Controls[PanelName];                    
                    owner.Cursor = Cursors.Default;
                    panel.Dispose();
                }
            }
            catch { }
        }

        /// <summary>
        /// 在等待界面下操作
        /// </summary>
        /// <param name="owner"></param>
        /// <param name="waitPrompt">等待时，显示的提示信息</param>
        /// <param name="errSuffex">异常时，显示的提示信息前缀</param>
        /// <param name="callback">等待回调函数</param>
        /// <param name="errorHandle">异常处理</param>
        public static void ShowWaitCallback(
            this Control owner, string waitPrompt, string errSuffex, Action callback, Action<Exception> errorHandle = null)
        {
            // A null owner makes ShowWait throw here, before the try, so no close is attempted.
            owner.ShowWait(waitPrompt);
            try
            {
                callback(); 
            }
            catch (Exception ex)
            {
                // Exceptions are not rethrown: they go to errorHandle if given, otherwise to a
                // warning whose text is errSuffex followed by the exception message, with a null
                // errSuffex treated as empty.
                if (errorHandle == null)
                {
                    WinCtrlUtils.ShowWarning(owner, (errSuffex ?? string.Empty) + ex.Message);
                }
                else 
                {
                    errorHandle(ex); 
                }
            }
            finally { owner.CloseWait(); }
        }

        /// <summary>
        /// 在等待界面下操作
        /// </summary>
        /// <param name="owner"></param>
        /// <param name="waitPrompt">等待时，显示的提示信息</param>
        /// <param name="errSuffex">异常时，显示的提示信息前缀</param>
        /// <param name="callback">等待回调函数</param>
        /// <param name="errorHandle">异常处理</param>
        public static T ShowWaitCallback<T>(
            this Control owner, string waitPrompt, string errSuffex, Func<T> callback, Action<Exception> errorHandle = null)
        {
            owner.ShowWait(waitPrompt);
            try
            {
                return callback();
            }
            catch (Exception ex)
            {
                if (errorHandle == null)
                {
                    WinCtrlUtils.ShowWarning(owner, (errSuffex ?? string.Empty) + ex.Message);
                }
                else
                {
                    errorHandle(ex);
                }
                // After a handled failure the caller receives default(T), which cannot be told
                // apart from a callback that returned that same value.
                return default(T);
            }
            finally { owner.CloseWait(); }
        }

        /// <summary>
        /// 等待面板
        /// </summary>
        private class WinPanelWait : Panel
        {
            public Label lblPrompt;

            /// <summary>
            /// 初始化
            /// </summary>
            public WinPanelWait()
            {
                this.BorderStyle = BorderStyle.None;
                this.BackgroundImage = Dorsavo.Common.Base.Properties.Resources.wait_bg;
                this.BackgroundImageLayout = ImageLayout.Center;

                this.lblPrompt = new Label();
                this.lblPrompt.Parent = this;
                // The label fills the panel with a transparent background so the centred
                // background image stays visible behind the text.
                this.lblPrompt.Dock = DockStyle.Fill;
                this.lblPrompt.BackColor = Color.Transparent;
                this.lblPrompt.Font = new Font("宋体", 12F, FontStyle.Bold);
                this.lblPrompt.TextAlign = ContentAlignment.MiddleCenter;
            }
        }
    }
}
