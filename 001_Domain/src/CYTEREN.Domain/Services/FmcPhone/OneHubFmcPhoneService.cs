/*
 * Adapts the UCI FMC phone service to OneHub FMC phones. Reads turn each UCI phone into the one
 * cached OneHubFmcPhone of its FMC id, refreshed on every read so its observables report changes.
 * Writes fetch the phone fresh from the PBX by id, change it and save it back; creating saves a
 * new one. Schedules map weekday flags to day lists and "hh:mm" text to TimeSpans and back.
 */
using System.Globalization;
using DynamicData;
using NLog;
using CYTEREN.Domain.Models.Phone;
using CYTEREN.Domain.Services.FmcPhone.Models;
using CYTEREN.Domain.Services.Uci.Interfaces;
using CYTEREN.Domain.Utils;

namespace CYTEREN.Domain.Services.FmcPhone;

/// <summary>
/// The own FMC phones (numbers that ring along with the own phone, by schedule) as the UCI FMC phone service keeps them;
/// an FMC phone's id is its FMC id.
/// </summary>
public class OneHubFmcPhoneService : IOneHubFmcPhoneService
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
    /// <summary>
    /// Invariant two-digit hours and minutes, e.g. 8 h 5 min is written "08:05"; seconds are
    /// dropped.
    /// </summary>
    private const string TimeFormat = @"hh\:mm";

    /// <summary>
    /// One object per FMC id for the service's life, shared by Connect and GetFmcPhonesAsync so
    /// both hand out the same instance; entries are added but never removed.
    /// </summary>
    private readonly Dictionary<string, OneHubFmcPhone> _fmcPhones = new();
    private IUciFmcPhoneService? _uciFmcPhoneService;

    public OneHubFmcPhoneService(IUciFmcPhoneService? uciFmcPhoneService = null)
    {
        _uciFmcPhoneService = uciFmcPhoneService;
    }

    /// <summary>
    /// Resolved on first use and stored, so EnsureService is only reached while the field is null.
    /// </summary>
    private IUciFmcPhoneService UciFmcPhoneService => _uciFmcPhoneService ??= _uciFmcPhoneService.EnsureService();

    /// <summary>
    /// Maps each UCI change through GetFmcPhone and keys it by the FMC id string, the id every
    /// other method takes.
    /// </summary>
    public IObservable<IChangeSet<OneHubFmcPhone, string>> Connect() =>
        UciFmcPhoneService.Connect().Transform(GetFmcPhone).AddKey(fmcPhone => fmcPhone.Id);

    public async Task<List<OneHubFmcPhone>> GetFmcPhonesAsync() =>
        (await UciFmcPhoneService.GetFmcPhonesAsync(true) ?? new List<UciFmcPhone>()).Select(GetFmcPhone).ToList();

    public async Task CreateFmcPhoneAsync(string number, int delay, bool confirmByKeypress, bool enabled,
        List<OneHubFmcPhoneSchedule> fmcPhoneSchedules)
    {
        // Only creation sets the enabled state; UpdateFmcPhoneAsync keeps Active as the PBX holds
        // it.
        var uciFmcPhone = new UciFmcPhone { Active = enabled };
        SetFmcPhone(uciFmcPhone, number, delay, confirmByKeypress, fmcPhoneSchedules);
        await UciFmcPhoneService.SaveFmcPhoneAsync(uciFmcPhone);
    }

    public async Task UpdateFmcPhoneAsync(string fmcPhoneId, string number, int delay, bool confirmByKeypress,
        List<OneHubFmcPhoneSchedule> fmcPhoneSchedules)
    {
        var uciFmcPhone = await GetUciFmcPhoneAsync(fmcPhoneId);
        SetFmcPhone(uciFmcPhone, number, delay, confirmByKeypress, fmcPhoneSchedules);
        await UciFmcPhoneService.SaveFmcPhoneAsync(uciFmcPhone);
    }

    public async Task EnableFmcPhoneAsync(string fmcPhoneId) => await SetActiveAsync(fmcPhoneId, true);

    public async Task DisableFmcPhoneAsync(string fmcPhoneId) => await SetActiveAsync(fmcPhoneId, false);

    /// <summary>
    /// The lookup runs first, so an unknown id throws KeyNotFoundException before any delete is
    /// sent.
    /// </summary>
    public async Task DeleteFmcPhoneAsync(string fmcPhoneId) =>
        await UciFmcPhoneService.DeleteFmcPhoneAsync(await GetUciFmcPhoneAsync(fmcPhoneId));

    private async Task SetActiveAsync(string fmcPhoneId, bool active)
    {
        var uciFmcPhone = await GetUciFmcPhoneAsync(fmcPhoneId);
        uciFmcPhone.Active = active;
        await UciFmcPhoneService.SaveFmcPhoneAsync(uciFmcPhone);
    }

    /// <summary>The FMC phone as the PBX holds it now.</summary>
    private async Task<UciFmcPhone> GetUciFmcPhoneAsync(string fmcPhoneId)
    {
        // Reads the whole list from the PBX on every call and matches the id against the text of
        // each FMC id.
        var uciFmcPhone = (await UciFmcPhoneService.GetFmcPhonesAsync(true))?.FirstOrDefault(phone => phone.FmcId.ToString() == fmcPhoneId);
        if (uciFmcPhone == null)
        {
            Logger.Warn($"Unknown FMC phone {fmcPhoneId}");
            throw new KeyNotFoundException($"Unknown FMC phone {fmcPhoneId}");
        }

        return uciFmcPhone;
    }

    private static void SetFmcPhone(UciFmcPhone uciFmcPhone, string number, int delay, bool confirmByKeypress,
        List<OneHubFmcPhoneSchedule> fmcPhoneSchedules)
    {
        uciFmcPhone.Number = number;
        uciFmcPhone.Delay = delay;
        uciFmcPhone.ConfirmByDtmf = confirmByKeypress;
        // Replaces all schedules: each one becomes a UCI entry with a flag per weekday and begin
        // and end as text, e.g. Monday and Friday from 8:00 to 17:30 set those two flags and
        // "08:00" and "17:30".
        uciFmcPhone.Schedules = fmcPhoneSchedules.Select(schedule => new UciFmcPhoneScheduleEntry
        {
            Monday = schedule.Weekdays.Contains(OneHubDayOfWeek.Monday),
            Tuesday = schedule.Weekdays.Contains(OneHubDayOfWeek.Tuesday),
            Wednesday = schedule.Weekdays.Contains(OneHubDayOfWeek.Wednesday),
            Thursday = schedule.Weekdays.Contains(OneHubDayOfWeek.Thursday),
            Friday = schedule.Weekdays.Contains(OneHubDayOfWeek.Friday),
            Saturday = schedule.Weekdays.Contains(OneHubDayOfWeek.Saturday),
            Sunday = schedule.Weekdays.Contains(OneHubDayOfWeek.Sunday),
            TimeBegin = schedule.From.ToString(TimeFormat, CultureInfo.InvariantCulture),
            TimeEnd = schedule.To.ToString(TimeFormat, CultureInfo.InvariantCulture)
        }).ToList();
    }

    /// <summary>The FMC phone of the id, one object per id, updated to what the PBX holds.</summary>
    private OneHubFmcPhone GetFmcPhone(UciFmcPhone uciFmcPhone)
    {
        OneHubFmcPhone fmcPhone;
        lock (_fmcPhones)
        {
            var id = uciFmcPhone.FmcId.ToString();
            if (!_fmcPhones.TryGetValue(id, out fmcPhone!))
            {
                fmcPhone = _fmcPhones[id] = new OneHubFmcPhone { Id = id };
            }
        }

        // Setters raise their observables only on a real change, so a refresh with unchanged data
        // emits nothing for number and enabled.
        fmcPhone.Number = uciFmcPhone.Number;
        fmcPhone.Delay = uciFmcPhone.Delay;
        fmcPhone.ConfirmByKeypress = uciFmcPhone.ConfirmByDtmf;
        fmcPhone.Enabled = uciFmcPhone.Active;
        // Schedules are rebuilt as a new list each time: set flags give days in Monday-to-Sunday
        // order, and a begin or end that doesn't parse, such as "abc", becomes midnight.
        fmcPhone.FmcPhoneSchedules = uciFmcPhone.Schedules.Select(entry => new OneHubFmcPhoneSchedule
        {
            Weekdays = new (bool IsSet, OneHubDayOfWeek Day)[]
                {
                    (entry.Monday, OneHubDayOfWeek.Monday), (entry.Tuesday, OneHubDayOfWeek.Tuesday),
                    (entry.Wednesday, OneHubDayOfWeek.Wednesday), (entry.Thursday, OneHubDayOfWeek.Thursday),
                    (entry.Friday, OneHubDayOfWeek.Friday), (entry.Saturday, OneHubDayOfWeek.Saturday),
                    (entry.Sunday, OneHubDayOfWeek.Sunday)
                }
                .Where(day => day.IsSet).Select(day => day.Day).ToList(),
            From = TimeSpan.TryParse(entry.TimeBegin, CultureInfo.InvariantCulture, out var from) ? from : TimeSpan.Zero,
            To = TimeSpan.TryParse(entry.TimeEnd, CultureInfo.InvariantCulture, out var to) ? to : TimeSpan.Zero
        }).ToList();
        return fmcPhone;
    }
}
