/*
 * Root of a rule expression. It keeps the lookup context given to the constructor (condition tags,
 * the table of all expressions, custom results and which result kinds to show), an ordered list of
 * ExprGroup items, and the FalseResult for when no group matches. Every child holds this model and
 * sets IsModified whenever one of its properties or lists changes. Only SaveToStream and
 * ReadFromStream clear the flag, after a full pass over the header fields, the groups and
 * FalseResult.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dorsavo.Collections;
using Dorsavo.DataEntity;
using Dorsavo.Serializers;
using Dorsavo.Utils;

namespace Dorsavo.DynamicExprs
{
    /// <summary>
    /// 规则表达式实体类
    /// </summary>
    public class ExprModel : NotifyBase
    {
        #region 私有字段

        private string _exprName;
        private string _remark;

        #endregion //私有字段

        #region 构造函数

        /// <summary>
        /// 构造一个新的规则表达式实体类
        /// </summary>
        /// <param name="leftConditionTags">条件变量列表</param>
        /// <param name="allExprTable">所有的规则表达式</param>
        /// <param name="customResults">AP自定义结果列表</param>
        /// <param name="resultShowItems">结果判定项显示列表</param>
        public ExprModel(string exprId, List<TextValueItem> leftConditionTags, TelleraDataTable allExprTable, List<TextValueItem> customResults, string customName, List<ResultTypes> resultShowItems)
        {
            this.LeftConditionTags = leftConditionTags;
            this.AllExprTable = allExprTable;
            this.CustomResults = customResults;
            this.CustomName = customName;
            this.ResultShowItems = resultShowItems;

            // The groups and FalseResult are created last, after the context lists are stored.
            this.SelfInit(exprId);
        }

        /// <summary>
        /// The seed group is added before the handler is subscribed, so a new model starts with one
        /// group and IsModified false.
        /// </summary>
        private void SelfInit(string exprId)
        {
            this.ExprId = exprId;

            this.Items = new TelleraObservableCollection<ExprGroup>();
            this.Items.Add(new ExprGroup(this));
            this.Items.CollectionChanged += Items_CollectionChanged;
            this.FalseResult = new ExprResult(this);
        }

        /// <summary>
        /// On Add, only NewItems[0] is pointed back at this model. Every list change sets
        /// IsModified.
        /// </summary>
        private void Items_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
            {
                (e.NewItems[0] as ExprGroup).Model = this;
            }

            this.IsModified = true;
        }

        #endregion

        #region 公开属性

        public List<TextValueItem> LeftConditionTags { get; private set; }

        public TelleraDataTable AllExprTable { get; private set; }

        public List<TextValueItem> CustomResults { get; private set; }

        public string CustomName { get; private set; }

        public List<ResultTypes> ResultShowItems { get; private set; }

        /// <summary>
        /// ExprId, SysId and CategoryName are plain properties, so setting them does not touch
        /// IsModified.
        /// </summary>
        public string ExprId { get; set; }

        public int SysId { get; set; }

        public string CategoryName { get; set; }

        public string ExprName
        {
            get { return _exprName; }
            set
            {
                _exprName = value;
                this.IsModified = true;
                OnPropertyChanged("ExprName");
            }
        }

        public string Remark
        {
            get { return _remark; }
            set 
            { 
                _remark = value;
                this.IsModified = true;
                OnPropertyChanged("Remark");
            }
        }

        public TelleraObservableCollection<ExprGroup> Items { get; private set; }

        public ExprResult FalseResult { get; private set; }

        /// <summary>
        /// Children in this assembly set this flag through the internal setter.
        /// </summary>
        public bool IsModified { get; internal set; }

        #endregion

        #region 公开方法



        /// <summary>
        /// The stream holds ExprId, SysId, CategoryName, ExprName, Remark, the group count, each
        /// group and then FalseResult. The flag is cleared only after every write has returned, so
        /// a write that throws leaves it set.
        /// </summary>
        public override void SaveToStream(Stream stream)
        {
            base.SaveToStream(stream);
            StoreBase.WriteString(stream, this.ExprId);
            StoreBase.WriteInt(stream, this.SysId);
            StoreBase.WriteString(stream, this.CategoryName);
            StoreBase.WriteString(stream, this.ExprName);
            StoreBase.WriteString(stream, this.Remark);
            StoreBase.WriteInt(stream, this.Items.Count);
            foreach (var item in this.Items)
            {
                item.SaveToStream(stream);
            }
            this.FalseResult.SaveToStream(stream);
           this.IsModified = false;
        }

        public override void ReadFromStream(Stream stream)
        {
            base.ReadFromStream(stream);
            this.ExprId = StoreBase.ReadString(stream);
            this.SysId = StoreBase.ReadInt(stream);
            this.CategoryName = StoreBase.ReadString(stream);
            // These two go through setters that set IsModified, as do the clear and the child
            // reads below. The last line of the method resets the flag.
            this.ExprName = StoreBase.ReadString(stream);
            this.Remark = StoreBase.ReadString(stream);

            this.Items.Clear();
            int count = StoreBase.ReadInt(stream);
            for (int i = 0; i < count; i++)
            {
                // Each new group comes with a seed item, which its own ReadFromStream clears
                // before it reads.
                ExprGroup group = new ExprGroup(this);
                group.ReadFromStream(stream);
                this.Items.Add(group);
            }
            this.FalseResult.ReadFromStream(stream);

           this.IsModified = false;
        }

        #endregion
    }



}
