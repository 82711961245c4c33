/*
 * Implements a blocking request/response client over one TCP or UDP socket. Each message is a text
 * header of name:value lines, each ending in CRLF, then a blank line and an optional body.
 * CommClient owns the socket and the per-client state. Connect creates the socket and connects it.
 * Send builds a frame through CommAssistant.GetSendData and writes it. Receive reads until a frame
 * is complete, splits off the header with GetHeadParam, then decrypts and decompresses through
 * GetReceiveData. Send and Receive return -1 until Connect has succeeded. Socket errors are caught
 * and reported through the returned status, LastStatusCode, LastErrorMsg, LastException and the
 * Error event.
 */
#region

using System;
using System.Collections.Specialized;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Dorsavo.Common;
using Dorsavo.HotService.Utils;
using Dorsavo.Utils;

#endregion

namespace Dorsavo.HotService
{
    /// <summary>
    /// One socket, one receive buffer, one staging buffer and two parameter collections are reused
    /// across calls. Each Receive therefore overwrites what the previous call left in them.
    /// </summary>
    public class CommClient : IDisposable
    {
        /// <summary>
        /// These messages are stored in LastErrorMsg. ConnErrorMsg replaces the socket's own
        /// message whenever IsConnectError classifies the failure. The others mark calling Send or
        /// Receive before connecting, a send that came up short, and a receive that produced no
        /// data.
        /// </summary>
        private const string ConnErrorMsg = "当前网络不可用！";
        private const string SendBeforeConnMsg = "发送数据之前，请先连接网络！";
        private const string SendBreakMsg = "发送超时或网络不可用！";
        private const string RecvBeforeConnMsg = "接收数据之前，请先连接网络！";
        private const string RecvTimeoutMsg = "接收超时或网络不可用！";

        /// <summary>
        /// Null until Connect creates it, and null again after Disconnect. Send and Receive check
        /// _connected rather than this field.
        /// </summary>
        private Socket _client;
        /// <summary>
        /// Accumulates TCP chunks until a whole frame is present. It is created on the first TCP
        /// Receive and reset at the start of each one.
        /// </summary>
        private InternalBuffer _memory; // 客户端接收数据缓冲区
        /// <summary>
        /// Raw read buffer reused across calls. It only grows, up to the announced frame size
        /// capped at TCP_MAX_BUFFER, so one large response leaves it large for later calls.
        /// </summary>
        private byte[] _recvBuf;
        /// <summary>
        /// Cached resolution of ServerAddr and Port. Their setters clear it so the next access
        /// resolves again.
        /// </summary>
        private IPEndPoint _remoteEndPoint;

        // 最后的状态码
        private int _lastStatusCode; // 0正常，-1未连接，-2超时或网络不可用，-3数据传输错误，其他执行异常（服务端）
        /// <summary>
        /// Send and Receive reset the status to 0 and this message to empty on entry. They leave
        /// _lastException alone, so it can still hold an earlier failure until it is overwritten.
        /// </summary>
        private string _lastErrorMsg;
        private Exception _lastException;

        // 自定义发送参数集合
        private NameValueCollection _sendParam;
        // 服务端的应答参数集
        private NameValueCollection _receivedParam;

        #region 基础属性

        private bool _connected; // 是否已连接
        private HSProtocolType _protocolType; // 协议类型

        #endregion

        #region 连接属性

        private string _serverAddr;
        private int _port; // 服务端口

        #endregion

        #region 请求属性

        private CompressMode _compressMode; // 压缩
        private EncryptMode _encryptMode; // 加密
        /// <summary>
        /// When true, Send(byte[]) and Send(string) put the shared SendParam header in front of the
        /// body. When false, they send the body bytes alone. The serviceNo overloads always send
        /// the header.
        /// </summary>
        public bool IsIncludeParam { get; set; } = true;

        #endregion

        #region 超时属性

        /// <summary>
        /// Timeouts are kept in seconds and multiplied by 1000 when applied to the socket, so 30
        /// becomes 30000 ms.
        /// </summary>
        private int _sendTimeout = 30; // 发送超时(秒)
        private int _receiveTimeout = 30; // 接收超时(秒)

        #endregion

