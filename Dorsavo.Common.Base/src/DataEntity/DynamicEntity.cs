/*
 * Holds a record as a case-insensitive name-to-value dictionary with change tracking, optionally
 * mirrored into a DataRow. Writes through the indexer go to SetPropertyValue and then
 * OnPropertyChanging, which can veto them; an accepted write updates the dictionary and the
 * DataRow. Outside BeginInit/EndInit the first prior value of each property is kept in the origin
 * dictionary, PropertyChanged is raised, and RowState moves to Modified. AcceptChanges discards
 * the origins and pushes the values into the DataRow, while RejectChanges restores them.
 * SaveToStream and ReadFromStream write and read the values, row state and Tag in the same order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using Dorsavo.Utils;
using System.IO;
using Dorsavo.Serializers;
using IronPython.Runtime;
using System.Runtime.CompilerServices;
using System.Reflection.Emit;
using System.Linq;
using Dorsavo.Collections;
using Dorsavo.DataSource;

namespace Dorsavo.DataEntity
{
    /// <summary>
    /// 动态实体基类
    /// </summary>
    public abstract class DynamicEntity : IDynamicEntity, ITelleraNotifyPropertyChanging, INotifyPropertyChanged, ISupportInitialize, ICloneable, IStoreBase
    {
        /// <summary>
        /// 动态属性容器
        /// </summary>
        private Dictionary<string, object> _dataCurrent;
        /// <summary>
        /// 动态属性原始值容器，用于变更跟踪
        /// 如果原始值容器为空，则使用当前值
        /// </summary>
        private Dictionary<string, object> _dataOrigin;

        /// <summary>
        /// Tag is written by SaveToStream and copied by Clone. LocalTag is neither; it travels to
        /// and from an TelleraDataRow instead.
        /// </summary>
        private object _tag;
        private object _localTag;
        /// <summary>
        /// Checked by OnPropertyChanging; while set, every property write is refused.
        /// </summary>
        private bool _isReadOnly;
        
        public DynamicEntity()
            : this((Dictionary<string, object>)null)
        { }

        /// <summary>
        /// Every entity, including one loaded from a DataRow, starts as Unchanged.
        /// </summary>
        private System.Data.DataRowState _rowState = DataRowState.Unchanged;
        public DynamicEntity(Dictionary<string, object> source)
        {
            if (source == null)
            {
                // Keys are compared case-insensitively under the current culture, so "Name" and
                // "NAME" address the same value; the origin dictionary uses the same comparer.
                _dataCurrent = new Dictionary<string, object>(StringComparer.CurrentCultureIgnoreCase);
            }
            else
            {
                // Copies the source entries into a new dictionary, so later writes to the entity
                // do not add keys to source.
                _dataCurrent = new Dictionary<string, object>(source, StringComparer.CurrentCultureIgnoreCase);
            }
        }

        public DynamicEntity(DataRow row)
            : this(row == null ? null : row.ToDictionary())
        {
            // Runs after the dictionary is filled; a null row gives an entity with no values and
            // no DataRow.
            if (row != null)
            {
                this.DataRow = row;
                if (row is TelleraDataRow)
                {
                    this.LocalTag = (row as TelleraDataRow).LocalTag;
                }
            }
        }

        /// <summary>
        /// 关联的DataRow
        /// </summary>
        public DataRow DataRow
        {
            get;
            private set;
        }

        /// <summary>
        /// 动态属性容器
        /// </summary>
        public Dictionary<string, object> DataDict
        {
            // Returns the live dictionary; writing to it directly skips veto, change tracking,
            // events and the DataRow.
            get
            {
                return _dataCurrent;
            }
            private set
            {
                _dataCurrent = value;
            }
        }

        /// <summary>
        /// 动态属性原始值容器，用于变更跟踪
        /// </summary>
        protected internal Dictionary<string, object> DataOrigin
        {
            get
            {
                return _dataOrigin;
            }
        }

        /// <summary>
        /// 从动态属性容器获取值
        /// </summary>
        public object this[string propertyName]
        {
            // A missing name reads as null.
            get
            {
                return GetPropertyValue(propertyName);
            }
            set
            {
                SetPropertyValue(propertyName, value);
            }
        }

        /// <summary>
        /// 记录状态
        /// </summary>
        public DataRowState RowState
        {
            get { return _rowState; }
            // Values combine as DataRowState bit flags; see SetModifiedState.
            internal set { _rowState = value; }
        }

        /// <summary>
        /// 应用程序级自定义Tag
        /// </summary>
        public object Tag
        {
            get
            {
                return _tag;
            }
            set
            {
                // Raises PropertyChanged only; a Tag change touches neither RowState nor the
                // origin values.
                _tag = value;
                this.OnInternalPropertyChanged("Tag");
            }
        }

        public object LocalTag
        {
            get { return _localTag; }
            set 
            { 
                _localTag = value;
                this.OnInternalPropertyChanged("LocalTag");
            }
        }

        /// <summary>
        /// 只读
        /// </summary>
        public bool IsReadOnly
        {
            get { return _isReadOnly; }
            set { _isReadOnly = value; }
        }

        /// <summary>
        /// 父实体
        /// </summary>
        public IDynamicEntity ParentEntity
        {
            get;
            private set;
        }

        /// <summary>
        /// Created lazily by Children, so the handler is attached exactly once.
        /// </summary>
        private TelleraObservableCollection<IDynamicEntity> _children;
        /// <summary>
        /// 孩子实体
        /// </summary>
        public TelleraObservableCollection<IDynamicEntity> Children
        {
            get
            {
                if (_children == null)
                {
                    _children = new TelleraObservableCollection<IDynamicEntity>();
                    _children.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(Children_CollectionChanged);
                }
                return _children;
            }
        }

        private void Children_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Each added or removed item must be a DynamicEntity, since the loops cast to it.
            // Replace runs both blocks: the new items get this entity as parent and the old ones
            // lose it.
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add || e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Replace)
            {
                foreach (DynamicEntity item in e.NewItems)
                {
                    item.ParentEntity = this;
                }
            }
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove || e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Replace)
            {
                foreach (DynamicEntity item in e.OldItems)
                {
                    item.ParentEntity = null;
                }
            }
        }

        /// <summary>
        /// 设置非变更状态
        /// </summary>
        private void SetUnchangedState()
        {
            // With no origin dictionary, RejectChanges has nothing to restore, and the next write
            // starts tracking afresh.
            _dataOrigin = null;
            _rowState = DataRowState.Unchanged;
        }

        /// <summary>
        /// 设置变更状态
        /// </summary>
        private void SetModifiedState(DynamicEntity item)
        {
            // Example: Unchanged (2) becomes 0 and then Modified (16), while an Added row (4)
            // stays Added; the flags change on the item passed in, which OnPropertyChanged passes
            // as this.
            item._rowState &= ~DataRowState.Unchanged;
            if ((item.RowState & DataRowState.Added) != DataRowState.Added)
            {
                item._rowState |= DataRowState.Modified;
            }
        }

        /// <summary>
        /// 接收变更
        /// </summary>
        public void AcceptChanges()
        {
            // Origins are cleared first. The entity's values are then copied into the row before
            // DataRow.AcceptChanges, so the row's accepted version equals the entity's current
            // values.
            this.SetUnchangedState();
            if (this.DataRow != null) 
            {
                this.CopyTo(this.DataRow);
                if ((this.DataRow.RowState & DataRowState.Detached) == DataRowState.Detached) 
                {
                    this.DataRow.Table.Rows.Add(this.DataRow);
                }
                this.DataRow.AcceptChanges();
            }
        }

        /// <summary>
        /// 拒绝变更
        /// </summary>
        public void RejectChanges()
        {
            if (this._dataOrigin != null)
            {
                // Values are written straight into the dictionary rather than through
                // SetPropertyValue, so no veto, no new origin entries and no RowState change
                // occur, but PropertyChanged still fires per key. The DataRow is reverted only
                // through DataRow.RejectChanges below.
                foreach (KeyValuePair<string, object> kvp in this._dataOrigin)
                {
                    this._dataCurrent[kvp.Key] = kvp.Value;
                    this.OnInternalPropertyChanged(kvp.Key);
                }
            }
            if (this.DataRow != null)
            {
                // Added, Detached and Deleted rows are left as they are, while the entity itself
                // is still reset to Unchanged below.
                if ((this.DataRow.RowState & DataRowState.Added) != DataRowState.Added
                    && (this.DataRow.RowState & DataRowState.Detached) != DataRowState.Detached
                    && (this.DataRow.RowState & DataRowState.Deleted) != DataRowState.Deleted)
                {
                    this.DataRow.RejectChanges();
                }
            }
            this.SetUnchangedState();
        }

        /// <summary>
        /// 拷贝数据
        /// </summary>
        public bool CopyTo(object dest, bool isInit = false, params string[] ignoreColumns)
        {
            // Three destination kinds are handled; any other object returns false with nothing
            // copied. Names in ignoreColumns are skipped, matched case-insensitively.
            if (dest is DynamicEntity)
            {
                DynamicEntity entity = dest as DynamicEntity;
                // Writes go through the target's indexer, so tracking, veto and events apply
                // unless isInit wraps them in BeginInit/EndInit; the finally block ends
                // initialization even if a write throws.
                if (isInit)
                {
                    entity.BeginInit();
                }
                try
                {
                    foreach (KeyValuePair<string, object> kvp in this._dataCurrent)
                    {
                        if (ignoreColumns != null && ignoreColumns.Contains(kvp.Key, StringComparer.CurrentCultureIgnoreCase))
                        {
                            continue;
                        }
                        entity[kvp.Key] = kvp.Value;
                    }
                }
                finally
                {
                    if (isInit)
                    {
                        entity.EndInit();
                    }
                }
                return true;
            }
            else if (dest is DataRow || dest is DataRowView)
            {
                DataRow dr;
                if (dest is DataRowView)
                {
                    // A DataRowView is written through its underlying DataRow.
                    dr = (dest as DataRowView).Row;
                }
                else
                {
                    dr = dest as DataRow;
                }
                foreach (KeyValuePair<string, object> kvp in this._dataCurrent)
                {
                    if (ignoreColumns != null && ignoreColumns.Contains(kvp.Key, StringComparer.CurrentCultureIgnoreCase))
                    {
                        continue;
                    }
                    // Each key must name a column of the row, because the DataRow indexer throws
                    // for an unknown column.
                    dr[kvp.Key] = kvp.Value;
                }
                if (dr is TelleraDataRow)
                {
                    (dr as TelleraDataRow).LocalTag = this.LocalTag;
                }
                return true;
            }
            else if (dest is Dictionary<string, object>)
            {
                Dictionary<string, object> dict = dest as Dictionary<string, object>;
                foreach (KeyValuePair<string, object> kvp in this._dataCurrent)
                {
                    if (ignoreColumns != null && ignoreColumns.Contains(kvp.Key, StringComparer.CurrentCultureIgnoreCase))
                    {
                        continue;
                    }
                    // Existing keys in dict are overwritten, and other keys are left in place.
                    dict[kvp.Key] = kvp.Value;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// 获取属性值
        /// </summary>
        protected virtual object GetPropertyValue(string propertyName)
        {
            object val;
            // TryGetValue leaves val null when the name is absent.
            this._dataCurrent.TryGetValue(propertyName, out val);
            return val;
        }

        /// <summary>
        /// 设置属性值
        /// </summary>
        protected virtual void SetPropertyValue(string propertyName, object newValue)
        {
            // The order is veto check, then the dictionary and DataRow writes, then tracking.
            // Origins keep only the value before the first change: setting A from 1 to 2 and then
            // to 3 leaves origin 1, which RejectChanges restores.
            object oldValue = GetPropertyValue(propertyName);

            if (!this.OnPropertyChanging(propertyName, oldValue, newValue))
            {
                this._dataCurrent[propertyName] = newValue;
                if (this.DataRow != null)
                {
                    this.DataRow[propertyName] = newValue;
                }
                // During BeginInit/EndInit, values are stored and mirrored to the DataRow, but no
                // origin is kept, no PropertyChanged is raised and RowState stays as it was.
                if (!this.IsInitializing)
                {
                    if (this._dataOrigin == null)
                    {
                        this._dataOrigin = new Dictionary<string, object>(StringComparer.CurrentCultureIgnoreCase);
                    }
                    if (!this._dataOrigin.ContainsKey(propertyName))
                    {
                        this._dataOrigin[propertyName] = oldValue;
                    }
                    this.OnPropertyChanged(propertyName);
                }
            }
        }

        public event TelleraPropertyChangingEventHandler PropertyChanging;

        /// <summary>
        /// 属性发生变更
        /// </summary>
        /// <returns>放弃修改属性</returns>
        protected virtual bool OnPropertyChanging(string propertyName, object oldValue, object newValue)
        {
            // Returns true to cancel. A read-only entity cancels every write and raises
            // PropertyChanged, so listeners re-read the unchanged value. Equal values cancel
            // silently; equality uses Object.Equals, so null equals null but boxed int 1 differs
            // from long 1.
            bool isCancelled = false;
            if (this.IsReadOnly)
            {
                isCancelled = true;
                this.OnInternalPropertyChanged(propertyName);
            }
            else if (System.Object.Equals(oldValue, newValue))
            {
                isCancelled = true;
            }
            else
            {
                TelleraPropertyChangingEventArgs e = null;
                if (this.PropertyChanging != null)
                {
                    // The args are built only when a handler is attached. A handler sets IsCancel
                    // to keep the old value, which is then re-announced through PropertyChanged.
                    e = new TelleraPropertyChangingEventArgs(propertyName, oldValue, newValue);
                    this.PropertyChanging(this, e);
                    isCancelled = e.IsCancel;
                    if (isCancelled)
                    {
                        this.OnInternalPropertyChanged(propertyName);
                    }
                }
            }
            return isCancelled;
        }

        /// <summary>
        /// 属性变更事件
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// 激发内部属性变更事件
        /// </summary>
        protected void OnInternalPropertyChanged(string propertyName)
        {
            // Raises PropertyChanged without touching RowState; it is used for Tag, LocalTag,
            // refused writes and rejected values.
            if (PropertyChanged != null)
            {
                PropertyChangedEventArgs e = new System.ComponentModel.PropertyChangedEventArgs(propertyName);
                PropertyChanged(this, e);
            }
        }
        /// <summary>
        /// 属性变更
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Unlike OnInternalPropertyChanged, this also marks the entity modified.
            this.OnInternalPropertyChanged(propertyName);
            SetModifiedState(this);
        }


        /// <summary>
        /// Set only by BeginInit and EndInit. There is no nesting count, so one EndInit ends any
        /// number of BeginInit calls.
        /// </summary>
        public bool IsInitializing
        {
            get;
            private set;
        }

        /// <summary>
        /// 批量设置属性时代码包围，开始
        /// </summary>
        public void BeginInit()
        {
            IsInitializing = true;
        }

        /// <summary>
        /// 批量设置属性时代码包围，结束
        /// </summary>
        public void EndInit()
        {
            IsInitializing = false;
        }

        public virtual object Clone()
        {
            // The runtime type must have a public constructor taking a Dictionary<string, object>,
            // and the new entity gets its own dictionary with the same entries. DataRow, the
            // origin dictionary object, RowState and Tag are carried over; LocalTag, IsReadOnly,
            // parent and children are not.
            DynamicEntity item = (DynamicEntity)Activator.CreateInstance(this.GetType(), _dataCurrent);
            item.DataRow = this.DataRow;
            item._dataOrigin = this._dataOrigin;
            item._rowState = this._rowState;
            item._tag = this._tag;
            return item;
        }

        /// <summary>
        /// The layout is the entry count, then key and value for each entry, then RowState as an
        /// int, then Tag with its serialize type. ReadFromStream reads in this same order, so the
        /// two must change together.
        /// </summary>
        public virtual void SaveToStream(Stream stream)
        {
            //对象
            StoreBase.WriteInt(stream, this.DataDict.Count);
            foreach (KeyValuePair<string, object> kvp in this.DataDict)
            {
                StoreBase.WriteString(stream, kvp.Key);
                StoreBase.WriteValue(stream, kvp.Value);
            }
            //状态
            StoreBase.WriteInt(stream, (int)_rowState);
            var serializeType = StoreBase.GetSerializeType(_tag);
            StoreBase.InternalToStream(stream, serializeType, _tag);
        }

        public virtual void ReadFromStream(Stream stream)
        {
            // Entries are merged into the existing dictionary, overwriting matching keys. No
            // origins, events or DataRow writes happen, and RowState and Tag are replaced from the
            // stream.
            int count = StoreBase.ReadInt(stream);
            for (int i = 0; i < count; i++)
            {
                string key = StoreBase.ReadString(stream);
                object value = StoreBase.ReadValue(stream, (object)null);
                this.DataDict[key] = value;
            }
            _rowState = (System.Data.DataRowState)StoreBase.ReadInt(stream);
            _tag = StoreBase.InternalFromStream(stream);
        }


    }
}
