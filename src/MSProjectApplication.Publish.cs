/*
 * Runs the publish of the active project's tasks to its linked RenriVio plan. The single method
 * works as a chain of checks: cookie container, desktop app and licence, group selection, and a
 * linked and still valid plan, with any missing plan link obtained through a prompt. It then
 * either sends edits back through UpdateTaskBackOnClick or builds one server-side import request
 * and queues it. The plan link lives in the custom document properties "RenriVio Plan ID" and
 * "RenriVio Plan Name". Several exit paths blank those properties again, so a plan chosen during a
 * cancelled run does not stay connected.
 */
using MSProject = Microsoft.Office.Interop.MSProject;
using Newtonsoft.Json.Linq;
using Project_and_RenriVio_Synch.Extension;
using static Project_and_RenriVio_Synch.Extension.RenriVioObject;
using RestSharp;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;
using System.Linq;
using System.Security.Cryptography;
using System.Windows.Forms;

namespace Project_and_RenriVio_Synch
{
    internal partial class MSProjectApplication
    {
        /// <summary>
        /// Publishes the active project's tasks to the linked RenriVio plan. A null cookie
        /// container is treated as an expired connection and nothing else runs. When
        /// isRepublishOnUpdate is true, the prompt offering to send updates back instead of
        /// publishing is skipped.
        /// </summary>
        public void PublishTaskOnClick(System.Net.CookieContainer c, bool isRepublishOnUpdate = false)
        {
            // Stays null unless a connector mapping is returned later, and is passed on to
            // ConstructTaskForImport in whatever state it has then.
            Dictionary<string, string> fieldsMapped = null;

            // Only tasks with a name and a non-null Active value that parses to true are kept. For
            // example, a task whose Active prints as "False" is dropped. bool.Parse throws if
            // Active's text is anything other than a boolean literal.
            List<MSProject.Task> tasksToPublish = GetMPPTasks(_App.ActiveProject).Where(t => t?.Name != null && t.Active != null && bool.Parse(t.Active.ToString()) == true).ToList();

            if (c != null)
            {
                // Both checks run before the combined test below, because the else branch needs
                // each flag on its own to choose which message to show.
                bool isProjectDesktopAppInstalled = IsProjectDesktopAppInstalled(c);
                bool doesAccountHasLicense = DoesAccountHasPJOLicense(c);

                // The non-short-circuit & means DoesAccountHasPJOLicense is called even when the
                // app check has already failed.
                if (isProjectDesktopAppInstalled & doesAccountHasLicense)
                {
                    if (IsRenriVioGroupSelected())
                    {
                        // The result is used twice: it sets the button text passed to the plan
                        // prompt, and it decides whether MapResources runs before a publish.
                        bool isMapResourcesDisplayed = ShowMapResources();
                        // This flag is not refreshed after the prompts below. Later, false means
                        // "the plan was connected during this run", which enables the overwrite
                        // prompt and the clearing of the link on cancel.
                        bool isRenriVioPlanIDMapped = IsRenriVioPlanIDMapped();

                        // No plan is linked yet, so the user is asked to choose one. Whether a
                        // plan was actually chosen is only known when the Plan ID is read back
                        // below.
                        if (!isRenriVioPlanIDMapped)
                        {
                            string mapText = isMapResourcesDisplayed ? "Ok" : "Publish";
                            PromptExistingPlanOnly(c, mapText);
                        }
                        else
                        {
                            // A linked plan that fails validation can be replaced. On Yes, both
                            // link properties are blanked first and the chooser is shown.
                            // isRenriVioPlanIDMapped keeps its true value, so a plan chosen here
                            // does not get the overwrite prompt or the later unlinking.
                            if (!CheckIfPlanIsValid(c))
                            {
                                DialogResult promptResult = MessageBox.Show(
                                "The current connected plan in this project no longer exist/has been archived. Would you like to re-connect this project to a different plan?",
                                "Re-connect Plan to Project",
                                MessageBoxButtons.YesNo);
                                if (promptResult == DialogResult.Yes)
                                {
                                    SaveToMPPCustomDocumentProperties("RenriVio Plan ID", string.Empty, Microsoft.Office.Core.MsoDocProperties.msoPropertyTypeString, false);
                                    SaveToMPPCustomDocumentProperties("RenriVio Plan Name", string.Empty, Microsoft.Office.Core.MsoDocProperties.msoPropertyTypeString, false);
                                    string mapText = isMapResourcesDisplayed ? "Ok" : "Publish";
                                    PromptExistingPlanOnly(c, mapText);
                                }
                                else
                                {
                                    // Declining leaves the invalid link in place and ends the
                                    // publish.
                                    return;
                                }


                            }
                        }


                        // The ID is read again because the prompts above may have set or cleared
                        // it.
                        string projectID = GetSavedMPPCustomDocumentPropertyValue("RenriVio Plan ID", Microsoft.Office.Core.MsoDocProperties.msoPropertyTypeString);
                        // An empty ID here means the user closed the chooser without picking a
                        // plan.
                        if (string.IsNullOrEmpty(projectID))
                        {
                            MessageBox.Show("Warning: Publish tasks cancelled! There is no RenriVio plan connected to this project.", "RenriVio Publish");
                            return;
                        }
                        // With no tasks to publish, the else branch at the end runs instead, and a
                        // plan linked during this run is unlinked there.
                        if (tasksToPublish.Count() > 0)
                        {
                            // The config ID comes from the same document properties as the plan
                            // link. This object carries the instance URL and cookies for every
                            // later server call in this method.
                            RenriVioCode renriVioCode = new RenriVioCode(_renriVioInstanceURL, c, GetSavedMPPCustomDocumentPropertyValue("RenriVio Config ID", Microsoft.Office.Core.MsoDocProperties.msoPropertyTypeString));
                            bool goPublish = true;
                            bool goUpdate = false;
                            // The && chain short-circuits: on a republish, AreThereTasksUpdated is
                            // never called. The dialog also stays closed if an update form is
                            // already open. In those cases goPublish remains true.
                            if (!isRepublishOnUpdate && renriVioCode.AreThereTasksUpdated(projectID, GetMPPTasksDictionary()) && !IsFormOpen("RenriVio Update"))
                            {
                                // Yes switches to sending updates back, and No keeps the publish.
                                // Any other result, such as closing the dialog, clears both flags,
                                // so nothing below runs.
                                DialogResult promptResult = new FormUpdatePromptOnPublish()
                                {
                                    button1 = { DialogResult = DialogResult.Yes },
                                    button2 = { DialogResult = DialogResult.No }
                                }.ShowDialog();

                                if (promptResult == DialogResult.Yes)
                                {
                                    goUpdate = true;
                                    goPublish = false;
                                }
                                else if (promptResult == DialogResult.No)
                                {
                                    goPublish = true;
                                    goUpdate = false;
                                }
                                else
                                {
                                    goUpdate = false;
                                    goPublish = false;
                                }
                            }

                            if (goPublish || goUpdate)
                            {
                                // Calendars are imported before both the update and the publish
                                // paths. They are skipped only when the property reads "true" in
                                // any letter case.
                                if (!String.Equals(GetSavedMPPCustomDocumentPropertyValue("No Calendar Import on Publish", Microsoft.Office.Core.MsoDocProperties.msoPropertyTypeString), "true", StringComparison.OrdinalIgnoreCase))
                                {
                                    SynchCalendarsFromRenriVioToMPP(c);
                                }
                                if (goUpdate)
                                {
                                    UpdateTaskBackOnClick(c);
                                }
                                else if (goPublish)
                                {
                                    bool goCreateTask = true;

                                    //map resources
                                    if (isMapResourcesDisplayed)
                                    {
                                        // A false result from MapResources stops task creation and
                                        // leads to the else-if branch below, which unlinks a newly
                                        // connected plan.
                                        goCreateTask = MapResources(c, true);
                                    }
                                    if (goCreateTask)
                                    {
                                        // Existing tasks of a newly connected plan are overwritten only when the user agrees
                                        bool continuePublish = true;
                                        bool deleteExistingTasks = false;
                                        // The existing-task check applies only to a plan connected
                                        // during this run. FirstOrDefault may pass null to
                                        // DoesPlanHasTasks when no work type of list type Task
                                        // exists.
                                        if (!isRenriVioPlanIDMapped)
                                        {
                                            var renriVioWorkTypes = renriVioCode.GetRenriVioWorkTypes();
                                            if (renriVioCode.DoesPlanHasTasks(projectID, renriVioWorkTypes.FirstOrDefault(x => x.ListType == ListType.Task)) && !IsFormOpen("Overwrite RenriVio Tasks"))
                                            {
                                                // Only button1 is given a result, so any other way
                                                // of closing the dialog counts as not Yes.
                                                DialogResult result = new FormDeleteExistingTasks()
                                                {
                                                    button1 = { DialogResult = DialogResult.Yes }
                                                }.ShowDialog();
                                                if (result == DialogResult.Yes)
                                                {
                                                    // Yes is passed on to ConstructTaskForImport as
                                                    // deleteExistingTasks. Any other answer disconnects
                                                    // the newly chosen plan and skips the publish.
                                                    deleteExistingTasks = true;
                                                }
                                                else
                                                {
                                                    SaveToMPPCustomDocumentProperties("RenriVio Plan ID", string.Empty, Microsoft.Office.Core.MsoDocProperties.msoPropertyTypeString, false);
                                                    SaveToMPPCustomDocumentProperties("RenriVio Plan Name", string.Empty, Microsoft.Office.Core.MsoDocProperties.msoPropertyTypeString, false);
                                                    continuePublish = false;
                                                }
                                            }
                                        }


                                        if (continuePublish)
                                        {
                                            // Called before the import is built, so the task state
                                            // it sets is in place when ConstructTaskForImport
                                            // reads the tasks.
                                            SetHasUpdateValueOnSelectedTasks();

                                            // If a publish progress window is already open, this
                                            // whole block is skipped and no message is shown.
                                            if (!IsFormOpen("Publish Queue to RenriVio"))
                                            {
                                                FormTaskImportProgress formTaskImportProgress = new FormTaskImportProgress();
                                                formTaskImportProgress.Text = "Publish Queue to RenriVio";
                                                formTaskImportProgress.label1.Text = string.Format("Preparing and queuing {0} tasks to publish into RenriVio...", tasksToPublish.Count());
                                                // The bar is scaled at 10 units per task. For
                                                // example, 20 tasks give a Maximum of 200. The steps
                                                // here add 1, 2 and 2 units per task (20, 40, 40),
                                                // and the form is also handed to
                                                // ConstructTaskForImport.
                                                formTaskImportProgress.progressBar1.Maximum = tasksToPublish.Count() * 10;
                                                formTaskImportProgress.button1.Hide();
                                                formTaskImportProgress.TopMost = true;
                                                formTaskImportProgress.Show();
                                                // Refresh paints the form at once. Without it, the
                                                // window could stay blank while the server calls
                                                // below block the UI thread.
                                                formTaskImportProgress.Refresh();

                                                formTaskImportProgress.progressBar1.Value += tasksToPublish.Count();
                                                formTaskImportProgress.progressBar1.Show();

                                                Dictionary<string, JToken> taskFields = renriVioCode.GetRenriVioTaskFieldsList();
                                                // Choice fields are taken from the full field list,
                                                // so the list fetched on the line above is needed
                                                // first.
                                                Dictionary<string, string> taskChoiceFields = GetRenriVioTaskChoiceFieldsList(taskFields);
                                                var taskConnectorMapping = renriVioCode.GetMPPConnectorFieldsMapping();
                                                if (taskConnectorMapping != null)
                                                {
                                                    // Without a connector mapping, fieldsMapped stays
                                                    // null and is passed on as null.
                                                    fieldsMapped = OrganizedMappedFieldsInDictionary(taskConnectorMapping, SynchDirection.RenriVio, IntegratedSystemKey.RenriVio);
                                                }

                                                formTaskImportProgress.progressBar1.Value += tasksToPublish.Count() * 2;
                                                formTaskImportProgress.progressBar1.Show();

                                                bool hasResourceCalendarMismatch = false;
                                                bool nonTableACostRateDetected = false;
                                                List<object> renriVioResources = null;
                                                // A failure fetching or building resources is
                                                // swallowed and the publish goes on with
                                                // renriVioResources as null.
                                                try
                                                {
                                                    // The empty catch covers both the server fetch and
                                                    // ConstructResources.
                                                    renriVioResources = ConstructResources(renriVioCode.GetRenriVioResources());
                                                }
                                                catch
                                                {
                                                }

                                                // Both ref flags are set inside this call.
                                                // nonTableACostRateDetected drives the cost-table
                                                // warning after a successful request.
                                                var imports = ConstructTaskForImport(projectID, tasksToPublish, fieldsMapped, taskChoiceFields, formTaskImportProgress, ref hasResourceCalendarMismatch, ref nonTableACostRateDetected, deleteExistingTasks, renriVioCode, renriVioResources);

                                                // Both values are set after construction and replace
                                                // whatever ConstructTaskForImport put there.
                                                // TotalTasks counts the filtered list, not the
                                                // project's task count.
                                                imports.WorkType = Guid.Empty;
                                                imports.TotalTasks = tasksToPublish.Count();

                                                formTaskImportProgress.progressBar1.Value += tasksToPublish.Count() * 2;
                                                formTaskImportProgress.progressBar1.Show();
                                                var result = renriVioCode.ImportTask_ServerSide(imports, projectID);
                                                // The progress form is closed before the result is
                                                // checked, so it is gone on every outcome.
                                                formTaskImportProgress.Close();

                                                // A null result means the request itself failed, and
                                                // only a generic error message is shown.
                                                if (result != null)
                                                {
                                                    // This comparison is exact and case-sensitive,
                                                    // unlike the calendar flag check above, so "True"
                                                    // does not enable the warning.
                                                    bool syncCostTables = GetSavedMPPCustomDocumentPropertyValue("Synch Cost Tables", Microsoft.Office.Core.MsoDocProperties.msoPropertyTypeString) == "true";
                                                    // The warning needs both the flag set by
                                                    // ConstructTaskForImport and cost-table sync turned
                                                    // on. It comes before the error and success
                                                    // handling, so it can appear even when the server
                                                    // reports an error.
                                                    if (nonTableACostRateDetected && syncCostTables)
                                                    {
                                                        MessageBox.Show("At least one resource has Cost Table values in RenriVio and is not using Cost Table A in Project. The RenriVio Cost Table sync only supports Table A. Cost values may not align with what is configured in RenriVio.", "Cost Rate Table Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                                    }

                                                    string message = "";
                                                    if (result.Message != null)
                                                    {
                                                        message = result.Message.ToString();
                                                        // The match is case-sensitive on the lowercase word.
                                                        // When it matches, ExceptionMessage is shown in
                                                        // preference to Message and the method returns
                                                        // without looking at Success.
                                                        if (message.Contains("error"))
                                                        {
                                                            if (result.ExceptionMessage != null)
                                                            {
                                                                MessageBox.Show(result.ExceptionMessage.ToString(), "RenriVio Publish");
                                                                return;
                                                            }
                                                            else
                                                            {
                                                                MessageBox.Show(message, "RenriVio Publish");
                                                                return;
                                                            }
                                                        }
                                                    }
                                                    // Success is turned into text and parsed with
                                                    // Convert.ToBoolean. On success, the process ID and
                                                    // the UTC time are stored so the publish can be
                                                    // traced later.
                                                    if (Convert.ToBoolean(result.Success.ToString()))
                                                    {
                                                        SaveToMPPCustomDocumentProperties("RenriVio Publish Process ID", result.ProcessInfo.id.ToString(), Microsoft.Office.Core.MsoDocProperties.msoPropertyTypeString);
                                                        SaveToMPPCustomDocumentProperties("RenriVio Publish DateTime", DateTime.UtcNow, Microsoft.Office.Core.MsoDocProperties.msoPropertyTypeDate, false);

                                                        try
                                                        {
                                                            // Saving persists the properties just written. A
                                                            // failed save is ignored, and the success message is
                                                            // still shown.
                                                            _App.FileSave();

                                                        }
                                                        catch { }

                                                        MessageBox.Show(string.Format("All the tasks have been queued for publish. Please allow some time for the publish process to complete.\n\nGo to 'Publish Info' in the toolbar to view the progress."),
                                                                "RenriVio Publish");
                                                    }
                                                    else if (!String.IsNullOrEmpty(message))
                                                    {
                                                        MessageBox.Show(message, "RenriVio Publish");
                                                    }
                                                    else
                                                    {
                                                        MessageBox.Show(string.Format("Warning: There is already a publish process running in the server. Please wait for that process to complete before running another one.\n\nGo to 'Publish Info' in the toolbar to view the progress."), "RenriVio Publish");
                                                    }


                                                }
                                                else
                                                {
                                                    MessageBox.Show("An error occurred during the publish request to the server.\nPlease contact an administrator.", "RenriVio Publish");
                                                }
                                            }
                                        }
                                    }
                                    else if (!isRenriVioPlanIDMapped)
                                    {
                                        SaveToMPPCustomDocumentProperties("RenriVio Plan ID", string.Empty, Microsoft.Office.Core.MsoDocProperties.msoPropertyTypeString, false);
                                        SaveToMPPCustomDocumentProperties("RenriVio Plan Name", string.Empty, Microsoft.Office.Core.MsoDocProperties.msoPropertyTypeString, false);
                                        return;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // A plan linked during this run is unlinked because nothing was
                            // published to it. A plan that was already linked keeps its link.
                            if (!isRenriVioPlanIDMapped)
                            {
                                SaveToMPPCustomDocumentProperties("RenriVio Plan ID", string.Empty, Microsoft.Office.Core.MsoDocProperties.msoPropertyTypeString, false);
                                SaveToMPPCustomDocumentProperties("RenriVio Plan Name", string.Empty, Microsoft.Office.Core.MsoDocProperties.msoPropertyTypeString, false);
                            }
                            MessageBox.Show("This project has no tasks to publish.", "RenriVio Publish");
                        }
                    }
                    else
                    {
                        // Nothing is checked or changed past the group check when no group is
                        // selected.
                        MessageBox.Show("Warning: Publish tasks cancelled! RenriVio group has not been selected!", "RenriVio Publish");
                        return;
                    }
                }
                else
                {
                    // The licence message takes priority. When both checks fail, only it is shown,
                    // because each branch returns.
                    if (!doesAccountHasLicense)
                    {
                        MessageBox.Show("You must have a Project Plan 3 or Plan 5 license to publish to RenriVio.", "Licensing");
                        return;
                    }
                    if (!isProjectDesktopAppInstalled)
                    {
                        MessageBox.Show("Please install the Project Professional App in RenriVio!", "RenriVio Apps");
                        return;
                    }
                }
            }
            else
            {
                // A null cookie container is the only case handled here, and no other check or
                // server call runs.
                MessageBox.Show("Warning: Connection expired, please re-connect!", "RenriVio Connection");
            }
        }
    }
}
