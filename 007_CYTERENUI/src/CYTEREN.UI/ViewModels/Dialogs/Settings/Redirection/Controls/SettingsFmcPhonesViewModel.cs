/*
 * Keeps the editable list of FMC phone settings for one settings section and writes the edits back
 * when the dialog saves. Phones loaded from the FMC phone service go into a source list, which
 * wraps each in a per-phone view model and fills a cache keyed by FmcPhoneId. That cache feeds
 * both the bound FmcPhoneViewModels collection and the aggregate IsValid flag. Removed phones that
 * already exist on the server are kept in a separate list, so DoAfterSave can apply creates or
 * updates and enable toggles first, then deletions. Activation loads the phones, and deactivation
 * clears both lists.
 */
using CYTEREN.Domain.Services.FmcPhone;
using CYTEREN.Domain.Services.FmcPhone.Models;
using CYTEREN.Domain.Services.Me;
using CYTEREN.Localization;
using CYTEREN.UI.ViewModels.Controls;
using CYTEREN.UI.ViewModels.Dialogs.Settings.Base;
using CYTEREN.UI.Models.Dialogs.Settings;
using CYTEREN.UI.Various;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using ReactiveUI.Validation.Extensions;
using Splat;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using NLog;
using SolvaRia.Utils.Utils;
using CYTEREN.Utils;
using CYTEREN.Utils.Extensions;

namespace CYTEREN.UI.ViewModels.Dialogs.Settings.Redirection.Controls {
  public class SettingsFmcPhonesViewModel : SettingsSectionViewModel {
        private readonly CompositeDisposable _cleanUp = new CompositeDisposable();
        private readonly Logger _logger = NLogConfigurator.GetLogger4CurrentClass();

        private readonly IOneHubFmcPhoneService _oneHubFmcPhoneService;
        
        private bool _disposed;
        private readonly SourceList<OneHubFmcPhone> _sourceFmcPhones;
        private readonly SourceCache<SettingsFmcPhoneViewModel, string> _fmcPhoneCache = new SourceCache<SettingsFmcPhoneViewModel, string>(x => x.FmcPhoneId);
        /// <summary>
        /// Holds removed phones that have a server Id until DoAfterSave deletes them; new, unsaved
        /// phones never enter it.
        /// </summary>
        private readonly List<OneHubFmcPhone> _deletedFmcPhones;
        private readonly ReadOnlyObservableCollection<SettingsFmcPhoneViewModel> _fmcPhoneViewModels;

        public override SettingsSection SettingsSection => SettingsSection.FmcPhones;

        [ObservableAsProperty]
        public bool IsValid { get; }

        [ObservableAsProperty]
        public bool IsFmcEditGranted { get; }

        public ReadOnlyObservableCollection<SettingsFmcPhoneViewModel> FmcPhoneViewModels => _fmcPhoneViewModels;

        public ReactiveCommand<Unit, Unit> CommandCreateFmcPhoneSetting { get; }

        public SettingsFmcPhonesViewModel(IOneHubMeService oneHubMeService = null, 
                                          IOneHubFmcPhoneService oneHubFmcPhoneService = null,
                                          IScheduler scheduler = null)
        {
            _oneHubFmcPhoneService = oneHubFmcPhoneService ?? Locator.Current.GetService<IOneHubFmcPhoneService>();

            oneHubMeService ??= Locator.Current.GetService<IOneHubMeService>();

            Anchor = new AnchorViewModel(LocalizationResource.CommonFmcPhones, ImageManager.GetImageUri("ifmc.svg", ImageCategory.Common));

            _deletedFmcPhones = [];
            _sourceFmcPhones = new SourceList<OneHubFmcPhone>();
            // The false argument stops items from being transformed again on refresh. DisposeMany
            // disposes each row view model when its phone leaves the list, and AddKey turns the
            // list changes into keyed changes for the cache.
            _sourceFmcPhones.Connect()
                            .Transform(uciFmcPhone => new SettingsFmcPhoneViewModel(this, uciFmcPhone), false)
                            .DisposeMany()
                            .AddKey(x => x.FmcPhoneId)
                            .PopulateInto(_fmcPhoneCache)
                            .DisposeWith(_cleanUp);

            // The collection is bound on the given scheduler, or the main thread, so bound views
            // only see changes there.
            _fmcPhoneCache.Connect()
                          .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
                          .Bind(out _fmcPhoneViewModels)
                          .Subscribe()
                          .DisposeWith(_cleanUp);

            // AutoRefresh re-emits whenever any row's IsValid changes, so the aggregate stays
            // current. All over an empty set is true, so a section with no phones counts as valid.
            _fmcPhoneCache.Connect()
                          .AutoRefresh(x => x.IsValid)
                          .ToCollection()
                          .Select(allItems => allItems.All(i => i.IsValid))
                          .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
                          .ToPropertyEx(this, model => model.IsValid)
                          .DisposeWith(_cleanUp);
            
            // StartWith supplies the current "ifmc_edit" state before any change event, so
            // IsFmcEditGranted has a value at once. Later events for other permission names are
            // filtered out.
            oneHubMeService.PermissionChanged
                           .Where(permission => permission.Name == "ifmc_edit")
                           .Select(permission => permission.Granted)
                           .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
                           .StartWith(oneHubMeService.IsPermissionGranted("ifmc_edit"))
                           .ToPropertyEx(this, x => x.IsFmcEditGranted)
                           .DisposeWith(_cleanUp);
             
            this.WhenActivated(disposable => {
                SetFmcPhonesAsync().Await();

                // Clearing the source list on deactivation disposes every row view model through
                // DisposeMany, so the next activation reloads fresh rows.
                Disposable.Create(() => {
                              _deletedFmcPhones.Clear();
                              _sourceFmcPhones.Clear();
                          }).DisposeWith(disposable);
            });

            CommandCreateFmcPhoneSetting = ReactiveCommand.Create(CreateFmcPhoneSetting);
        }

