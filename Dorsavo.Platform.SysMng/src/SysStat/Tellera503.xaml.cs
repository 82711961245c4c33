/*
 * Switches this page between two panels using two tab-like buttons that share one click handler.
 * The handler resets both button backgrounds and hides both panels, then highlights the clicked
 * button and shows its panel. PageLoaded wires the buttons and calls the handler for the ID-query
 * button, so that panel shows first.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Markup;

namespace Dorsavo.Platform.SysStat
{
    public partial class Tellera503 : Dorsavo.Windows.PageBase
    {
        public Tellera503()
        {
            InitializeComponent();
        }

        protected override void PageLoaded(RoutedEventArgs e)
        {
            btnQueryById.Click += new RoutedEventHandler(btnQueryById_Click);
            btnStateByOrgan.Click += new RoutedEventHandler(btnQueryById_Click);

            // The null event args are never read, because the handler uses only sender.
            btnQueryById_Click(btnQueryById, null);
        }

        void btnQueryById_Click(object sender, RoutedEventArgs e)
        {
            // Clearing both highlights first leaves at most one button highlighted.
            btnQueryById.Background = SystemColors.WindowBrush;
            btnStateByOrgan.Background = SystemColors.WindowBrush;
            pnlQueryMain.Visibility = Visibility.Hidden;
            pnlStateOrgan.Visibility = Visibility.Hidden;

            // An unrecognised sender leaves both panels hidden.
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
        }
    }
}
