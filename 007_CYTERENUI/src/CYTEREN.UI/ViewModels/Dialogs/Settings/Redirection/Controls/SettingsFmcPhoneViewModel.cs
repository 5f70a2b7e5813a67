/*
 * Edits one FMC phone entry by copying the phone's number, delay, enabled flag, DTMF-confirmation
 * flag and schedules into editable reactive properties, validating them, and later comparing them
 * with the original record or sending them to the phone service. The parent list view model is
 * used only to delete this phone, while adding and removing schedules acts on the local
 * collection. IsValid joins a non-blank number check with the validation context, which holds a
 * number-format rule and a rule fed by every schedule's own validity. Saving goes through
 * CreateOrUpdateFmcPhoneAsync, which creates or updates depending on whether the original record
 * has an Id.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Text.RegularExpressions;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using ReactiveUI.Validation.Extensions;
using Splat;
using CYTEREN.Domain.Services.FmcPhone;
using CYTEREN.Domain.Services.FmcPhone.Models;
using CYTEREN.Localization;
using CYTEREN.UI.Models;
using Locator = Splat.Locator;

namespace CYTEREN.UI.ViewModels.Dialogs.Settings.Redirection.Controls;

public class SettingsFmcPhoneViewModel : DisposableReactiveValidationObject
{
    private readonly IOneHubFmcPhoneService _oneHubFmcPhoneService;
    private bool _disposed;
    /// <summary>
    /// Original record, never modified here. IsChanged and IsEnabledChanged compare against it, and
    /// its Id decides between create and update.
    /// </summary>
    private readonly OneHubFmcPhone _fmcPhone;
    private readonly CompositeDisposable _cleanUp = new();

    [Reactive] public string Number { get; set; }
    [Reactive] public int Delay { get; set; }
    [Reactive] public bool IsEnabled { get; set; }
    [Reactive] public bool ConfirmByDtmf { get; set; }
    [Reactive] public ObservableCollection<SettingsFmcPhoneScheduleViewModel> FmcPhoneScheduleViewModels { get; set; }

    [ObservableAsProperty] public bool IsValid { get; }

    public string FmcPhoneId => _fmcPhone.Id;
    public ReactiveCommand<Unit, Unit> CommandDeleteFmcPhone { get; }
    public ReactiveCommand<Unit, Unit> CommandCreateFmcPhoneSchedule { get; }
    public ReactiveCommand<SettingsFmcPhoneScheduleViewModel, Unit> CommandDeleteFmcPhoneSchedule { get; }

    public SettingsFmcPhoneViewModel(SettingsFmcPhonesViewModel settingsFmcPhonesViewModel,
        OneHubFmcPhone fmcPhone, IOneHubFmcPhoneService? oneHubFmcPhoneService = null) :
        base(default)
    {
        // An injected service wins; otherwise the service is resolved from the Splat locator.
        _oneHubFmcPhoneService =
            oneHubFmcPhoneService ?? Locator.Current.GetService<IOneHubFmcPhoneService>();
        _fmcPhone = fmcPhone;

        Number = fmcPhone.Number;
        Delay = fmcPhone.Delay;
        IsEnabled = fmcPhone.Enabled;
        ConfirmByDtmf = fmcPhone.ConfirmByKeypress;
        FmcPhoneScheduleViewModels =
            new ObservableCollection<SettingsFmcPhoneScheduleViewModel>(
                fmcPhone.FmcPhoneSchedules.Select(fmcPhoneSchedule => new SettingsFmcPhoneScheduleViewModel(fmcPhoneSchedule)));

        CommandDeleteFmcPhone = ReactiveCommand.Create(
            () =>
            {
                settingsFmcPhonesViewModel.DeleteFmcPhone(fmcPhone);
            });
        CommandCreateFmcPhoneSchedule = ReactiveCommand.Create(
            () =>
            {
                FmcPhoneScheduleViewModels.Add(
                    new SettingsFmcPhoneScheduleViewModel(new OneHubFmcPhoneSchedule()));
            });
        CommandDeleteFmcPhoneSchedule = ReactiveCommand.Create(
            (SettingsFmcPhoneScheduleViewModel fmcPhoneScheduleViewModel) =>
            {
                FmcPhoneScheduleViewModels.Remove(fmcPhoneScheduleViewModel);
            });

        // The format rule below accepts a blank number, so this non-whitespace check is what makes
        // an empty number invalid. For example, "" passes every rule but still gives IsValid
        // false.
        this.WhenAnyValue(viewModel => viewModel.Number)
            .Select(numberFilter => !string.IsNullOrWhiteSpace(numberFilter))
            .CombineLatest(ValidationContext.Valid, (hasNumber, isValid) => isValid && hasNumber)
            .ToPropertyEx(this, x => x.IsValid)
            .DisposeWith(_cleanUp);

        // Accepts a blank value, or digits with one optional leading plus. "+4930123" passes, "030
        // 123" fails because of the space, and "+" alone fails because \d+ needs at least one
        // digit.
        this.ValidationRule(
                viewModel => viewModel.Number,
                numberFilter => string.IsNullOrWhiteSpace(numberFilter) || Regex.IsMatch(numberFilter, @"^\+?\d+$"),
                LocalizationResource.ErrorFmcInvalidNumber)
            .DisposeWith(_cleanUp);

        // The empty message means this rule shows no text of its own; it only feeds
        // ValidationContext.Valid and so IsValid.
        this.ValidationRule(
                viewModel => viewModel.FmcPhoneScheduleViewModels,
                ObserveSchedulesAreValid(),
                string.Empty)
            .DisposeWith(_cleanUp);
    }

    /// <summary>
    /// StartWith forces an evaluation before any collection change. Each change builds a fresh
    /// combination of the current rows' IsValid streams, and Switch drops the previous combination,
    /// so removed schedules stop counting and added ones start counting.
    /// </summary>
    public IObservable<bool> ObserveSchedulesAreValid()
    {
        return Observable
            .FromEventPattern<NotifyCollectionChangedEventHandler, NotifyCollectionChangedEventArgs>(
                handler => FmcPhoneScheduleViewModels.CollectionChanged += handler,
                handler => FmcPhoneScheduleViewModels.CollectionChanged -= handler)
            .StartWith(default(EventPattern<NotifyCollectionChangedEventArgs>))
            .Select(_ =>
            {
                // Handled separately so that a phone with no schedules counts as valid.
                if (FmcPhoneScheduleViewModels.Count == 0)
                {
                    return Observable.Return(true);
                }

                // Collection changed
                var collectionValidityObservable = FmcPhoneScheduleViewModels.Select(
                    scheduleViewModel => scheduleViewModel.WhenAnyValue(x => x.IsValid));

                // WhenAnyValue emits each row's current IsValid on subscription, so this yields a
                // result at once and again whenever any single row's validity flips.
                return collectionValidityObservable.CombineLatest(
                    isValidStates => isValidStates.All(isValid => isValid));
            })
            .Switch();
    }

    /// <summary>
    /// IsEnabled is not compared here; IsEnabledChanged covers it separately.
    /// </summary>
    public bool IsChanged()
    {
        if (Number != _fmcPhone.Number)
        {
            return true;
        }

        if (Delay != _fmcPhone.Delay)
        {
            return true;
        }

        if (ConfirmByDtmf != _fmcPhone.ConfirmByKeypress)
        {
            return true;
        }

        // SequenceEqual is order-sensitive and uses the schedule type's Equals, so reordering rows
        // counts as a change.
        if (!ConvertFmcPhoneScheduleViewModels().SequenceEqual(_fmcPhone.FmcPhoneSchedules))
        {
            return true;
        }

        return false;
    }

    public bool IsEnabledChanged()
    {
        return IsEnabled != _fmcPhone.Enabled;
    }

    /// <summary>
    /// A null or empty Id marks a phone that has not been stored yet. Only the create call passes
    /// IsEnabled; the update call does not send it.
    /// </summary>
    public async Task CreateOrUpdateFmcPhoneAsync()
    {
        if (string.IsNullOrEmpty(FmcPhoneId))
        {
            // New FMC phone
            await _oneHubFmcPhoneService.CreateFmcPhoneAsync(
                Number, Delay,
                ConfirmByDtmf, IsEnabled,
                ConvertFmcPhoneScheduleViewModels());
        }
        else
        {
            // Update FMC phone
            await _oneHubFmcPhoneService.UpdateFmcPhoneAsync(_fmcPhone.Id,
                Number, Delay,
                ConfirmByDtmf,
                ConvertFmcPhoneScheduleViewModels());
        }
    }

    /// <summary>
    /// Builds new domain schedules from the current rows. Each row's seven day flags become a
    /// Weekdays list in Monday-to-Sunday order, so Friday and Monday checked gives [Monday,
    /// Friday]. From and To are copied unchanged.
    /// </summary>
    private List<OneHubFmcPhoneSchedule> ConvertFmcPhoneScheduleViewModels()
    {
        return FmcPhoneScheduleViewModels
            .Select(fmcPhoneScheduleViewModel => new OneHubFmcPhoneSchedule
            {
                Weekdays =
                [
                    ..(
                        from w in new (bool, OneHubDayOfWeek)[]
                        {
                            (fmcPhoneScheduleViewModel.Monday, OneHubDayOfWeek.Monday),
                            (fmcPhoneScheduleViewModel.Tuesday, OneHubDayOfWeek.Tuesday),
                            (fmcPhoneScheduleViewModel.Wednesday, OneHubDayOfWeek.Wednesday),
                            (fmcPhoneScheduleViewModel.Thursday, OneHubDayOfWeek.Thursday),
                            (fmcPhoneScheduleViewModel.Friday, OneHubDayOfWeek.Friday),
                            (fmcPhoneScheduleViewModel.Saturday, OneHubDayOfWeek.Saturday),
                            (fmcPhoneScheduleViewModel.Sunday, OneHubDayOfWeek.Sunday)
                        }
                        where w.Item1
                        select w.Item2
                    )
                ],
                From = fmcPhoneScheduleViewModel.From,
                To = fmcPhoneScheduleViewModel.To
            })
            .ToList();
    }
    
    /// <summary>
    /// The _disposed flag lets cleanup run once. Disposing _cleanUp ends the IsValid subscription
    /// and both validation rules before the commands are disposed and the schedule list is cleared.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                _cleanUp?.Dispose();
                CommandDeleteFmcPhone?.Dispose();
                CommandCreateFmcPhoneSchedule?.Dispose();
                CommandDeleteFmcPhoneSchedule?.Dispose();
                FmcPhoneScheduleViewModels.Clear();
            }

            _disposed = true;
        }

        base.Dispose(disposing);
    }
}
