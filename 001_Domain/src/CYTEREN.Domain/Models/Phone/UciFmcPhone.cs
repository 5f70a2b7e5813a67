/*
 * Bindable model of an FMC phone entry: its ids, target number, delay, DTMF confirmation flag,
 * active flag and a list of weekly schedule entries. An instance is built either empty, with one
 * all-week default schedule, or from a UCI FmcPhone, whose Java schedule list is unpacked into
 * UciFmcPhoneScheduleEntry objects. Value equality compares the scalar fields and the schedules
 * position by position. The hash uses only FmcId, TelephoneId and Number, so equal instances
 * always hash alike. Only Number raises property-change notifications; the other setters are
 * plain.
 */
using System;
using de.cyteren.integration.uci.java.v30.types;
using System.Collections.Generic;
using DynamicData.Binding;

namespace CYTEREN.Domain.Models.Phone
{
    public class UciFmcPhone : AbstractNotifyPropertyChanged, IEquatable<UciFmcPhone>
    {
        private string _number;

        private List<UciFmcPhoneScheduleEntry> _scheduleEntries = new List<UciFmcPhoneScheduleEntry>();

        /// <summary>
        /// Delay values offered as strings, from 0 to 30; the int Delay setter does not check
        /// values against this list.
        /// </summary>
        public static readonly string[] DelayChoices = { "0", "2","5","7", "10", "15", "20", "30" };

        public int FmcId { get; }

        public int TelephoneId { get; }

        public string Number
        {
            get => _number;
            set => this.SetAndRaise(ref _number, value);
        }

        public int Delay { get; set; }

        public bool ConfirmByDtmf { get; set; }

        public bool Active { get; set; }

        /// <summary>
        /// Both accessors lock on the current list object. The setter copies value into a new list,
        /// so later edits to the caller's list do not reach this phone, and a null value throws
        /// from the List constructor. The getter returns the live list.
        /// </summary>
        public List<UciFmcPhoneScheduleEntry> Schedules
        {
            get
            {
                lock (_scheduleEntries)
                {
                    return _scheduleEntries;
                }
            }
            set
            {
                lock (_scheduleEntries)
                {
                    _scheduleEntries = new List<UciFmcPhoneScheduleEntry>(value);
                }
            }
        }

        public UciFmcPhone()
        {
            FmcId = 0;
            TelephoneId = 0;
            Number = string.Empty;
            // A new phone starts with one schedule entry whose default constructor enables all
            // seven days from 00:00 to 23:59.
            _scheduleEntries.Add(new UciFmcPhoneScheduleEntry());

        }

        internal UciFmcPhone(FmcPhone fmcPhone)
        {
            FmcId = fmcPhone.getFmcId();
            TelephoneId = fmcPhone.getTelephoneId();
            Number = fmcPhone.getNumber();
            Delay = fmcPhone.getDelay();
            ConfirmByDtmf = fmcPhone.isConfirm();
            Active = fmcPhone.isActive();

            var entries = fmcPhone.getSchedules();

            lock (_scheduleEntries)
            {
                for (var i = 0; i < entries.size(); i++)
                {
                    // Elements that are not FmcScheduleEntry instances, null ones included, are
                    // skipped rather than failing a cast.
                    if (entries.get(i) is not FmcScheduleEntry entry)
                        continue;

                    var scheduleEntry = new UciFmcPhoneScheduleEntry(entry);
                    _scheduleEntries.Add(scheduleEntry);
                }
            }
        }

        /// <summary>
        /// Schedules are compared first and by index, so the same entries in a different order make
        /// two phones unequal.
        /// </summary>
        public bool Equals(UciFmcPhone other)
        {
            if (other is null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            return AreSchedulesEqual(other._scheduleEntries) &&
                   FmcId == other.FmcId &&
                   TelephoneId == other.TelephoneId &&
                   Number == other.Number &&
                   Delay == other.Delay &&
                   ConfirmByDtmf == other.ConfirmByDtmf &&
                   Active == other.Active;
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
                return false;

            if (ReferenceEquals(this, obj))
                return true;

            // The exact runtime type must match, so a subclass instance never equals a base
            // instance.
            if (obj.GetType() != GetType())
                return false;

            return Equals((UciFmcPhone)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Example: FmcId 1 and TelephoneId 2 give 397 ^ 2 = 399, which is then multiplied
                // by 397 and XORed with the number's hash. Unchecked lets the multiplication wrap
                // instead of throwing.
                var hashCode = (FmcId * 397 ^ TelephoneId);
                hashCode = (hashCode * 397) ^ (Number != null ? Number.GetHashCode() : 0);
                return hashCode;
            }
        }

        /// <summary>
        /// A count mismatch returns false at once. Otherwise each pair of entries is compared on
        /// all seven day flags and both time strings; IsEqualOrigin plays no part.
        /// </summary>
        private bool AreSchedulesEqual(List<UciFmcPhoneScheduleEntry> scheduleEntries)
        {
            lock (scheduleEntries)
            {
                if (_scheduleEntries.Count != scheduleEntries.Count)
                    return false;

                for (var i = 0; i < _scheduleEntries.Count; i++)
                {
                    if (_scheduleEntries[i].Monday != scheduleEntries[i].Monday) return false;
                    if (_scheduleEntries[i].Tuesday != scheduleEntries[i].Tuesday) return false;
                    if (_scheduleEntries[i].Wednesday != scheduleEntries[i].Wednesday) return false;
                    if (_scheduleEntries[i].Thursday != scheduleEntries[i].Thursday) return false;
                    if (_scheduleEntries[i].Friday != scheduleEntries[i].Friday) return false;
                    if (_scheduleEntries[i].Saturday != scheduleEntries[i].Saturday) return false;
                    if (_scheduleEntries[i].Sunday != scheduleEntries[i].Sunday) return false;
                    if (_scheduleEntries[i].TimeBegin != scheduleEntries[i].TimeBegin) return false;
                    if (_scheduleEntries[i].TimeEnd != scheduleEntries[i].TimeEnd) return false;
                }
            }

            return true;
        }
    }
}
