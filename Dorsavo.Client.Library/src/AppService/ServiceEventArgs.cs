/*
 * Describes one service call for begin and end events: service, method, raw arguments and a
 * per-instance id.
 */
using System;

namespace Dorsavo.AppService
{
    public class ServiceEventArgs : EventArgs
    {
        public ServiceEventArgs(string serviceName, string methodName, object methodParams)
        {
            // The "N" format gives 32 hex digits with no hyphens.
            Identify = Guid.NewGuid().ToString("N");
            ServiceName = serviceName;
            MethodName = methodName;
            MethodParams = methodParams;
        }

        public string Identify { get; private set; }

        public string ServiceName { get; private set; }

        public string MethodName { get; private set; }

        public object MethodParams { get; private set; }
    }
}
