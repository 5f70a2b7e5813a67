/*
 * Attaches six validation rules to the add-conference dialog view model and returns one disposable
 * that removes all of them. The date and the time text are combined into one DateTime, and the
 * participant collection is watched for moderator presence and missing emails. The rules require a
 * non-blank name, a date not before today, a combined start not before now, 24-hour H:mm time
 * text, at least one moderator, and an email for every participant. The caller keeps the returned
 * disposable for as long as the rules should apply.
 */
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using ReactiveUI.Validation.Extensions;
using CYTEREN.Localization;
using System;
using System.Globalization;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Text.RegularExpressions;

namespace CYTEREN.UI.ViewModels.Widgets.Conferences.Dialogs;

public static class ConferenceValidationRules
{
    /// <summary>
    /// Accepts hours 0–23, with or without a leading zero, and two-digit minutes: "9:05" and
    /// "23:59" pass, while "24:00" and "9:5" fail.
    /// </summary>
    private const string TimePattern = @"^([0-1]?[0-9]|2[0-3]):[0-5][0-9]$";
    private const string TimeFormat = "hh\\:mm";

    public static IDisposable Register(AddConferenceViewModel viewModel)
    {
        var disposables = new CompositeDisposable();

        var dateTimeObservable = viewModel
            .WhenAnyValue(x => x.SelectedDate, x => x.SelectedTime, (date, time) =>
            {
                // Two formats are tried so that both "09:30" and "9:30" parse. Unparsable text
                // falls back to midnight, so "abc" on today's date gives 00:00 and also fails the
                // past-time rule.
                if (!TimeSpan.TryParseExact(time, new[] { TimeFormat, "h\\:mm" }, CultureInfo.InvariantCulture, out var parsed))
                    return date.Date;
                return date.Date.Add(parsed);
            });

        // AutoRefresh re-emits when any row's IsModerator changes, so toggling a flag re-runs the
        // check as well as adding or removing rows.
        var hasModeratorObservable = viewModel.SelectedParticipantViewModels
            .ToObservableChangeSet()
            .AutoRefresh(vm => vm.IsModerator)
            .ToCollection()
            .Select(list => list.Any(vm => vm.IsModerator));

        // No AutoRefresh is needed because Email is set only by constructors; only additions and
        // removals change the result.
        var allParticipantsHaveEmailObservable = viewModel.SelectedParticipantViewModels
            .ToObservableChangeSet()
            .ToCollection()
            .Select(list => list.All(vm => !string.IsNullOrEmpty(vm.Email)));

        viewModel.ValidationRule(
                x => x.ConferenceName,
                t => !string.IsNullOrWhiteSpace(t),
                LocalizationResource.ConferenceNameErrorMessage)
            .DisposeWith(disposables);

        // Compares whole dates, so any time on today passes this rule.
        viewModel.ValidationRule(
                x => x.SelectedDate,
                d => d >= DateTime.Now.Date,
                _ => LocalizationResource.ConferencesErrorStartTimePast)
            .DisposeWith(disposables);

        // Uses the combined value: today at 09:00 fails when the clock reads 10:00.
        viewModel.ValidationRule(
                x => x.SelectedTime,
                dateTimeObservable,
                dt => dt >= DateTime.Now, // should be okay to check with now time as only time is changed
                _ => LocalizationResource.ConferencesErrorStartTimePast)
            .DisposeWith(disposables);

        // Null or empty text is rejected before the regex runs.
        viewModel.ValidationRule(
                x => x.SelectedTime,
                time => !string.IsNullOrEmpty(time) && Regex.IsMatch(time, TimePattern),
                _ => LocalizationResource.ConferencesErrorInvalidTimeFormat)
            .DisposeWith(disposables);

        viewModel.ValidationRule(
                x => x.SelectedParticipantViewModels,
                hasModeratorObservable,
                hasModerator => hasModerator,
                _ => LocalizationResource.ConferencesErrorNoModerator)
            .DisposeWith(disposables);

        viewModel.ValidationRule(
                x => x.SelectedParticipantViewModels,
                allParticipantsHaveEmailObservable,
                allHaveEmails => allHaveEmails,
                _ => LocalizationResource.ConferencesErrorAllRequireAnEmail)
            .DisposeWith(disposables);

        return disposables;
    }
}
