/*
 * Builds, at run time, subclasses of DynamicEntity whose properties mirror the columns of a
 * DataTable, and caches each built type under a name made from the base type and the table's
 * columns. CreateDynamicType is the central path. It checks the base type and makes the cache key
 * with GetTypeName. Then, under the lock, it either returns the cached type or defines a new one
 * with CreateTypeBuilder, adds one property per column with CreateProperty, and stores the result.
 * Emitted accessors read and write through the entity's string indexer, and getters convert values
 * with DbValueConvert.ToValue. The extension methods at the end feed a DataRow into the emitted
 * DataRow constructor.
 */
using Dorsavo.Collections;
using Dorsavo.DataSource;
using Dorsavo.Utils;
using System;
using System.Collections.Generic;
using System.Configuration.Assemblies;
using System.Data;
using System.Globalization;
using System.Reflection;
using System.Reflection.Emit;

namespace Dorsavo.DataEntity
{
    /// <summary>
    /// Marks a property with the column name it stands for; CreateProperty attaches an attribute
    /// with a single String constructor argument carrying the column name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
    public class DynamicColumnAttribute : Attribute
    {
        public DynamicColumnAttribute(String name)
        {
            this.Name = name;
        }

        public String Name { get; set; }

    }

    public static class DynamicBuilder
    {
        /// <summary>
        /// Guards _objectTypes and the shared module builder; CreateDynamicType does both the cache
        /// lookup and the type definition while holding it.
        /// </summary>
        static readonly Object _lockObject = new Object();


        static readonly Type _dataDictType = typeof(Dictionary<String, Object>);


        static readonly Type _dataRowType = typeof(DataRow);


        /// <summary>
        /// Type.GetTypeFromHandle, called by emitted getters to turn the ldtoken handle of the
        /// property type into a Type object for ToValue.
        /// </summary>
        static readonly MethodInfo _getTypeMethodInfo;

        /// <summary>
        /// DynamicEntity's indexer getter taking a String; emitted getters fetch the raw stored
        /// value by column name through it.
        /// </summary>
        static readonly MethodInfo _getItemMethodInfo;

        /// <summary>
        /// DynamicEntity's indexer setter taking a String and an Object; emitted setters store the
        /// assigned value by column name through it.
        /// </summary>
        static readonly MethodInfo _setItemMethodInfo;

        /// <summary>
        /// DbValueConvert.ToValue(Type, Object), which the getters use to convert the raw indexer
        /// value to the column's type before the cast.
        /// </summary>
        static readonly MethodInfo _toValueMethodInfo;






        /// <summary>
        /// One dynamic assembly and one module per process hold every emitted type;
        /// AssemblyBuilderAccess.Run keeps them in memory only.
        /// </summary>
        static readonly AssemblyBuilder _assemblyBuilder;
        static readonly ModuleBuilder _moduleBuilder;

        /// <summary>
        /// Maps the name from GetTypeName to the finished type; a plain Dictionary, so it is read
        /// and written only inside the lock.
        /// </summary>
        static readonly Dictionary<String, Type> _objectTypes;


        /// <summary>
        /// Resolves the method handles the emitted IL calls and creates the shared assembly and
        /// module, all before any type can be built.
        /// </summary>
        static DynamicBuilder()
        {
            Type entityType = typeof(DynamicEntity);

            _getTypeMethodInfo = typeof(Type).GetMethod("GetTypeFromHandle", new Type[] { typeof(RuntimeTypeHandle) });
            _getItemMethodInfo = entityType.GetMethod("get_Item", new Type[] { typeof(String) });
            _setItemMethodInfo = entityType.GetMethod("set_Item", new Type[] { typeof(String), typeof(Object) });
            _toValueMethodInfo = typeof(DbValueConvert).GetMethod("ToValue", new Type[] { typeof(Type), typeof(Object) });
                

            AssemblyName assemblyName = new AssemblyName("Dorsavo.Common.Dynamic");
            // Overwrites the name given to the AssemblyName constructor, so the assembly and the
            // module below both use the ".dll" form.
            assemblyName.Name = "Dorsavo.Common.Dynamic.dll";
            assemblyName.VersionCompatibility = AssemblyVersionCompatibility.SameProcess;
            assemblyName.CultureInfo = CultureInfo.CurrentCulture;
            assemblyName.Flags = AssemblyNameFlags.EnableJITcompileOptimizer | AssemblyNameFlags.Retargetable;
            assemblyName.Version = new Version("1.0.0.0");

            _assemblyBuilder = AppDomain.CurrentDomain.DefineDynamicAssembly(assemblyName, AssemblyBuilderAccess.Run);
            _moduleBuilder = _assemblyBuilder.DefineDynamicModule(assemblyName.Name);
            _objectTypes = new Dictionary<string, Type>();
        }

