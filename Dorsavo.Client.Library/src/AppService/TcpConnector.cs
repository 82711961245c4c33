/*
 * Carries one remote service call over a fresh TCP client. It checks its arguments, raises a begin
 * event, then creates a client and lets client-created handlers set a receive timeout. It
 * connects, sends the serialized request, reads and deserializes the reply, and rethrows any
 * exception the server sent back. The same ServiceEventArgs instance goes to the begin and end
 * events. A SocketException leads to a retry after half a second while callCount is below 2; any
 * other failure is rethrown.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using Dorsavo.Serializers;
using Dorsavo.Utils;
using Dorsavo.Common;
using Dorsavo.DataEntity;

namespace Dorsavo.AppService
{
    internal class TcpConnector : ConnectorBase
    {
        internal TcpConnector() { }

        /// <summary>
        /// Each call builds a new pass-through client. The menu id is read from the current login
        /// user at call time, so each request carries the LastMenuId current at that moment.
        /// </summary>
        private HotService.CommClient NewClient()
        {
            var client = new HotService.HSCommClient();
            client.ProtocolType = HotService.HSProtocolType.PassThrough;
            client.SendParam[HotService.CommAssistant.PARAM_SERVICENO] = "1100";

            string menuId = LoginUserInfo.Current.LastMenuId.ToString();
            client.SendParam[ConstUtils.MenuIdName] = menuId;
            client.SendParam["FuncNo"] = "0";
            return client;
        }

        protected override T InternalInvoke<T>(string typeKey, string serviceTypeName, string method, string[] argumentTypes, object[] arguments, byte callCount)
        {
            ServiceEventArgs eventArgs = null;
            try
            {
                #region Checking
                if (string.IsNullOrEmpty(serviceTypeName)) throw new ArgumentNullException("serviceTypeName");
                if (string.IsNullOrEmpty(method)) throw new ArgumentNullException("method");
                #endregion

                // Counts this attempt. Starting from 0, the first try runs at 1 and may retry; the
                // retry runs at 2, and a failure there is rethrown.
                callCount += 1;
                eventArgs = new ServiceEventArgs(serviceTypeName, method, arguments);
                OnConnectBeging(eventArgs);
                using (HotService.CommClient client = NewClient())
                {
                    ClientCreatedEventArgs clientCreatedEventArgs = new ClientCreatedEventArgs(method);
                    OnClientCreated(clientCreatedEventArgs);
                    // Zero, the default, keeps the client's own receive timeout.
                    if (clientCreatedEventArgs.RecvTimeout > 0)
                        client.ReceiveTimeout = clientCreatedEventArgs.RecvTimeout;

                    #region Connect To Server
                    if (!client.Connect())
                    {
                        throw client.LastException;
                    }
                    #endregion

                    #region Serialize Request
                    // The request layout is fixed by position: type key, service, method, type
                    // names, values.
                    List<object> methodParams = new List<object> { typeKey, serviceTypeName, method, argumentTypes, arguments };
                    byte[] requestBuffs = StoreBase.ToBytes(methodParams, false);
                    #endregion

                    #region Send Request
                    if (client.Send(requestBuffs) != 0)
                    {
                        throw client.LastException;
                    }
                    #endregion

                    #region Receive Response
                    byte[] responseBuffs;
                    if (client.Receive(out responseBuffs) != 0)
                    {
                        throw client.LastException;
                    }
                    #endregion

                    #region Deserialize Response
                    object _result = null;
                    // An empty or missing reply leaves the result null, so T must accept null.
                    if (responseBuffs != null && responseBuffs.Length > 0)
                    {
                        _result = StoreBase.FromBytes(responseBuffs);
                    }
                    #endregion

                    #region Checking Severs
                    //server return exception
                    if (_result is Exception)
                        throw (Exception)_result;
                    #endregion

                    OnConnectEnded(eventArgs);

                    return (T)_result;
                }
            }
            catch (Exception ex)
            {
                OnConnectEnded(eventArgs);
                if (callCount < 2 && ex is System.Net.Sockets.SocketException)
                {
                    Thread.Sleep(500);  //休眠0.5秒
                    return InternalInvoke<T>(typeKey, serviceTypeName, method, argumentTypes, arguments, callCount);
                }
                throw ex;
            }
        }
    }
}
