/*
 * Fills the quick-bar user area with a head picture and login text. ShowUserInfo builds one
 * BitmapImage between BeginInit and EndInit. When the user is logged in and has a picture, the
 * image comes from the downloaded bytes; otherwise it comes from the bundled default. The same
 * image is then given to both image controls. Clicking the user name opens an edit page for a
 * logged-in user and then redraws the panel, keeping the shown login time.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Dorsavo.Common;
using Dorsavo.HotService;
using Dorsavo.Platform.Services;

namespace Dorsavo.Client.Entry.UserControls
{
    /// <summary>
    /// 用户信息区（快捷条中）
    /// </summary>
    public partial class UserInfoPanel : UserControl
    {
        /// <summary>
        /// 默认构造函数
        /// </summary>
        public UserInfoPanel()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// 显示用户信息(头像 姓名)
        /// </summary>
        public void ShowUserInfo(bool isStartCall)
        {
            // Source properties may only be set between BeginInit and EndInit, so every path below
            // reaches EndInit in the finally block.
            BitmapImage image = new BitmapImage();
            image.BeginInit();
            try
            {
                // 用户未登录
                if (!LoginUserInfo.Current.IsLogin)
                {
                    image.UriSource = new Uri("/Images/UserInfoPanel/DefaultHeadPic.png", UriKind.RelativeOrAbsolute);
                    UserInfo.Content = "未登录";
                    LoginTime.Content = "登录时间：<无>";
                }
                else
                {
                    string headPicFilename = ClientEntryService.GetUserHeadFilename(LoginUserInfo.Current.UserId);
                    byte[] contents = null;
                    // An empty filename skips the download, leaving contents null, so the default
                    // picture is used.
                    if (!string.IsNullOrEmpty(headPicFilename))
                    {
                        FileFtpService.DownloadFromServer(headPicFilename, out contents, "", 0);
                    }
                    if (null != contents)
                        image.StreamSource = new System.IO.MemoryStream(contents);
                    else
                        image.UriSource = new Uri("/Images/UserInfoPanel/DefaultHeadPic.png", UriKind.RelativeOrAbsolute);

                    UserInfo.Content = String.Format("登录用户：{0}({1})", LoginUserInfo.Current.UserName, LoginUserInfo.Current.UserId);
                    // The time is written only on the starting call, so later refreshes keep the
                    // first login time; the logged-out branch always replaces it.
                    if (isStartCall)
                        LoginTime.Content = "登录时间：" + DateTime.Now.ToString("M月d日 H时m分");
                }
            }
            catch (Exception)
            {
                // Any failure in the lookup, the download or the label updates falls back to the
                // default picture.
                image.UriSource = new Uri("/Images/UserInfoPanel/DefaultHeadPic.png", UriKind.RelativeOrAbsolute);
            }
            finally
            {
                try
                {
                    // EndInit is where the source is loaded; if it throws, for example on bytes
                    // that are not an image, a new image is built from the default instead.
                    image.EndInit();
                }
                catch
                {
                    image = new BitmapImage();
                    image.BeginInit();
                    image.UriSource = new Uri("/Images/UserInfoPanel/DefaultHeadPic.png", UriKind.RelativeOrAbsolute);
                    image.EndInit();
                }
            }
            UserHeadPic.Source = image;
            imgBigHeadPic.Source = image;
        }

        private void UserInfo_Click(object sender, RoutedEventArgs e)
        {
            if (LoginUserInfo.Current.IsLogin)
            {
                Dorsavo.Windows.PageBase.NavigateToXaml("Dorsavo.Platform.SysMng.dll", "Tellera203_Edit.xaml", null);
                // Passing false refreshes the name and picture without resetting the login time.
                ShowUserInfo(false);
            }
        }
    }
}
