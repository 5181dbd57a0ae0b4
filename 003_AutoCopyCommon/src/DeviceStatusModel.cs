/*
 * Bindable state for one device. Each setter stores the new value and raises PropertyChanged with
 * the property's name, but only when the value differs, so assigning the same value twice notifies
 * once. Strings compare by content, the enum by value and the transfer list by reference. The
 * class computes nothing itself; callers push every value in.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace AutoCopyCommon
{
    public class DeviceStatusModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// The null-conditional invoke makes this a no-op with no subscribers. Handlers run
        /// synchronously on the thread that set the property.
        /// </summary>
        protected void OnPropertyChanged(string propertyName) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        private long totalFilesCopied = 0;
        private int filesCopiedSinceLastView = 0;
        private string folderName = "";
        /// <summary>
        /// A new model starts as NotReachable, the same default as DeviceStatus.
        /// </summary>
        private StatoDispositivo status = StatoDispositivo.NotReachable;
        private string name = "";
        private string ip = "";
        private string statusLine = "";
        private string lastFileCopied = "";
        private List<FileTransferResult> recentTransfers = new();

        public string Folder
        {
            get => folderName;
            set
            {
                // An equal value raises nothing; for example, setting "A" while Folder already
                // holds "A" leaves listeners unnotified.
                if (folderName != value)
                {
                    folderName = value;
                    OnPropertyChanged(nameof(Folder));
                }
            }
        }

        public StatoDispositivo Status
        {
            get => status;
            set
            {
                if (status != value)
                {
                    status = value;
                    OnPropertyChanged(nameof(Status));
                }
            }
        }

        public string Name
        {
            get => name;
            set
            {
                if (name != value)
                {
                    name = value;
                    OnPropertyChanged(nameof(Name));
                }
            }
        }

        public string Ip
        {
            get => ip;
            set
            {
                if (ip != value)
                {
                    ip = value;
                    OnPropertyChanged(nameof(Ip));
                }
            }
        }

        public string StatusLine
        {
            get => statusLine;
            set
            {
                if (statusLine != value)
                {
                    statusLine = value;
                    OnPropertyChanged(nameof(StatusLine));
                }
            }
        }

        public long TotalFilesCopied
        {
            get => totalFilesCopied;
            set
            {
                if (totalFilesCopied != value)
                {
                    totalFilesCopied = value;
                    OnPropertyChanged(nameof(TotalFilesCopied));
                }
            }
        }

        public int FilesCopiedSinceLastView
        {
            get => filesCopiedSinceLastView;
            set
            {
                if (filesCopiedSinceLastView != value)
                {
                    filesCopiedSinceLastView = value;
                    OnPropertyChanged(nameof(FilesCopiedSinceLastView));
                }
            }
        }

        public string LastFileCopied
        {
            get => lastFileCopied;
            set
            {
                if (lastFileCopied != value)
                {
                    lastFileCopied = value;
                    OnPropertyChanged(nameof(LastFileCopied));
                }
            }
        }
        public List<FileTransferResult> RecentTransfers
        {
            get => recentTransfers;
            set
            {
                // Only assigning a different list instance notifies. Adding or removing items in
                // the current list raises nothing, so listeners see such edits only when a new
                // list is assigned.
                if (recentTransfers != value)
                {
                    recentTransfers = value;
                    OnPropertyChanged(nameof(RecentTransfers));
                }
            }
        }
    }
}
