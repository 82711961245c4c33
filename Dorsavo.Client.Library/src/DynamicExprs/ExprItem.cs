/*
 * One condition in a rule expression: an opening bracket, a left operand, a comparison operator, a
 * right operand with its data type, a closing bracket, and the logical operator that joins it to
 * the next condition. Each setter marks the owning ExprModel as modified, so Model must be set
 * before any property is assigned. CompOperator and DataType first raise PropertyChanging, and a
 * listener can cancel the change. Saving and reading walk the fields in one fixed order and go
 * through the setters on read.
 */
using Dorsavo.Serializers;
using System.IO;
using Dorsavo.DataEntity;

namespace Dorsavo.DynamicExprs
{
    /// <summary>
    /// 规则表达式之项实体类
    /// </summary>
    public class ExprItem : NotifyBase, ITelleraNotifyPropertyChanging
    {
        #region 私有字段

        /// <summary>
        /// The data type has no initializer, so it starts as the enum's zero value.
        /// </summary>
        private DataTypes _dataType;
        private string _brackets1 = "";
        private string _conditionLeft = "";
        /// <summary>
        /// A new condition starts as an "==" comparison joined to the next one by "or".
        /// </summary>
        private string _compOperator = "==";
        private string _conditionRight = "";
        private string _brackets2 = "";
        private string _logicalOperator = "or";

        #endregion //私有字段

        #region 构造函数

        /// <summary>
        /// 构造一个新的规则表达式之项实体类
        /// </summary>
        /// <param name="model">规则表达式实体类</param>
        public ExprItem(ExprModel model)
        {
            this.Model = model;
        }

        #endregion

        #region 公开属性

        /// <summary>
        /// 规则表达式实体类
        /// </summary>
        public ExprModel Model { get; internal set; }

        public string Brackets1
        {
            get { return _brackets1; }
            set
            {
                _brackets1 = value;
                this.Model.IsModified = true;
                OnPropertyChanged("Brackets1");
            }
        }

        public string ConditionLeft
        {
            get { return _conditionLeft; }
            set
            {
                _conditionLeft = value;
                this.Model.IsModified = true;
                OnPropertyChanged("ConditionLeft");
            }
        }

        /// <summary>
        /// Nothing happens when the value is unchanged. When a listener cancels, the field keeps
        /// its old value, yet PropertyChanged still fires so that bound views read the kept value
        /// again.
        /// </summary>
        public string CompOperator
        {
            get { return _compOperator; }
            set
            {
                if (value != _compOperator)
                {
                    if (OnPropertyChanging("CompOperator", _dataType, value))
                    {
                        _compOperator = value;
                        this.Model.IsModified = true;
                    }

                    OnPropertyChanged("CompOperator");
                }
            }
        }

        public string ConditionRight
        {
            get { return _conditionRight; }
            set
            {
                _conditionRight = value;
                this.Model.IsModified = true;
                OnPropertyChanged("ConditionRight");
            }
        }

        /// <summary>
        /// The same pattern as CompOperator: a cancel from PropertyChanging leaves the type
        /// unchanged, but PropertyChanged is still raised.
        /// </summary>
        public DataTypes DataType
        {
            get { return _dataType; }
            set
            {
                if (value != _dataType)
                {
                    if (OnPropertyChanging("DataType", _dataType, value))
                    {
                        _dataType = value;
                        this.Model.IsModified = true;
                    }

                    OnPropertyChanged("DataType");
                }
            }
        }

        public string Brackets2
        {
            get { return _brackets2; }
            set
            {
                _brackets2 = value;
                this.Model.IsModified = true;
                OnPropertyChanged("Brackets2");
            }
        }

        public string LogicalOperator
        {
            get { return _logicalOperator; }
            set
            {
                _logicalOperator = value;
                this.Model.IsModified = true;
                OnPropertyChanged("LogicalOperator");
            }
        }

        #endregion

        #region 事件

        /// <summary>
        /// 实体的某个属性将要发生改变时发生
        /// </summary>
        public event TelleraPropertyChangingEventHandler PropertyChanging;

        #endregion

        #region 受保护方法

        /// <summary>
        /// With no subscribers the change is allowed. Otherwise the change goes ahead only if no
        /// handler set IsCancel.
        /// </summary>
        protected virtual bool OnPropertyChanging(string propertyName, object oldValue, object oldNewValue)
        {
            if (this.PropertyChanging != null)
            {
                TelleraPropertyChangingEventArgs e = new TelleraPropertyChangingEventArgs(propertyName, oldValue, oldNewValue);
                this.PropertyChanging(this, e);
                return !e.IsCancel;
            }

            return true;
        }


        #endregion //受保护方法

        #region 公开方法

        /// <summary>
        /// DataType is written as an int between ConditionRight and Brackets2. ReadFromStream must
        /// use exactly this order.
        /// </summary>
        public override void SaveToStream(Stream stream)
        {
            base.SaveToStream(stream);
            StoreBase.WriteString(stream, this.Brackets1);
            StoreBase.WriteString(stream, this.ConditionLeft);
            StoreBase.WriteString(stream, this.CompOperator);
            StoreBase.WriteString(stream, this.ConditionRight);
            StoreBase.WriteInt(stream, (int)this.DataType);
            StoreBase.WriteString(stream, this.Brackets2);
            StoreBase.WriteString(stream, this.LogicalOperator);
        }

        /// <summary>
        /// Reading goes through the property setters, so each field marks the model as modified. A
        /// PropertyChanging listener can also cancel a loaded operator or type here.
        /// </summary>
        public override void ReadFromStream(Stream stream)
        {
            base.ReadFromStream(stream);
            this.Brackets1 = StoreBase.ReadString(stream);
            this.ConditionLeft = StoreBase.ReadString(stream);
            this.CompOperator = StoreBase.ReadString(stream);
            this.ConditionRight = StoreBase.ReadString(stream);
            this.DataType = (DataTypes)StoreBase.ReadInt(stream);
            this.Brackets2 = StoreBase.ReadString(stream);
            this.LogicalOperator = StoreBase.ReadString(stream);
        }

        #endregion
    }
}
