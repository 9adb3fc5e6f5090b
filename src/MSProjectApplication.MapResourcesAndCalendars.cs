/*
 * Lets the user map resources in a modal dialog and copies workspace calendars from a RenriVio
 * group config into the active project's base calendars. MapResources runs only when there is a
 * connection, the account checks pass, a group is selected and the Build Team form is closed. It
 * then loads resources, cost categories and custom field data from the service, builds the mapping
 * dialog, and returns true only when that dialog closes with OK. SynchCalendarsFromRenriVioToMPP
 * finds or creates a base calendar per workspace calendar, rewrites its weekday shifts and
 * reconciles its exceptions. During that work screen updating and calculation are turned off and
 * the changes are grouped in an undo transaction. All of these rely on the shared _App and
 * _renriVioInstanceURL.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Office.Interop.MSProject;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Windows.Forms;
using IO = System.IO;
using Microsoft.Web.WebView2.WinForms;
using Microsoft.Web.WebView2.Core;
using System.Net;

using Microsoft.Office.Core;

namespace Project_and_RenriVio_Synch
{
    internal partial class MSProjectApplication
    {
        public void MapFields(CookieContainer c)
        {
        }

        /// <summary>
        /// Returns true only when the mapping dialog closes with OK; every other path returns
        /// false. Most failures show a message, but an open Build Team form makes the method return
        /// false silently.
        /// </summary>
        public bool MapResources(CookieContainer c, bool isPublish)
        {

            if (c != null)
            {
                // Both checks run before any branching, so both calls are made even when the first
                // one fails.
                bool isProjectDesktopAppInstalled = IsProjectDesktopAppInstalled(c);
                bool doesAccountHasPJOLicense = DoesAccountHasPJOLicense(c);

                if (isProjectDesktopAppInstalled && doesAccountHasPJOLicense)
                {
                    // Project group has been selected
                    if (IsRenriVioGroupSelected())
                    {
                        //Build Team form must not be open
                        if (!IsFormOpen("Build Team"))
                        {
                            // The saved config ID document property selects the group config that
                            // the service calls below read from.
                            RenriVioCode renriVioCode = new RenriVioCode(_renriVioInstanceURL, c, GetSavedMPPCustomDocumentPropertyValue("RenriVio Config ID", MsoDocProperties.msoPropertyTypeString));
                            List<Microsoft.Office.Interop.MSProject.Resource> mppResources = GetMPPResources(_App.ActiveProject);
                            // The service results are converted into object lists, which the
                            // dialog receives as its RenriVio resource and cost category sources.
                            List<object> renriVioResources = ConstructResources(renriVioCode.GetRenriVioResources());
                            List<object> renriVioCostCategories = ConstructCostCategories(renriVioCode.GetRenriVioCostCategories());
                            // Starts empty so that the dialog gets an empty list, not null, when
                            // the project has no linked plan ID.
                            List<string> resourceManagerIDs = new List<string>();
                            //Get enterprise plan linked to MPP for determine access to program -> Resource Manager IDs
                            string planId = GetSavedMPPCustomDocumentPropertyValue("RenriVio Plan ID", MsoDocProperties.msoPropertyTypeString);
                            if (!String.IsNullOrEmpty(planId))
                            {
                                resourceManagerIDs = renriVioCode.GetPlanSharedWithUserId(planId);
                            }
                            // The same service method is called three times. The default call,
                            // getChoices and getFieldsType each return a dictionary, and these go
                            // to the dialog in that order.
                            Dictionary<string, string> renriVioResourcesCustomFields = renriVioCode.GetRenriVioResourcesCustomFields();
                            Dictionary<string, string> renriVioResourcesCustomValueLists = renriVioCode.GetRenriVioResourcesCustomFields(getChoices: true);
                            Dictionary<string, string> renriVioResourcesMultiValuedCustomFields = renriVioCode.GetRenriVioResourcesCustomFields(getFieldsType: true);


                            FormMapResources2 frmMapResources = new FormMapResources2(renriVioResources, mppResources, renriVioResourcesCustomFields, renriVioResourcesCustomValueLists, renriVioResourcesMultiValuedCustomFields, resourceManagerIDs, renriVioCostCategories);
                            // Publish mode shows checkBox1 and relabels button4. Otherwise both
                            // keep whatever the form designer gave them.
                            if (isPublish)
                            {
                                frmMapResources.checkBox1.Visible = true;
                                frmMapResources.button4.Text = "Publish";
                            }
                            // Setting the DialogResult makes button4 close the modal dialog with
                            // OK, which is the only path that returns true. The dialog is disposed
                            // once it closes.
                            frmMapResources.button4.DialogResult = System.Windows.Forms.DialogResult.OK;
                            using (frmMapResources)
                            if (frmMapResources.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                            {
                                return true;
                            }
                            else
                            {
                                return false;
                            }

                        }
                    }
                    else
                    {
                        MessageBox.Show("Warning: Could not map resources! RenriVio group has not been selected! Click Connect to re-select group.", "Map Resources");
                    }
                }
                else
                {
                    // When both checks fail, only the license message is shown, because it is
                    // tested first.
                    if (!doesAccountHasPJOLicense)
                    {
                        MessageBox.Show("You must have a Project Plan 3 or Plan 5 license to publish to RenriVio.", "Licensing");
                    }
                    else if (!isProjectDesktopAppInstalled)
                    {
                        MessageBox.Show("Please install the Project Professional App in RenriVio!", "RenriVio Apps");
                    }
                }
            }
            else
            {
                MessageBox.Show("Warning: Connection expired, please re-connect!", "RenriVio Connection");
            }
            return false;
        }

        /// <summary>
        /// Keeps only fields whose ColumnType text is "5" and keys them by InternalName, so a
        /// repeated InternalName keeps its first entry. The value is the Choices token as text, or
        /// an empty string when Choices is absent. For example, {InternalName "Risk", ColumnType 5,
        /// Choices ["Low","High"]} becomes "Risk" mapped to the JSON text of that array, and a
        /// ColumnType 3 field is skipped.
        /// </summary>
        public Dictionary<string, string> GetRenriVioTaskChoiceFieldsList(Dictionary<string, JToken> taskFields)
        {
            Dictionary<string, string> choiceFieldsList = new Dictionary<string, string>();
            foreach (KeyValuePair<string, JToken> entry in taskFields)
            {
                JToken field = entry.Value;
                if (field["ColumnType"].ToString() == "5" && !choiceFieldsList.ContainsKey(field["InternalName"].ToString()))
                {
                    if (field["Choices"] != null)
                    {
                        choiceFieldsList.Add(field["InternalName"].ToString(), field["Choices"].ToString());
                    }
                    else
                    {
                        choiceFieldsList.Add(field["InternalName"].ToString(), String.Empty);
                    }

                }
            }
            return choiceFieldsList;

        }

        /// <summary>
        /// Copies the workspace calendars from the group config into the active project's base
        /// calendars. It creates or renames them, sets the weekday shifts, and makes the exceptions
        /// match the RenriVio days.
        /// </summary>
        private void SynchCalendarsFromRenriVioToMPP(CookieContainer c)
        {
            // Failures are collected here rather than ending the sync, so one bad calendar or
            // exception does not stop the rest. They are all shown together at the end.
            List<string> errors = new List<string>();
            bool changedCalendars = false;
            // These flags tell the finally block what to undo. Restoring happens only after the
            // settings were captured, and the undo transaction is closed only if it was opened.
            bool startedProjectSynchUpdate = false;
            bool openedUndoTransaction = false;
            // These defaults are replaced by the application's real values before any setting is
            // changed.
            bool previousScreenUpdating = true;
            PjCalculation previousCalculation = PjCalculation.pjAutomatic;

            try
            {
                RenriVioClient opc = new RenriVioClient(_renriVioInstanceURL, c);
                string configId = GetSavedMPPCustomDocumentPropertyValue("RenriVio Config ID", MsoDocProperties.msoPropertyTypeString);

                string renriVioConfig = opc.ExecuteQuery("config", "GET", null, configId);
                // A JSON null body comes back as the literal text "null", so that text is treated
                // the same as an empty response.
                if (string.IsNullOrEmpty(renriVioConfig) || renriVioConfig == "null")
                {
                    MessageBox.Show("There was an error with loading the enterprise calendars from RenriVio.\n\nCould not retrieve RenriVio group config.", "RenriVio Calendar Sync Error");
                    return;
                }

                // Text that is not valid JSON makes the deserializer throw. The outer catch then
                // reports it in the final error box.
                JObject jo = JsonConvert.DeserializeObject<JObject>(renriVioConfig);
                if (jo == null || jo["Calendars"] == null)
                {
                    MessageBox.Show("There was an error with loading the enterprise calendars from RenriVio.\n\nNo Calendar object was found in group config.", "RenriVio Calendar Sync Error");
                    return;
                }

                // A Calendars value that is not an array yields null here, so the method returns
                // without a message.
                JArray jaCalendars = jo["Calendars"] as JArray;
                if (jaCalendars == null || jaCalendars.Count == 0)
                {
                    // Workspace has no calendars to transfer
                    return;
                }

                // Uses the config's day numbering, where 0 is Sunday and 6 is Saturday. The
                // WeekendFirstDay and WeekendSecondDay values use the same numbering.
                Dictionary<int, PjWeekday> map = new Dictionary<int, PjWeekday>
                {
                    { 0, PjWeekday.pjSunday },
                    { 1, PjWeekday.pjMonday },
                    { 2, PjWeekday.pjTuesday },
                    { 3, PjWeekday.pjWednesday },
                    { 4, PjWeekday.pjThursday },
                    { 5, PjWeekday.pjFriday },
                    { 6, PjWeekday.pjSaturday }
                };

                // The current settings are captured before they are changed, and the flag is set
                // before the changes. That way the finally block restores the captured values even
                // if setting either property throws.
                previousScreenUpdating = _App.ScreenUpdating;
                previousCalculation = _App.Calculation;
                startedProjectSynchUpdate = true;

                _App.ScreenUpdating = false;
                _App.Calculation = PjCalculation.pjManual;

                try
                {
                    // Groups every calendar edit below into one undo entry, so the user can undo
                    // the whole sync at once.
                    _App.OpenUndoTransaction("RenriVio Calendar Sync");
                    openedUndoTransaction = true;
                }
                catch
                {
                    // Not necessary to fail if we are not able to open an Undo Transaction.
                }

                // Each calendar has its own try block, so an exception is recorded for that
                // calendar and the loop continues with the next one.
                foreach (var jCalendar in jaCalendars)
                {
                    try
                    {
                        // A missing Id or Name becomes an empty string, and such calendars are
                        // skipped below.
                        string calendarID = jCalendar["Id"] != null ? jCalendar["Id"].ToString() : string.Empty;
                        string calendarName = jCalendar["Name"] != null ? jCalendar["Name"].ToString() : string.Empty;
                        // For example, "Engineering Department Calendar" is cut to "Engineering
                        // Depa", and its target name becomes "Engineering Depa (42)" for id 42.
                        if (calendarName.Length > 16)
                        {
                            // RenriVio calendar names are not length limited. MPP calendar names have a 16 character limit.
                            calendarName = calendarName.Substring(0, 16);
                        }
                        // Text that bool.Parse cannot read throws, and the per-calendar catch then
                        // records an error and skips this calendar.
                        bool weekendAreWorkingDays = jCalendar["WeekendsAreWorkdays"] != null && bool.Parse(jCalendar["WeekendsAreWorkdays"].ToString());

                        if (string.IsNullOrEmpty(calendarID) || string.IsNullOrEmpty(calendarName))
                        {
                            continue;
                        }

                        // The suffix in parentheses is the marker that finds this calendar again
                        // on later syncs. The "General" calendar uses "(RenriVio)" in place of its
                        // id. The base name is truncated before the suffix is added.
                        string targetCalendarName = calendarID == "General"
                            ? $"{calendarName} (RenriVio)"
                            : $"{calendarName} ({calendarID})";

                        // By default the weekend is Saturday (6) and Sunday (0). int.TryParse sets
                        // its output to 0 on failure, so unreadable text turns that weekend day
                        // into Sunday rather than keeping the default.
                        int weekendFirstDay = 6;
                        int weekendSecondDay = 0;

                        if (jCalendar["WeekendFirstDay"] != null)
                        {
                            int.TryParse(jCalendar["WeekendFirstDay"].ToString(), out weekendFirstDay);
                        }
                        if (jCalendar["WeekendSecondDay"] != null)
                        {
                            int.TryParse(jCalendar["WeekendSecondDay"].ToString(), out weekendSecondDay);
                        }

                        // Each DefaultAvailability entry is expected as "start-finish" text. The
                        // list is taken in order, one entry per shift.
                        List<string> defaultAvailabilitySpecs = new List<string>();
                        if (jCalendar["DefaultAvailability"] != null)
                        {
                            foreach (JToken value in jCalendar["DefaultAvailability"])
                            {
                                defaultAvailabilitySpecs.Add(value.ToString());
                            }
                        }

                        // There are five slots, one for each of Shift1 to Shift5. Entries past the
                        // fifth are ignored, and an entry that does not split into two parseable
                        // times leaves its slot null. For example, "08:00-12:00" becomes (08:00,
                        // 12:00) in slot 0.
                        var defaultShiftRanges = new (TimeSpan Start, TimeSpan Finish)?[5];
                        for (int i = 0; i < defaultAvailabilitySpecs.Count && i < defaultShiftRanges.Length; i++)
                        {
                            string[] parts = defaultAvailabilitySpecs[i].Split('-');
                            if (parts.Length == 2
                                && TimeSpan.TryParse(parts[0].Trim(), out TimeSpan shiftStart)
                                && TimeSpan.TryParse(parts[1].Trim(), out TimeSpan shiftFinish))
                            {
                                defaultShiftRanges[i] = (shiftStart, shiftFinish);
                            }
                        }

                        // Exception days are keyed by calendar date without time. Rows with no
                        // Date or an unparseable Date are skipped, and when dates repeat the first
                        // row wins.
                        var renriVioExceptionsPerDate = new Dictionary<DateTime, string>();
                        if (jCalendar["Days"] != null && jCalendar["Days"]["rows"] != null)
                        {
                            foreach (JToken dayRow in jCalendar["Days"]["rows"])
                            {
                                if (dayRow["Date"] != null
                                    && DateTime.TryParse(dayRow["Date"].ToString(), out DateTime exceptionDate)
                                    && !renriVioExceptionsPerDate.ContainsKey(exceptionDate.Date))
                                {
                                    renriVioExceptionsPerDate.Add(exceptionDate.Date, dayRow["Name"] != null ? dayRow["Name"].ToString() : string.Empty);
                                }
                            }
                        }

                        Calendar existingCalendar = null;
                        // The parenthesised marker is matched as a substring of the calendar name,
                        // and the first match wins. That calendar is renamed when its name no
                        // longer equals the target, for example after the RenriVio name changed.
                        foreach (Calendar baseCalendar in _App.ActiveProject.BaseCalendars)
                        {
                            bool matchesByWorkspaceMarker = calendarID == "General"
                                ? baseCalendar.Name.Contains("(RenriVio)")
                                : baseCalendar.Name.Contains($"({calendarID})");
                            if (matchesByWorkspaceMarker)
                            {
                                existingCalendar = baseCalendar;
                                if (existingCalendar.Name != targetCalendarName)
                                {
                                    existingCalendar.Name = targetCalendarName;
                                    changedCalendars = true;
                                }
                                break;
                            }
                        }

                        if (existingCalendar == null)
                        {
                            // The calendar is created by name and then looked up again by that
                            // same name to get the Calendar object.
                            _App.BaseCalendarCreate(targetCalendarName);
                            changedCalendars = true;
                            existingCalendar = _App.ActiveProject.BaseCalendars[targetCalendarName];
                        }

                        if (existingCalendar == null)
                        {
                            continue;
                        }

                        for (int day = 0; day <= 6; day++)
                        {
                            if (!map.ContainsKey(day))
                            {
                                continue;
                            }

                            PjWeekday projectDay = map[day];
                            // With the default weekend days, Saturday and Sunday count as weekend
                            // here. When WeekendsAreWorkdays is true they fall through and get the
                            // same default shifts as the other days.
                            bool dayIsWeekend = day == weekendFirstDay || day == weekendSecondDay;
                            var weekday = existingCalendar.WeekDays[projectDay];
                            var currentWorking = weekday.get_Working();

                            if (dayIsWeekend && !weekendAreWorkingDays)
                            {
                                // A weekend day that is already non-working is left alone, so
                                // changedCalendars stays false for it.
                                if (currentWorking)
                                {
                                    weekday.set_Working(false);
                                    weekday.Shift1.Clear();
                                    weekday.Shift2.Clear();
                                    weekday.Shift3.Clear();
                                    weekday.Shift4.Clear();
                                    weekday.Shift5.Clear();
                                    changedCalendars = true;
                                }
                                continue;
                            }

                            // A day that is already working, and whose shifts ShiftsMatch accepts
                            // against the configured ranges, is left untouched and not flagged as
                            // changed.
                            Shift[] dayShifts = { weekday.Shift1, weekday.Shift2, weekday.Shift3, weekday.Shift4, weekday.Shift5 };
                            bool hasMatchingShifts = currentWorking && ShiftsMatch(dayShifts, defaultShiftRanges);
                            if (!hasMatchingShifts)
                            {
                                // All five shifts are cleared before the configured ones are
                                // written, so no old shift remains in an unused slot.
                                weekday.set_Working(true);
                                foreach (Shift shift in dayShifts)
                                {
                                    shift.Clear();
                                }

                                for (int shiftIndex = 0; shiftIndex < dayShifts.Length; shiftIndex++)
                                {
                                    if (!defaultShiftRanges[shiftIndex].HasValue)
                                    {
                                        continue;
                                    }

                                    try
                                    {
                                        // Each shift time is today's date plus the parsed time of
                                        // day.
                                        dayShifts[shiftIndex].Start = DateTime.Today.Add(defaultShiftRanges[shiftIndex].Value.Start);
                                        dayShifts[shiftIndex].Finish = DateTime.Today.Add(defaultShiftRanges[shiftIndex].Value.Finish);
                                    }
                                    catch (System.Exception)
                                    {
                                        // If an invalid shift range exists, leave the shift blank.
                                    }
                                }
                                // Set even if every shift assignment failed, because the shifts
                                // were already cleared.
                                changedCalendars = true;
                            }
                        }

                        // An exception is removed when it spans several days, when its date is not
                        // in RenriVio, or when an earlier kept exception already covers its date.
                        // With two single-day exceptions on the same RenriVio date, the second is
                        // deleted.
                        var existingWorkspaceExceptionsPerDate = new Dictionary<DateTime, (Microsoft.Office.Interop.MSProject.Exception MppException, string ExceptionName)>();
                        var exceptionsToRemove = new List<Microsoft.Office.Interop.MSProject.Exception>();
                        foreach (Microsoft.Office.Interop.MSProject.Exception mppException in existingCalendar.Exceptions)
                        {
                            DateTime rawStart = Convert.ToDateTime(mppException.Start).Date;
                            DateTime rawFinish = Convert.ToDateTime(mppException.Finish).Date;

                            // Keep only single-day exceptions that also exist in RenriVio; all others are removed.
                            if (rawStart != rawFinish
                                || !renriVioExceptionsPerDate.ContainsKey(rawStart)
                                || existingWorkspaceExceptionsPerDate.ContainsKey(rawStart))
                            {
                                exceptionsToRemove.Add(mppException);
                            }
                            else
                            {
                                existingWorkspaceExceptionsPerDate.Add(rawStart, (mppException, mppException.Name ?? string.Empty));
                            }
                        }

                        // Deletion happens after the enumeration loop, so the Exceptions
                        // collection is not changed while it is being iterated. Each deletion has
                        // its own try block, so one failure does not stop the others.
                        foreach (Microsoft.Office.Interop.MSProject.Exception exceptionToRemove in exceptionsToRemove)
                        {
                            try
                            {
                                exceptionToRemove.Delete();
                                changedCalendars = true;
                            }
                            catch (System.Exception ex)
                            {
                                errors.Add($"{targetCalendarName}: could not remove exception ({ex.Message})");
                            }
                        }

                        // RenriVio is the source of truth. Kept exceptions only get their names
                        // updated, and any missing dates are added as single-day exceptions.
                        foreach (var exceptionPerDateEntry in renriVioExceptionsPerDate)
                        {
                            try
                            {
                                // A date that is already kept only has its name compared, and it
                                // is renamed when the names differ.
                                if (existingWorkspaceExceptionsPerDate.TryGetValue(exceptionPerDateEntry.Key, out var existingException))
                                {
                                    if (existingException.ExceptionName != exceptionPerDateEntry.Value)
                                    {
                                        existingException.MppException.Name = exceptionPerDateEntry.Value;
                                        changedCalendars = true;
                                    }
                                    continue;
                                }

                                // Adds a one-day exception, because start and finish are the same
                                // date. Type.Missing leaves the optional occurrences argument
                                // unset, and the name comes from the RenriVio day row.
                                existingCalendar.Exceptions.Add(
                                    PjExceptionType.pjDaily,
                                    exceptionPerDateEntry.Key,
                                    exceptionPerDateEntry.Key,
                                    Type.Missing,
                                    exceptionPerDateEntry.Value);
                                changedCalendars = true;
                            }
                            catch (System.Exception ex)
                            {
                                // The error names the calendar, the exception and its short date,
                                // so the message shows which day failed.
                                errors.Add($"{targetCalendarName} - {exceptionPerDateEntry.Value} ({exceptionPerDateEntry.Key:d}): {ex.Message}");
                            }
                        }
                    }
                    catch (System.Exception ex)
                    {
                        errors.Add("Calendar sync error: " + ex.Message);
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Catches failures from loading the config or setting up the sync. If this happens
                // before the settings were captured, the finally block restores nothing.
                errors.Add("Calendar sync error: " + ex.Message);
            }
            finally
            {
                // The transaction is closed, then calculation and screen updating are restored.
                // Each step has its own try block, so a failure in one does not block the others.
                if (startedProjectSynchUpdate)
                {
                    if (openedUndoTransaction)
                    {
                        try
                        {
                            _App.CloseUndoTransaction();
                        }
                        catch
                        {
                            // Not necessary to fail if we are not able to close an Undo Transaction.
                        }
                    }

                    try
                    {
                        _App.Calculation = previousCalculation;
                    }
                    catch
                    {
                        // Not necessary to fail if we are not able to restore calculation mode.
                    }

                    try
                    {
                        _App.ScreenUpdating = previousScreenUpdating;
                    }
                    catch
                    {
                        // Not necessary to fail if we are not able to restore screen updating.
                    }

                    // A recalculation runs only when something changed and calculation was
                    // automatic before. A project that was in manual mode stays uncalculated.
                    if (changedCalendars && previousCalculation == PjCalculation.pjAutomatic)
                    {
                        try
                        {
                            _App.CalculateProject();
                        }
                        catch
                        {
                            // Not necessary to fail if manual recalculation is not available.
                        }
                    }
                }
            }

            // At most 20 errors are listed. For example, 23 errors show 20 lines followed by
            // "...and 3 more".
            if (errors.Count > 0)
            {
                string errorMessage = string.Join("\n", errors.Take(20));
                if (errors.Count > 20)
                {
                    errorMessage += $"\n...and {errors.Count - 20} more";
                }
                MessageBox.Show("There was an error while updating the local calendars with the enterprise calendars from RenriVio.\n\n" + errorMessage, "RenriVio Calendar Sync Error");
            }

        }
    }
}
