/*
 * Declares, at assembly level, a type for AutoExecutor to run, with its priority and whether it
 * also runs on each login; the shorter constructors default to Normal priority and start-up only.
 */
using System;

namespace Dorsavo.Executer
{
    /// <summary>
    /// 预执行执行器特性
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public class PreExecuteAttribute : Attribute
    {
        
        public PreExecuteAttribute(Type type) : this(type, ExecutePriority.Normal, false) { }

        public PreExecuteAttribute(Type type, ExecutePriority priority) : this(type, priority, false) { }

        public PreExecuteAttribute(Type type, ExecutePriority priority, bool isEachLogin)
        {
            // A type that does not implement IPreExecute is rejected when the attribute is built,
            // so AutoExecutor can call Execute on the created instance without checking its type.
            if (!typeof(IPreExecute).IsAssignableFrom(type))
            {
                throw new ArgumentException("type");
            }
            
            this.Type = type;
            this.Priority = priority;
            this.IsEachLogin = isEachLogin;
        }

        /// <summary>
        /// 当前预执行类型
        /// </summary>
        public Type Type { get; private set; }

        /// <summary>
        /// 当前预执行的权重
        /// </summary>
        public ExecutePriority Priority { get; set; }

        /// <summary>
        /// 是否每次登录都执行
        /// </summary>
        public bool IsEachLogin { get; set; }
    }
}
