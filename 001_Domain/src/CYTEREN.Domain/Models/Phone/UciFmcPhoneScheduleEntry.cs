/*
 * Bindable weekly time window for an FMC phone: seven day flags plus begin and end times kept as
 * strings, each raising property-change notifications through SetAndRaise. An entry built from a
 * UCI FmcScheduleEntry keeps that source so that IsEqualOrigin can tell whether any of the nine
 * values has been edited. A default-constructed entry has no source and covers every day from
 * 00:00 to 23:59.
 */
using de.cyteren.integration.uci.java.v30.types;
using DynamicData.Binding;


namespace CYTEREN.Domain.Models.Phone
{
    public class UciFmcPhoneScheduleEntry : AbstractNotifyPropertyChanged
    {
        /// <summary>
        /// This stays null for entries made with the public constructor, and that null makes
        /// IsEqualOrigin return false for them.
        /// </summary>
        private readonly FmcScheduleEntry _scheduleEntry; // save original values for change detection.

        private bool _monday;
        private bool _tuesday;
        private bool _wednesday;
        private bool _thursday;
        private bool _friday;
        private bool _saturday;
        private bool _sunday;
        private string _timeBegin;
        private string _timeEnd;

        public bool Monday
        {
            get => _monday;
            set => this.SetAndRaise(ref _monday, value);
        }

        public bool Tuesday
        {
            get => _tuesday;
            set => this.SetAndRaise(ref _tuesday, value);
        }


        public bool Wednesday
        {
            get => _wednesday;
            set => this.SetAndRaise(ref _wednesday, value);
        }

        public bool Thursday
        {
            get => _thursday;
            set => this.SetAndRaise(ref _thursday, value);
        }

        public bool Friday
        {
            get => _friday;
            set => this.SetAndRaise(ref _friday, value);
        }

        public bool Saturday
        {
            get => _saturday;
            set => this.SetAndRaise(ref _saturday, value);
        }

        public bool Sunday
        {
            get => _sunday;
            set => this.SetAndRaise(ref _sunday, value);
        }

        /// <summary>
        /// Times are free strings; nothing here parses or validates their format, and both
        /// IsEqualOrigin and the phone's schedule comparison match them by exact string value.
        /// </summary>
        public string TimeBegin
        {
            get => _timeBegin;
            set => this.SetAndRaise(ref _timeBegin, value);
        }

        public string TimeEnd
        {
            get => _timeEnd;
            set => this.SetAndRaise(ref _timeEnd, value);
        }

        public UciFmcPhoneScheduleEntry()
        {
            Monday = true;
            Tuesday = true;
            Wednesday = true;
            Thursday = true;
            Friday = true;
            Saturday = true;
            Sunday = true;
            TimeBegin = "00:00";
            TimeEnd = "23:59";

        }

        /// <summary>
        /// Each value is read from the source once; the stored source is consulted again only by
        /// IsEqualOrigin.
        /// </summary>
        internal UciFmcPhoneScheduleEntry(FmcScheduleEntry scheduleEntry)
        {
            _scheduleEntry = scheduleEntry;
            Monday         = scheduleEntry.isMonday();
            Tuesday        = scheduleEntry.isTuesday();
            Wednesday      = scheduleEntry.isWednesday();
            Thursday       = scheduleEntry.isThursday();
            Friday         = scheduleEntry.isFriday();
            Saturday       = scheduleEntry.isSaturday();
            Saturday       = scheduleEntry.isSaturday();
            Sunday         = scheduleEntry.isSunday();
            TimeBegin      = scheduleEntry.getTimeBegin();
            TimeEnd        = scheduleEntry.getTimeEnd();
        }


        /// <summary>
        /// Returns true only when a source exists and all seven day flags and both times still
        /// match it. Only current values count, so turning Monday off and back on again still
        /// yields true.
        /// </summary>
        public bool IsEqualOrigin()
        {
            if (_scheduleEntry == null)
                return false;
            if (Monday != _scheduleEntry.isMonday())
                return false;
            if (Tuesday != _scheduleEntry.isTuesday())
                return false;
            if (Wednesday != _scheduleEntry.isWednesday())
                return false;
            if (Thursday != _scheduleEntry.isThursday())
                return false;
            if (Friday != _scheduleEntry.isFriday())
                return false;
            if (Saturday != _scheduleEntry.isSaturday())
                return false;
            if (Sunday != _scheduleEntry.isSunday())
                return false;
            // Ordinal string comparison means "8:00" against "08:00" counts as a change.
            if (TimeBegin != _scheduleEntry.getTimeBegin())
                return false;
            if (TimeEnd != _scheduleEntry.getTimeEnd())
                return false;

            return true;
        }
    }
}
