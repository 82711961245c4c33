/*
 * Bindable record of one remote directory or file entry, filled from a listing reply. Each
 * property setter stores the value and raises PropertyChanged with the property's own name, so
 * bound views update.
 */
using System;
using System.ComponentModel;

namespace Dorsavo.HotService
{
    /// <summary>远程目录或文件信息。</summary>
    public class FileRemoteInfo : INotifyPropertyChanged
    {
        string _name;
        bool _isDir;
        long _size;
        DateTime _creationTime;
        DateTime _lastWriteTime;

        /// <summary>构造一个目录或文件的信息。</summary>
        /// <param name="name">目录或文件名称。</param>
        public FileRemoteInfo(string name, bool isDir, long size, DateTime creationTime, DateTime lastWriteTime)
        {
            // Fields are set directly, so creating an entry raises no change notifications.
            _name = name;
            _isDir = isDir;
            _size = size;
            _creationTime = creationTime;
            _lastWriteTime = lastWriteTime;
        }

        public string Name
        {
            get { return _name; }
            set
            {
                // Notification is raised on every set, even when the new value equals the old one.
                _name = value;
                OnPropertyChanged("Name");
            }
        }

        public bool IsDir
        {
            get { return _isDir; }
            set
            {
                _isDir = value;
                OnPropertyChanged("IsDir");
            }
        }

        /// <summary>
        /// The listing code in UserFileService passes 0 here for directories.
        /// </summary>
        public long Size
        {
            get { return _size; }
            set
            {
                _size = value;
                OnPropertyChanged("Size");
            }
        }

        public DateTime CreationTime
        {
            get { return _creationTime; }
            set
            {
                _creationTime = value;
                OnPropertyChanged("CreationTime");
            }
        }

        public DateTime LastWriteTime
        {
            get { return _lastWriteTime; }
            set
            {
                _lastWriteTime = value;
                OnPropertyChanged("LastWriteTime");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Subscribers are checked before raising, so a set with no binding attached only stores
        /// the value.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                var e = new PropertyChangedEventArgs(propertyName);
                PropertyChanged(this, e);
            }
        }
    }
}
