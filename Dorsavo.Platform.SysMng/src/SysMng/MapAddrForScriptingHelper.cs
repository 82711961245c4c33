/*
 * Exposes a COM-visible object that script in a WebBrowser page reaches through window.external.
 * Through it the script can close the hosting window, but only when that window's IsCanClose check
 * allows it.
 */
using System.Runtime.InteropServices;
using Dorsavo.Windows;
using Dorsavo.Converter;

namespace Dorsavo.Platform.SysMng
{
    /// <summary>
    /// 在WebBrowser的Script中供JavaScript脚本调用的函数
    /// </summary>
    [ComVisible(true)]
    public class MapAddrForScriptingHelper
    {
        WindowBase _page;

        public MapAddrForScriptingHelper(WindowBase page)
        {
            this._page = page;
        }

        public void IsSelfTest()        // 标识脚本可以进行IsSelf检查只求代码完整性
        {

        }

        public void Close()
        {
            if (_page.IsCanClose())
                _page.Close();
        }


    }
}
