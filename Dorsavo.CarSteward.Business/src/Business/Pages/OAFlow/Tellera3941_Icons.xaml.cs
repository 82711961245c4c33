/*
 * Shows a picker of numbered flow icons, one button per icon from 1 to IconCount. Each button
 * holds an image loaded from the Business assembly's Images/FlowIcon folder, with its number shown
 * below it. A click passes that number to ClickEvent, and FlowIconToImageConverter later maps the
 * stored number back to the same file.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Dorsavo.Controls;
using Dorsavo.DataSource;

namespace Dorsavo.CarSteward.Business.Pages.OAFlow
{
    /// <summary>
    /// 流程图标选择面板: the icons under Images/FlowIcon, named by their FLOW_ICON number.
    /// </summary>
    public partial class Tellera3941_Icons : UserControl
    {
        /// <summary>
        /// The number of buttons built. Icons are numbered 1 to 8, and each number must have a
        /// matching N.png resource.
        /// </summary>
        private const int IconCount = 8;

        public Tellera3941_Icons()
        {
            InitializeComponent();

            for (int icon = 1; icon <= IconCount; icon++)
            {
                StackPanel content = new StackPanel();
                Image image = new Image();
                image.Width = 48;
                image.Height = 48;
                // The relative pack URI points into the Business assembly, so the picker also
                // works when it is hosted by another assembly. For example, icon 3 loads
                // FlowIcon/3.png.
                image.Source = new BitmapImage(new Uri(string.Format("/Dorsavo.CarSteward.Business;component/Images/FlowIcon/{0}.png", icon), UriKind.Relative));
                content.Children.Add(image);
                content.Children.Add(new TextBlock { Text = icon.ToString(), HorizontalAlignment = HorizontalAlignment.Center });

                TelleraButton btn = new TelleraButton();
                btn.Content = content;
                // The icon number is kept in Tag, and the click handler reads it back to report
                // the choice.
                btn.Tag = icon;
                btn.Margin = new Thickness(4);
                btn.Click += new RoutedEventHandler(btnIcon_Click);
                pnlIcons.Children.Add(btn);
            }
        }

        /// <summary>
        /// 选中的图标; -1 关闭面板
        /// </summary>
        public event Action<int> ClickEvent;

        private void btnIcon_Click(object sender, RoutedEventArgs e)
        {
            // A Tag that cannot be read as a number is reported as -1, the value the event comment
            // reserves for closing the panel.
            if (ClickEvent != null)
                ClickEvent(DbValueConvert.ToInt32((sender as FrameworkElement).Tag, -1));
        }
    }
}
