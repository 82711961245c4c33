/*
 * Reflection helpers for a process that loads plugin assemblies from disk and reaches types,
 * properties and methods by name. Init hooks AssemblyResolve so that failed loads are satisfied
 * from a lazily built index of DLL files under CommonUtils.StartDir. The index feeds
 * LoadCacheAssembly, which loads files from raw bytes and caches the result per path. GetType then
 * searches a fixed table of primitive types, the running domain and that cache. The property and
 * method helpers match names case-insensitively, and the setters retry a failed assignment with a
 * default or converted value.
 */
using Dorsavo.DataEntity;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Reflection;

namespace Dorsavo.Utils
{
    /// <summary>
    /// .Net反射工具类
    /// </summary>
    public static class ReflectUtils
    {
        #region 变量定义

        /// <summary>
        /// 实例化对象共用BindingFlags_实例方法
        /// </summary>
        public static readonly BindingFlags InstancePublicBindingFlag = BindingFlags.IgnoreCase | BindingFlags.Public | BindingFlags.Instance;

        /// <summary>
        /// 实例化对象共用BindingFlags
        /// </summary>
        public static readonly BindingFlags InstanceAllBindingFlag = BindingFlags.IgnoreCase | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

        /// <summary>
        /// DeclaredOnly说明Type不会取得父类别的Method
        /// 经测试，此处匹配返回bool.tostring类型不成功
        /// 而在GetMethod(Type type, string methodName, Type[] argTypes, bool isTryMatch = false)
        /// 下，此处能通过匹配，即isTryMatch = true方式
        /// </summary>
        public static readonly BindingFlags DeclaredOnlyBindingFlag = BindingFlags.IgnoreCase | BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly;
        /// <summary>
        /// 静态BindingFlags
        /// </summary>
        public static readonly BindingFlags StaticPublicBindingFlag = BindingFlags.IgnoreCase | BindingFlags.Static | BindingFlags.Public;
        /// <summary>
        /// 静态成员方法BindingFlags
        /// </summary>
        public static readonly BindingFlags StaticAllBindingFlag = StaticPublicBindingFlag | BindingFlags.NonPublic;

        /// <summary>
        /// Maps a DLL file name to its full path. It is filled once, by the first AssemblyResolve
        /// event, and the key comparison ignores case.
        /// </summary>
        static Dictionary<string, string> AllDLLs = new Dictionary<string, string>(StringComparer.CurrentCultureIgnoreCase);
        /// <summary>
        /// Maps a file path to the assembly loaded from that file's bytes. Every read and write of
        /// this dictionary locks on the dictionary itself.
        /// </summary>
        static Dictionary<string, Assembly> CacheAssemblies = new Dictionary<string, Assembly>(StringComparer.CurrentCultureIgnoreCase);

        /// <summary>
        /// Lets GetType answer for common types without scanning assemblies. The keys are full
        /// names compared without case, so "system.int32" and "System.Byte[]" both hit.
        /// </summary>
        private static Dictionary<string, Type> TypeDict = new Dictionary<string, Type>(StringComparer.CurrentCultureIgnoreCase)
        {
            { typeof(Boolean).FullName, typeof(Boolean) },
            { typeof(Byte).FullName, typeof(Byte) },
            { typeof(SByte).FullName, typeof(SByte) },
            { typeof(Int16).FullName, typeof(Int16) },
            { typeof(UInt16).FullName, typeof(UInt16) },
            { typeof(Int32).FullName, typeof(Int32) },
            { typeof(UInt32).FullName, typeof(UInt32) },
            { typeof(Int64).FullName, typeof(Int64) },
            { typeof(UInt64).FullName, typeof(UInt64) },
            { typeof(Char).FullName, typeof(Char) },
            { typeof(Single).FullName, typeof(Single) },
            { typeof(Double).FullName, typeof(Double) },
            { typeof(Decimal).FullName, typeof(Decimal) },
            { typeof(DateTime).FullName, typeof(DateTime) },
            { typeof(Guid).FullName, typeof(Guid) },
            { typeof(string).FullName, typeof(string) },
            { typeof(byte[]).FullName, typeof(byte[]) },
            { typeof(TelleraDataTable).FullName, typeof(TelleraDataTable) },
            { typeof(TelleraDataSet).FullName, typeof(TelleraDataSet) }
        };
        #endregion

