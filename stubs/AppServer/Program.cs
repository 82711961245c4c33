// Stand-in for Dorsavo's application server, which is not part of this code base: a small console
// program that answers the client's framed TCP requests on 127.0.0.1 so the project's code can run.
// ServiceNo 1000 serves the upgrade file list and chunked downloads of a folder given on the command
// line; ServiceNo 1100 serves login, menus, title, heartbeat and system parameters from the text files
// beside it (SYS_USER.txt, SYS_MENUS.txt, settings.txt), queries and calls from table data files, new
// ids, rights and exports (Workbooks), and answers any other call with the empty value of the type the
// client's proxy returns (AppServices, Answers);
// ServiceNo 1110, 1101, 1102 and 100 are the file services (FileServices).
// Usage: AppServer.exe [port (8000)] [upgrade folder]
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Dorsavo.HotService;
using Dorsavo.Utils;

namespace Dorsavo.Stubs.AppServer
{
    class Program
    {
        static Encoding Encoding = StringUtils.DefaultEncoding;

        static int Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8000;
            string upgradeDir = args.Length > 1 ? args[1] : null;
            string dataDir = AppDomain.CurrentDomain.BaseDirectory;

            var appServices = new AppServices(dataDir);
            var upgradeService = new UpgradeService(upgradeDir);
            var fileServices = new FileServices(dataDir, appServices);

            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("AppServer listening on 127.0.0.1:" + port);
            while (true)
            {
                Socket socket = listener.AcceptSocket();
                var thread = new Thread(() => Serve(socket, appServices, upgradeService, fileServices));
                thread.IsBackground = true;
                thread.Start();
            }
        }

        /// <summary>Answers the requests of one connection until the client closes it.</summary>
        static void Serve(Socket socket, AppServices appServices, UpgradeService upgradeService, FileServices fileServices)
        {
            try
            {
                var head = new NameValueCollection(StringComparer.CurrentCultureIgnoreCase);
                byte[] body;
                while (ReadRequest(socket, head, out body))
                {
                    var reply = new Reply();
                    try
                    {
                        string serviceNo = head[CommAssistant.PARAM_SERVICENO];
                        if (serviceNo == "1100")
                            appServices.Handle(head, body, reply);
                        else if (serviceNo == "1000")
                            upgradeService.Handle(head, reply);
                        else if (serviceNo == "1110" || serviceNo == "1101" || serviceNo == "1102" || serviceNo == "100")
                            fileServices.Handle(serviceNo, head, body, reply);
                        else
                            reply.SetError(404, "服务 " + serviceNo + " 不存在！");
                    }
                    catch (Exception ex)
                    {
                        reply.SetError(500, ex.Message);
                    }
                    WriteReply(socket, head, reply);
                }
            }
            catch (SocketException) { }
            finally
            {
                socket.Close();
            }
        }

        /// <summary>Reads one request: the header lines up to the blank line, then Content-length body
        /// bytes, decrypted and decompressed as its header says.</summary>
        static bool ReadRequest(Socket socket, NameValueCollection head, out byte[] body)
        {
            body = null;
            var received = new MemoryStream();
            var buffer = new byte[8192];
            bool hasHead = false;
            int contentLength = 0;
            while (!hasHead || received.Length < contentLength)
            {
                int count = socket.Receive(buffer);
                if (count <= 0) return false;
                received.Write(buffer, 0, count);
                if (!hasHead)
                {
                    byte[] data = received.ToArray();
                    hasHead = CommAssistant.GetHeadParam(Encoding, head, ref data);
                    if (hasHead)
                    {
                        int.TryParse(head[CommAssistant.PARAM_CONTENTLENGTH], out contentLength);
                        received.SetLength(0);
                        received.Write(data, 0, data.Length);
                    }
                }
            }
            body = received.ToArray();
            CommAssistant.GetReceiveData(head, ref body);
            return true;
        }

        /// <summary>Writes the status line, the reply's own header values and the body, compressed and
        /// encrypted in the modes the request used.</summary>
        static void WriteReply(Socket socket, NameValueCollection request, Reply reply)
        {
            var head = new NameValueCollection(StringComparer.CurrentCultureIgnoreCase);
            // A colon would make the client read the status line as a "Key:Value" line.
            head[string.Empty] = "HS/1.0 " + reply.Status + " " + reply.Message.Replace(':', '：');
            foreach (string key in new[] { CommAssistant.PARAM_COMPRESSMODE, CommAssistant.PARAM_ENCRYPTMODE })
            {
                if (request[key] != null) head[key] = request[key];
            }
            head.Add(reply.Head);
            byte[] data = CommAssistant.GetSendData(Encoding, head, reply.Body);
            int sent = 0;
            while (sent < data.Length)
            {
                sent += socket.Send(data, sent, data.Length - sent, SocketFlags.None);
            }
        }
    }

    class Reply
    {
        public int Status = 200;
        public string Message = "OK";
        public NameValueCollection Head = new NameValueCollection();
        public byte[] Body;

        public void SetError(int status, string message)
        {
            Status = status;
            Message = message;
            Head.Clear();
            Body = null;
        }
    }
}
