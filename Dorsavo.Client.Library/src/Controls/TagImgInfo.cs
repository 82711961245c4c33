/*
 * Plain holder pairing full and small image bytes with a flag telling whether the entry is
 * selected.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Dorsavo.Business;

namespace Dorsavo.Controls
{
    public class TagImgInfo
    {
        public bool HasSelected;     // 是否已选择
        public byte[] ImgContent;    // 图片内容
        public byte[] SmallImgContent;   // 小图片内容
    }
}
