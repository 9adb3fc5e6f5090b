/*
 * Works out one day's working hours from a Microsoft Project calendar and declares plain data
 * classes for resources, cost rates, cost categories, task links, assignment segments and
 * environments. GetCalendarWorkingHours maps the date's weekday onto the calendar and reads up to
 * five shifts. It returns the earliest shift start and latest shift end as one span on that date,
 * or an empty pair when no span can be found. The two dictionaries and the Debug flag are static,
 * so every instance of the class shares them.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using IO = System.IO;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.MSProject;
using Exception = System.Exception;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Runtime;
using System.Windows.Forms;

namespace Project_and_RenriVio_Synch
{
    internal partial class MSProjectApplication

    {
        /// <summary>
        /// Static and created once, so entries persist across instances until code removes them.
        /// </summary>
        private static Dictionary<string, List<string>> _selectedTasksOnUpdateDict = new Dictionary<string, List<string>>();
        private static Dictionary<string, List<string>> _rejectedTasksOnUpdateDict = new Dictionary<string, List<string>>();

        /// <summary>
        /// Gets the working hours for a date. Returns null if not a working day or on error (fail-safe).
        /// </summary>
        private (DateTime? Start, DateTime? End) GetCalendarWorkingHours(Calendar calendar, DateTime date)
        {
            // A missing calendar gives the same empty pair as a non-working day instead of
            // throwing.
            if (calendar == null) return (null, null);
            try
            {
                // Every DayOfWeek but Saturday has its own arm, so the default arm receives only
                // Saturday.
                var weekday = date.DayOfWeek switch
                {
                    DayOfWeek.Sunday => PjWeekday.pjSunday,
                    DayOfWeek.Monday => PjWeekday.pjMonday,
                    DayOfWeek.Tuesday => PjWeekday.pjTuesday,
                    DayOfWeek.Wednesday => PjWeekday.pjWednesday,
                    DayOfWeek.Thursday => PjWeekday.pjThursday,
                    DayOfWeek.Friday => PjWeekday.pjFriday,
                    _ => PjWeekday.pjSaturday
                };

                var weekDay = calendar.WeekDays[weekday];
                // A weekday marked non-working returns the empty pair without reading its shifts.
                if (!weekDay.Working) return (null, null);

                // Shifts are gathered into one array so the loop below can treat all five alike.
                var workShifts = new[] { weekDay.Shift1, weekDay.Shift2, weekDay.Shift3, weekDay.Shift4, weekDay.Shift5 };
                DateTime? earliest = null, latest = null;
                foreach (var shift in workShifts)
                {
                    // Unused shifts can lack a start or finish, and such shifts are skipped rather
                    // than ending the day.
                    if (shift == null || shift.Start == null || shift.Finish == null) continue;
                    string startText = shift.Start.ToString();
                    string finishText = shift.Finish.ToString();
                    // Shift times are read through their text form with the invariant culture, and
                    // a shift is kept only if both texts parse.
                    if (DateTime.TryParse(startText, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime startTime) &&
                        DateTime.TryParse(finishText, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime finishTime))
                    {
                        // Only the time of day is used, placed on the requested date.
                        var shiftStart = date.Date.Add(startTime.TimeOfDay);
                        // A finish not later than the start in time of day, such as a shift
                        // ending at midnight, ends on the next day.
                        var shiftEnd = date.Date.AddDays(finishTime.TimeOfDay <= startTime.TimeOfDay ? 1 : 0).Add(finishTime.TimeOfDay);
                        // The result is one span, not separate shifts: 08:00–12:00 and 13:00–17:00
                        // give 08:00 to 17:00, hiding the break.
                        if (earliest == null || shiftStart < earliest) earliest = shiftStart;
                        if (latest == null || shiftEnd > latest) latest = shiftEnd;
                    }
                }

                // Both ends are found together, but the check keeps the pair all-null or all-set.
                return (earliest != null && latest != null) ? (earliest, latest) : (null, null);
            }
            catch (Exception)
            {
                // Any failure, including from the calendar object, gives the same empty pair as a
                // non-working day, so callers cannot tell them apart.
                return (null, null);
            }
        }

        public class RenriVioRes
        {
            public string Name { get; set; }
            public string Email { get; set; }
            public string Userid { get; set; }
            public decimal Cost { get; set; }
            public bool Inactive { get; set; }
            public bool Generic { get; set; }
            public decimal Quantity { get; set; }
            /// <summary>
            /// Typed as object, so it can hold a value of any shape.
            /// </summary>
            public object Fields { get; set; }

            public string OP_Financial_ResourceType { get; set; }
            public string Resource_ResourceType { get; set; }
            /// <summary>
            /// Each entry carries its own date range and cost, separate from the flat Cost above.
            /// </summary>
            public List<RenriVioCostRateEntry> CostRate { get; set; }
        }
        public class RenriVioCostRateEntry
        {
            public string Id { get; set; }
            public DateTime StartDate { get; set; }
            public DateTime EndDate { get; set; }
            public decimal Cost { get; set; }
        }
        public class RenriVioCostCategory
        {
            public string Name { get; set; }
            public string Id { get; set; }
            public bool NonLaborType { get; set; }
        }
        /// <summary>
        /// Describes a link between two tasks, with the link type as an integer and the lag amount
        /// kept apart from its unit text.
        /// </summary>
        private class MPPSuccessors
        {
            public string To { get; set; }
            public string From { get; set; }
            public int Type { get; set; }
            public double Lag { get; set; }
            public string LagUnit { get; set; }
            public bool Bidirectional { get; set; }
        }

        private class MPPAssignmentSegment
        {
            public DateTime Start { get; set; }
            public DateTime Due { get; set; }
            public decimal Units { get; set; }
            public decimal Effort { get; set; }
        }

        /// <summary>
        /// Segments starts as an empty list, so a new instance never has it null.
        /// </summary>
        private class MPPTaskAssignment
        {
            public List<MPPAssignmentSegment> Segments { get; set; } = new List<MPPAssignmentSegment>();
            public decimal MppWork { get; set; }
            public decimal MppUnit { get; set; }

            public decimal MppTaskDuration { get; set; }

            public decimal MPPQuantity { get; set; }

            public decimal MPPCost { get; set; }
        }

        private class EnvironmentInfo
        {
            public string Name { get; set; }
            public string Url { get; set; }
        }

        /// <summary>
        /// Public, static and writable, so a change made anywhere applies to every instance.
        /// </summary>
        public static bool Debug = false;
    }
}
