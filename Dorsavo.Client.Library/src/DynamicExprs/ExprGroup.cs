/*
 * One group of conditions in a rule expression. It holds a list of ExprItem conditions and the
 * TrueResult that applies when they match, and it belongs to one ExprModel. Changes to its item
 * list mark the model as modified. Saving writes the base data, the item count, each item and then
 * TrueResult, and reading consumes them in the same order.
 */
using System;
using System.Linq;
using Dorsavo.Serializers;
using System.IO;
using Dorsavo.Collections;
using System.Collections.Specialized;

namespace Dorsavo.DynamicExprs
{
    /// <summary>
    /// 规则表达式之组合实体类
    /// </summary>
    public class ExprGroup : NotifyBase
    {
        #region 构造函数

        /// <summary>
        /// 构造一个新的规则表达式之组合实体类
        /// </summary>
        /// <param name="model">规则表达式实体类</param>
        public ExprGroup(ExprModel model)
        {
            // The model is stored before the seed item and result are built, since both of them
            // need it.
            this.Model = model;

            // The seed item is added before the handler is subscribed, so a new group starts with
            // one condition and does not set IsModified.
            this.Items = new TelleraObservableCollection<ExprItem>();
            this.Items.Add(new ExprItem(model));
            this.Items.CollectionChanged += Items_CollectionChanged;
            this.TrueResult = new ExprResult(model);
        }

        /// <summary>
        /// On Add, only NewItems[0] gets this group's model. Every action, including Clear and
        /// Remove, sets IsModified.
        /// </summary>
        void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                (e.NewItems[0] as ExprItem).Model = this.Model;
            }
            this.Model.IsModified = true;
        }

        #endregion

        #region 公开属性

        /// <summary>
        /// 规则表达式实体类
        /// </summary>
        public ExprModel Model { get; internal set; }

        /// <summary>
        /// 子项集合
        /// </summary>
        public TelleraObservableCollection<ExprItem> Items { get; private set; }

        /// <summary>
        /// 右边的表达式结果实体类
        /// </summary>
        public ExprResult TrueResult { get; private set; }

        #endregion

        #region 公开方法

        /// <summary>
        /// The order written here must match the order ReadFromStream consumes.
        /// </summary>
        public override void SaveToStream(Stream stream)
        {
            base.SaveToStream(stream);
            StoreBase.WriteInt(stream, this.Items.Count);
            foreach (var item in this.Items)
            {
                item.SaveToStream(stream);
            }
            this.TrueResult.SaveToStream(stream);
        }

        public override void ReadFromStream(Stream stream)
        {
            base.ReadFromStream(stream);
            // Clear drops the seed item made by the constructor. It also fires the handler, so the
            // model is flagged as modified until ExprModel.ReadFromStream resets the flag.
            this.Items.Clear();
            int count = StoreBase.ReadInt(stream);
            for (int i = 0; i < count; i++)
            {
                // Each item is built with this model before it is read, because its setters write
                // Model.IsModified while it loads.
                ExprItem item = new ExprItem(this.Model);
                item.ReadFromStream(stream);
                this.Items.Add(item);
            }
            this.TrueResult.ReadFromStream(stream);
        }

        #endregion
    }
}
