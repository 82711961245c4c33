/*
 * Adds INotifyPropertyChanged to StoreBase so subclasses can report a change by calling
 * OnPropertyChanged with the property's name.
 */
using System.ComponentModel;

namespace Dorsavo.Serializers
{
    /// <summary>
    /// 变化通知基类。保存和还原对象均不包含变化通知
    /// </summary>
    public abstract class NotifyBase : StoreBase, INotifyPropertyChanged
    {
        /// <summary>
        /// 变化通知基类
        /// </summary>
        public NotifyBase()
        {
        }

        /// <summary>
        /// 属性发生变化事件
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// 一个属性发生变化
        /// </summary>
        /// <param name="propertyName">属性的名字</param>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // With no subscribers the event is null, so no args are allocated and nothing is
            // raised.
            if (PropertyChanged != null)
            {
                var e = new PropertyChangedEventArgs(propertyName);
                PropertyChanged(this, e);
            }
        }
    }
}
