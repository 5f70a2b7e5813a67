/*
 * Wraps a UciFaxListEntry for binding and keeps UciFaxFolder in step with it through the entry's
 * FolderChanged stream. Info and IsFailed read and write straight through to the entry's GroupName
 * and IsPartialFax. The folder is instead copied into a local field, so its changes raise
 * PropertyChanged. All members are virtual so a derived proxy can replace the data source, and
 * Dispose ends the folder subscription.
 */
using System;
using System.Reactive.Disposables;
using DynamicData.Binding;
using CYTEREN.Domain.Models.Uci.Lists;

namespace CYTEREN.UI.Models.Proxies
{
    public class FaxListEntryProxy : AbstractNotifyPropertyChanged, IDisposable
    {
        private readonly IDisposable _cleanUp;
        private readonly UciFaxListEntry _uciFaxListEntry;

        /// <summary>
        /// Not filled from the entry at construction; it holds its default until FolderChanged
        /// first fires.
        /// </summary>
        private UciFaxFolder _uciFaxFolder;

        public virtual UciFaxFolder UciFaxFolder
        {
            get => _uciFaxFolder;

            set => SetAndRaise(ref _uciFaxFolder, value);
        }

        public virtual string Info
        {
            get => _uciFaxListEntry.GroupName;

            protected set => _uciFaxListEntry.GroupName = value;
        }

        public virtual bool IsFailed
        {
            get => _uciFaxListEntry.IsPartialFax;

            protected set => _uciFaxListEntry.IsPartialFax = value;
        }

        public virtual UciFaxState UciFaxState
        {
            // This class keeps no fax state of its own and always reports Unknown; assignments are
            // discarded.
            get => UciFaxState.Unknown;

            protected set { }
        }

        public virtual string FaxFilePath { get; set; }

        public virtual int RetryCount { get; protected set; }
        public virtual DateTime LastChange { get; protected set; }
        public virtual string Id => _uciFaxListEntry.Id;
        public virtual string JabberId => _uciFaxListEntry.CallerJabberId;

        public virtual string Name => _uciFaxListEntry.Name;

        public virtual string PhoneNumber => _uciFaxListEntry.PhoneNumber;

        public virtual DateTime Timestamp => _uciFaxListEntry.Timestamp;

        public virtual DateTime StartTime => _uciFaxListEntry.StartTime;

        public virtual bool IsIncomingFax => _uciFaxListEntry.IsIncomingFax;

        public virtual bool IsGroupFax => _uciFaxListEntry.IsGroupFax;

        /// <summary>
        /// Leaves the wrapped entry and the cleanup null, so a subclass using this constructor has
        /// to override every member that reads the entry, and Dispose as well.
        /// </summary>
        protected FaxListEntryProxy()
        {
        }

        public FaxListEntryProxy(UciFaxListEntry uciFaxListEntry)
        {
            _uciFaxListEntry = uciFaxListEntry;

            IDisposable folderRefresher = uciFaxListEntry.FolderChanged.Subscribe(_ =>
            {
                UciFaxFolder = uciFaxListEntry.UciFaxFolder;
            });

            _cleanUp = Disposable.Create(() =>
            {
                folderRefresher.Dispose();
            });
        }

        public virtual void Dispose()
        {
            _cleanUp?.Dispose();
        }
    }
}
