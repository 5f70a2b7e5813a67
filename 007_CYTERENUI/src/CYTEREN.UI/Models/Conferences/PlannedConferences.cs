/*
 * Plain holder for a conference's name, lead, and scheduled date and time.
 */
using System;

namespace CYTEREN.UI.Models.Conferences
{
    class PlannedConferences
    {
        public string ConferenceLead { get; set; }
        public DateTime DateAndTime { get; set; }
        public string ConferenceName { get; set; }
    }
}
