/*
 * Describes a skin by name and display name, resolves its images and XAML resources by name to
 * URIs or loaded objects, and applies its themes through LoadThemes.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;

namespace Dorsavo.Skins
{
    public interface ISkinIntf
    {
        string SkinName { get; }

        string DisplayName { get; } 

        Uri GetImageUri(string imgFileName);

        BitmapImage GetImageObject(string imgFileName);

        Uri GetXamlUri(string xamlName);

        UIElement GetXamlObject(string xamlName);

        /// <summary>
        /// 切换主题
        /// </summary>
        void LoadThemes();
    }
}