        /// <summary>
        /// Defaults to TCP and StringUtils.DefaultEncoding. Both collections compare keys
        /// case-insensitively, so "content-length" and "Content-length" are the same entry.
        /// </summary>
        public CommClient()
        {
            Encoding = StringUtils.DefaultEncoding;
            _protocolType = HSProtocolType.TCP;
            _sendParam = new NameValueCollection(StringComparer.CurrentCultureIgnoreCase);
            _receivedParam = new NameValueCollection(StringComparer.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// Closes the socket through Disconnect, which raises its events, then drops both receive
        /// buffers. A later Receive allocates them again.
        /// </summary>
        public void Dispose()
        {
            Disconnect();

            _recvBuf = null;
            if (_memory != null)
            {
                _memory.Dispose();
                _memory = null;
            }

            GC.SuppressFinalize(this);
        }

        /// <summary>
        ///     连接网络
        /// </summary>
        public bool Connect()
        {
            // An already connected client returns true without raising BeforeConnect or touching
            // the socket.
            if (_connected)
            {
                return true;
            }

            try
            {
                // BeforeConnect fires before RemoteEndPoint is read, so a handler can still change
                // ServerAddr or Port for this attempt.
                OnConnecting();

                // 配置和创建连接对象
                IPEndPoint endPoint = RemoteEndPoint;
                if (_protocolType == HSProtocolType.TCP)
                {
                    _client = new Socket(endPoint.AddressFamily, SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp);
                    // For IPv6 endpoints, IPv6Only is turned off so the socket runs in dual mode.
                    if (endPoint.AddressFamily == AddressFamily.InterNetworkV6)
                    {
                        _client.SetSocketOption(SocketOptionLevel.IPv6, SocketOptionName.IPv6Only, false);
                    }
                    // Lingering for 5 seconds makes closing wait up to that long for unsent data.
                    _client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Linger, new LingerOption(true, 5));
                    // These are starting sizes. Send and Receive raise them later to fit larger
                    // frames.
                    _client.SendBufferSize = CommAssistant.TCP_INIT_BUFFER;
                    _client.ReceiveBufferSize = CommAssistant.TCP_INIT_BUFFER;
                }
                else
                {
                    // UDP has no connection step. The socket is only created here, and each
                    // datagram is addressed to RemoteEndPoint in SendTo.
                    _client = new Socket(endPoint.AddressFamily, SocketType.Dgram, System.Net.Sockets.ProtocolType.Udp);
                    _client.SendBufferSize = CommAssistant.UDP_INIT_BUFFER;
                    _client.ReceiveBufferSize = CommAssistant.UDP_INIT_BUFFER;
                }
                _client.SendTimeout = _sendTimeout * 1000;
                _client.ReceiveTimeout = _receiveTimeout * 1000;

                //连接
                if (_protocolType == HSProtocolType.TCP)
                {
                    // The connect runs asynchronously only so it can be bounded. WaitOne allows 10
                    // seconds, and an attempt that is still pending or did not connect becomes a
                    // NetworkDown SocketException. That lands in the catch below with status -1.
                    IAsyncResult async = _client.BeginConnect(endPoint, null, null);
                    async.AsyncWaitHandle.WaitOne(10000, true);
                    if (!async.IsCompleted || !_client.Connected)
                    {
                        throw new SocketException((int)SocketError.NetworkDown);
                    }
                    _connected = _client.Connected;
                }
                else
                {
                    // UDP is marked connected without any network exchange, so an unreachable
                    // address shows up only on the first Send or Receive.
                    _connected = true;
                }

                OnConnected();
            }
            catch (SocketException se)
            {
                // Failures here set status -1. Connection-type errors, including the NetworkDown
                // raised for the timeout, get the generic network message wrapped in
                // TelleraException. Other socket errors keep the socket's own message.
                _lastStatusCode = -1;
                if (CommAssistant.IsConnectError(se.SocketErrorCode))
                {
                    _lastErrorMsg = ConnErrorMsg;
                    _lastException = new TelleraException(_lastErrorMsg, se);
                }
                else
                {
                    _lastErrorMsg = se.Message;
                    _lastException = se;
                }
                OnError();
            }
            catch (Exception ex)
            {
                // Any other exception, such as one thrown by a BeforeConnect or AfterConnect
                // handler, is reported the same way instead of propagating.
                _lastStatusCode = -1;
                _lastException = ex;
                _lastErrorMsg = ex.Message;
                OnError();
            }

            return _connected;
        }

        /// <summary>
        ///     断开网络
        /// </summary>
        public void Disconnect()
        {
            // Events fire only when a socket exists. _connected is cleared in every case, so a
            // second call raises no events.
            if (_client != null)
            {
                OnDisconnecting();

                // Close(5) gives the socket up to 5 seconds to send queued data. An error from the
                // following Dispose is swallowed so that OnDisconnected still runs.
                _client.Close(5);
                try
                {
                    _client.Dispose();
                }
                catch { }
                _client = null;

                OnDisconnected();
            }
            _connected = false;
        }

        /// <summary>
        ///     发送
        /// </summary>
        public int Send(NameValueCollection sendParam, byte[] bodyData, int offset, int count)
        {
            // Core send. It returns 0 on success, -1 when not connected, -2 when fewer bytes left
            // than the frame holds, and -3 on a socket error. The same value is kept in
            // LastStatusCode.
            if (!_connected)
            {
                _lastStatusCode = -1;
                _lastErrorMsg = SendBeforeConnMsg;
                _lastException = new TelleraException(_lastErrorMsg);
                OnError();
                return _lastStatusCode;
            }

            // 初始化最后的状态
            _lastStatusCode = 0;
            // The reset happens only after the connection check, so a rejected call keeps -1.
            _lastErrorMsg = string.Empty;

            try
            {
                OnSending();

                // GetSendData writes Content-length into sendParam itself, so the caller's
                // collection, often SendParam, is modified by every send that has a header.
                byte[] sendBuf = CommAssistant.GetSendData(Encoding, sendParam, bodyData, offset, count);
                int sendLength = sendBuf.Length;
                int totalSendSize = 0;
                int sendSize = 0;
                if (_protocolType == HSProtocolType.TCP)
                {
                    // TCP writes the frame in pieces of at most TCP_MAX_BUFFER bytes, and the send
                    // buffer is enlarged to the first piece. Example: a 40,000-byte frame is one
                    // piece, and SendBufferSize grows from 8192 to 40000.
                    sendSize = Math.Min(sendLength, CommAssistant.TCP_MAX_BUFFER);
                    if (sendSize > _client.SendBufferSize)
                    {
                        _client.SendBufferSize = sendSize;
                    }

                    do
                    {
                        // Socket.Send may accept fewer bytes than asked. The loop advances
                        // totalSendSize and asks for the rest: 40,000 asked and 30,000 accepted
                        // makes the next call ask for 10,000.
                        int batSize = _client.Send(sendBuf, totalSendSize, sendSize, SocketFlags.None);
                        // A non-positive result ends the loop early, and the length check below
                        // reports that as -2.
                        if (batSize <= 0)
                        {
                            break;
                        }

                        totalSendSize += batSize;
                        sendSize = Math.Min(sendLength - totalSendSize, CommAssistant.TCP_MAX_BUFFER);
                        // Sending stops between pieces once Disconnect has cleared _connected, and
                        // the shortfall is reported as -2.
                        if (!_connected)
                        {
                            break; // 中断发送
                        }
                    } while (sendSize > 0);
                }
                else
                {
                    // UDP sends a single datagram of at most UDP_INIT_BUFFER (64512) bytes. A
                    // longer frame is cut to that size, and the check below then reports -2.
                    EndPoint endPoint = RemoteEndPoint;
                    sendSize = Math.Min(sendLength, CommAssistant.UDP_INIT_BUFFER);
                    totalSendSize += _client.SendTo(sendBuf, 0, sendSize, SocketFlags.None, endPoint);
                }

                if (totalSendSize < sendLength)
                {
                    _lastStatusCode = -2;
                    _lastErrorMsg = SendBreakMsg;
                    _lastException = new TelleraException(_lastErrorMsg);
                    OnError();
                }
                else
                {
                    OnSent();
                }
            }
            catch (SocketException se)
            {
                // Socket errors give -3. Connection-type errors also disconnect, so later Send or
                // Receive calls return -1 until Connect runs again.
                _lastStatusCode = -3;
                if (CommAssistant.IsConnectError(se.SocketErrorCode))
                {
                    Disconnect();
                    _lastErrorMsg = ConnErrorMsg;
                    _lastException = new TelleraException(_lastErrorMsg, se);
                }
                else
                {
                    _lastErrorMsg = se.Message;
                    _lastException = se;
                }
                OnError();
            }

            return _lastStatusCode;
        }

        /// <summary>
        ///     发送
        /// </summary>
        public int Send(NameValueCollection sendParam, byte[] bodyData)
        {
            // A null body is treated as zero length, which sends the header alone.
            return Send(sendParam, bodyData, 0, bodyData == null ? 0 : bodyData.Length);
        }

        /// <summary>
        ///     发送
        /// </summary>
        public int Send(NameValueCollection sendParam, string bodyString)
        {
            // A null string is sent as an empty body. The body is encoded with the client's
            // Encoding, the same one used for the header text.
            byte[] bodyData = Encoding.GetBytes(bodyString ?? string.Empty);
            return Send(sendParam, bodyData, 0, bodyData.Length);
        }

        /// <summary>
        ///     发送
        /// </summary>
        public int Send(byte[] bodyData)
        {
            // The raw body goes out without a header when IsIncludeParam is false, so the frame
            // carries no Content-length.
            NameValueCollection sendParam = IsIncludeParam ? _sendParam : null;
            return Send(sendParam, bodyData, 0, bodyData == null ? 0 : bodyData.Length);
        }

        /// <summary>
        ///     发送
        /// </summary>
        public int Send(string bodyString)
        {
            NameValueCollection sendParam = IsIncludeParam ? _sendParam : null;
            byte[] bodyData = Encoding.GetBytes(bodyString ?? string.Empty);
            return Send(sendParam, bodyData, 0, bodyData.Length);
        }

        /// <summary>
        ///     发送
        /// </summary>
        public int Send(int serviceNo, byte[] bodyData)
        {
            // The service number is stored in the shared SendParam and stays there for later sends
            // until overwritten. IsIncludeParam is ignored here.
            _sendParam[CommAssistant.PARAM_SERVICENO] = serviceNo.ToString();
            return Send(_sendParam, bodyData, 0, bodyData == null ? 0 : bodyData.Length);
        }

        /// <summary>
        ///     发送
        /// </summary>
        public int Send(int serviceNo, string bodyString = null)
        {
            // With a null or omitted body, the frame consists of the header only.
            byte[] bodyData = Encoding.GetBytes(bodyString ?? string.Empty);
            _sendParam[CommAssistant.PARAM_SERVICENO] = serviceNo.ToString();
            return Send(_sendParam, bodyData, 0, bodyData.Length);
        }

        /// <summary>
        ///     接收
        /// </summary>
        public int Receive(NameValueCollection receivedParam, out byte[] bodyData)
        {
            // Core receive. It returns 0 on success (a server status of 200 maps to 0), -1 when
            // not connected, -2 when no data arrived, -3 on a socket error, or otherwise the
            // server's status code. bodyData stays null on the -1, -2 and -3 paths.
            bodyData = null;
            if (!_connected)
            {
                _lastStatusCode = -1;
                _lastErrorMsg = RecvBeforeConnMsg;
                _lastException = new TelleraException(_lastErrorMsg);
                OnError();
                return _lastStatusCode;
            }

            // 初始化最后的状态
            _lastStatusCode = 0;
            _lastErrorMsg = string.Empty;

            try
            {
                OnReceiving();

                // isFirstPack becomes true once the header is parsed; after that, each chunk is
                // only appended to _memory. contentLength holds the announced body size.
                byte[] recvData = null;
                int recvLength = 0;
                bool isFirstPack = false;
                int contentLength = 0;
                if (_protocolType == HSProtocolType.TCP)
                {
                    if (_recvBuf == null)
                    {
                        // Allocated at TCP_INIT_BUFFER (8192) and reused. _memory is reset so a
                        // call never sees bytes left from the previous response.
                        _recvBuf = new byte[CommAssistant.TCP_INIT_BUFFER];
                    }
                    if (_memory == null)
                    {
                        _memory = new InternalBuffer(CommAssistant.TCP_INIT_BUFFER);
                    }
                    _memory.Reset();

                    do
                    {
                        // Each read blocks until data arrives or ReceiveTimeout elapses. A timeout
                        // throws SocketException with TimedOut, which IsConnectError counts as a
                        // connection error, so the client also disconnects.
                        _client.Blocking = true;
                        recvLength = _client.Receive(_recvBuf, 0, _recvBuf.Length, SocketFlags.None);

                        // A zero-byte read means the peer closed the connection. The loop then
                        // ends and the call reports -2.
                        if (_connected && recvLength > 0)
                        {
                            recvData = _recvBuf;
                            bool isOnePack = false;

                            if (!isFirstPack)
                            {
                                // 解析头部参数
                                if (_memory.Length > 0)
                                {
                                    // While the header is still incomplete, earlier chunks wait in
                                    // _memory. The new chunk is appended and the whole
                                    // accumulation is parsed again from its start.
                                    _memory.Write(_recvBuf, 0, recvLength);
                                    recvData = _memory.ToArray();
                                    recvLength = recvData.Length;
                                }
                                // GetHeadParam clears receivedParam. On success it replaces
                                // recvData with only the bytes after the blank line, so recvLength
                                // - recvData.Length is the header size.
                                isFirstPack = CommAssistant.GetHeadParam(Encoding, receivedParam, ref recvData, recvLength);

                                if (isFirstPack)
                                {
                                    contentLength = 0;
                                    if (int.TryParse(receivedParam[CommAssistant.PARAM_CONTENTLENGTH], out contentLength))
                                    {
                                        // This is the size of the whole frame, header plus body,
                                        // capped at TCP_MAX_BUFFER. Example: 500 bytes read, 300
                                        // of them body, with Content-length 100,000. The header is
                                        // 200 bytes, so both buffers grow to 100,200 and the rest
                                        // arrives in fewer reads.
                                        int rs = Math.Min(recvLength - recvData.Length + contentLength, CommAssistant.TCP_MAX_BUFFER);
                                        if (rs > _client.ReceiveBufferSize)
                                        {
                                            _client.ReceiveBufferSize = rs;
                                        }
                                        if (rs > _recvBuf.Length)
                                        {
                                            Array.Resize(ref _recvBuf, rs);
                                        }
                                    }
                                    // If body bytes are still missing, or more data waits on the
                                    // socket, the body read so far moves into _memory and the loop
                                    // continues. Otherwise the frame arrived in one read.
                                    if (_client.Available > 0 || recvData.Length < contentLength)
                                    {
                                        // 还有串包进来
                                        _memory.Reset();
                                        _memory.Write(recvData, 0, recvData.Length);
                                    }
                                    else
                                    {
                                        isOnePack = true;
                                    }
                                }
                                else
                                {
                                    // No complete header yet. If more data is waiting, the chunk
                                    // is kept in _memory and reading continues. The copy happens
                                    // only when _memory is empty, because a later chunk was
                                    // already appended above.
                                    if (_client.Available > 0)
                                    {
                                        // 还有串包进来
                                        if (_memory.Length == 0)
                                        {
                                            _memory.Write(_recvBuf, 0, recvLength);
                                        }
                                    }
                                    else
                                    {
                                        // No header was found and nothing more is waiting, so the
                                        // data is taken as a body without header. It is trimmed to
                                        // the bytes actually read when it still refers to the
                                        // larger reusable buffer.
                                        isOnePack = true;
                                        if (recvData.Length > recvLength)
                                        {
                                            var tmpBytes = new byte[recvLength];
                                            Buffer.BlockCopy(recvData, 0, tmpBytes, 0, recvLength);
                                            recvData = tmpBytes;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // After the header has been parsed, every chunk is body data and
                                // is simply appended.
                                _memory.Write(_recvBuf, 0, recvLength);
                            }

                            // The frame is complete after a single read, or once _memory holds at
                            // least Content-length bytes and nothing more is waiting. If
                            // Content-length was missing or unparsable, contentLength is 0, and
                            // the first moment with no data waiting ends the frame.
                            if (isOnePack || isFirstPack && _memory.Length >= contentLength && _client.Available == 0)
                            {
                                // 一个完整的数据包
                                bodyData = isOnePack ? recvData : _memory.ToArray();
                                // Grows both buffers to this response's size, capped at
                                // TCP_MAX_BUFFER, so a response of similar size next time fits in
                                // one read.
                                int tmpSize = Math.Min(bodyData.Length, CommAssistant.TCP_MAX_BUFFER);
                                if (tmpSize > _client.ReceiveBufferSize)
                                {
                                    _client.ReceiveBufferSize = tmpSize;
                                }
                                if (tmpSize > _recvBuf.Length)
                                {
                                    Array.Resize(ref _recvBuf, tmpSize);
                                }
                                break;
                            }
                            // A brief pause between reads. The Available checks above depend on
                            // what has arrived by the time of the next pass.
                            Thread.Sleep(1);
                        }
                        if (!_connected)
                        {
                            break; // 中断接收
                        }
                    } while (recvLength > 0);
                }
                else
                {
                    // UDP reads exactly one datagram into a buffer of UDP_INIT_BUFFER bytes.
                    // Nothing is reassembled across datagrams.
                    if (_recvBuf == null)
                    {
                        _recvBuf = new byte[CommAssistant.UDP_INIT_BUFFER];
                    }

                    EndPoint endPoint = RemoteEndPoint;
                    recvLength = _client.ReceiveFrom(_recvBuf, 0, _recvBuf.Length, SocketFlags.None, ref endPoint);

                    if (_connected && recvLength > 0)
                    {
                        recvData = _recvBuf;
                        isFirstPack = CommAssistant.GetHeadParam(Encoding, receivedParam, ref recvData, recvLength);
                        // With no header, the whole datagram becomes the body, copied out of the
                        // shared buffer. With a header, GetHeadParam has already returned a fresh
                        // array holding only the body.
                        if (!isFirstPack && recvData.Length > recvLength)
                        {
                            recvData = new byte[recvLength];
                            Buffer.BlockCopy(_recvBuf, 0, recvData, 0, recvLength);
                        }

                        bodyData = recvData;
                    }
                }

                // 处理返回结果
                if (_connected && recvLength > 0)
                {
                    // 状态码和状态信息
                    string queryString = receivedParam[string.Empty];
                    // The first header line, stored under the empty key, carries the status. Its
                    // second word becomes the status code, with 200 mapped to 0, and the remaining
                    // words become the message. A response without a header leaves receivedParam
                    // empty, so the status stays 0.
                    if (!string.IsNullOrWhiteSpace(queryString))
                    {
                        // Splitting drops empty entries, so runs of spaces count as one. The
                        // message is rejoined below with single spaces.
                        string[] queryParts = queryString.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        if (queryParts.Length > 1)
                        {
                            _lastStatusCode = int.Parse(queryParts[1]);
                            if (_lastStatusCode == 200)
                            {
                                _lastStatusCode = 0;
                            }
                        }
                        if (queryParts.Length > 2)
                        {
                            _lastErrorMsg = queryParts[2];
                            for (int i = 3; i < queryParts.Length; i++)
                            {
                                _lastErrorMsg += " " + queryParts[i];
                            }
                            // A message of the form text|TypeName becomes an exception of that
                            // type built with the text, when ReflectUtils.GetType returns an
                            // Exception type. Otherwise it becomes a TelleraException with
                            // IsServerError set. Example: "Bad input|System.ArgumentException"
                            // yields an ArgumentException("Bad input") if the type resolves.
                            string[] strExceptions = _lastErrorMsg.Split('|');
                            if (strExceptions.Length > 1)
                            {
                                Type exceptionType = ReflectUtils.GetType(strExceptions[1], false);
                                if (exceptionType != null && typeof(Exception).IsAssignableFrom(exceptionType))
                                {
                                    _lastException = (Exception)Activator.CreateInstance(exceptionType, strExceptions[0]);
                                }
                                else
                                {
                                    _lastException = new TelleraException(strExceptions[0]) { IsServerError = true };
                                }
                            }
                            else
                            {
                                _lastException = new TelleraException(_lastErrorMsg) { IsServerError = true };
                            }
                        }
                    }

                    // Only framed responses are decrypted and decompressed. A body that came
                    // without a header is returned exactly as read.
                    if (isFirstPack)
                    {
                        CommAssistant.GetReceiveData(receivedParam, ref bodyData);
                    }

                    // A nonzero server status still returns the body, but raises Error instead of
                    // Received.
                    if (_lastStatusCode == 0)
                    {
                        OnReceived();
                    }
                    else
                    {
                        OnError();
                    }
                }
                else
                {
                    // Reached when the read returned nothing, or when Disconnect cleared
                    // _connected during the loop.
                    _lastStatusCode = -2;
                    _lastErrorMsg = RecvTimeoutMsg;
                    _lastException = new TelleraException(_lastErrorMsg);
                    OnError();
                }
            }
            catch (SocketException se)
            {
                // Handled the same way as in Send: the status is -3, and connection-type errors,
                // including a receive timeout, close the socket.
                _lastStatusCode = -3;
                if (CommAssistant.IsConnectError(se.SocketErrorCode))
                {
                    Disconnect();
                    _lastErrorMsg = ConnErrorMsg;
                    _lastException = new TelleraException(_lastErrorMsg, se);
                }
                else
                {
                    _lastErrorMsg = se.Message;
                    _lastException = se;
                }
                OnError();
            }

            return _lastStatusCode;
        }

        /// <summary>
        ///     接收
        /// </summary>
        public int Receive(NameValueCollection receivedParam, out string bodyString)
        {
            // The body is decoded only for a non-negative status, which includes server error
            // codes. On -1, -2 or -3 the result stays an empty string.
            bodyString = string.Empty;
            byte[] bodyData;
            Receive(receivedParam, out bodyData);
            if (_lastStatusCode >= 0)
            {
                bodyString = Encoding.GetString(bodyData);
            }
            return _lastStatusCode;
        }

        /// <summary>
        ///     接收
        /// </summary>
        public int Receive(out byte[] bodyData)
        {
            // Uses the shared ReceivedParam, which is cleared and refilled whenever a response is
            // parsed.
            return Receive(_receivedParam, out bodyData);
        }

        /// <summary>
        ///     接收
        /// </summary>
        public int Receive(out string bodyString)
        {
            return Receive(_receivedParam, out bodyString);
        }

        #region Events

        #region 连接事件

        /// <summary>
        /// All events are raised synchronously on the calling thread. Connect catches anything a
        /// handler throws; in Send and Receive only SocketException is caught, so any other
        /// exception a handler throws leaves the method.
        /// </summary>
        public event EventHandler<EventArgs> BeforeConnect;

        protected virtual void OnConnecting()
        {
            var handler = BeforeConnect;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raised only after a successful connect. For UDP that is right after the socket is
        /// created.
        /// </summary>
        public event EventHandler<EventArgs> AfterConnect;

        protected virtual void OnConnected()
        {
            var handler = AfterConnect;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        #endregion

        #region 断开连接事件

        /// <summary>
        /// Raised before the socket is closed, and only if a socket exists.
        /// </summary>
        public event EventHandler<EventArgs> Disconnecting;

        protected virtual void OnDisconnecting()
        {
            var handler = Disconnecting;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        public event EventHandler<EventArgs> Disconnected;

        protected virtual void OnDisconnected()
        {
            var handler = Disconnected;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        #endregion

        #region 发送事件集

        /// <summary>
        ///     发送中
        /// </summary>
        /// <remarks>作用：开启声音提示，显示数据传输状态（开始）</remarks>
        public event EventHandler<EventArgs> Sending;

        /// <summary>
        /// Raised after the connection check, so a send rejected for not being connected raises
        /// only Error.
        /// </summary>
        protected virtual void OnSending()
        {
            var handler = Sending;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        /// <summary>
        ///     已发送
        /// </summary>
        /// <remarks>作用：关闭声音提示，显示数据传输状态（结束）</remarks>
        public event EventHandler<EventArgs> Sent;

        /// <summary>
        /// Raised only when every byte of the frame was handed to the socket.
        /// </summary>
        protected virtual void OnSent()
        {
            var handler = Sent;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        #endregion

        #region 接收事件集

        /// <summary>
        ///     接收中
        /// </summary>
        /// <remarks>作用：开启声音提示，显示数据传输状态（开始）</remarks>
        public event EventHandler<EventArgs> Receiving;

        /// <summary>
        /// Raised after the connection check and before any buffer is allocated or read.
        /// </summary>
        protected virtual void OnReceiving()
        {
            var handler = Receiving;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        /// <summary>
        ///     已接收
        /// </summary>
        /// <remarks>作用：关闭声音提示，显示数据传输状态（结束）</remarks>
        public event EventHandler<EventArgs> Received;

        /// <summary>
        /// Raised only when the final status is 0.
        /// </summary>
        protected virtual void OnReceived()
        {
            var handler = Received;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        #endregion

        #region 处理错误事件

        /// <summary>
        /// Raised for every recorded failure. The status and message fields are set before it
        /// fires, so handlers can read them.
        /// </summary>
        public event EventHandler<EventArgs> Error;

        protected virtual void OnError()
        {
            var handler = Error;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        #endregion

        #endregion

        #region 物理端点

        /// <summary>
        ///     服务端物理端点
        /// </summary>
        public IPEndPoint RemoteEndPoint
        {
            get
            {
                // Resolved once and cached. A literal IPv4 or IPv6 address is parsed directly;
                // otherwise the name is looked up through DNS and the first returned address is
                // used.
                if (_remoteEndPoint == null)
                {
                    IPAddress ipAddress;
                    if (!IPAddress.TryParse(_serverAddr, out ipAddress))
                    {
                        ipAddress = IPAddress.Parse(Dns.GetHostEntry(_serverAddr).AddressList[0].ToString());
                    }
                    _remoteEndPoint = new IPEndPoint(ipAddress, _port);
                }
                return _remoteEndPoint;
            }
        }

        #endregion

        #region 最后状态

        /// <summary>
        /// Holds the outcome of the most recent Connect, Send or Receive.
        /// </summary>
        public int LastStatusCode
        {
            get { return _lastStatusCode; }
        }

        public string LastErrorMsg
        {
            get { return _lastErrorMsg; }
        }

        public Exception LastException
        {
            get { return _lastException; }
        }

        #endregion

        #region 请求属性

        public Encoding Encoding { get; set; }

        /// <summary>
        /// Shared header for the Send overloads without a collection argument. CompressMode,
        /// EncryptMode and service numbers are written into it, and each send adds Content-length.
        /// </summary>
        public NameValueCollection SendParam
        {
            get { return _sendParam; }
        }

        #endregion

        #region 应答属性

        /// <summary>
        /// Header of the last response read through the overloads without a collection argument.
        /// The status line sits under the empty key.
        /// </summary>
        public NameValueCollection ReceivedParam
        {
            get { return _receivedParam; }
        }

        #endregion

        #region 基础属性

        /// <summary>
        /// Setting true connects and false disconnects, and assigning the current value does
        /// nothing. A failed connect leaves this false, with the cause in LastStatusCode.
        /// </summary>
        public bool Connected
        {
            get { return _connected; }
            set
            {
                if (_connected != value)
                {
                    if (_connected)
                    {
                        Disconnect();
                    }
                    if (value)
                    {
                        Connect();
                    }
                }
            }
        }

        /// <summary>
        /// The socket type is chosen in Connect, so a change takes effect there. An open socket is
        /// not recreated.
        /// </summary>
        public HSProtocolType ProtocolType
        {
            get { return _protocolType; }
            set
            {
                if (_protocolType != value)
                {
                    _protocolType = value;
                }
            }
        }

        #endregion

        #region 连接属性

        /// <summary>
        /// The next access to RemoteEndPoint resolves again. UDP sends use that endpoint directly,
        /// while an open TCP connection stays on its old peer until reconnected.
        /// </summary>
        public string ServerAddr
        {
            get { return _serverAddr; }
            set
            {
                if (_serverAddr != value)
                {
                    _serverAddr = value;
                    _remoteEndPoint = null;
                }
            }
        }

        public int Port
        {
            get { return _port; }
            set
            {
                if (_port != value)
                {
                    _port = value;
                    _remoteEndPoint = null;
                }
            }
        }

        #endregion

        #region 请求属性

        /// <summary>
        /// Also writes the mode's name, such as "GZip", into SendParam, where GetSendData compares
        /// it to decide whether to compress.
        /// </summary>
        public CompressMode CompressMode
        {
            get { return _compressMode; }
            set
            {
                if (_compressMode != value)
                {
                    _compressMode = value;
                    _sendParam[CommAssistant.PARAM_COMPRESSMODE] = value.ToString();
                }
            }
        }

        /// <summary>
        /// Also writes the mode's name into SendParam. GetSendData encrypts only when that value is
        /// "DES".
        /// </summary>
        public EncryptMode EncryptMode
        {
            get { return _encryptMode; }
            set
            {
                if (_encryptMode != value)
                {
                    _encryptMode = value;
                    _sendParam[CommAssistant.PARAM_ENCRYPTMODE] = value.ToString();
                }
            }
        }

        #endregion

        #region 超时属性

        #region 发送超时属性

        /// <summary>
        /// Applied to an existing socket immediately, and to new sockets in Connect.
        /// </summary>
        public int SendTimeout
        {
            get { return _sendTimeout; }
            set
            {
                if (_sendTimeout != value)
                {
                    _sendTimeout = value;
                    if (_client != null)
                    {
                        _client.SendTimeout = value * 1000;
                    }
                }
            }
        }

        public int ReceiveTimeout
        {
            get { return _receiveTimeout; }
            set
            {
                if (_receiveTimeout != value)
                {
                    _receiveTimeout = value;
                    if (_client != null)
                    {
                        _client.ReceiveTimeout = value * 1000;
                    }
                }
            }
        }

        #endregion

        #endregion

        /// <summary>
        /// Caller data slot, not read by the client.
        /// </summary>
        public object Tag { get; set; }
    }

    /// <summary>
    /// Stateless helpers for the wire format. Body transforms are selected by header values:
    /// sending compresses, then encrypts, and receiving decrypts, then decompresses.
    /// </summary>
    public static class CommAssistant
    {
        #region const and static fields

        /// <summary>
        /// Sizes in bytes. TCP buffers start at 8192 and grow up to 33554432 (32 MiB), and a UDP
        /// datagram is capped at 64512. These are mutable statics shared by every client.
        /// </summary>
        public static int TCP_INIT_BUFFER = 8192;
        public static int TCP_MAX_BUFFER = 33554432;
        public static int UDP_INIT_BUFFER = 64512;

        /// <summary>
        /// Header names. Lookups ignore case only if the collection was created that way, as
        /// CommClient's are.
        /// </summary>
        public static readonly string PARAM_SERVICENO = "ServiceNo";
        public static readonly string PARAM_CONTENTLENGTH = "Content-length";
        public static readonly string PARAM_COMPRESSMODE = "Compress-Mode";
        public static readonly string PARAM_ENCRYPTMODE = "Encrypt-Mode";

        private static readonly char COLON_CHAR = ':';
        private static readonly byte[] ENCRYPT_KEY = new byte[] { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08 };

        #endregion

        #region 判断连接是否出错

        /// <summary>
        ///     判断连接是否出错
        /// </summary>
        public static bool IsConnectError(SocketError errorCode)
        {
            // Errors that mean the link itself is unusable. Send and Receive disconnect on them,
            // and Connect reports the generic network message. TimedOut is included, so a receive
            // timeout also drops the connection.
            switch (errorCode)
            {
                case SocketError.OperationAborted:
                case SocketError.NetworkDown:
                case SocketError.NetworkReset:
                case SocketError.ConnectionAborted:
                case SocketError.ConnectionReset:
                case SocketError.Shutdown:
                case SocketError.TimedOut:
                case SocketError.ConnectionRefused:
                case SocketError.HostDown:
                case SocketError.Disconnecting:
                    return true;
                default:
                    return false;
            }
        }

        #endregion

        #region 构造发送数据

        /// <summary>
        ///     构造发送数据包
        /// </summary>
        public static byte[] GetSendData(Encoding encoding, NameValueCollection headParam, byte[] bodyData, int offset, int count)
        {
            // Clamps the range to the body: an offset past the end becomes the end, and count is
            // cut to what remains. Example: a 10-byte body with offset 8 and count 5 sends only
            // bytes 8 and 9.
            int bdLength = (bodyData != null ? bodyData.Length : 0);
            if (offset > bdLength)
            {
                offset = bdLength;
            }

            if (offset + count > bdLength)
            {
                count = bdLength - offset;
            }

            if (headParam != null)
            {
                var sendBodyData = bodyData;
                // Compression or encryption first copies the selected range into its own array and
                // resets offset to 0. Plain bodies are copied from the caller's array further
                // below.
                if (count > 0)
                {
                    // 对数据进行压缩
                    string compressMode = headParam[CommAssistant.PARAM_COMPRESSMODE];
                    string encryptMode = headParam[CommAssistant.PARAM_ENCRYPTMODE];
                    if (compressMode == CompressMode.GZip.ToString() || encryptMode == EncryptMode.DES.ToString())
                    {
                        sendBodyData = new byte[count];
                        Buffer.BlockCopy(bodyData, offset, sendBodyData, 0, count);
                        offset = 0;

                        // Compression runs before encryption, mirroring GetReceiveData, which
                        // decrypts before it decompresses.
                        if (compressMode == CompressMode.GZip.ToString())
                        {
                            ObjectHelper.GZipCompress(sendBodyData, 0, count, out sendBodyData);
                            count = sendBodyData.Length;
                        }

                        if (encryptMode == EncryptMode.DES.ToString())
                        {
                            sendBodyData = Algorism.DESEnBytes(ENCRYPT_KEY, sendBodyData, count);
                            count = sendBodyData.Length;
                        }
                    }
                }
                // Content-length is the body size after compression and encryption, which is the
                // exact number of bytes that follow the blank line. It is written into the
                // caller's collection.
                headParam[PARAM_CONTENTLENGTH] = count.ToString();

                var bufferBuilder = new StringBuilder();
                // Keys are written in collection order. The entry under the empty key is written
                // as its value alone, which is how a status line is carried.
                foreach (var key in headParam.AllKeys)
                {
                    if (key != string.Empty)
                    {
                        bufferBuilder.Append(key + COLON_CHAR);
                    }
                    string val = headParam[key] ?? string.Empty;
                    val = StringUtils.FilterEnter(val);
                    bufferBuilder.Append(val + StringUtils.CRLF_STRING);
                }

                // The extra CRLF produces the empty line that GetHeadParam looks for as the end of
                // the header.
                bufferBuilder.Append(StringUtils.CRLF_STRING);
                byte[] bufferHeadBytes = encoding.GetBytes(bufferBuilder.ToString());
                // A zero-length body yields the header bytes alone.
                if (count == 0)
                {
                    return bufferHeadBytes;
                }

                var buffer = new byte[bufferHeadBytes.Length + count];
                Buffer.BlockCopy(bufferHeadBytes, 0, buffer, 0, bufferHeadBytes.Length);
                Buffer.BlockCopy(sendBodyData, offset, buffer, bufferHeadBytes.Length, count);
                return buffer;
            }
            // Without a header collection, only the selected body bytes are returned, so the frame
            // carries no length or transform information.
            var bodyBytes = new byte[count];
            Buffer.BlockCopy(bodyData, offset, bodyBytes, 0, count);
            return bodyBytes;

        }
        public static byte[] GetSendData(Encoding encoding, NameValueCollection headParam, byte[] bodyData)
        {
            return GetSendData(encoding, headParam, bodyData, 0, (bodyData != null ? bodyData.Length : 0));
        }
        public static byte[] GetSendData(Encoding encoding, NameValueCollection headParam, string bodyString)
        {
            byte[] bodyData = encoding.GetBytes(bodyString ?? string.Empty);
            return GetSendData(encoding, headParam, bodyData, 0, bodyData.Length);
        }

        #endregion

        #region 获取头部参数(判断能否结束接收)

        /// <summary>
        ///     获取头部参数(判断能否结束接收)
        /// </summary>
        public static unsafe bool GetHeadParam(Encoding encoding, NameValueCollection headParam, ref byte[] recvData, int recvLength)
        {
            // headParam is cleared first, so a failed parse leaves it empty. The first occurrence
            // of CRLF CRLF within recvLength bytes ends the header.
            headParam.Clear();
            bool rs = false;
            int headEndIndex = 0;
            byte[] tmpBytes = recvData;
            // Stopping at recvLength - 3 keeps index + 3 inside the read data. With fewer than 4
            // bytes the loop does not run.
            int lastValidateIndex = recvLength - 3;
            fixed (byte* tmpP = tmpBytes)
            {
                for (int index = 0; index < lastValidateIndex; index++)
                {
                    if (tmpP[index] == StringUtils.CRLF_BYTE[0] && tmpP[index + 1] == StringUtils.CRLF_BYTE[1]
                        && tmpP[index + 2] == StringUtils.CRLF_BYTE[0] && tmpP[index + 3] == StringUtils.CRLF_BYTE[1])
                    {
                        headEndIndex = index;
                        break;
                    }
                }
            }
            // A match at index 0 (data that starts with an empty line) is treated the same as no
            // match at all.
            if (headEndIndex > 0)
            {
                // 已经接收到头部，解析头部
                string[] HTTPHearders = encoding.GetString(tmpBytes, 0, headEndIndex).Split(new[] { StringUtils.CRLF_STRING }, StringSplitOptions.RemoveEmptyEntries);
                int index = 0;
                foreach (string HTTPHearder in HTTPHearders)
                {
                    // Each line splits at its first colon, and the value keeps any space after it.
                    // A line with no colon, or starting with one, goes under the empty key, and a
                    // later such line replaces an earlier one.
                    index = HTTPHearder.IndexOf(COLON_CHAR);
                    if (index > 0)
                    {
                        headParam[HTTPHearder.Substring(0, index)] = HTTPHearder.Substring(index + 1);
                    }
                    else
                    {
                        headParam[string.Empty] = HTTPHearder;
                    }
                }

                //二进制数据
                int beginIndex = headEndIndex + 4;
                // The body is whatever follows the four separator bytes, copied into a new array
                // that replaces recvData. Example: a header ending at 120 with 500 bytes read
                // gives a 376-byte body starting at 124.
                int length = recvLength - beginIndex;
                tmpBytes = new byte[length];
                if (length > 0)
                {
                    Buffer.BlockCopy(recvData, beginIndex, tmpBytes, 0, length);
                }
                recvData = tmpBytes;
                rs = true;
            }
            return rs;
        }
        public static bool GetHeadParam(Encoding encoding, NameValueCollection headParam, ref byte[] recvData)
        {
            return GetHeadParam(encoding, headParam, ref recvData, recvData.Length);
        }

        #endregion

        #region 处理接收数据(获取后续参数）

        /// <summary>
        ///     接收数据处理
        /// </summary>
        public static void GetReceiveData(NameValueCollection headParam, ref byte[] bodyData)
        {
            // Takes the body left by GetHeadParam and leaves an empty body unchanged. Decryption
            // runs before decompression, and Content-length in headParam is updated to each new
            // size.
            var tmpData = bodyData;
            int tmpLength = tmpData.Length;
            if (tmpLength == 0)
            {
                return;
            }

            // 对数据进行解密
            if (headParam[PARAM_ENCRYPTMODE] == EncryptMode.DES.ToString())
            {
                tmpData = Algorism.DESDeBytes(ENCRYPT_KEY, tmpData, tmpLength);
                tmpLength = tmpData.Length;
                headParam[PARAM_CONTENTLENGTH] = tmpLength.ToString();
                bodyData = tmpData;
            }

            // 对数据进行解压缩
            if (headParam[PARAM_COMPRESSMODE] == CompressMode.GZip.ToString())
            {
                ObjectHelper.GZipDecompress(tmpData, 0, tmpLength, out tmpData);
                tmpLength = tmpData.Length;
                headParam[PARAM_CONTENTLENGTH] = tmpLength.ToString();
                bodyData = tmpData;
            }
        }
        #endregion
    }
}
