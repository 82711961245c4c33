/*
 * Runs start-up tasks declared on an assembly with PreExecuteAttribute: each new declared type is
 * created, executed in descending priority order and kept in a static dictionary keyed by type.
 * The dictionary is shared by every AutoExecutor instance, so a type already run is skipped when
 * another assembly declares it again. LoginExecute later reruns, highest priority first, only the
 * kept executors flagged IsEachLogin, ignoring their errors.
 */
using Dorsavo.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Dorsavo.Executer
{
    /// <summary>
    /// 自动执行管理工具
    /// </summary>
    class AutoExecutor
    {
        /// <summary>
        /// One record per executor type: the attribute's settings plus the instance that ran.
        /// </summary>
        private class ExecuteChain
        {
            public Type Type;
            public bool IsEachLogin;
            public ExecutePriority Priority;
            public IPreExecute Executor;
        }

        //预执行对象列表
        private static Dictionary<Type, ExecuteChain> _typeObjectList;

        static AutoExecutor()
        {
            _typeObjectList = new Dictionary<Type, ExecuteChain>();
        }

       /// <summary>
        /// 根据程序集执行
        /// </summary>
        /// <param name="assembly">程序集对象</param>
        public void Execute(Assembly assembly)
        {
            if (assembly == null)
            {
                return;
            }

            var executerAttributes = assembly.GetCustomAttributes(typeof(PreExecuteAttribute), false);
            var executeList = new List<ExecuteChain>();
            for (int i = 0; i < executerAttributes.Length; i++)
            {
                if (executerAttributes[i] is PreExecuteAttribute)
                {
                    var excutor = (PreExecuteAttribute)executerAttributes[i];
                    // Only types already recorded are left out; two attributes naming the same
                    // type in one assembly both run, and the later record replaces the earlier.
                    if (!_typeObjectList.ContainsKey(excutor.Type))
                    {
                        executeList.Add(new ExecuteChain() { Type = excutor.Type, IsEachLogin = excutor.IsEachLogin, Priority = excutor.Priority });
                    }
                }
            }
            
            foreach (var exector in executeList.OrderByDescending(e => e.Priority))
            {
                // Passing true allows a non-public parameterless constructor; an exception here or
                // from Execute ends the loop, so executors later in the order are neither run nor
                // recorded.
                exector.Executor = Activator.CreateInstance(exector.Type, true) as IPreExecute;
                exector.Executor.Execute();
                // Recorded only after Execute returns, so a failed executor is not in the
                // dictionary and a later Execute call tries it again.
                _typeObjectList[exector.Type] = exector;
            }
        }

        public void Execute(string filePath)
        {
            var assembly = ReflectUtils.LoadCacheAssembly(filePath);
            this.Execute(assembly);
        }

        /// <summary>
        /// 预执行对象列表
        /// </summary>
        public IEnumerable Executors
        {
            get
            {
                // Returns a copy, so executors added later do not appear in an array already
                // handed out.
                var returnList = new ExecuteChain[_typeObjectList.Count];
                _typeObjectList.Values.CopyTo(returnList, 0);
                return returnList;
            }
        }

        /// <summary>
        /// 登录时进行的预处理
        /// </summary>
        internal static void LoginExecute()
        {
            foreach (var kv in _typeObjectList.Where(e => e.Value.IsEachLogin).OrderByDescending(e => e.Value.Priority).ToList())
            {
                try
                {
                    // Each failure is swallowed so one executor cannot stop the rest of the login
                    // tasks.
                    kv.Value.Executor.Execute();
                }
                catch { }
            }
        }
    }
}
