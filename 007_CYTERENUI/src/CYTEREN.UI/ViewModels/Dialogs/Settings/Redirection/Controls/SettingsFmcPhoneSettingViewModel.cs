/*
 * Edits one FMC phone entry in a settings dialog. The constructor copies the number, delay, active
 * flag, DTMF confirmation and schedules of a UciFmcPhone into reactive properties for the view.
 * Commands add or remove schedule entries locally, or ask the parent list view model to delete the
 * whole phone. IsChanged compares the edited values with the wrapped object, and UpdateUciFmcPhone
 * writes them back into that same object and returns it. Dispose sets Schedules to null, so both
 * methods must run before disposal.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using CYTEREN.Domain.Models.Phone;
using CYTEREN.UI.Models;
using CYTEREN.UI.ViewModels.Dialogs.Settings.Redirection;

namespace CYTEREN.UI.ViewModels.Dialogs.Settings.Redirection.Controls
{
    public class SettingsFmcPhoneSettingViewModel : DisposableReactiveObject
    {
        #region Variables

        /// <summary>
        /// The model passed in is the baseline for IsChanged, and UpdateUciFmcPhone changes it in
        /// place.
        /// </summary>
        private readonly UciFmcPhone _uciFmcPhone;

        private bool _disposed;

        #endregion

        #region Properties

        [Reactive] public string Number { get; set; }

        [Reactive] public int Delay { get; set; }

        [Reactive] public bool IsEnabled { get; set; }

        [Reactive] public bool ConfirmByDtmf { get; set; }

        [Reactive] public ObservableCollection<UciFmcPhoneScheduleEntry> Schedules { get; set; }

        #endregion

        #region Commands

		public ReactiveCommand<Unit, Unit> CommandDeleteFmcPhone { get; }

		public ReactiveCommand<Unit, Unit> CommandCreateFmcPhoneSchedule { get; }

        public ReactiveCommand<UciFmcPhoneScheduleEntry, Unit> CommandDeleteFmcPhoneSchedule { get; }

        #endregion

        public SettingsFmcPhoneSettingViewModel(SettingsFmcPhonesViewModel settingsFmcPhonesViewModel, UciFmcPhone uciFmcPhone)
        {
            _uciFmcPhone = uciFmcPhone;

            Number = uciFmcPhone.Number;
            Delay = uciFmcPhone.Delay;
            IsEnabled = uciFmcPhone.Active;
            ConfirmByDtmf = uciFmcPhone.ConfirmByDtmf;
            // The schedules are copied into a new collection, so adds and removes here leave the
            // model's schedules alone until UpdateUciFmcPhone assigns them back.
            Schedules = new ObservableCollection<UciFmcPhoneScheduleEntry>(uciFmcPhone.Schedules);

            CommandDeleteFmcPhone = ReactiveCommand.Create(() =>
            {
                // Deletion is handed to the parent, which gets the original model object rather
                // than this view model.
                settingsFmcPhonesViewModel.DeleteFmcPhone(uciFmcPhone);
            });

            CommandCreateFmcPhoneSchedule = ReactiveCommand.Create(() =>
            {
                // New schedule entries start with default values.
                Schedules.Add(new UciFmcPhoneScheduleEntry());
            });

            CommandDeleteFmcPhoneSchedule = ReactiveCommand.Create<UciFmcPhoneScheduleEntry>(uciFmcPhoneScheduleEntry =>
            {
                // Removing an entry that is not in the collection does nothing.
                Schedules.Remove(uciFmcPhoneScheduleEntry);
            });
        }

        #region Methods

        public bool IsChanged()
        {
            if (Number != _uciFmcPhone.Number)
            {
                return true;
            }

            if (Delay != _uciFmcPhone.Delay)
            {
                return true;
            }

            if (IsEnabled != _uciFmcPhone.Active)
            {
                return true;
            }

            if (ConfirmByDtmf != _uciFmcPhone.ConfirmByDtmf)
            {
                return true;
            }

            // Edits inside an entry are judged by that entry's IsEqualOrigin. A removed entry
            // leaves nothing here to inspect, so the count check below catches it: three original
            // schedules with one deleted gives 2, which is not 3.
            if (Schedules.Any(schedule => !schedule.IsEqualOrigin()))
            {
                return true;
            }

            if (Schedules.Count != _uciFmcPhone.Schedules.Count())
            {
                return true;
            }

            return false;
        }

        public UciFmcPhone UpdateUciFmcPhone()
        {
            _uciFmcPhone.Number = Number;
            _uciFmcPhone.Delay = Delay;
            _uciFmcPhone.Active = IsEnabled;
            _uciFmcPhone.ConfirmByDtmf = ConfirmByDtmf;
            // ToList hands the model its own list, so later edits to Schedules here do not reach
            // it.
            _uciFmcPhone.Schedules = Schedules.ToList();

            return _uciFmcPhone;
        }

        protected override void Dispose(bool disposing)
        {
            // The guard releases the commands only once on repeated Dispose calls, while still
            // passing every call on to the base class.
            if (!_disposed)
			{
				if (disposing)
				{
					CommandDeleteFmcPhone?.Dispose();
					CommandCreateFmcPhoneSchedule?.Dispose();
					CommandDeleteFmcPhoneSchedule?.Dispose();

					Schedules = null!;
				}

                _disposed = true;
            }

            base.Dispose(disposing);
        }

        #endregion
    }
}
