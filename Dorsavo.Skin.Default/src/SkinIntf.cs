/*
 * Describes the default skin and resolves its resources: file names are appended to folder paths
 * inside the Dorsavo.Skin.Default assembly, and the loader methods turn those URIs into a
 * BitmapImage or a parsed UIElement.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Markup;
using System.Windows.Resources;

using Dorsavo.Skins;

namespace Dorsavo.Skin.Default
{
    sealed class SkinIntf : ISkinIntf
    {

        public string SkinName
        {
            get
            {
                return "Default";
            }
        }

        public string DisplayName
        {
            get
            {
                return "默认风格";
            }
        }

        public Uri GetImageUri(string imgFileName)
        {
            return new Uri("pack://application:,,,/Dorsavo.Skin.Default;component/Images/" + imgFileName, UriKind.Absolute);
        }

        public BitmapImage GetImageObject(string imgFileName)
        {
            BitmapImage image = new BitmapImage();
            image.BeginInit();
            // UriSource is set between BeginInit and EndInit because WPF rejects the change once
            // initialization has ended.
            image.UriSource = GetImageUri(imgFileName);
            image.EndInit();

            return image;
        }

        public Uri GetXamlUri(string xamlName)
        {
            return new Uri("/Dorsavo.Skin.Default;component/Xamls/" + xamlName, UriKind.RelativeOrAbsolute);
        }

        public UIElement GetXamlObject(string xamlName)
        {
            // The cast throws when the XAML root is not a UIElement, such as a ResourceDictionary.
            return (UIElement)XamlReader.Load(Application.GetResourceStream(this.GetXamlUri(xamlName)).Stream);
        }

        public void LoadThemes()
        { }
    }
}
