/*
 * Displays an image, a title and a count, keeping no state but the image path; the other values
 * live in the child labels.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Dorsavo.Utils;
using Dorsavo.DataSource;

namespace Dorsavo.CarSteward.ChartModule
{
    public partial class ECS_UseEllipse : UserControl
    {
        public ECS_UseEllipse()
        {
            InitializeComponent();
        }

        private string _useImage;
        public string UseImage
        {
            get { return _useImage; }
            set
            {
                _useImage = value;
                imgImage.Source = ImageUtils.CreateBitmapImage(value, UriKind.Relative);
            }
        }
        public string UseTitle
        {
            get { return lblTitle.Text; }
            set { lblTitle.Text = value; }
        }

        public int UseCount
        {
            // The count is parsed back from the label text, so reads reflect whatever was last
            // displayed.
            get { return lblCount.Text.ToInt32(0); }
            set { lblCount.Text = value.ToString(); }
        }
    }
}
