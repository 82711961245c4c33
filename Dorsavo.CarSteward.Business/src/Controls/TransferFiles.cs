/*
 * A bindable queue of file transfers that limits how many run at once and starts the next waiting
 * one when one finishes. A running-transfer counter guarded by LockObj is raised through
 * AddTransfingCount and lowered through DecTransfingCount, and TransferCountChanged reports its
 * value. BeginTransfers starts up to MaxTransferCount items from the front of the list.
 * TransferCompleted removes the finished item and starts the first item not yet begun. The
 * decrement and the completion handling are queued onto the page's Dispatcher.
 */
using System;
using System.ComponentModel;
using System.Windows;
using Dorsavo.Windows;
using Dorsavo.DataSource;
using Dorsavo.CarSteward.Services;
using Dorsavo.Common;
using System.Linq;

namespace Dorsavo.CarSteward.Controls
{
    /// <summary>
    /// 传输的文件明细
    /// </summary>
    internal class TransferFiles : BindingList<TransferFileInfo>
    {
        /// <summary>
        /// The page's Dispatcher is used to run list changes and counter updates on its thread,
        /// where bound controls observe this BindingList.
        /// </summary>
        internal PageBase _page;

        private int _transfingCount;
        internal Object LockObj = new object();
        public TransferFiles(PageBase page, bool isUpload, int maxTransferCount)
            : base()
        {
            _page = page;
            IsUpload = isUpload;
            MaxTransferCount = maxTransferCount;
        }
        public event Action<TransferFiles, int> TransferCountChanged;
        public bool IsUpload { get; private set; }
        public int MaxTransferCount { get; set; }

        public void AddTransfingCount()
        {
            lock (LockObj)
            {
                ++_transfingCount;
                // Every increment reports the new count.
                TransferCountChanged(this, _transfingCount);
            }
        }

        public void DecTransfingCount()
        {
            // The decrement clamps at zero and reports only when the count reaches zero; e.g.
            // going from 3 to 2 raises nothing, while going from 1 to 0 raises the event with 0.
            _page.Dispatcher.BeginInvoke(new Action(() =>
            {
                lock (LockObj)
                {
                    if (_transfingCount > 0)
                    {
                        --_transfingCount;
                    }
                    if (_transfingCount == 0)
                    {
                        TransferCountChanged(this, _transfingCount);
                    }
                }
            }));
        }

        public void BeginTransfers()
        {
            // Read without the lock; any non-zero count makes the whole call a no-op.
            if(_transfingCount > 0)//未加入队列的任务，在已经有任务正在处理的情况下，该次调用什么也不做
            {
                return;
            }

            // For example, with MaxTransferCount 3 and 5 queued items, items 0 to 2 start; with 2
            // queued items, both start.
            int beginCount = Math.Min(MaxTransferCount, Count);

            for(int i = 0 ; i < beginCount ; i++)
            {
                this[i].BeginTransfer();
            }
        }

        public void PauseTransfers()
        {
            lock (LockObj)
            {
                foreach (TransferFileInfo item in Items)
                {
                    item.PauseTransfer();
                }
            }
        }
        public void RemoveTransfers()
        {
            lock (LockObj)
            {
                // Loops over a copy so the loop still works if removing a transfer changes this
                // list.
                foreach (TransferFileInfo item in Items.ToList())
                {
                    item.RemoveTransfer();
                }
            }
        }

        internal void TransferCompleted(TransferFileInfo fileInfo)
        {
            //如果需要开始下一任务
            _page.Dispatcher.BeginInvoke(new Action(() =>
            {
                lock (LockObj)
                {
                    // The finished item is removed before scanning, and at most one waiting item
                    // is started per completion, which keeps the number running at the limit.
                    Remove(fileInfo);

                    foreach (TransferFileInfo item in Items)
                    {
                        if (!item.IsBegining)
                        {
                            item.BeginTransfer();
                            return;
                        }
                    }
                }
            }));
        }


    }
}
