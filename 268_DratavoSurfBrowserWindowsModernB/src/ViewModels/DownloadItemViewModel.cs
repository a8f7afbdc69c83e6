/*
 * Represents one entry in a download list as a set of bindable fields, plus a command that
 * forwards a user action on that download. The code that tracks the download writes the fields,
 * and the view binds to them and invokes DownloadingFileStateChangeCommand with a state string.
 * That command hands the string and a snapshot of five fields to the handler currently registered
 * on the shared EventAggregator. Every property except DownloadedDateTime notifies on each
 * assignment, even when the value is unchanged.
 */
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Commands;
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Service;
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Utilities;
using System;
using System.Windows.Input;

namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.ViewModels
{
    public class DownloadItemViewModel : ViewModelBase
    {
        #region Private members
        private int downloadedFileId;
        private string downloadedFileTitle = string.Empty;
        private string downloadedFileUrl = string.Empty;
        /// <summary>
        /// Unlike the other string fields, this one starts as null rather than empty, so bindings
        /// see null until DownloadedFileType is set.
        /// </summary>
        private string downloadedFileType;
        private string downloadedFileStatus = string.Empty;
        private string downloadedFileLocation = string.Empty;
        private string downloadingFilePausedReason = string.Empty;
        private double estimatedEndTime;
        /// <summary>
        /// Sizes are unsigned 64-bit counts, so they cannot go negative and hold values beyond the
        /// int range.
        /// </summary>
        private ulong downloadedFileSize;
        private ulong currentDownloadingFileSize;
        /// <summary>
        /// The percentage is an unsigned whole number, so any fraction is dropped by whoever
        /// assigns it and negative values cannot be stored.
        /// </summary>
        private ulong currentDownloadingFilePercent;
        private DateTime downloadedTime;
        private bool isDownloadChunked;
        #endregion

        #region Properties
        /// <summary>
        /// A new command object is returned on every read; it holds no state beyond a reference to
        /// this item.
        /// </summary>
        public ICommand DownloadingFileStateChangeCommand
        {
            get
            {
                return new RelayCommands((p) =>
                {
                    // Only a string parameter does anything. A null or non-string parameter makes
                    // the command silently do nothing.
                    if (p is string state)
                    {
                        // The handler is read from the singleton each time the command runs, so
                        // subscriptions made after the view bound the command are still reached.
                        // If none is registered, the action is dropped.
                        EventHandler<DownloadHandlerEventArgs> handler = EventAggregator.Instance.UserActionForDownloadFileHandler;

                        if (handler == null)
                        {
                            return;
                        }

                        // The arguments copy location, percent, id, URL and status as they are at
                        // this moment. For example, a download at 40 percent sends 40 even if
                        // progress moves on before the handler runs. The title, type, sizes, times
                        // and paused reason are not passed.
                        EventRaiser.Raise(handler, state, new DownloadHandlerEventArgs(
                            this.DownloadedFileLocation,
                            this.CurrentDownloadingFilePercent,
                            this.DownloadedFileId,
                            this.DownloadedFileUrl,
                            this.DownloadedFileStatus));
                    }
                });
            }
        }

        public int DownloadedFileId
        {
            get
            {
                return downloadedFileId;
            }

            set
            {
                // Like the other setters below, this has no equality check, so frequent progress
                // updates each raise a notification.
                downloadedFileId = value;
                OnPropertyChanged(nameof(DownloadedFileId));
            }
        }

        public string DownloadedFileTitle
        {
            get
            {
                return downloadedFileTitle;
            }

            set
            {
                downloadedFileTitle = value;
                OnPropertyChanged(nameof(DownloadedFileTitle));
            }
        }

        public string DownloadedFileUrl
        {
            get
            {
                return downloadedFileUrl;
            }

            set
            {
                downloadedFileUrl = value;
                OnPropertyChanged(nameof(DownloadedFileUrl));
            }
        }

        public string DownloadedFileType
        {
            get
            {
                return downloadedFileType;
            }

            set
            {
                downloadedFileType = value;
                OnPropertyChanged(nameof(DownloadedFileType));
            }
        }

        public string DownloadedFileStatus
        {
            get
            {
                return downloadedFileStatus;
            }

            set
            {
                downloadedFileStatus = value;
                OnPropertyChanged(nameof(DownloadedFileStatus));
            }
        }

        public string DownloadedFileLocation
        {
            get
            {
                return downloadedFileLocation;
            }

            set
            {
                downloadedFileLocation = value;
                OnPropertyChanged(nameof(DownloadedFileLocation));
            }
        }

        public string DownloadingFilePausedReason
        {
            get
            {
                return downloadingFilePausedReason;
            }

            set
            {
                downloadingFilePausedReason = value;
                OnPropertyChanged(nameof(DownloadingFilePausedReason));
            }
        }

        public double EstimatedEndTime
        {
            get
            {
                return estimatedEndTime;
            }

            set
            {
                estimatedEndTime = value;
                OnPropertyChanged(nameof(EstimatedEndTime));
            }
        }

        public ulong DownloadedFileSize
        {
            get
            {
                return downloadedFileSize;
            }

            set
            {
                downloadedFileSize = value;
                OnPropertyChanged(nameof(DownloadedFileSize));
            }
        }

        public ulong CurrentDownloadingFileSize
        {
            get
            {
                return currentDownloadingFileSize;
            }

            set
            {
                currentDownloadingFileSize = value;
                OnPropertyChanged(nameof(CurrentDownloadingFileSize));
            }
        }

        public ulong CurrentDownloadingFilePercent
        {
            get
            {
                return currentDownloadingFilePercent;
            }

            set
            {
                currentDownloadingFilePercent = value;
                OnPropertyChanged(nameof(CurrentDownloadingFilePercent));
            }
        }

        public DateTime DownloadedTime
        {
            get
            {
                return downloadedTime;
            }

            set
            {
                downloadedTime = value;
                OnPropertyChanged(nameof(DownloadedTime));
            }
        }

        /// <summary>
        /// This auto-property is separate from DownloadedTime and raises no change notification, so
        /// a binding shows only the value present when the binding first read it.
        /// </summary>
        public DateTime DownloadedDateTime { get; set; }

        public bool IsDownloadChunked
        {
            get
            {
                return isDownloadChunked;
            }

            set
            {
                isDownloadChunked = value;
                OnPropertyChanged(nameof(IsDownloadChunked));
            }
        }
        #endregion
    }
}
