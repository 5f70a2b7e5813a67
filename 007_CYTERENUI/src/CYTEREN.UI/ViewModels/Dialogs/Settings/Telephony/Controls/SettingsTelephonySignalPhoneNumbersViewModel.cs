/*
 * Lets the user pick the signal (display) phone number. On each activation, visible numbers from
 * the service are turned into row view models asynchronously, sorted, and bound on the UI thread.
 * IsChanged compares the row now enabled with the row enabled at first by Id, and DoAfterSave
 * sends the enabled row's Id to the service.
 */
using System.Collections.ObjectModel;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using Splat;
using CYTEREN.Domain.Services.Group;
using CYTEREN.Domain.Services.Me;
using CYTEREN.Domain.Services.Me.Models;
using CYTEREN.Localization;
using CYTEREN.UI.Models.Dialogs.Settings;
using CYTEREN.UI.Various;
using CYTEREN.UI.ViewModels.Controls;
using CYTEREN.UI.ViewModels.Dialogs.Settings.Base;

namespace CYTEREN.UI.ViewModels.Dialogs.Settings.Telephony.Controls
{
    public class SettingsTelephonySignalPhoneNumbersViewModel : SettingsSectionViewModel
    {
        private readonly IOneHubMeService _oneHubMeService;
        private readonly IOneHubGroupService _groupService;
        /// <summary>
        /// Stays null until the first activation binds it.
        /// </summary>
        private ReadOnlyObservableCollection<SettingsTelephonySignalPhoneNumberViewModel>? _signalPhoneNumberViewModels;

        public override SettingsSection SettingsSection => SettingsSection.TelephonyDisplayNumber;

        public ReadOnlyObservableCollection<SettingsTelephonySignalPhoneNumberViewModel>? SignalPhoneNumberViewModels => _signalPhoneNumberViewModels;

        public SettingsTelephonySignalPhoneNumbersViewModel(
            IOneHubMeService? oneHubMeService = null,
            IOneHubGroupService? groupService = null)
        {
            _oneHubMeService = oneHubMeService ?? Splat.Locator.Current.GetService<IOneHubMeService>(); 
            _groupService = groupService ?? Splat.Locator.Current.GetService<IOneHubGroupService>(); 

            Anchor = new AnchorViewModel(LocalizationResource.SettingsTelephonySignalNumber,
                ImageManager.GetImageUri("display_number.svg", ImageCategory.Settings));

            this.WhenActivated(disposable =>
            {
                // Sort key: withheld numbers get 2, numbers whose GroupVisible is true or null get
                // 1, and GroupVisible false gets 0. Ascending order puts group-hidden numbers
                // first and withheld ones last, with ties broken by number.
                _oneHubMeService.ConnectSignalPhoneNumbers()
                    .Filter(signalPhoneNumber => signalPhoneNumber.Visible)
                    .TransformAsync(CreateSettingsTelephonySignalPhoneNumberViewModelAsync)
                    .Sort(
                        SortExpressionComparer<SettingsTelephonySignalPhoneNumberViewModel>
                            .Ascending(vm => vm.IsWithheld ? 2 : vm.GroupVisible != false ? 1 : 0)
                            .ThenByAscending(vm => vm.Number),
                        SortOptimisations.None)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Bind(out _signalPhoneNumberViewModels)
                    .Subscribe()
                    .DisposeWith(disposable);
            });
        }

        /// <summary>
        /// When the number has no group id, the group service is not called and the group name is
        /// empty.
        /// </summary>
        private async Task<SettingsTelephonySignalPhoneNumberViewModel> CreateSettingsTelephonySignalPhoneNumberViewModelAsync(OneHubSignalPhoneNumber signalPhoneNumber)
        {
            if (string.IsNullOrEmpty(signalPhoneNumber.GroupId))
            {
                return new SettingsTelephonySignalPhoneNumberViewModel(signalPhoneNumber, string.Empty);
            }

            string groupName = await _groupService.GetGroupNameAsync(signalPhoneNumber.GroupId);

            return new SettingsTelephonySignalPhoneNumberViewModel(signalPhoneNumber, groupName);
        }

        /// <summary>
        /// At most one row may be Enabled and at most one InitialEnabled, because SingleOrDefault
        /// throws on two. No enabled row on either side means unchanged, a row on only one side
        /// means changed, and otherwise the Ids decide.
        /// </summary>
        public override bool IsChanged()
        {
            SettingsTelephonySignalPhoneNumberViewModel? initialSignalPhoneNumber = SignalPhoneNumberViewModels.Where(x => x.Enabled).SingleOrDefault();
            SettingsTelephonySignalPhoneNumberViewModel? currentSignalPhoneNumber = SignalPhoneNumberViewModels.Where(x => x.InitialEnabled).SingleOrDefault();

            if (initialSignalPhoneNumber == null && currentSignalPhoneNumber == null) return false;
            if (initialSignalPhoneNumber == null || currentSignalPhoneNumber == null) return true;

            return !initialSignalPhoneNumber.Id.Equals(currentSignalPhoneNumber.Id);
        }

        /// <summary>
        /// When no row is enabled, the service is not called, but base.DoAfterSave still runs.
        /// </summary>
        protected override async Task DoAfterSave()
        {
            SettingsTelephonySignalPhoneNumberViewModel? displayNumberViewModel = SignalPhoneNumberViewModels.SingleOrDefault(displayNumber => displayNumber.Enabled);
            if (displayNumberViewModel != null) 
            { 
                await _oneHubMeService.SetSignalPhoneNumberAsync(displayNumberViewModel.Id);
            }

            await base.DoAfterSave();
        }
    }
}
