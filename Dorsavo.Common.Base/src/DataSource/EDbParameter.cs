/*
 * Describes one query parameter: name, general db type, size, scale, value and direction. The
 * DbType and Size setters together keep one rule: a String or AnsiString type with size
 * Int32.MaxValue is stored as Text. The Value setter raises any DateTime below
 * DateUtils.DbMinValue to that minimum and drops the time part for Date parameters. When an
 * executor is attached, changes set its IsPropertyChanged or IsValueChanged flag. The fields are
 * serialised in a fixed order through IStoreBase.
 */
using System;
using Dorsavo.Utils;
using System.IO;
using Dorsavo.Serializers;

namespace Dorsavo.DataSource
{
    /// <summary>
    /// 查詢語句的參數
    /// </summary>
    public class EDbParameter : IStoreBase
    {
        /// <summary>
        /// Backing fields for the properties whose setters carry rules; the setters write these
        /// fields directly.
        /// </summary>
        private GeneralDbType _dbType;
        private Int32 _size;
        private Object _value;

        /// <summary>
        /// 构造函数
        /// </summary>
        public EDbParameter()
        {
        }
        /// <summary>
        /// 构造函数
        /// </summary>
        public EDbParameter(String name, GeneralDbType dbType)
            : this(name, dbType, 0, 0, null, ParamDir.Input)
        {
        }
        /// <summary>
        /// 构造函数
        /// </summary>
        public EDbParameter(String name, GeneralDbType dbType, Object value)
            : this(name, dbType, 0, 0, value, ParamDir.Input)
        {
        }
        /// <summary>
        /// 构造函数
        /// </summary>
        public EDbParameter(String name, GeneralDbType dbType, Int32 size, Object value)
            : this(name, dbType, size, 0, value, ParamDir.Input)
        {
        }
        /// <summary>
        /// 构造函数
        /// </summary>
        public EDbParameter(String name, GeneralDbType dbType, Int32 size, Object value, ParamDir direction)
            : this(name, dbType, size, 0, value, direction)
        {
        }
        /// <summary>
        /// 构造函数
        /// </summary>
        public EDbParameter(String name, GeneralDbType dbType, Int32 size, Byte scale, Object value, ParamDir direction)
        {
            // Assignment order matters: DbType is set before Size so the MaxValue-to-Text rule can
            // see the type, and before Value so Date truncation applies. Executor is still null
            // here, so no flags are set.
            Name = name;
            DbType = dbType;
            Size = size;
            Scale = scale;
            // Stops a ParamDir from being taken as the value. For example, Add(name, dbType,
            // ParamDir.Output) binds to the overload whose third argument is the value.
            if (value is ParamDir)
            {
                throw new TelleraException("参数值不能为 ParamDir，是否代码错误？");
            }

            Value = value;

            Direction = direction;
        }


        /// <summary>
        /// Set by EDbParamCollection when the parameter is inserted; it stays null for parameters
        /// that belong to no collection.
        /// </summary>
        internal DbExecutorBase Executor { get; set; }



        /// <summary>
        /// 參數名，不可爲空
        /// </summary>
        public String Name { get; internal set; }

        /// <summary>
        /// 參數類型
        /// </summary>
        public GeneralDbType DbType
        {
            get { return _dbType; }
            set
            {
                // An unchanged type is a no-op. If Size is already Int32.MaxValue, setting String
                // or AnsiString stores Text instead, and IsPropertyChanged is set on the executor.
                if (_dbType != value)
                {
                    _dbType = value;
                    if (_size == Int32.MaxValue)
                    {
                        if (_dbType == GeneralDbType.AnsiString || _dbType == GeneralDbType.String)
                        {
                            _dbType = GeneralDbType.Text;
                        }
                    }
                    if (Executor != null) Executor.IsPropertyChanged = true;
                }
            }
        }

        /// <summary>
        /// 設置或獲取參數的大小，對於 nvarchar 時用 int.MaxValue 表示 nvarchar(MAX)
        /// </summary>
        public Int32 Size
        {
            get { return _size; }
            set
            {
                // Mirrors the DbType rule from the other side: setting Size to Int32.MaxValue
                // while the type is String or AnsiString turns the type into Text. Size changes
                // set IsValueChanged, not IsPropertyChanged.
                if (_size != value)
                {
                    _size = value;
                    if (_size == Int32.MaxValue)
                    {
                        if (_dbType == GeneralDbType.AnsiString || _dbType == GeneralDbType.String)
                        {
                            _dbType = GeneralDbType.Text;
                        }
                    }
                    if (Executor != null) Executor.IsValueChanged = true;
                }
            }
        }

        /// <summary>
        /// 指定參數值的小數位數
        /// </summary>
        public Byte Scale { get; set; }

        /// <summary>
        /// 參數值
        /// </summary>
        public Object Value
        {
            get { return _value; }
            set
            {
                // DateTime values earlier than DateUtils.DbMinValue are raised to it. The Date
                // truncation uses DbType as it is at assignment time, so changing DbType later
                // does not re-truncate a value already stored.
                if (value is DateTime)
                {
                    DateTime v = (DateTime)value;
                    if (v < DateUtils.DbMinValue) v = DateUtils.DbMinValue;
                    if (DbType == GeneralDbType.Date)
                    {
                        v = v.Date;
                    }
                    value = v;
                }

                // != on Object compares references, so assigning a newly boxed number equal to the
                // current one still counts as a change and sets IsValueChanged.
                if (_value != value)
                {
                    _value = value;
                    if (Executor != null) Executor.IsValueChanged = true;
                }
            }
        }

        /// <summary>
        /// 參數方向
        /// </summary>
        public ParamDir Direction { get; set; }

        #region IStoreBase 成员

        /// <summary>
        /// Writes name, type, size, scale, value and direction in this order; ReadFromStream reads
        /// the same order.
        /// </summary>
        void IStoreBase.SaveToStream(Stream stream)
        {
            StoreBase.WriteString(stream, this.Name);
            StoreBase.WriteInt(stream, (Int32)this.DbType);
            StoreBase.WriteInt(stream, this.Size);
            StoreBase.WriteByte(stream, this.Scale);
            StoreBase.WriteValue(stream, this.Value);
            StoreBase.WriteInt(stream, (Int32)this.Direction);
        }

        void IStoreBase.ReadFromStream(Stream stream)
        {
            this.Name = StoreBase.ReadString(stream);
            // Reading goes through the setters, so the type is restored before size and value, and
            // the Text promotion and Date truncation rules apply again on load.
            this.DbType = (GeneralDbType)StoreBase.ReadInt(stream);
            this.Size = StoreBase.ReadInt(stream);
            this.Scale = StoreBase.ReadByte(stream);
            this.Value = StoreBase.ReadValue(stream, (object)null);
            this.Direction = (ParamDir)StoreBase.ReadInt(stream);
        }

        #endregion
    }
}
