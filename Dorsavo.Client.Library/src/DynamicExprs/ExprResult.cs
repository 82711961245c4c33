/*
 * The outcome side of a rule expression: a result type, a result value and a remark. ExprGroup
 * holds one as TrueResult and ExprModel holds one as FalseResult. Each setter marks the owning
 * model as modified, and the values are written and read in the order type, value, remark.
 */
using Dorsavo.Serializers;
using Dorsavo.DataEntity;
using System.IO;

namespace Dorsavo.DynamicExprs
{
    /// <summary>
    /// 规则表达式结果实体类
    /// </summary>
    public class ExprResult : NotifyBase
    {
        #region 私有字段

        private ResultTypes _resultType;
        /// <summary>
        /// A new result starts with the string form of LogicalValue.False as its value.
        /// </summary>
        private string _resultValue = LogicalValue.False.ToString();
        private string _remark;

        #endregion //私有字段

        #region 构造函数

        /// <summary>
        /// 构造一个新的规则表达式结果实体类
        /// </summary>
        /// <param name="model">规则表达式实体类</param>
        public ExprResult(ExprModel model)
        {
            this.Model = model;
        }

        #endregion

        #region 公开属性

        /// <summary>
        /// 规则表达式实体类
        /// </summary>
        public ExprModel Model { get; private set; }

        public ResultTypes ResultType
        {
            get { return _resultType; }
            set 
            { 
                _resultType = value;
                this.Model.IsModified = true;
                OnPropertyChanged("ResultType"); 
            }
        }

        public string ResultValue
        {
            get { return _resultValue; }
            set
            {
                _resultValue = value;
                this.Model.IsModified = true;
                OnPropertyChanged("ResultValue");
            }
        }

        public string Remark
        {
            get { return _remark; }
            set
            {
                _remark = value;
                this.Model.IsModified = true;
                OnPropertyChanged("Remark");
            }
        }
        #endregion

        #region 公开方法

        /// <summary>
        /// ResultType is written as an int before the two strings, and ReadFromStream reads them
        /// back in that order.
        /// </summary>
        public override void SaveToStream(Stream stream)
        {
            base.SaveToStream(stream);
            StoreBase.WriteInt(stream, (int)this.ResultType);
            StoreBase.WriteString(stream, this.ResultValue);
            StoreBase.WriteString(stream, this.Remark);
        }



        /// <summary>
        /// Reading goes through the setters, so loading a result sets the model's IsModified flag.
        /// </summary>
        public override void ReadFromStream(Stream stream)
        {
            base.ReadFromStream(stream);
            this.ResultType = (ResultTypes)StoreBase.ReadInt(stream);
            this.ResultValue = StoreBase.ReadString(stream);
            this.Remark = StoreBase.ReadString(stream);
        }

        #endregion
    }
}
