/*
 * Presents one fax entry to the UI. It copies the entry's name and folder into notifying
 * properties and keeps them current through two subscriptions. Folder changes are applied on
 * whatever thread raises them, while name changes are moved onto the ReactiveUI main thread
 * scheduler first. The other properties read straight from the wrapped entry on each access and
 * raise no notifications. Dispose ends both subscriptions.
 */
namespace CYTEREN.UI.Models.Proxies
{
    using System;
    using System.Reactive.Concurrency;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    using ReactiveUI;
    using DynamicData.Binding;

    using CYTEREN.Domain.Services.Fax.Models;

    public class FaxEntryProxy : AbstractNotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// A single Disposable.Create handle wrapping both subscriptions, so one Dispose call
        /// releases them together.
        /// </summary>
        private readonly IDisposable _cleanUp;
        private readonly OneHubFaxEntry _faxEntry;
        private OneHubFaxFolder _faxFolder;

        public OneHubFaxFolder FaxFolder
        {
            get
            {
                return this._faxFolder;
            }

            set
            {
                this.SetAndRaise(ref this._faxFolder, value, "FaxFolder");
            }
        }

        private string _name;
        public string Name
        {
            get
            {
                return this._name;
            }

            set
            {
                this.SetAndRaise(ref this._name, value, "Name");
            }
        }

        /// <summary>
        /// Plain auto-property: it is not read from or written to the wrapped entry and raises no
        /// PropertyChanged.
        /// </summary>
        public string FaxFilePath { get; set; }

        public string Id
        {
            get { return this._faxEntry.Id; }
        }

        public string JabberId
        {
            get { return this._faxEntry.ChatId; }
        }

        /// <summary>
        /// Reaches through RemoteParticipant, so reading this requires the entry to have a remote
        /// participant set.
        /// </summary>
        public string PhoneNumber
        {
            get { return this._faxEntry.RemoteParticipant.Number; }
        }

        public string GroupName
        {
            get { return this._faxEntry.GroupName; }
        }

        public DateTime Timestamp
        {
            get { return this._faxEntry.Timestamp; }
        }

        /// <summary>
        /// Reports the entry's Partial flag under a different name: a partially received or sent
        /// fax counts as failed.
        /// </summary>
        public bool IsFailed
        {
            get { return this._faxEntry.Partial; }
        }

        /// <summary>
        /// Returns a constant false regardless of the wrapped entry.
        /// </summary>
        public bool IsIncomingFax
        {
            get { return false; }
        }

        public bool IsGroupFax
        {
            // True for any non-empty GroupId; a null or empty id means the fax was not a group
            // fax.
            get { return !string.IsNullOrEmpty(this._faxEntry.GroupId); }
        }

        public FaxEntryProxy(OneHubFaxEntry faxEntry)
        {
            {
                this._faxEntry = faxEntry;
                // Both values are seeded before subscribing, so the properties hold the entry's
                // current state even if neither stream emits.
                this.Name = faxEntry.Name;
                this.FaxFolder = faxEntry.FaxFolder;

                // No scheduler is applied here, so FaxFolder is set, and PropertyChanged raised,
                // on the thread that produced the folder change.
                var folderRefresher = faxEntry.FaxFolderChanged
                    .Subscribe(
                        faxFolder =>
                        {
                            this.FaxFolder = faxFolder;
                        });

                // Name updates are marshalled to RxApp.MainThreadScheduler before the setter runs,
                // so bindings to Name see the change on the UI thread.
                var nameRefresher = faxEntry.NameChanged
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(
                        name =>
                        {
                            this.Name = name;
                        });

                // Combines both subscription handles; Rx runs the action at most once, so
                // disposing this handle repeatedly does not dispose the subscriptions twice.
                this._cleanUp = Disposable.Create(() =>
                {
                    folderRefresher.Dispose();
                    nameRefresher.Dispose();
                });
            }
        }

        /// <summary>
        /// Virtual so subclasses can add cleanup. The null-conditional call only matters if Dispose
        /// runs before the constructor has assigned _cleanUp.
        /// </summary>
        public virtual void Dispose()
        {
            this._cleanUp?.Dispose();
        }
    }
}
