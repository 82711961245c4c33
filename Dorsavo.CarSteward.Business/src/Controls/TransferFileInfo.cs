/*
 * One queued file transfer, upload or download as decided by its parent list, run on a thread-pool
 * thread. IsBegining doubles as the run flag: the worker sets it, pause and remove clear it, and
 * the progress callback hands the cleared flag back to the file service. The parent's active count
 * rises before queueing and falls in the worker's finally block. Common-file uploads use a
 * separate save path and are then recorded with the cloud file service.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using Dorsavo.Utils;
using Dorsavo.DataSource;
using Dorsavo.Common;
using Dorsavo.Controls;

namespace Dorsavo.CarSteward.Controls
{
    class TransferFileInfo : Dorsavo.HotService.FileRemoteInfo
    {
        public TransferFileInfo(TransferFiles parent, string name, string localFilePath, bool isCommon, string commonSavePath = null, long commonParentId = 0)
            : base(name, false, 0, DateTime.Now, DateTime.Now)
        {
            this.IsBegining = false;
            this.IsCompleted = false;

            m_Parent = parent;
            m_LocalFilePath = localFilePath;

            m_IsCommon = isCommon;
            m_CommonSavePath = commonSavePath;
            m_CommonParentId = commonParentId;
        }


        #region Properties

        private long m_Progress;
        public long Progress
        {
            get { return m_Progress; }
            // Progress, IsBegining and ErrorDesc raise change notifications on every set,
            // including from the worker thread.
            set { this.m_Progress = value; this.OnPropertyChanged("Progress"); }
        }

        private bool m_IsBegining;
        public bool IsBegining
        {
            get { return m_IsBegining; }
            set { this.m_IsBegining = value; this.OnPropertyChanged("IsBegining"); }
        }
        private string m_ErrorDesc;
        public string ErrorDesc
        {
            get { return m_ErrorDesc; }
            set { this.m_ErrorDesc = value; this.OnPropertyChanged("ErrorDesc"); }
        }

        public bool IsCompleted { get; private set; }
        #endregion

        private TransferFiles m_Parent;
        private string m_LocalFilePath;

        //for common file upload
        private bool m_IsCommon;
        private string m_CommonSavePath;
        private long m_CommonParentId;


        public void BeginTransfer()
        {
            // A completed entry is never queued again; otherwise the parent count is raised before
            // the worker starts.
            if (this.IsCompleted) return;
            m_Parent.AddTransfingCount();
            System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(this.ThreadTransferMethod));
        }
        private void ThreadTransferMethod(object state)
        {
            this.IsBegining = true;
            this.LastWriteTime = DateTime.Now;
            this.ErrorDesc = "";
            try
            {

                // The entry name is the remote path unless this is a common file, which uses the
                // save path given at construction.
                var remoteFilePath = this.Name;
                if (m_IsCommon)
                {
                    remoteFilePath = m_CommonSavePath;
                }

                if (m_Parent.IsUpload)
                {
                    // The current Progress value is passed in; the callback updates Size and
                    // Progress and returns true once pause or removal has cleared the flag.
                    Dorsavo.HotService.UserFileService.UploadFile(m_LocalFilePath, remoteFilePath, m_IsCommon, "", this.m_Progress,
                        (fileSize, position) =>
                        {
                            this.Size = fileSize;
                            this.Progress = position;
                            return !this.m_IsBegining;
                        });
                }
                else
                {
                    Dorsavo.HotService.UserFileService.DownloadFile(m_LocalFilePath, remoteFilePath, m_IsCommon, "", this.m_Progress,
                        (fileSize, position) =>
                        {
                            this.Size = fileSize;
                            this.Progress = position;
                            return !this.m_IsBegining;
                        });
                }
                // A flag still set after the call means nobody paused or removed the entry, so it
                // counts as complete; only then is a common upload recorded under the given parent
                // id with its final size.
                if (this.m_IsBegining)
                {
                    this.IsCompleted = true;
                    if (m_IsCommon && m_Parent.IsUpload)
                    {
                        Dorsavo.CarSteward.Services.ECS_CloudFileService.AddFileRecord(m_CommonParentId
                            , this.Name, false, this.Size, m_CommonSavePath);
                    }
                }
            }
            catch (Exception ex)
            {
                // Clearing the flag on failure keeps the finally block from reporting the entry as
                // completed.
                this.IsBegining = false;
                this.ErrorDesc = ex.Message;
            }
            finally
            {
                m_Parent.DecTransfingCount();
                // Completion is reported only while the flag is still set; paused, removed or
                // failed entries just release their count.
                if (this.IsBegining)
                {
                    m_Parent.TransferCompleted(this);
                }
            }
        }
        public void PauseTransfer()
        {
            // Only clears the flag; the running worker sees it at its next progress callback.
            this.IsBegining = false;
        }
        public void RemoveTransfer()
        {
            this.IsBegining = false;
            // Downloads also delete the local file first; both branches remove the entry from the
            // parent while holding its lock object.
            if (m_Parent.IsUpload)
            {
                lock (m_Parent.LockObj)
                {
                    m_Parent.Remove(this);
                }
            }
            else
            {
                //下载
                System.IO.File.Delete(m_LocalFilePath);
                lock (m_Parent.LockObj)
                {
                    m_Parent.Remove(this);
                }
            }
        }
    }
}