        /// <summary>
        /// Removing the handler before adding it keeps repeated Init calls from subscribing the
        /// resolver more than once.
        /// </summary>
        internal static void Init()
        {
            AppDomain.CurrentDomain.AssemblyResolve -= CurrentDomain_AssemblyResolve;
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
        }

        /// <summary>
        /// Runs only when the runtime fails to find an assembly on its own. Returning null lets
        /// that failure go on as it would without the handler.
        /// </summary>
        static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            // The directory scan happens on the first resolve. If it finds no files, the
            // dictionary stays empty and the next resolve scans again.
            if (AllDLLs.Count == 0)
            {
                foreach (string dllFile in Directory.GetFiles(CommonUtils.StartDir, "*.dll", SearchOption.AllDirectories))
                {
                    // Paths containing a \$$Temp\ or \Temp\ segment are left out of the index.
                    if (!dllFile.Contains(@"\$$Temp\") && !dllFile.Contains(@"\Temp\"))
                    {
                        string dllName = dllFile.GetFileName();
                        // When two folders hold files with the same name, the first path the
                        // enumeration returns wins and later ones are ignored.
                        if (!AllDLLs.ContainsKey(dllName))
                            AllDLLs[dllName] = dllFile;
                    }
                }
            }
            string key = args.Name.Split(',')[0] + ".dll";
            if (AllDLLs.ContainsKey(key))
            {
                return LoadCacheAssembly(AllDLLs[key]);
            }
            return null;
        }

        /// <summary>
        /// Reads only the assembly name from the file, then loads by that name, so the runtime's
        /// normal load context does the binding.
        /// </summary>
        static Assembly LoadGlobalAssembly(string filePath)
        {
            return Assembly.Load(AssemblyName.GetAssemblyName(filePath));
        }

        /// <summary>
        /// 查找文件缓存程序集是否存在
        /// </summary>
        /// <param name="filePath">文件路径</param>
        /// <returns></returns>
        public static bool CacheAssemblyExists(string filePath)
        {
            // In web mode LoadCacheAssembly never fills the cache, so the answer here is always
            // false.
            if (CommonUtils.IsHttpWeb) return false;
            lock (CacheAssemblies)
            {
                return CacheAssemblies.ContainsKey(filePath);
            }
        }

        /// <summary>
        /// 加载编译过程中的临时程序集
        /// </summary>
        /// <param name="filePath">文件路径</param>
        /// <returns>程序集</returns>
        public static Assembly LoadCacheAssembly(string filePath)
        {
            // Web mode bypasses the byte cache entirely and loads through the assembly name.
            if (CommonUtils.IsHttpWeb)
            {
                return LoadGlobalAssembly(filePath);
            }
            Assembly result = null;

            lock (CacheAssemblies)
            {
                // Loading from bytes creates a new Assembly object on every call. Reusing the
                // cached one per path means repeated requests for the same file yield the same
                // Type objects, so type comparisons and casts between callers agree.
                if (!CacheAssemblies.TryGetValue(filePath, out result))
                {
                    result = Assembly.Load(File.ReadAllBytes(filePath));
                    CacheAssemblies[filePath] = result;
                }
            }

            return result;
        }

        /// <summary>
        /// 内存中重新加载程序集
        /// </summary>
        /// <param name="filePath">文件路径</param>
        /// <returns>程序集</returns>
        public static Assembly ReloadCacheAssembly(string filePath)
        {
            // Mirrors LoadCacheAssembly, except that the file is always read again.
            if (CommonUtils.IsHttpWeb)
            {
                return LoadGlobalAssembly(filePath);
            }

            Assembly result = null;

            lock (CacheAssemblies)
            {
                if (CacheAssemblies.ContainsKey(filePath))
                {
                    CacheAssemblies.Remove(filePath);
                }

                // A fresh load from the current bytes replaces the cache entry. The earlier
                // Assembly stays loaded in the domain, but later lookups through this cache return
                // only the new one.
                result = Assembly.Load(File.ReadAllBytes(filePath));
                CacheAssemblies[filePath] = result;
            }

            return result;
        }

        /// <summary>
        /// 加载程序集中的类型
        /// </summary>
        /// <param name="typeName">类型名称</param>
        /// <param name="throwOnError">true如果未找到类型则会引发错误</param>
        /// <returns>指定类型</returns>
        public static Type GetType(string typeName, bool throwOnError = true)
        {
            // The search order is the fixed table, then Type.GetType, then each assembly in the
            // domain, then the byte-loaded cache. The first match wins, and every step ignores
            // case.
            Type type = null;
            if (TypeDict.TryGetValue(typeName, out type)) return type;

            // An assembly-qualified name can be resolved here. A bare namespace-qualified name is
            // found only in the assemblies Type.GetType itself consults, which is why the domain
            // loop follows.
            type = Type.GetType(typeName, false, true);
            if (type != null) return type;

            foreach (Assembly ass in AppDomain.CurrentDomain.GetAssemblies())
            {
                type = ass.GetType(typeName, false, true);
                if (type != null) return type;
            }
            lock (CacheAssemblies)
            {
                foreach (KeyValuePair<string, Assembly> asspair in CacheAssemblies)
                {
                    type = asspair.Value.GetType(typeName, false, true);
                    if (type != null) return type;
                }
            }
            // With throwOnError false and nothing found, the method returns null.
            if (throwOnError) throw new TelleraException(string.Format("在已加载程序集中不存在名为“{0}”的类型！", typeName));
            return type;
        }

        /// <summary>
        /// 取得属性
        /// </summary>
        /// <param name="type">Type类型</param>
        /// <param name="propertyName">属性名</param>
        /// <returns>属性PropertyInfo</returns>
        public static PropertyInfo GetProperty(Type type, string propertyName)
        {
            //经测试 BindingFlag.DeclaredOnly在此处无效
            return type.GetProperty(propertyName, InstanceAllBindingFlag);
        }
        /// <summary>
        /// 取得属性
        /// </summary>
        /// <param name="type">Type类型</param>
        /// <param name="propertyName">属性名</param>
        /// <param name="bindingFlags">反射操作时的筛选条件</param>
        /// <returns>属性PropertyInfo</returns>
        public static PropertyInfo GetProperty(Type type, string propertyName, BindingFlags bindingFlags)
        {
            // Behaves like the one-argument overload, with the caller's flags in place of
            // InstanceAllBindingFlag.
            return type.GetProperty(propertyName, bindingFlags);
        }
        /// <summary>
        /// 根据方法名和参数类型获取方法
        /// </summary>
        /// <param name="type">type</param>
        /// <param name="methodName">方法名</param>
        /// <param name="argTypes">参数类型数组</param>
        /// <param name="isTryMatch">true则忽略方法名大小写匹配</param>
        /// <returns></returns>
        public static MethodInfo GetMethod(Type type, string methodName, Type[] argTypes, bool isTryMatch = false)
        {
            // The lookup includes non-public members and ignores case, so "tostring" matches
            // ToString. The argument types must match a signature.
            MethodInfo methodInfo = type.GetMethod(methodName, InstanceAllBindingFlag, null, argTypes, null);
            if (methodInfo == null && isTryMatch)
            {
                // This fallback ignores argument types. It returns the first method, in GetMethods
                // order, whose name matches without case, so with several overloads it may not be
                // the one the argTypes describe.
                foreach (MethodInfo k in type.GetMethods(InstanceAllBindingFlag))
                {
                    if (String.Compare(k.Name, methodName, true) == 0)
                        return k;
                }
            }
            return methodInfo;
        }

        /// <summary>
        /// 根据方法名和参数类型获取方法
        /// </summary>
        /// <param name="type">Type实例对象</param>
        /// <param name="methodName">方法名</param>
        /// <param name="argTypes">参数类型数组</param>
        /// <param name="bindingFlags">指定要返回其方法信息的绑定约束</param>
        /// <returns></returns>
        public static MethodInfo GetMethod(Type type, string methodName, Type[] argTypes, BindingFlags bindingFlags)
        {
            return type.GetMethod(methodName, bindingFlags, null, argTypes, null);
        }

        /// <summary>
        /// 获取对象的指定属性值
        /// </summary>
        /// <param name="obj">对象</param>
        /// <param name="pi">属性</param>
        /// <returns>值</returns>
        public static object GetPropertyValue(object obj, PropertyInfo pi)
        {
            // Reads a non-indexed property, since the index argument is null. This works for
            // non-public getters as well.
            return pi.GetValue(obj, InstanceAllBindingFlag, null, null, System.Globalization.CultureInfo.CurrentCulture);
        }
        /// <summary>
        /// 获取对象的指定属性值
        /// </summary>
        /// <param name="obj">对象</param>
        /// <param name="propertyName">属性名</param>
        /// <returns>值</returns>
        public static object GetPropertyValue(object obj, string propertyName)
        {
            // The property lookup ignores case and includes non-public properties. A null obj
            // fails at the GetType call before any lookup runs.
            PropertyInfo pi = GetProperty(obj.GetType(), propertyName);
            // A missing or write-only property raises a TelleraException that names the object and
            // the property.
            if (pi == null || !pi.CanRead)
                throw new TelleraException(string.Format("对象 {0} 不存在属性 {1} 或不可读！", obj, propertyName));
            return GetPropertyValue(obj, pi);
        }
        /// <summary>
        /// Every exception is swallowed, whatever its cause. On failure value stays null and the
        /// method returns false.
        /// </summary>
        public static bool TryGetPropertyValue(object obj, string propertyName, out object value)
        {
            value = null;
            try
            {
                value = GetPropertyValue(obj, propertyName);
                return true;
            }
            catch { return false; }
        }

        /// <summary>
        /// 获取数据类型的默认值。 
        /// </summary>
        /// <param name="pType">数据类型</param>
        /// <returns>默认值</returns>
        public static object GetDefaultValue(Type pType)
        {
            // Unlike default(T), this yields non-null placeholders: string gives "", DateTime
            // gives DateUtils.DbMinValue, and arrays give a zero-length array. An enum type
            // reports its underlying TypeCode, so an int-based enum gets a boxed Int32 0, not an
            // enum value.
            switch (Type.GetTypeCode(pType))
            {
                case TypeCode.Int16:
                    return (short)0;
                case TypeCode.Byte:
                    return (byte)0;
                case TypeCode.SByte:
                    return (sbyte)0;
                case TypeCode.UInt16:
                    return (ushort)0;
                case TypeCode.UInt32:
                    return 0u;
                case TypeCode.UInt64:
                    return 0ul;
                case TypeCode.Decimal:
                    return 0m;
                case TypeCode.Single:
                    return 0f;
                case TypeCode.Double:
                    return 0d;
                case TypeCode.Boolean:
                    return false;
                case TypeCode.String:
                    return string.Empty;
                case TypeCode.Int32:
                    return 0;
                case TypeCode.Int64:
                    return 0L;
                case TypeCode.DateTime:
                    return DateUtils.DbMinValue;
                case TypeCode.Char:
                    return default(char);
            }
            if (pType == typeof(Guid)) return Guid.Empty;
            if (pType == typeof(Byte[])) return new Byte[0];
            if (pType.IsArray)
                return System.Array.CreateInstance(pType.GetElementType(), 0);
            // Value types here, including Guid-like structs, come back zeroed, and a Nullable type
            // yields null. A reference type needs a public parameterless constructor, or Activator
            // throws.
            return Activator.CreateInstance(pType);
        }
        /// <summary>
        /// 设置对象的指定属性值
        /// </summary>
        /// <param name="obj">对象</param>
        /// <param name="pi">属性</param>
        /// <param name="value">值</param>
        public static void SetPropertyValue(object obj, PropertyInfo pi, object value)
        {
            // Attempts the plain assignment first, then retries only for the two recoverable
            // failures below. ArgumentNullException must be caught before ArgumentException
            // because it derives from it.
            try
            {
                pi.SetValue(obj, value, InstanceAllBindingFlag, null, null, System.Globalization.CultureInfo.CurrentCulture);
            }
            catch (ArgumentNullException)
            {
                // Replaces the null with the placeholder from GetDefaultValue, for example "" for
                // a string property, and sets again.
                value = GetDefaultValue(pi.PropertyType);
                pi.SetValue(obj, value, InstanceAllBindingFlag, null, null, System.Globalization.CultureInfo.CurrentCulture);
            }
            catch (ArgumentException)
            {
                // This covers a type mismatch. For example, "12" assigned to an int property
                // fails, string is not assignable to int, Convert.ChangeType turns it into 12, and
                // the second set succeeds. A conversion error such as FormatException for "abc"
                // propagates.
                if (value != null && !pi.PropertyType.IsAssignableFrom(value.GetType()))
                {
                    value = Convert.ChangeType(value, pi.PropertyType, System.Globalization.CultureInfo.CurrentCulture);
                    pi.SetValue(obj, value, InstanceAllBindingFlag, null, null, System.Globalization.CultureInfo.CurrentCulture);
                }
                else throw;
            }
        }
        /// <summary>
        /// 设置对象的指定属性值
        /// </summary>
        /// <param name="obj">对象</param>
        /// <param name="propertyName">属性名</param>
        /// <param name="value">值</param>
        public static void SetPropertyValue(object obj, string propertyName, object value)
        {
            PropertyInfo pi = GetProperty(obj.GetType(), propertyName);
            // A missing or read-only property raises a TelleraException before any conversion is
            // tried.
            if (pi == null || !pi.CanWrite)
                throw new TelleraException(string.Format("对象 {0} 不存在属性 {1} 或不可写！", obj, propertyName));
            SetPropertyValue(obj, pi, value);
        }

        /// <summary>
        /// 设置对象的指定属性值
        /// </summary>
        /// <param name="obj">对象</param>
        /// <param name="propertyName">属性名</param>
        /// <param name="value">值</param>
        public static bool TrySetPropertyValue(object obj, string propertyName, object value)
        {
            // Any failure, including a failed conversion or a missing property, becomes a false
            // return with nothing rethrown.
            try
            {
                SetPropertyValue(obj, propertyName, value);
                return true;
            }
            catch { return false; }
        }

        #region 枚举处理中用到的反射操作  /TransferTestFlow

        /// <summary>
        /// 取得FieldInfo的描述Description特性值
        /// </summary>
        /// <param name="fi">字段对象</param>
        /// <returns>Description特性值</returns>
        public static string GetFieldDescription(FieldInfo fi)
        {
            // Looks through inherited attributes too. When more than one DescriptionAttribute is
            // present, the first one returned is used.
            if (fi.IsDefined(typeof(DescriptionAttribute), true))
            {
                object[] arr = fi.GetCustomAttributes(typeof(DescriptionAttribute), true);
                if (arr.Length > 0)
                    return (arr[0] as DescriptionAttribute).Description;
            }
            // The field's own name is the fallback when no description exists.
            return fi.Name;
        }
        /// <summary>
        /// 获取枚举值的描述信息
        /// </summary>
        /// <param name="enumValue">枚举</param>
        /// <returns></returns>
        public static string GetEnumDescription(this Enum enumValue)
        {
            // Works only for a value equal to one declared member. A combined flags value or an
            // undefined number gives ToString output such as "A, B" or "5", no field has that
            // name, and GetField returns null.
            return GetFieldDescription(enumValue.GetType().GetField(enumValue.ToString()));
        }
        /// <summary>
        /// 把泛型指定的枚举添加到 list
        /// </summary>
        /// <typeparam name="T">泛型枚举类型</typeparam>
        /// <param name="list">接受转换DataGridViewComboBoxColumn中枚举的List</param>
        public static void AddEnumToList<T>(IList list)
        {
            // Existing items are dropped first, so the list afterwards holds only T's members.
            list.Clear();
            FieldInfo[] fields = typeof(T).GetFields();
            for (int i = 0; i < fields.Length; i++)
            {
                // The runtime stores an enum's underlying value in a public instance field named
                // value__. Skipping it leaves only the declared members.
                if (fields[i].Name == "value__")
                    continue;
                string description = GetFieldDescription(fields[i]);
                // T must be an enum type, since Enum.Parse throws for any other type.
                T enumValue = (T)Enum.Parse(typeof(T), fields[i].Name, true);
                list.Add(new TextValueItem<T>(description, enumValue));
            }
        }
        #endregion
    }
}
