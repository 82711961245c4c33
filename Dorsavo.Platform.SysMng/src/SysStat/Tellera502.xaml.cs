/*
 * Switches this page between three panels using three tab-like buttons. All three buttons share
 * one click handler. It first resets every button to the window background and hides every panel,
 * then highlights the clicked button and shows its matching panel, so only one panel is visible at
 * a time. PageLoaded wires the buttons and then calls the handler directly for the ID-query
 * button, so that panel is showing when the page opens.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Markup;

namespace Dorsavo.Platform.SysStat
{
    public partial class Tellera502 : Dorsavo.Windows.PageBase
    {
        public Tellera502()
        {
            InitializeComponent();
        }

        protected override void PageLoaded(RoutedEventArgs e)
        {
            // One handler serves all three buttons and tells them apart only by sender.
            btnQueryById.Click += new RoutedEventHandler(btnQueryById_Click);
            btnStateByOrgan.Click += new RoutedEventHandler(btnQueryById_Click);
            btnStateByRole.Click += new RoutedEventHandler(btnQueryById_Click);

            // Passing null event args works because the handler reads only sender.
            btnQueryById_Click(btnQueryById, null);
        }

        void btnQueryById_Click(object sender, RoutedEventArgs e)
        {
            // Resetting every button before highlighting one keeps the old highlight from staying
            // on the previously clicked button.
            btnQueryById.Background = SystemColors.WindowBrush;
            btnStateByOrgan.Background = SystemColors.WindowBrush;
            btnStateByRole.Background = SystemColors.WindowBrush;
            // Hidden keeps each panel's layout space.
            pnlQueryMain.Visibility = Visibility.Hidden;
            pnlStateOrgan.Visibility = Visibility.Hidden;
            pnlStateRole.Visibility = Visibility.Hidden;

            // A sender that matches none of the buttons leaves every panel hidden.
            if (sender == btnQueryById)
            {
                btnQueryById.Background = new SolidColorBrush(Color.FromRgb(190, 230, 253));
                pnlQueryMain.Visibility = Visibility.Visible;
            }
            else if (sender == btnStateByOrgan)
            {
                btnStateByOrgan.Background = new SolidColorBrush(Color.FromRgb(190, 230, 253));
                pnlStateOrgan.Visibility = Visibility.Visible;
            }
            else if (sender == btnStateByRole)
            {
                btnStateByRole.Background = new SolidColorBrush(Color.FromRgb(190, 230, 253));
                pnlStateRole.Visibility = Visibility.Visible;
            }
        }
    }
}
