/*
 * Shows a start page that cannot be maximized or closed. When it loads, it shows any message
 * passed in the page context. Otherwise it hides the prompt and sends a user who is not logged in
 * to the login page.
 */
using System.Windows;
using Dorsavo.Common;
using Dorsavo.Windows;

namespace Dorsavo.Client.Entry.Pages
{
    public partial class DefaultPage : PageBase
    {
        public DefaultPage()
        {
            InitializeComponent();

            SelfInit();
        }

        private void SelfInit()
        {
            this.IsForbidMax = true;
            this.IsForbidClose = true;
        }

        /// <summary>
        /// Loaded Event.
        /// </summary>
        /// <param name="e"></param>
        protected override void PageLoaded(System.Windows.RoutedEventArgs e)
        {
            // The login check runs only in the branch with no message, so a passed message keeps
            // the user on this page.
            if (this.TelleraContext["MESSAGE"] != null)
            {
                string message = this.TelleraContext["MESSAGE"] as string;
                this.lblPagePrompt.Text = message;
                this.bdrPagePrompt.Visibility = Visibility.Visible;
            }
            else
            {
                this.lblPagePrompt.Text = string.Empty;
                this.bdrPagePrompt.Visibility = Visibility.Collapsed;

                if (!LoginUserInfo.Current.IsLogin)
                {
                    PageBase.NavigateToXaml(string.Empty, "LoginPage.xaml", null);
                }
            }
        }
    }
}