        /// <summary>
        /// Builds the cache key by appending "_column[code]" for each column in order, then hashing
        /// the whole string with MD5. For example, base "Order" with columns Id and Name gives
        /// "Order_Id[a]_Name[b]", where a and b are the general db type codes, and the result is
        /// "Order_" plus that digest. Tables with the same column names, order and general type
        /// codes share one type; the code is the general db type, not the CLR DataType itself.
        /// </summary>
        private static String GetTypeName(String name, DataColumnCollection columns)
        {
            String typeName = name;
            foreach (DataColumn column in columns)
            {
                var code = (Int32)SystemTypeConvert.ToGeneralDbType(column.DataType);
                typeName += String.Format("_{0}[{1}]", column.ColumnName, code);
            }

            String md5Digest = Algorism.MD5Digest(typeName);
            return String.Format("{0}_{1}", name, md5Digest);
        }

        /// <summary>
        /// Returns null when the name is not cached; callers hold the lock because the dictionary
        /// is not thread-safe.
        /// </summary>
        private static Type TryGetObjectType(String typeName)
        {
            Type objType;
            if (!_objectTypes.TryGetValue(typeName, out objType))
            {
                return null;
            }
            return objType;
        }



        /// <summary>
        /// Defines a public type deriving from baseType with three constructors that each forward
        /// to the matching base constructor: no arguments, Dictionary&lt;String, Object&gt;, and
        /// DataRow. FamANDAssem | Family is 2 | 4 = 6, which equals MethodAttributes.Public, so
        /// Activator.CreateInstance can reach them. baseType must expose all three, because
        /// GetConstructor is looked up for each one.
        /// </summary>
        private static TypeBuilder CreateTypeBuilder(String typeName, Type baseType)
        {
            TypeBuilder typeBuilder = _moduleBuilder.DefineType(
                typeName,
                TypeAttributes.Public
                | TypeAttributes.BeforeFieldInit
                | TypeAttributes.AutoClass,
                baseType);

            Type[] ctorParams = new Type[] { };
            ILGenerator ctorEmit = typeBuilder.DefineConstructor(
                MethodAttributes.FamANDAssem
                | MethodAttributes.Family
                | MethodAttributes.HideBySig
                | MethodAttributes.SpecialName
                | MethodAttributes.RTSpecialName,
                CallingConventions.Standard,
                ctorParams).GetILGenerator();

            // Loads this and calls the base parameterless constructor; no other initialisation is
            // emitted.
            ctorEmit.Emit(OpCodes.Ldarg_0);
            ConstructorInfo ctorBase = baseType.GetConstructor(ctorParams);
            ctorEmit.Emit(OpCodes.Call, ctorBase);
            ctorEmit.Emit(OpCodes.Ret);

            ctorParams = new Type[] { _dataDictType };
            ctorEmit = typeBuilder.DefineConstructor(
                MethodAttributes.FamANDAssem
                | MethodAttributes.Family
                | MethodAttributes.HideBySig
                | MethodAttributes.SpecialName
                | MethodAttributes.RTSpecialName,
                CallingConventions.Standard,
                ctorParams).GetILGenerator();

            ctorEmit.Emit(OpCodes.Ldarg_0);
            // Passes the single argument, here the dictionary, straight to the base constructor
            // with the same signature.
            ctorEmit.Emit(OpCodes.Ldarg_1);
            ctorBase = baseType.GetConstructor(ctorParams);
            ctorEmit.Emit(OpCodes.Call, ctorBase);
            ctorEmit.Emit(OpCodes.Ret);

            ctorParams = new Type[] { _dataRowType };
            ctorEmit = typeBuilder.DefineConstructor(
                MethodAttributes.FamANDAssem
                | MethodAttributes.Family
                | MethodAttributes.HideBySig
                | MethodAttributes.SpecialName
                | MethodAttributes.RTSpecialName,
                CallingConventions.Standard,
                ctorParams).GetILGenerator();

            ctorEmit.Emit(OpCodes.Ldarg_0);
            // Same forwarding for the DataRow constructor, which ToDynamicEntity and
            // ToObservableCollection rely on.
            ctorEmit.Emit(OpCodes.Ldarg_1);
            ctorBase = baseType.GetConstructor(ctorParams);
            ctorEmit.Emit(OpCodes.Call, ctorBase);
            ctorEmit.Emit(OpCodes.Ret);

            return typeBuilder;
        }

