/*
 * Carries a pending property change's old and new values to PropertyChanging handlers, which set
 * IsCancel to make DynamicEntity keep the old value.
 */
using System.ComponentModel;

namespace Dorsavo.DataEntity
{
    public class TelleraPropertyChangingEventArgs : PropertyChangingEventArgs
    {
        public TelleraPropertyChangingEventArgs(string propertyName, object oldValue, object newValue)
            : base(propertyName)
        {
            this.OldValue = oldValue;
            this.NewValue = newValue;
        }

        public object OldValue
        {
            get;
            private set;
        }

        public object NewValue
        {
            get;
            private set;
        }

        public bool IsCancel
        {
            get;
            set;
        }
    }
}
