using System;
using System.Reflection;

namespace Dorsavo.Scripts
{
    /// <summary>
    /// 为脚本标注类型 
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ScriptTypeAttribute : Attribute
    {
        /// <summary>
        /// 用类型名标识脚本类型
        /// </summary>
        /// <param name="classType"></param>
        public ScriptTypeAttribute(Type classType)
        {
            // Without an explicit name, ScriptName is the bare type name with no namespace, so two
            // registered types with the same simple name in different namespaces get the same
            // ScriptName.
            this.ScriptName = classType.Name;
            this.ClassType = classType;
        }

        /// <summary>
        /// 用指定名称表示该类型
        /// </summary>
        /// <param name="scriptName"></param>
        /// <param name="classType"></param>
        public ScriptTypeAttribute(string scriptName, Type classType)
        {
            this.ScriptName = scriptName;
            this.ClassType = classType;
        }

        /// <summary>
        /// 脚本名
        /// </summary>
        public string ScriptName
        {
            get;
            private set;
        }

        /// <summary>
        /// 脚本相关类型
        /// </summary>
        public Type ClassType
        {
            get;
            private set;
        }

        /// <summary>
        /// 判断类型是否为脚本类型
        /// </summary>
        /// <param name="serviceType"></param>
        /// <returns></returns>
        public static bool IsScriptType(Type serviceType)
        {
            // Only ScriptTypeAttribute entries on the type's own assembly are checked, and they
            // match by Type identity. A registration in another assembly does not make the type a
            // script type. AllowMultiple lets one assembly register many types.
            return Array.Exists(serviceType.Assembly.GetCustomAttributes(typeof(ScriptTypeAttribute), false), a => ((ScriptTypeAttribute)a).ClassType == serviceType);
        }
    }

    /// <summary>
    /// 要在脚本文件中忽略发布的属性或方法上添加此特性
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property, Inherited = false, AllowMultiple = false)]
    public sealed class ScriptIgnoreAttribute : Attribute
    {
    }

    /// <summary>
    /// 脚本作用域
    /// </summary>
    public abstract class TelleraScriptScope
    {
        /// <summary>
        /// 默认的表达式上下文对象
        /// </summary>
        public const string ACTIVEOBJECT = "ActiveObject";

        #region Abstract Members

        /// <summary>
        /// 获取脚本公共运行空间中的定义上下文(脚本运行空间)的缺省可访问变量的值
        /// </summary>
        /// <returns></returns>
        public abstract object GetVariable(string name);

        /// <summary>
        /// 设置脚本公共运行空间中的定义上下文(脚本运行空间)的缺省可访问变量的值，如果该变量名已经存在，则保存新的值
        /// </summary>
        public abstract void SetVariable(string name, object value);

        /// <summary>
        /// 获取对lambda表达式中依赖的项的描述字符串
        /// 如
        /// Customer.name
        /// </summary>
        /// <param name="lambdaExpression">lambda表达式字符串</param>
        /// <returns></returns>
        public abstract string[] GetDependencyItems(string lambdaExpression);

        /// <summary>
        /// 创建一个lambda表达式的代理对象
        /// </summary>
        /// <typeparam name="T">代理类型</typeparam>
        /// <param name="lambdaExpression">lambda表达式</param>
        /// <returns></returns>
        public abstract T CreateLambda<T>(string lambdaExpression);

        /// <summary>
        /// 执行一段脚本程序，并返回这段脚本内封装的可供外部调用的方法
        /// </summary>
        /// <typeparam name="T">外部调用的方法的类型，通常是一个委托类型</typeparam>
        /// <param name="scriptBlock">脚本模块，为脚本程序,可执行所有脚本语言语句</param>
        /// <returns></returns>
        public abstract T CreateCallScript<T>(string scriptBlock);

        /// <summary>
        /// 导入一个脚本模块，导入后可以访问脚本模块内的对象
        /// </summary>
        public abstract void ImportScript(string scriptBlock);

        /// <summary>
        /// 创建对象赋值表达式
        /// </summary>
        /// <param name="leftExpression"></param>
        /// <returns></returns>
        public abstract SetValueDelegate CreateSetExpression(string leftExpression);
        #endregion  //Abstract Members

        /// <summary>
        /// 脚本作用域
        /// </summary>
        protected TelleraScriptScope()
        {
        }

        /// <summary>
        /// 创建可编译执行的脚本
        /// </summary>
        /// <returns></returns>
        public static TelleraScriptScope Create()
        {
            // This factory always returns a new IronPythonScriptScope. Every caller of Create gets
            // that implementation, and each call returns a separate scope with its own variables.
            return new IronPythonScriptScope();
        }
    }
}
