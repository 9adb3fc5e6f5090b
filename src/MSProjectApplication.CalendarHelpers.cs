/*
 * Checks a Project resource's working-time shifts against target start and finish pairs, and
 * checks whether its local base calendar owner differs from the calendar id stored on the matching
 * RenriVio resource. ShiftsMatch relies on TryGetShiftTime to read each shift boundary as a time
 * of day. HasResourceCalendarMismatch takes the owner from the base calendar name and fetches the
 * remote calendar id through a caller-owned cache dictionary, so repeated calls with the same
 * dictionary query each user id only once.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.MSProject;
using Exception = System.Exception;

namespace Project_and_RenriVio_Synch
{
    partial class MSProjectApplication
    {
        #region Working Time Helpers

        /// <summary>
        /// Walks only the entries of shifts, so targetShifts must be at least as long, and any
        /// extra target entries are ignored.
        /// </summary>
        private static bool ShiftsMatch(Shift[] shifts, (TimeSpan, TimeSpan)?[] targetShifts)
        {
            for (int i = 0; i < shifts.Length; i++)
            {
                TimeSpan start;
                TimeSpan finish;

                // The non-short-circuit & makes both calls run, so finish is definitely assigned
                // before the comparison below. If either boundary is unreadable, the shift matches
                // only a null target.
                if (!(TryGetShiftTime(shifts[i].Start, out start) & TryGetShiftTime(shifts[i].Finish, out finish)))
                {
                    if (targetShifts[i].HasValue)
                        return false;

                    continue;
                }

                if (!targetShifts[i].HasValue ||
                    start != targetShifts[i].Value.Item1 ||
                    finish != targetShifts[i].Value.Item2)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Keeps only the time of day and drops the date. Null or unparseable input returns false
        /// with time left at zero.
        /// </summary>
        private static bool TryGetShiftTime(object value, out TimeSpan time)
        {
            time = TimeSpan.Zero;

            if (value == null)
                return false;

            if (value is DateTime)
            {
                DateTime dateTime = (DateTime)value;
                time = dateTime.TimeOfDay;
                return true;
            }

            DateTime parsedDateTime;
            // The string form is parsed with the current culture's rules.
            if (DateTime.TryParse(value.ToString(), out parsedDateTime))
            {
                time = parsedDateTime.TimeOfDay;
                return true;
            }

            return false;
        }
        #endregion

        #region Calendar Write-Back Helpers

        private bool HasResourceCalendarMismatch(
            Resource mppResource,
            RenriVioCode opCode,
            Dictionary<string, string> renriVioResourceCalendarCache)
        {
            try
            {
                string resourceUserId = mppResource.Text30;
                string localCalendarName = mppResource.BaseCalendar != null ? mppResource.BaseCalendar : string.Empty;

                string localOwnerName = string.Empty;
                if (!string.IsNullOrEmpty(localCalendarName))
                {
                    // Takes the text in the final parentheses, so "Standard (Tokyo)" gives
                    // "Tokyo", while a name without trailing parentheses leaves the owner empty.
                    Match match = Regex.Match(localCalendarName, @"\(([^)]+)\)$");
                    if (match.Success)
                    {
                        string extractedName = match.Groups[1].Value;
                        // A calendar owned by "RenriVio" locally is compared as "General".
                        localOwnerName = (extractedName == "RenriVio") ? "General" : extractedName;
                    }
                }

                string renriVioOwnerName;
                // Cached per resource user id, including empty results, so each resource is looked up
                // online at most once.
                if (!renriVioResourceCalendarCache.TryGetValue(resourceUserId, out renriVioOwnerName))
                {
                    renriVioOwnerName = string.Empty;
                    dynamic renriVioResource = opCode.GetSpecificRenriVioResource(resourceUserId);
                    if (renriVioResource != null)
                    {
                        dynamic resourceJson = JsonConvert.DeserializeObject(renriVioResource.ToString());
                        if (resourceJson != null && resourceJson.Fields != null && resourceJson.Fields["CalendarId"] != null)
                            renriVioOwnerName = resourceJson.Fields["CalendarId"].ToString();
                    }

                    renriVioResourceCalendarCache.Add(resourceUserId, renriVioOwnerName);
                }

                // An empty local owner and an empty remote id count as equal, so they give no
                // mismatch.
                return !string.Equals(localOwnerName, renriVioOwnerName, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                // Any failure, including a null user id reaching the cache lookup, is reported as
                // no mismatch.
                return false;
            }
        }

        #endregion
    }
}
