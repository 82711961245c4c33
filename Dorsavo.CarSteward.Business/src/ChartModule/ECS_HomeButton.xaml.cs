/*
 * Wraps a button whose text, memo and image properties write through to child elements from its
 * markup; blank memos hide their label, and the image path is kept as given while its bitmap is
 * shown.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

using Dorsavo.Controls;
using Dorsavo.Common;

namespace Dorsavo.CarSteward.ChartModule
{
    public partial class ECS_HomeButton : TelleraButton
    {
        public ECS_HomeButton()
        {
            InitializeComponent();
        }

        public string ButtonText
        {
            get { return this.lblText.Text; }
            set { this.lblText.Text = value; }
        }
        public string ButtonMemo
        {
            get { return this.lblMemo.Text; }
            set
            {
                this.lblMemo.Text = value;
                // Whitespace-only text also collapses the label, so it takes no layout space.
                if (string.IsNullOrWhiteSpace(value))
                {
                    this.lblMemo.Visibility = Visibility.Collapsed;
                }
                else
                {
                    this.lblMemo.Visibility = Visibility.Visible;
                }
            }
        }

        private string _imageUrl;
        public string ButtonImage
        {
            get { return _imageUrl; }
            set
            {
                this._imageUrl = value;
                // RelativeOrAbsolute accepts both relative resource paths and absolute URIs.
                var uri = new Uri(value, UriKind.RelativeOrAbsolute);
                this.btnImage.Source = new BitmapImage(uri);
            }
        }
    }
}
