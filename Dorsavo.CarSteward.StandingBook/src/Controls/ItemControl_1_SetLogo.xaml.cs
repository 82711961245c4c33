/*
 * Shows the enterprise's current logo and lets the user replace it. On load, the stored logo bytes
 * are fetched in the background and previewed. Choosing a JPEG file reads its bytes into _newLogo
 * and previews them. Submit uploads those bytes for the logged-in enterprise and then closes with
 * true. Submitting with nothing chosen closes with false and sends nothing.
 */
using System.IO;
using System.Windows;
using Dorsavo.CarSteward.Services;
using Dorsavo.Common;
using Dorsavo.Utils;
using Dorsavo.Windows;

namespace Dorsavo.CarSteward.StandingBook.Controls
{
    /// <summary>
    /// 设置企业Logo（打印台账时用）
    /// </summary>
    public partial class ItemControl_1_SetLogo : DialogWindow
    {
        /// <summary>
        /// 新选择的图片，未选择时为 null
        /// </summary>
        private byte[] _newLogo;

        public ItemControl_1_SetLogo()
        {
            InitializeComponent();
        }

        protected override void PageLoaded(RoutedEventArgs e)
        {
            ShowWaitPromptAsync("",
                (ee) =>
                {
                    ee.Result = ECS_StandingBook_Service.GetEntLogo(LoginUserInfo.Current.EntCode);
                },
                (ee) =>
                {
                    imgLogo.Source = ImageUtils.CreateBitmapImage(ee.Result as byte[]);
                });
        }

        private void btnSelect_Click(object sender, RoutedEventArgs e)
        {
            // The report reads the logo as a JPEG file.
            string fileName = FileUtils.SelectFilePath("选择图片", "JPEG 图片文件(*.jpg;*.jpeg)|*.jpg;*.jpeg");
            // An empty path leaves any earlier choice and its preview as they were.
            if (fileName == "") return;

            _newLogo = File.ReadAllBytes(fileName);
            imgLogo.Source = ImageUtils.CreateBitmapImage(_newLogo);
        }

        protected override void btnSubmitClick()
        {
            if (_newLogo == null)
            {
                this.DialogResult = false;
                return;
            }

            // The bytes are held in a local so that the background upload sends exactly what was
            // chosen when Submit was pressed.
            byte[] logo = _newLogo;
            ShowWaitPromptAsync("",
                (ee) =>
                {
                    ECS_StandingBook_Service.SetEntLogo(LoginUserInfo.Current.EntCode, logo);
                },
                (ee) =>
                {
                    this.DialogResult = true;
                });
        }
    }
}
