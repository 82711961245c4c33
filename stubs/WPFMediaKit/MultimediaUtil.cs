// Stand-in for WPFMediaKit's MultimediaUtil, with only the members Dorsavo uses. The stand-in reaches
// no capture device, so there are no video inputs.
namespace WPFMediaKit.DirectShow.Controls
{
    public static class MultimediaUtil
    {
        /// <summary>The names of the video capture devices present: none here.</summary>
        public static string[] VideoInputNames
        {
            get { return new string[0]; }
        }
    }
}
