/*
 * Sets out the base class for reaching remote services by service name, method name, argument type
 * names and argument values. Subclasses supply the transport through InternalInvoke; GetConnector
 * returns a TcpConnector. GetService finds the method on an interface by reflection, works out the
 * argument type names, and then goes through Invoke. Static events report the start and end of
 * requests for all connectors, while ClientCreated belongs to each connector instance.
 */
using System;
using System.Reflection;
using System.Threading;

namespace Dorsavo.AppService
{
    /// <summary>
    /// 接口层连接类
    /// </summary>
    public abstract class ConnectorBase
    {
        /// <summary>
        /// This is shared by all connectors. It holds the SynchronizationContext of the thread that
        /// first touched this type, or null if that thread had none.
        /// </summary>
        private static SynchronizationContext _synContext;

        /// <summary>
        /// Every public Invoke path ends here. Subclasses do the actual request and receive the
        /// callCount that Invoke starts at 0.
        /// </summary>
        protected abstract T InternalInvoke<T>(string typeKey, string serviceTypeName, string method,
            string[] argumentTypes, object[] arguments, byte callCount);

        protected ConnectorBase() { }

        static ConnectorBase()
        {
            // This runs on whichever thread first uses ConnectorBase. If that thread has no
            // synchronization context, the field stays null until the SynContext getter fills it.
            _synContext = SynchronizationContext.Current;
        }

        public static SynchronizationContext SynContext
        {
            get
            {
                // While the field is null, each read tries SynchronizationContext.Current again on
                // the calling thread. Once one read finds a context, that context is kept for
                // good.
                if (_synContext == null)
                {
                    _synContext = SynchronizationContext.Current;
                }
                return _synContext;
            }
        }


        public static ConnectorBase GetConnector()
        {
            // Each call creates a new TcpConnector. The service classes each keep their own
            // instance, so instance-level events must be attached to each one separately.
            return new TcpConnector();
        }

        /// <summary>
        /// 当请求发起的时候
        /// </summary>
        public static event Action<ServiceEventArgs> ConnectBeging;

        /// <summary>
        /// 请求发起的时候
        /// </summary>
        /// <param name="args"></param>
        internal static void OnConnectBeging(ServiceEventArgs args)
        {
            // ConnectBeging is static, so one handler receives start notices from every connector
            // in the process.
            if (ConnectBeging != null)
            {
                ConnectBeging(args);
            }
        }

        /// <summary>
        /// 当请求结束的时候
        /// </summary>
        public static event Action<ServiceEventArgs> ConnectEnded;

        /// <summary>
        /// 请求结束的时候
        /// </summary>
        /// <param name="args"></param>
        internal static void OnConnectEnded(ServiceEventArgs args)
        {
            // Like ConnectBeging, ConnectEnded is static and shared by all connector instances.
            if (ConnectEnded != null)
            {
                ConnectEnded(args);
            }
        }

        /// <summary>
        /// 当客户端创建完成的时候
        /// </summary>
        public event Action<ClientCreatedEventArgs> ClientCreated;

        /// <summary>
        /// 当客户端创建完成的时候
        /// </summary>
        /// <param name="args"></param>
        protected void OnClientCreated(ClientCreatedEventArgs args)
        {
            // Unlike the two static events, ClientCreated is per instance. A handler only hears
            // about clients created by the connector it was attached to.
            if (ClientCreated != null)
            {
                ClientCreated(args);
            }
        }

        /// <summary>
        /// 取得组件
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="method">方法名</param>
        /// <param name="arguments">方法参数</param>
        /// <returns></returns>
        public T GetService<T>(string method, params object[] arguments) where T : class
        {
            // This overload passes an empty typeKey, the same value the static service classes
            // use.
            return this.GetService<T>(string.Empty, method, arguments);
        }