        /// <summary>
        /// Adds a property named after the column and typed as column.DataType, tags it with the
        /// column-name attribute, and gives it accessors that hold no field of their own. All
        /// storage is the base entity's indexer, keyed by the column name.
        /// </summary>
        private static void CreateProperty(TypeBuilder typeBuilder, DataColumn column)
        {
            Type propertyType = column.DataType;


            PropertyBuilder propertyBuilder = typeBuilder.DefineProperty(
                column.ColumnName,
                System.Reflection.PropertyAttributes.None,
                propertyType,
                Type.EmptyTypes);

            #region ATTRIBUTES


            Type[] attrCtorParams = new Type[] { typeof(String) };


            CustomAttributeBuilder attrBuilder = new CustomAttributeBuilder(
                TypeCache.DYNAMICCOLUMN_ATTRIBUTE_TYPE.GetConstructor(attrCtorParams),
                new Object[] { column.ColumnName });

            propertyBuilder.SetCustomAttribute(attrBuilder);

            #endregion ATTRIBUTES



            // The flags combine to Public (6) plus SpecialName and HasSecurity; no Virtual flag is
            // set, so the accessor is not an override. It is declared to return Object.
            MethodBuilder getMethodBuilder = typeBuilder.DefineMethod(
                "get_" + column.ColumnName,
                MethodAttributes.FamANDAssem
                | MethodAttributes.Family
                | MethodAttributes.HideBySig
                | MethodAttributes.SpecialName
                | MethodAttributes.HasSecurity,
                typeof(Object),
                Type.EmptyTypes);

            ILGenerator getIL = getMethodBuilder.GetILGenerator();
            // The stack order follows ToValue's parameters: first the Type from the type token,
            // then this[columnName], then ToValue(Type, value), and the result is cast to the
            // property type before returning.
            getIL.Emit(OpCodes.Ldtoken, propertyType);
            getIL.Emit(OpCodes.Call, _getTypeMethodInfo);
            getIL.Emit(OpCodes.Ldarg_0);
            getIL.Emit(OpCodes.Ldstr, column.ColumnName);
            getIL.Emit(OpCodes.Call, _getItemMethodInfo);
            getIL.Emit(OpCodes.Call, _toValueMethodInfo);
            getIL.Emit(OpCodes.Castclass, propertyType);
            getIL.Emit(OpCodes.Ret);

            propertyBuilder.SetGetMethod(getMethodBuilder);

            MethodBuilder setMethodBuilder = typeBuilder.DefineMethod(
                "set_" + column.ColumnName,
                MethodAttributes.FamANDAssem
                | MethodAttributes.Family
                | MethodAttributes.HideBySig
                | MethodAttributes.SpecialName
                | MethodAttributes.HasSecurity,
                null,
                new Type[] { typeof(Object) });

            // The setter pushes this, the column name and the assigned value, and calls the
            // indexer setter with no conversion; the value is stored as given.
            ILGenerator setIL = setMethodBuilder.GetILGenerator();
            setIL.Emit(OpCodes.Ldarg_0);
            setIL.Emit(OpCodes.Ldstr, column.ColumnName);
            setIL.Emit(OpCodes.Ldarg_1);
            setIL.Emit(OpCodes.Call, _setItemMethodInfo);
            setIL.Emit(OpCodes.Ret);

            propertyBuilder.SetSetMethod(setMethodBuilder);
        }




