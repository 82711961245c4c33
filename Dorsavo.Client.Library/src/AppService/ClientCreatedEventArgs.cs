/*
 * Carries a method name to client-created handlers, which may set RecvTimeout; TcpConnector
 * applies only positive values.
 */
using System;

namespace Dorsavo.AppService
{
    public class ClientCreatedEventArgs : EventArgs
    {
        public ClientCreatedEventArgs(string methodName)
        {
            MethodName = methodName;
        }

        public string MethodName { get; private set; }

        public int RecvTimeout { get; set; }
    }
}