        /// <summary>
        /// 取得组件
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="method">方法名</param>
        /// <param name="arguments">方法参数</param>
        /// <param name="typeKey">类型key</param>
        /// <returns></returns>
        public T GetService<T>(string typeKey, string method, params object[] arguments) where T : class
        {
            #region 把T型参数、方法名和参数转换为要求的字符串格式

            Type t = typeof(T);
            // Only the short type name is sent as the service name, without its namespace. For
            // example, an interface "Ns.IFoo" is sent as "IFoo".
            string typename = t.Name;
            string[] argumentTypes = null;

            #region 获得目标参数列表，并激活异常事件
            try
            {
                //检查类型
                if (!t.IsInterface)
                {
                    // Method lookup below relies on T being an interface, so classes and structs
                    // are refused before any reflection.
                    throw new TelleraException("泛型参数T只能为接口类型！");
                }

                //查找方法列表
                MethodInfo[] methods = t.GetMethods();
                //处理methodName
                MethodInfo[] resultMethods = new MethodInfo[methods.Length];
                // count is how many interface methods carry the requested name. Overloads all
                // match, so count can be more than 1.
                int count = 0;
                foreach (MethodInfo m in methods)
                {
                    if (m.Name == method)
                    {
                        resultMethods[count] = m;
                        count++;
                    }
                }
                if (count == 0)
                {
                    throw new TelleraException(string.Format("接口中不存在方法 \"{0}\",请检查拼写错误和大小写区别！", method));
                }
                else if (count == 1)
                {
                    //取得参数列表
                    ParameterInfo[] prams = resultMethods[0].GetParameters();
                    // With a single match, only the argument count is checked. The declared
                    // parameter types become the type names, so a null argument is allowed here.
                    if (prams.Length != arguments.Length)
                    {
                        throw new TelleraException(string.Format("接口中存在方法\"{0}\",但传入参数个数不匹配！", method));
                    }

                    argumentTypes = new string[prams.Length];
                    for (int i = 0; i < prams.Length; i++)
                    {
                        argumentTypes[i] = prams[i].ParameterType.FullName;
                    }
                }
                else
                {
                    // With overloads, they are narrowed by argument count. For example,
                    // Find(string) and Find(string, int) called with one argument leaves count2 =
                    // 1, so the one-parameter signature is used.
                    int count2 = 0;
                    int index = 0;
                    for (int i = 0; i < count; i++)
                    {
                        if (resultMethods[i].GetParameters().Length == arguments.Length)
                        {
                            count2++;
                            // index ends on the last match, but it is only read when count2 is 1,
                            // so it then points at the single match.
                            index = i;
                        }
                    }

                    if (count2 == 0)
                    {
                        throw new TelleraException(string.Format("接口中存在方法\"{0}\",但传入参数个数不匹配！", method));
                    }
                    else if (count2 == 1)
                    {
                        //取得参数列表
                        ParameterInfo[] prams = resultMethods[index].GetParameters();

                        argumentTypes = new string[prams.Length];
                        for (int i = 0; i < prams.Length; i++)
                        {
                            argumentTypes[i] = prams[i].ParameterType.FullName;
                        }
                    }
                    else
                    {
                        // When several overloads share the argument count, the types must be taken
                        // from the values themselves. A null value has no runtime type, so it is
                        // refused.
                        for (int i = 0; i < arguments.Length; i++)
                        {
                            if (arguments[i] == null)
                            {
                                throw new TelleraException(string.Format("接口中存在多个相同方法\"{0}\",并且传入参数有 NULL值,因此不能确定调用哪个方法！", method));
                            }
                        }

                        //从参数中取得参数列表
                        argumentTypes = new string[arguments.Length];
                        for (int i = 0; i < arguments.Length; i++)
                        {
                            // Here the runtime types are sent rather than the declared ones. For
                            // example, Find(string) and Find(int) called with "abc" send
                            // "System.String", and an argument of a derived type sends the derived
                            // type's name.
                            argumentTypes[i] = arguments[i].GetType().FullName;
                        }
                    }
                }
            }
            catch (Exception error)
            {
                throw error;
            }
            #endregion

            #endregion

            // The short interface name, the method and the computed type names go through the same
            // Invoke path used by the static service classes.
            return this.Invoke<T>(typeKey, typename, method, argumentTypes, arguments);
        }

        /// <summary>
        /// 获取服务方法调用
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="typeKey">访问服务器编码</param>
        /// <param name="serviceTypeName"></param>
        /// <param name="method"></param>
        /// <param name="argumentTypes"></param>
        /// <param name="arguments"></param>
        /// <returns></returns>
        public T Invoke<T>(string typeKey, string serviceTypeName, string method,
            string[] argumentTypes, object[] arguments)
        {
            // Each public call starts InternalInvoke with callCount 0.
            byte callCount = 0;
            return this.InternalInvoke<T>(typeKey, serviceTypeName, method, argumentTypes, arguments, callCount);
        }

        public void Invoke(string typeKey, string serviceTypeName, string method,
            string[] argumentTypes, object[] arguments)
        {
            byte callCount = 0;
            // The result is requested as object and discarded, for server methods whose return
            // value the caller does not need.
            this.InternalInvoke<object>(typeKey, serviceTypeName, method, argumentTypes, arguments, callCount);
        }
    }

}
