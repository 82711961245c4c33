/*
 * Reads an identity card through a native reader library and returns its text fields together with
 * the card photo re-encoded as JPEG. ReadCardInfo first removes stale photo.bmp and tmp.bmp from
 * the current directory. It then opens port 1001, authenticates the card and reads nine text
 * fields into fixed-capacity buffers, each step reached only when the previous native call
 * returned 1. Finally it loads photo.bmp as the photo. A failure in any of the three native steps
 * shows an error dialog and returns null rather than throwing.
 */
using System;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.Windows.Controls;
using System.IO;
using Dorsavo.Common;
using System.Windows;
using Dorsavo.Controls;

namespace Dorsavo.Utils
{
    /// <summary>
    /// Static wrapper over the card reader's native API; every path that gets past InitComm calls
    /// CloseComm before it returns.
    /// </summary>
    public static class IdCardReader
    {
        #region 定位与初始化

        /// <summary>
        /// 初始化与阅读机具的通讯
        /// </summary>
        /// <param name="iPort">模块端口号,USB方式默认为1001</param>
        /// <returns>成功,返回0x1</returns>
        [DllImport("..\\Controls\\Sdtapi.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int InitComm(int iPort);

        #endregion

        #region  读卡片认证和读基本信息消息

        /// <summary>
        ///  读卡片认证
        /// </summary>
        /// <returns>成功返回0x1</returns>
        [DllImport("..\\Controls\\Sdtapi.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int Authenticate();

        /// <summary>
        /// 读文本信息
        /// </summary>
        /// <returns></returns>
        [DllImport("..\\Controls\\Sdtapi.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int ReadBaseInfos(StringBuilder Name, StringBuilder Gender, StringBuilder Folk, StringBuilder BirthDay, StringBuilder Code, StringBuilder Address, StringBuilder Agency, StringBuilder ExpireStart, StringBuilder ExpireEnd);

        /// <summary>
        /// 关闭与port口阅读模块的通讯
        /// </summary>
        /// <returns></returns>
        [DllImport("..\\Controls\\Sdtapi.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int CloseComm();

        #endregion

        #region  读基本信息消息

        /// <summary>
        /// 读文本信息
        /// </summary>
        /// <param name="pMsg">文字信息文件指针,文件大小1024字节</param>
        /// <param name="len">输入:pMsg指向存储空间的长度; 输出:返回文字信息总长度</param>
        /// <returns>成功返回1</returns>
        [DllImport("..\\Controls\\Sdtapi.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int ReadBaseMsg([MarshalAs(UnmanagedType.LPArray, SizeConst = 1024)] byte[] pMsg, ref int len);

        #endregion

        #region  W

        /// <summary>
        /// 读文本信息
        /// </summary>
        /// <param name="pMsg">存储空间</param>
        /// <param name="len">存储空间长度</param>
        /// <returns></returns>
        [DllImport("..\\Controls\\Sdtapi.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int ReadBaseMsgW([MarshalAs(UnmanagedType.LPArray, SizeConst = 1024)] byte[] pMsg, ref int len);

        #endregion

        static IdCardReader()
        {
        }

        private static void CheckLicense()
        {
            if (!File.Exists(@"c:\license.dat"))
            {
                try
                {
                    File.Copy(@"Controls\license.dat", @"c:\license.dat");
                }
                catch (Exception eee)
                {
                    MessageBox.Show(eee.Message);
                }
            }
        }

        /// <summary>
        /// Plain result holder filled only by ReadCardInfo; the text fields carry the buffer
        /// contents exactly as the native read left them, with no parsing, and HeadImage holds
        /// JPEG-encoded bytes.
        /// </summary>
        public class IdCardData
        {
            public string Name;
            public string Sex;
            public string Nation;
            public string Born;
            public string Address;
            public string IDCardNo;
            public string GrantDept;
            public string UserLifeBegin;
            public string UserLifeEnd;
            public byte[] HeadImage;
        }

        /// <summary>
        /// 读取身份证
        /// </summary>
        /// <returns></returns>
        public static IdCardData ReadCardInfo()
        {
            // Both names are relative, so they resolve against the process's current directory;
            // photo.bmp is the same file read back as the photo after a successful read.
            string tempBmp = "photo.bmp";
            string tempBmp2 = "tmp.bmp";

            // Repeats until the file is gone or was never there: on any delete failure it waits
            // 500 ms, clears the read-only attribute and tries again. There is no retry cap, so
            // while the file stays locked this method does not return.
            while (true)
            {
                try
                {
                    if (File.Exists(tempBmp))
                    {
                        File.Delete(tempBmp);
                    }
                    break;
                }
                catch
                {
                    System.Threading.Thread.Sleep(500);
                    FileUtils.RemoveReadOnly(tempBmp);
                    continue;
                }
            }

            // Same unbounded delete-and-retry loop as above, applied to tmp.bmp.
            while (true)
            {
                try
                {
                    if (File.Exists(tempBmp2))
                    {
                        File.Delete(tempBmp2);
                    }
                    break;
                }
                catch
                {
                    System.Threading.Thread.Sleep(500);
                    FileUtils.RemoveReadOnly(tempBmp2);
                    continue;
                }
            }

            int iPort = 1001;
            int iRetUSB = InitComm(iPort);
            // Only 1 counts as success; on any other value nothing is open yet, so this return
            // skips CloseComm.
            if (iRetUSB != 1)
            {
                WpfCtrlUtils.ShowError(null, "阅读机具未连接！", "", MessageBoxButton.OK);
                return null;
            }

            int i;
            i = Authenticate();
            // From here on the port is open, so each early return calls CloseComm before returning
            // null.
            if (i != 1)
            {
                WpfCtrlUtils.ShowError(null, "请重新放置身份证！", "", MessageBoxButton.OK);
                CloseComm();
                return null;
            }

            // The capacities bound how many characters the native call can write into each buffer.
            // The buffers are passed positionally, so their order must match ReadBaseInfos'
            // parameter order (name, gender, folk, birthday, code, address, agency, expiry start,
            // expiry end).
            StringBuilder name = new StringBuilder(31);
            StringBuilder sex = new StringBuilder(3);
            StringBuilder nation = new StringBuilder(10);
            StringBuilder bron = new StringBuilder(9);
            StringBuilder code = new StringBuilder(19);
            StringBuilder address = new StringBuilder(71);
            StringBuilder agent = new StringBuilder(31);
            StringBuilder expireStart = new StringBuilder(9);
            StringBuilder expireEnd = new StringBuilder(9);

            int readResult = 0;

            // An exception from the native call is swallowed and leaves readResult at 0, so it is
            // reported the same way as an ordinary failed read.
            try
            {
                readResult = ReadBaseInfos(name, sex, nation, bron, code, address, agent, expireStart, expireEnd);
            }
            catch {}
            if (readResult != 1)
            {
                WpfCtrlUtils.ShowError(null, "读取身份证信息失败！", "", MessageBoxButton.OK);
                CloseComm();
                return null;
            }
            
            IdCardData dt = new IdCardData();
            dt.Name = name.ToString();
            dt.Sex = sex.ToString();
            dt.Nation = nation.ToString();
            dt.Born = bron.ToString();
            dt.IDCardNo = code.ToString();
            dt.Address = address.ToString();
            dt.GrantDept = agent.ToString();
            dt.UserLifeBegin = expireStart.ToString();
            dt.UserLifeEnd = expireEnd.ToString();
            // Expects photo.bmp in the current directory to exist after a successful read;
            // FileStream throws if it is absent, and communication is closed on this path and
            // on success.
            try
            {
                using (var fs = new FileStream(tempBmp, FileMode.Open, FileAccess.Read))
                {
                    // HeadImage receives the bytes of the converted stream before both the
                    // converted stream and the file stream are disposed by the using blocks.
                    using (var jpgStream = ImageUtils.ConvertPicFormat(fs, System.Drawing.Imaging.ImageFormat.Jpeg))
                    {
                        dt.HeadImage = jpgStream.ToArray();
                    }
                }
            }
            finally
            {
                CloseComm();
            }

            return dt;
        }

    }
}
