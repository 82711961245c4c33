/*
 * A named, serializable value with a fallback: Value returns the explicitly set value or, when
 * that is null, DefaultValue. The name lets it live in a keyed collection, Assign copies another
 * variable's state, and RestoreDefault resets it. Save and read handle the base part and then five
 * values in a fixed order. They store the raw set value rather than Value, so the fallback
 * survives a round trip.
 */
namespace Dorsavo.DynamicConfigs
{
    using System.ComponentModel;
    using System.IO;
    using Dorsavo.Common;
    using Dorsavo.Serializers;

    /// <summary>
    /// 配置变量
    /// </summary>
    [Description("配置变量")]
    public class ConfigVariable : StoreBase, INamedObject
    {
        /// <summary>
        /// Null means not set; setting Value to null makes the getter fall back to DefaultValue
        /// again.
        /// </summary>
        private object _value;

        public ConfigVariable()
            : base()
        {
        }

        public ConfigVariable(string name)
        {
            this.Name = name;
        }

        #region INamedObject 成员
        /// <summary>
        /// 变量名称
        /// </summary>
        [Description("变量名称")]
        public string Name { get; set; }

        /// <summary>
        /// DisplayName always mirrors Name, and assignments to it are ignored.
        /// </summary>
        public string DisplayName
        {
            get { return this.Name; }
            set {  }
        }
        #endregion

        /// <summary>
        /// 值
        /// </summary>
        [Description("变量值")]
        public object Value 
        {
            // Example: with DefaultValue 10 and nothing set, Value returns 10; after Value = 3 it
            // returns 3.
            get { return this._value ?? this.DefaultValue; }
            set
            {
                this._value = value;
            }
        }

        /// <summary>
        /// 缺省值
        /// </summary>
        [Description("缺省值")]
        public object DefaultValue { get; set; }

        /// <summary>
        /// 描述
        /// </summary>
        [Description("描述")]
        public string Description { get; set; }

        /// <summary>
        /// 是否是系统级变量。如果是, 用户不可修改
        /// </summary>
        [Description("指示是否是系统级变量。如果是, 用户不可修改")]
        public bool IsSystem { get; set; }

        /// <summary>
        /// 恢复缺省
        /// </summary>
        protected override void RestoreDefault(bool isCreated)
        {
            base.RestoreDefault(isCreated);
            // Clearing the backing field leaves no explicit value, and with DefaultValue also
            // null, Value reads as null.
            this._value = null;
            this.DefaultValue = null;
            this.Description = "";
            this.IsSystem = false;
        }

        public override void Assign(StoreBase sender)
        {
            base.Assign(sender);
            // A sender of another StoreBase type gets only its base part copied; the fields below
            // stay as they were.
            ConfigVariable source = sender as ConfigVariable;
            if (source == null)
            {
                return;
            }

            // Copying the backing field instead of Value keeps an unset source unset, so this
            // variable also falls back to the DefaultValue copied next.
            this._value = source._value;
            this.DefaultValue = source.DefaultValue;
            this.Description = source.Description;
            this.IsSystem = source.IsSystem;
        }

        /// <summary>
        /// 保存到流中
        /// </summary>
        /// <param name="stream"></param>
        public override void SaveToStream(Stream stream)
        {
            base.SaveToStream(stream);
            // The name is the collection's key, so it travels with the value.
            StoreBase.WriteValue(stream, this.Name);
            StoreBase.WriteValue(stream, this._value);
            StoreBase.WriteValue(stream, this.DefaultValue);
            StoreBase.WriteValue(stream, this.Description);
            StoreBase.WriteValue(stream, this.IsSystem);
        }

        /// <summary>
        /// 从流中读取
        /// </summary>
        /// <param name="stream"></param>
        public override void ReadFromStream(Stream stream)
        {
            base.ReadFromStream(stream);
            // Each read must match the write order in SaveToStream: name, raw value, default,
            // description, system flag.
            this.Name = StoreBase.ReadValue(stream, this.Name);
            this._value = StoreBase.ReadValue(stream, this._value);
            this.DefaultValue = StoreBase.ReadValue(stream, this.DefaultValue);
            this.Description = StoreBase.ReadValue(stream, this.Description);
            this.IsSystem = StoreBase.ReadValue(stream, this.IsSystem);
        }
    }
}
