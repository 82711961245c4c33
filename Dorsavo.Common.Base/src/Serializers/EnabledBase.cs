/*
 * Adds a switchable enabled state to the StoreBase/NotifyBase hierarchy, where a subclass may veto
 * a change before it happens and react after it happens. Setting Enabled to a new value builds an
 * EnabledChangingEventArgs and passes it to OnEnabledChanging. The field is set and
 * OnEnabledChanged is called only if CanChange is still true. Dispose and RestoreDefault both
 * switch the flag off through that same setter.
 */
using System;
using System.IO;

namespace Dorsavo.Serializers
{
    /// <summary>
    /// 启用基类
    /// </summary>
    public abstract class EnabledBase : NotifyBase, IDisposable
    {
        #region Private Fields

        /// <summary>
        /// Starts false, so a new instance is disabled until Enabled is set to true.
        /// </summary>
        private bool _enabled;

        #endregion  //Private Fields

        #region Ctors

        /// <summary>
        /// 启用基类
        /// </summary>
        public EnabledBase()
        {
        }

        #endregion  //Ctors

        #region IDisposable Members

        /// <summary>
        /// release all resource used by the object.
        /// </summary>
        public virtual void Dispose()
        {
            // Goes through the Enabled setter, so the changing and changed hooks run here too;
            // nothing happens if the object is already disabled.
            this.Enabled = false;
            GC.SuppressFinalize(this);
        }

        #endregion  //IDisposable Members

        #region Public Members

        /// <summary>
        /// 获取或设置该实例是否有效.
        ///</summary>
        public virtual bool Enabled
        {
            get
            {
                return _enabled;
            }
            set
            {
                // Assigning the current value does nothing: no event args are built and no hook
                // runs.
                if (_enabled != value)
                {
                    var e = new EnabledChangingEventArgs(value);
                    this.OnEnabledChanging(e);
                    // CanChange starts true, so the change goes through unless an
                    // OnEnabledChanging override cleared it; on a veto the field keeps its old
                    // value and OnEnabledChanged is skipped.
                    if (e.CanChange)
                    {
                        this._enabled = value;
                        this.OnEnabledChanged();
                    }
                }
            }
        }

        #endregion  //Public Members

        #region Private Members

        /// <summary>
        /// 当启用状态即将改变时发生
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnEnabledChanging(EnabledChangingEventArgs e)
        {
        }

        /// <summary>
        /// 当启用状态改变后发生
        /// </summary>
        protected virtual void OnEnabledChanged()
        {
        }

        #endregion  //Private Members

        #region StoreBase Overrides

        /// <summary>
        /// 还原对象默认值
        /// </summary>
        /// <param name="isCreated"></param>
        protected override void RestoreDefault(bool isCreated)
        {
            base.RestoreDefault(isCreated);
            // Runs after the base restore and through the setter, so the object ends up disabled
            // and the hooks fire if it was enabled.
            this.Enabled = false;
        }

        /// <summary>
        /// 另个对象进行赋值
        /// </summary>
        /// <param name="sender"></param>
        public override void Assign(StoreBase sender)
        {
            // Forwards only to StoreBase; the enabled flag is not copied here, nor written or read
            // by the stream overrides below.
            base.Assign(sender);
        }

        /// <summary>
        /// 将对象保存到流中
        /// </summary>
        /// <param name="stream"></param>
        public override void SaveToStream(Stream stream)
        {
            base.SaveToStream(stream);
        }

        /// <summary>
        /// 从流中读取对象
        /// </summary>
        /// <param name="stream"></param>
        public override void ReadFromStream(Stream stream)
        {
            base.ReadFromStream(stream);
        }

        #endregion  //StoreBase Overrides
    }

    /// <summary>
    /// 启用状态将改变事件参数
    /// </summary>
    public class EnabledChangingEventArgs : EventArgs
    {
        /// <summary>
        /// 初始化 EnabledChangingEventArgs 类的新实例
        /// </summary>
        /// <param name="newValue"></param>
        public EnabledChangingEventArgs(bool newValue)
        {
            this.NewValue = newValue;
        }

        /// <summary>
        /// 是否能将启用状态改变成指定状态
        /// </summary>
        public bool CanChange
        {
            // Defaults to true; an OnEnabledChanging override sets it false to block the change.
            get;
            set;
        } = true;

        /// <summary>
        /// 启用状态将设置的新状态
        /// </summary>
        public bool NewValue
        {
            get;
            private set;
        }
    }
}
