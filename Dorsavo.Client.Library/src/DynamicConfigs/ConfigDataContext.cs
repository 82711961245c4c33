/*
 * Extends the script context with two name-keyed variable collections, Variables and DataObjects.
 * Both are created lazily on first read under a lock, with a second null check so that concurrent
 * first reads share one instance. DataObjects also sends its changing and changed events to two
 * virtual hooks that subclasses override to react to edits. Serialization appends both collections
 * after the base fields, so the stream order is type key, config name, variables, then data
 * objects, and reading must follow the same order.
 */
namespace Dorsavo.DynamicConfigs
{
    using System.IO;
    using Dorsavo.Collections;

    /// <summary>
    /// 配置变量上下文
    /// </summary>
    public class ConfigDataContext : ConfigScriptContext
    {
        private ConfigVariableCollection _variables;

        /// <summary>
        /// Only a collection created by the DataObjects getter is wired to the change hooks; one
        /// assigned through the internal setter keeps whatever handlers it already had.
        /// </summary>
        private ConfigVariableCollection _dataObjects;

        public ConfigDataContext ()
            : base ()
        {
        }

        public ConfigDataContext(string typeKey)
            : base(typeKey)
        {
        }

        public ConfigDataContext(string typeKey, string conifgName)
            : base(typeKey, conifgName)
        {
        }

        /// <summary>
        /// 变量集合
        /// </summary>
        public ConfigVariableCollection Variables
        {
            get
            {
                if (_variables == null)
                {
                    lock (this)
                    {
                        if (_variables == null)
                        {
                            _variables = new ConfigVariableCollection();
                        }
                    }
                }

                return _variables;
            }
            internal set
            {
                this._variables = value;
            }
        }

        /// <summary>
        /// 数据集集合
        /// </summary>
        public virtual ConfigVariableCollection DataObjects
        {
            get
            {
                if (_dataObjects == null)
                {
                    lock (this)
                    {
                        if (_dataObjects == null)
                        {
                            _dataObjects = new ConfigVariableCollection();
                            // Subscribing once, right after creation, lets the hooks see the
                            // changes the collection reports through these events from then on.
                            _dataObjects.CollectionChanging += DataObjectsCollectionChanging;
                            _dataObjects.CollectionChanged += DataObjectsCollectionChanged;
                        }
                    }
                }

                return _dataObjects;
            }
            internal set
            {
                this._dataObjects = value;
            }
        }

        /// <summary>
        /// 当脚本集合发生变化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void DataObjectsCollectionChanging(object sender, NamedCollectionChangeEventArgs e)
        {
        }

        /// <summary>
        /// 当脚本集合发生变化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void DataObjectsCollectionChanged(object sender, NamedCollectionChangeEventArgs e)
        {
        }

        /// <summary>
        /// 保存到流中
        /// </summary>
        /// <param name="stream"></param>
        public override void SaveToStream(Stream stream)
        {
            // The base fields are written first, and ReadFromStream reads in the same order, so
            // these three calls must stay aligned with the three below.
            base.SaveToStream(stream);
            this.Variables.SaveToStream(stream);
            this.DataObjects.SaveToStream(stream);
        }

        /// <summary>
        /// 从流中读取
        /// </summary>
        /// <param name="stream"></param>
        public override void ReadFromStream(Stream stream)
        {
            // Reading through the properties creates each collection if it is missing, and each
            // collection clears itself before loading, so existing entries are replaced rather
            // than merged.
            base.ReadFromStream(stream);
            this.Variables.ReadFromStream(stream);
            this.DataObjects.ReadFromStream(stream);
        }
    }
}