        public static Type CreateDynamicType(Type baseType, DataColumnCollection columns)
        {
            // Throws ArgumentException unless baseType is assignable to
            // TypeCache.DYNAMICENTITY_TYPE. The message is in Chinese and names the base type.
            if (!(TypeCache.DYNAMICENTITY_TYPE.IsAssignableFrom(baseType)))
            {
                throw new ArgumentException(String.Format("类型{0}必须是 DynamicEntity 的子类", baseType.Name));
            }

            // The key is computed outside the lock; only the cache access and the emitting need to
            // be serialised.
            String typeName = GetTypeName(baseType.Name, columns);

            // The lookup and the build both run under the lock, so two threads never emit the
            // same type name twice.
            lock (_lockObject)
            {
                Type objType = TryGetObjectType(typeName);
                if (null != objType)
                {
                    return objType;
                }

                TypeBuilder typeBuilder = CreateTypeBuilder(typeName, baseType);


                foreach (DataColumn column in columns)
                {
                    CreateProperty(typeBuilder, column);
                }


                // CreateType finishes the type, and only after it succeeds is the type added to
                // the cache, so a throw while building leaves no cache entry.
                objType = typeBuilder.CreateType();
                _objectTypes.Add(typeName, objType);
                return objType;
            }
        }

        /// <summary>
        /// Generic form that uses typeof(T) as the base type; T is not constrained here, so the
        /// DynamicEntity check happens at run time.
        /// </summary>
        public static Type CreateDynamicType<T>(DataColumnCollection columns)
        {
            return CreateDynamicType(typeof(T), columns);
        }

        public static DynamicEntity CreateDynamicEntity(Type baseType, DataColumnCollection columns)
        {
            // Uses the emitted parameterless constructor, so the entity starts with whatever the
            // base parameterless constructor sets up.
            return (DynamicEntity)Activator.CreateInstance(CreateDynamicType(baseType, columns));
        }

        public static T CreateDynamicEntity<T>(DataColumnCollection columns) where T : DynamicEntity
        {
            return (T)CreateDynamicEntity(typeof(T), columns);
        }

        public static T ToDynamicEntity<T>(this DataRow dataRow)
        {
            // Calls the emitted DataRow constructor with the row, using the row's table columns
            // for the type; T must derive from DynamicEntity or CreateDynamicType throws.
            return (T)Activator.CreateInstance(DynamicBuilder.CreateDynamicType<T>(dataRow.Table.Columns), dataRow);
        }
        public static T ToDynamicEntity<T>(this DataRowView dataRowView)
        {
            // Unwraps the view to its underlying DataRow and reuses the DataRow path.
            return dataRowView.Row.ToDynamicEntity<T>();
        }

        public static TelleraObservableCollection<T> ToObservableCollection<T>(this DataTable dataTable)
        {
            TelleraObservableCollection<T> vms = new TelleraObservableCollection<T>();
            // The type is built or fetched once for the table, then one instance is made per row,
            // in Rows order; an empty table still builds the type and returns an empty collection.
            Type t = DynamicBuilder.CreateDynamicType<T>(dataTable.Columns);
            foreach (DataRow row in dataTable.Rows)
            {
                T vm = (T)Activator.CreateInstance(t, row);
                vms.Add(vm);
            }
            return vms;
        }
    }
}
