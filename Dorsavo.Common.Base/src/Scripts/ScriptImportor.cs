/*
 * Keeps a process-wide registry of script classes, grouped by the assembly whose
 * ScriptTypeAttribute declarations named them, and places a fresh instance of each into a script
 * scope. ScanScriptClass fills or replaces an assembly's entry, RemoveScriptClass drops it, and
 * ImportScriptClass copies the current registry into a scope. All three lock the same dictionary,
 * so they can be called from different threads. A scope only receives the classes registered
 * before ImportScriptClass is called on it.
 */
using Microsoft.Scripting.Hosting;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Dorsavo.Scripts
{
    /// <summary>
    /// 脚本类型导入器
    /// </summary>
    public static class ScriptImportor
    {
        private static Dictionary<Assembly, Dictionary<string, Type>> _classType = new Dictionary<Assembly, Dictionary<string, Type>>();

        /// <summary>
        /// 扫描脚本类型
        /// </summary>
        /// <param name="assembly"></param>
        /// <returns>2：表示没有脚本类型 1：参数无效 0：成功</returns>
        public static int ScanScriptClass(Assembly assembly)
        {
            if(assembly==null)
            {
                return 1;
            }
            Dictionary<string, Type> keyValues = new Dictionary<string, Type>();
            // Only attributes declared directly on the assembly are read, and a class qualifies
            // only if it is a public, non-abstract class type.
            object[] customArrt = assembly.GetCustomAttributes(typeof(ScriptTypeAttribute), false);
            for (int i = 0; i < customArrt.Length; i++)
            {
                if (customArrt[i] is ScriptTypeAttribute)
                {
                    ScriptTypeAttribute scriptType = (ScriptTypeAttribute)customArrt[i];
                    if (scriptType.ClassType.IsClass && scriptType.ClassType.IsPublic && !scriptType.ClassType.IsAbstract)
                    {
                        // If one assembly repeats a script name, the last attribute read wins.
                        keyValues[scriptType.ScriptName] = scriptType.ClassType;
                    }
                }
            }
            if (keyValues.Count > 0)
            {
                lock (_classType)
                {
                    // Rescanning an assembly replaces its earlier set. A scan that finds nothing
                    // returns 2 and leaves any earlier set untouched.
                    _classType[assembly] = keyValues;
                }
                return 0;
            }

            return 2;
        }

        /// <summary>
        /// 移除脚本类型
        /// </summary>
        /// <param name="assembly"></param>
        public static void RemoveScriptClass(Assembly assembly)
        {
            if(assembly==null)
            {
                return;
            }
            lock(_classType)
            {
                if (_classType.ContainsKey(assembly))
                {
                    _classType.Remove(assembly);
                }
            }
        }

        /// <summary>
        /// 导入脚本类型
        /// </summary>
        /// <param name="scriptScope"></param>
        public static void ImportScriptClass(ScriptScope scriptScope)
        {
            lock (_classType)
            {
                foreach (var item in _classType)
                {
                    foreach (var type in item.Value)
                    {
                        // Each scope gets new instances built through the public parameterless
                        // constructor, so no object is shared between scopes. If two assemblies
                        // register the same name, the one visited last wins.
                        object obj = Activator.CreateInstance(type.Value);
                        scriptScope.SetVariable(type.Key, obj);
                    }
                }
            }
        }
    }
}
