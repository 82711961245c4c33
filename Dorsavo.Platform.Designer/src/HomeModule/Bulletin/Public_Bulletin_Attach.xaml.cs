/*
 * One attachment entry in a bulletin: SetAttachInfo shows the row's ATTACH_NAME and hooks the
 * caller's remove handler to the remove image.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Dorsavo.DataSource;
using System.Data;


namespace Dorsavo.Platform.Designer.HomeModule.Bulletin
{
    /// <summary>
    /// 公告附件
    /// </summary>
    public partial class Public_Bulletin_Attach : UserControl
    {
        public Public_Bulletin_Attach()
        {
            InitializeComponent();
        }

        public void SetAttachInfo(DataRow attachRow, MouseButtonEventHandler removeEvent)
        {
            var displayName = DbValueConvert.ToString(attachRow["ATTACH_NAME"], "");

            lblContent.Text = displayName;
            // The row is kept in the image's Tag so the caller's handler can read it back from its
            // sender.
            imgRemove.Tag = attachRow;
            // Each call adds the handler again, so calling this twice makes one click fire it
            // twice.
            imgRemove.MouseDown += removeEvent;
        }
    }
}
