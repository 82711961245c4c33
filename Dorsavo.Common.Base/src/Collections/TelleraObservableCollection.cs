/*
 * Extends ObservableCollection with a Tag slot and with bulk insert and remove. These edit the
 * underlying list directly and then raise one Reset notification plus Count and Item[] property
 * changes, instead of one event per item.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Collections.Specialized;

namespace Dorsavo.Collections
{
    public class TelleraObservableCollection<T> : ObservableCollection<T>
    {
        public object Tag { get; set; }

        /// <summary>
        /// 添加一批数据，相比单条添加效率较高
        /// </summary>
        public void InsertRange(int index, IEnumerable<T> collection)
        {
            // CheckReentrancy throws if a CollectionChanged handler modifies the collection while
            // other handlers are still being notified; the list call throws for an out-of-range
            // index or count.
            this.CheckReentrancy();
            (this.Items as List<T>).InsertRange(index, collection);
            this.OnReset();
        }

        /// <summary>
        /// 删除一批数据，相比单条删除效率较高
        /// </summary>
        public void RemoveRange(int index, int count)
        {
            // The item-level InsertItem and RemoveItem overrides are bypassed, because the list is
            // edited directly.
            this.CheckReentrancy();
            (this.Items as List<T>).RemoveRange(index, count);
            this.OnReset();
        }

        /// <summary>
        /// 激活属性和事件
        /// </summary>
        private void OnReset()
        {
            // Count and Item[] are the property names ObservableCollection itself reports, so
            // bindings refresh as they do after a single-item change.
            this.OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            this.OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