        /// <summary>
        /// Invalid rows are ignored even if edited. A null collection yields null here, which
        /// GetValueOrDefault turns into false, leaving only pending deletions to decide the result.
        /// </summary>
        public override bool IsChanged()
        {
            var result = FmcPhoneViewModels?.Any(fmcPhoneViewModel => fmcPhoneViewModel.IsValid &&
                                                                     (fmcPhoneViewModel.IsChanged() || fmcPhoneViewModel.IsEnabledChanged()));
            return result.GetValueOrDefault() || _deletedFmcPhones.Count != 0;
        }

        public void DeleteFmcPhone(OneHubFmcPhone fmcPhone)
        {
            // A phone without an Id was never stored on the server, so it is only dropped from the
            // list.
            if(!string.IsNullOrEmpty(fmcPhone.Id))
                _deletedFmcPhones.Add(fmcPhone);

            _sourceFmcPhones.Remove(fmcPhone);
        }

        /// <summary>
        /// Invalid rows are skipped entirely: they are neither saved nor toggled.
        /// </summary>
        protected override async Task DoAfterSave()
        {
            foreach (var fmcPhoneViewModel in FmcPhoneViewModels) {
                if (!fmcPhoneViewModel.IsValid) continue;
                if (fmcPhoneViewModel.IsChanged())
                    await fmcPhoneViewModel.CreateOrUpdateFmcPhoneAsync();

                // The id is read after CreateOrUpdateFmcPhoneAsync, so an id set by that call is
                // used here. A row still without an id skips the enable toggle.
                var uciFmcPhoneId = fmcPhoneViewModel.FmcPhoneId;
                if (!string.IsNullOrEmpty(uciFmcPhoneId) && fmcPhoneViewModel.IsEnabledChanged()) {
                    if (fmcPhoneViewModel.IsEnabled)
                        await _oneHubFmcPhoneService.EnableFmcPhoneAsync(uciFmcPhoneId);
                    else
                        await _oneHubFmcPhoneService.DisableFmcPhoneAsync(uciFmcPhoneId);
                }
            }

            // Deletions run after all updates.
            foreach (var uciFmcPhone in _deletedFmcPhones.Where(fmcPhone => !string.IsNullOrEmpty(fmcPhone.Id)))
            {
                await _oneHubFmcPhoneService.DeleteFmcPhoneAsync(uciFmcPhone.Id);
            }

            await base.DoAfterSave();
        }

        private async Task SetFmcPhonesAsync() {
            var oneHubFmcPhones = await _oneHubFmcPhoneService.GetFmcPhonesAsync();

            // A null or empty result leaves the list as it is.
            if (oneHubFmcPhones is {Count: > 0} ) {
                _sourceFmcPhones.AddRange(oneHubFmcPhones);
            }
        }

        private void CreateFmcPhoneSetting() {
            // The blank phone has no Id, so deleting it before saving records nothing for
            // deletion.
            _sourceFmcPhones.Add(new OneHubFmcPhone());
        }

        protected override void Dispose(bool disposing)
        {
            // The _disposed guard makes repeated Dispose calls release resources only once. Base
            // disposal still runs each time.
            if (!_disposed)
            {
                if (disposing)
                {
                    // Disposing _cleanUp first tears down the pipelines that read _sourceFmcPhones
                    // before the list itself is disposed.
                    _cleanUp?.Dispose();
                    CommandCreateFmcPhoneSetting?.Dispose();
                    _sourceFmcPhones?.Dispose();
                    _deletedFmcPhones?.Clear();
                }

                _disposed = true;
            }

            base.Dispose(disposing);
        }
    }
}
