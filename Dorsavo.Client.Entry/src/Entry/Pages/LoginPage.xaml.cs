/*
 * Login page that forbids maximizing itself, and on load runs the base page-load handling before
 * passing the event on to its embedded login control.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Dorsavo.Windows;

namespace Dorsavo.Client.Entry.Pages
{
    public partial class LoginPage : PageBase
    {
        public LoginPage()
        {
            InitializeComponent();
            this.IsForbidMax = true;
        }

        protected override void PageLoaded(System.Windows.RoutedEventArgs e)
        {
            base.PageLoaded(e);

            this.loginControl.PageLoaded(e);
        }
    }
}
