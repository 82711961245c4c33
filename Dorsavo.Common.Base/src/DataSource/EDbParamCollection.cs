/*
 * Holds query parameters keyed by name, optionally owned by a DbExecutorBase. Every Add overload
 * with a name funnels into the six-argument Add. That method trims the name and refuses a Return
 * direction when the owner runs SqlText. If a parameter with the same name exists, it is updated
 * in place instead of added again. The insert, remove and clear hooks set the owner's
 * IsPropertyChanged and attach the owner to each inserted parameter, so the parameters' own
 * setters can notify it.
 */
using System;
using System.Collections.ObjectModel;
using Dorsavo.Serializers;

namespace Dorsavo.DataSource
{
    /// <summary>
    /// 参数集合
    /// </summary>
    public class EDbParamCollection : KeyedCollection<String, EDbParameter>
    {
        /// <summary>
        /// Message thrown when a Return-direction parameter is added to a collection whose executor
        /// runs SqlText.
        /// </summary>
        private static String SParamDirError = "业务类型为 [SqlText] 时，参数方向不能为 [Return]！";

        /// <summary>
        /// 构造函数
        /// </summary>
        public EDbParamCollection()
            : base(StringComparer.CurrentCultureIgnoreCase)
        {
        }
        /// <summary>
        /// 构造函数
        /// </summary>
        internal EDbParamCollection(DbExecutorBase executor)
        {
            // No comparer is passed here, so the base key lookup uses the default, case-sensitive
            // string comparison, while IndexOf always compares case-insensitively.
            Executor = executor;
        }

        /// <summary>
        /// 拥有者
        /// </summary>
        public DbExecutorBase Executor { get; private set; }


        /// <summary>
        /// 参数名
        /// </summary>
        /// <param name="name">可包含@符号</param>
        public Int32 IndexOf(String name)
        {
            // Linear scan with current-culture, case-insensitive comparison; returns the first
            // match, or -1 when nothing matches or the collection is empty.
            for (Int32 i = 0; i < Count; i++)
            {
                if (String.Compare(this[i].Name, name, StringComparison.CurrentCultureIgnoreCase) == 0)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// 添加参数
        /// </summary>
        public Int32 Add(EDbParameter parameter)
        {
            // Applies the same Return-direction rule as the six-argument Add but does not merge
            // duplicates; the base KeyedCollection rejects a second item with an equal key.
            // Returns the new item's index.
            if (Executor != null && Executor.BusinessType == BusinessType.SqlText && parameter.Direction == ParamDir.Return)
            {
                throw new TelleraException(SParamDirError);
            }

            base.Add(parameter);
            return Count - 1;
        }
        /// <summary>
        /// 添加参数，数据类型由值决定
        /// </summary>
        public EDbParameter Add(String name, Object value)
        {
            // Uses GeneralDbType.Auto, size 0, scale 0 and Input direction, leaving the type to be
            // taken from the value.
            return Add(name, GeneralDbType.Auto, 0, 0, value, ParamDir.Input);
        }
        /// <summary>
        /// 添加参数
        /// </summary>
        public EDbParameter Add(String name, GeneralDbType dbType)
        {
            return Add(name, dbType, 0, 0, null, ParamDir.Input);
        }
        /// <summary>
        /// 添加参数
        /// </summary>
        public EDbParameter Add(String name, GeneralDbType dbType, Object value)
        {
            return Add(name, dbType, 0, 0, value, ParamDir.Input);
        }
        /// <summary>
        /// 添加参数
        /// </summary>
        public EDbParameter Add(String name, GeneralDbType dbType, Int32 size, Object value)
        {
            return Add(name, dbType, size, 0, value, ParamDir.Input);
        }
        /// <summary>
        /// 添加参数
        /// </summary>
        public EDbParameter Add(String name, GeneralDbType dbType, Int32 size, Object value, ParamDir direction)
        {
            return Add(name, dbType, size, 0, value, direction);
        }

        /// <summary>
        /// 添加参数
        /// </summary>
        public EDbParameter Add(String name, GeneralDbType dbType, Int32 size, Byte scale, Object value, ParamDir direction)
        {
            // The name must not be null; trimming happens before the duplicate search, so " @id "
            // and "@id" count as the same parameter.
            name = name.Trim();

            if (Executor != null && Executor.BusinessType == BusinessType.SqlText && direction == ParamDir.Return)
            {
                throw new TelleraException(SParamDirError);
            }


            // Example: with "@Id" already present, Add(" @id ", ...) trims the name to "@id", and
            // IndexOf finds "@Id" case-insensitively. The existing object is then updated, its
            // Name stays "@Id", and the same object is returned.
            Int32 dupIndex = IndexOf(name);
            EDbParameter param;
            if (dupIndex == -1)
            {
                param = new EDbParameter(name, dbType, size, scale, value, direction);
                base.Add(param);
            }
            else
            {
                param = this[dupIndex];
                // These setters also notify the parameter's own Executor when it has one;
                // IsPropertyChanged is set below regardless of whether any value actually changed.
                param.DbType = dbType;
                param.Size = size;
                param.Scale = scale;
                param.Value = value;
                param.Direction = direction;

                if (Executor != null) Executor.IsPropertyChanged = true;
            }
            return param;
        }

        /// <summary>
        /// Items are keyed by their Name as it was when they were inserted.
        /// </summary>
        protected override String GetKeyForItem(EDbParameter item)
        {
            return item.Name;
        }
        protected override void ClearItems()
        {
            base.ClearItems();
            if (Executor != null) Executor.IsPropertyChanged = true;
        }
        protected override void InsertItem(Int32 index, EDbParameter item)
        {
            base.InsertItem(index, item);
            // Attaching the executor after insertion lets later DbType, Size and Value changes on
            // the parameter flag the same executor.
            item.Executor = Executor;
            if (Executor != null) Executor.IsPropertyChanged = true;
        }
        protected override void RemoveItem(Int32 index)
        {
            base.RemoveItem(index);
            if (Executor != null) Executor.IsPropertyChanged = true;
        }
    }
}
