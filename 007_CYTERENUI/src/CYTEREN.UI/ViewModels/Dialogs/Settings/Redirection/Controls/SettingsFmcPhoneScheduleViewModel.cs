/*
 * Holds one editable schedule row: a flag per weekday plus a From–To time window, copied from the
 * given schedule. Two validation rules, one requiring From before To and one requiring at least
 * one day, feed the validation context, whose Valid stream drives IsValid. A separate subscription
 * on the same nine properties recomputes HasErrors and ErrorMessage for display. Every
 * subscription is added to _cleanUp, which Dispose releases.
 */
using CYTEREN.Domain.Services.FmcPhone.Models;
using CYTEREN.Localization;
using CYTEREN.UI.Models;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using ReactiveUI.Validation.Extensions;
using System;
using System.Linq;
using System.Reactive.Disposables;

namespace CYTEREN.UI.ViewModels.Dialogs.Settings.Redirection.Controls;

public class SettingsFmcPhoneScheduleViewModel : DisposableReactiveValidationObject
{
    private bool _disposed;
    private readonly CompositeDisposable _cleanUp;

    [ObservableAsProperty]
    public bool IsValid { get; }

    [Reactive]
    public bool Monday { get; set; }

    [Reactive]
    public bool Tuesday { get; set; }

    [Reactive]
    public bool Wednesday { get; set; }

    [Reactive]
    public bool Thursday { get; set; }

    [Reactive]
    public bool Friday { get; set; }

    [Reactive]
    public bool Saturday { get; set; }

    [Reactive]
    public bool Sunday { get; set; }

    [Reactive]
    public TimeSpan From { get; set; }

    [Reactive]
    public TimeSpan To { get; set; }

    [Reactive]
    public string RowValidationAnchor { get; private set; }

    [Reactive]
    public bool HasErrors { get; private set; }

    [Reactive]
    public string ErrorMessage { get; private set; }

    public SettingsFmcPhoneScheduleViewModel(OneHubFmcPhoneSchedule fmcPhoneSchedule)
    {
        // The collection expression creates an empty CompositeDisposable that every subscription
        // below is added to.
        _cleanUp = [];
        RowValidationAnchor = string.Empty;
        ErrorMessage = string.Empty;

        // A day is ticked only if the schedule lists it, so a schedule listing Monday and Friday
        // leaves the other five flags false.
        Monday = fmcPhoneSchedule.Weekdays.Contains(OneHubDayOfWeek.Monday);
        Tuesday = fmcPhoneSchedule.Weekdays.Contains(OneHubDayOfWeek.Tuesday);
        Wednesday = fmcPhoneSchedule.Weekdays.Contains(OneHubDayOfWeek.Wednesday);
        Thursday = fmcPhoneSchedule.Weekdays.Contains(OneHubDayOfWeek.Thursday);
        Friday = fmcPhoneSchedule.Weekdays.Contains(OneHubDayOfWeek.Friday);
        Saturday = fmcPhoneSchedule.Weekdays.Contains(OneHubDayOfWeek.Saturday);
        Sunday = fmcPhoneSchedule.Weekdays.Contains(OneHubDayOfWeek.Sunday);

        From = fmcPhoneSchedule.From;
        To = fmcPhoneSchedule.To;

        // IsValid is true only while every rule registered on the validation context passes.
        ValidationContext.Valid.ToPropertyEx(this, x => x.IsValid)
            .DisposeWith(_cleanUp);

        // Both rules attach to RowValidationAnchor, which this class only ever sets to empty, so
        // each error belongs to the row as a whole rather than to one field. The comparison is
        // strict: 09:00–09:00 fails, and so does 17:00–09:00, so a window cannot cross midnight.
        this.ValidationRule(
                viewModel => viewModel.RowValidationAnchor,
                this.WhenAnyValue(viewModel => viewModel.From, viewModel => viewModel.To, (from, to) => from < to),
                LocalizationResource.ErrorFmcInvalidTimespan)
            .DisposeWith(_cleanUp);

        this.ValidationRule(
                viewModel => viewModel.RowValidationAnchor,
                this.WhenAnyValue(
                    viewModel => viewModel.Monday,
                    viewModel => viewModel.Tuesday,
                    viewModel => viewModel.Wednesday,
                    viewModel => viewModel.Thursday,
                    viewModel => viewModel.Friday,
                    viewModel => viewModel.Saturday,
                    viewModel => viewModel.Sunday,
                    (monday, tuesday, wednesday, thursday, friday, saturday, sunday) =>
                        monday || tuesday || wednesday || thursday || friday || saturday || sunday),
                LocalizationResource.ErrorFmcNoDaySelected)
            .DisposeWith(_cleanUp);

        // The selector's result is ignored; a change to any of the nine properties simply triggers
        // a fresh recompute.
        this.WhenAnyValue(
                viewModel => viewModel.Monday,
                viewModel => viewModel.Tuesday,
                viewModel => viewModel.Wednesday,
                viewModel => viewModel.Thursday,
                viewModel => viewModel.Friday,
                viewModel => viewModel.Saturday,
                viewModel => viewModel.Sunday,
                viewModel => viewModel.From,
                viewModel => viewModel.To,
                (monday, tuesday, wednesday, thursday, friday, saturday, sunday, from, to) => true)
            .Subscribe(_ =>
            {
                UpdateValidationState();
            })
            .DisposeWith(_cleanUp);

        UpdateValidationState();
    }

    /// <summary>
    /// Checks days before times, so a row with no day ticked and From 10:00, To 08:00 shows only
    /// the no-day message. Once a day is ticked, the time message appears.
    /// </summary>
    private void UpdateValidationState()
    {
        if (!HasAnyDaySelected())
        {
            HasErrors = true;
            ErrorMessage = LocalizationResource.ErrorFmcNoDaySelected;
        }
        else if (From >= To)
        {
            HasErrors = true;
            ErrorMessage = LocalizationResource.ErrorFmcInvalidTimespan;
        }
        else
        {
            HasErrors = false;
            ErrorMessage = string.Empty;
        }
    }

    private bool HasAnyDaySelected()
    {
        return Monday || Tuesday || Wednesday || Thursday || Friday || Saturday || Sunday;
    }

    /// <summary>
    /// The _disposed flag makes sure the subscriptions are released only once, even if Dispose runs
    /// again. The base class is still called every time.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                _cleanUp?.Dispose();
            }

            _disposed = true;
        }

        base.Dispose(disposing);
    }
}
