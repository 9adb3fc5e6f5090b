/*
 * Connects the active MS Project file to a RenriVio group and plan, and sends pending task
 * rejections to RenriVio. The connection is kept in the file's custom document properties (config
 * ID, group name, plan ID and plan name), which these methods read and write through shared
 * helpers. PromptingConnectionWithGroup is the main path. It gets cookies from a sign-in form,
 * then checks, refreshes or replaces the saved group and syncs mapped choice fields. When started
 * from the connect button, it also makes sure a plan is connected through PromptExistingPlanOnly.
 * A group change runs GroupChangedDataClearing, which removes plan and filter data and saves the
 * file. SetRejectedStatusOnSelectedTasks works apart from this on static shared state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Interop.MSProject;
using Office = Microsoft.Office.Core;
using Project_and_RenriVio_Synch.Forms;
using System.Windows.Forms;
using Project_and_RenriVio_Synch.Extension;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using static Project_and_RenriVio_Synch.Extension.RenriVioObject;
using RestSharp;
using Microsoft.Web.WebView2.WinForms;
using System.Net;
using Microsoft.Web.WebView2.Core;

namespace Project_and_RenriVio_Synch
{
    /// <summary>
    /// Handles functions and variables/objects related to MS Project application 
    /// i.e. getting the objects from MS project and their values from the app, 
    /// setting values to the MS project app object/fields from RenriVio instance.
    /// </summary>
    internal partial class MSProjectApplication
    {
        /// <summary>
        /// Sends each pending rejection batch in _rejectedTasksOnUpdateDict to RenriVio and drops
        /// only the keys the server accepted. Failed keys stay in the dictionary and are sent again
        /// on the next call. The method reads only static shared fields, so it needs no instance.
        /// </summary>
        public static void SetRejectedStatusOnSelectedTasks()
        {
           
            // Nothing runs until the shared instance URL, config ID and cookies are all set and
            // there is at least one pending rejection.
            if (!string.IsNullOrEmpty(_sharedRenriVioInstanceURL) &&
                !string.IsNullOrEmpty(_sharedConfigID) &&
                _sharedCookies != null &&
                _rejectedTasksOnUpdateDict.Count() > 0)
            {
                // One client, built from the shared URL, cookies and config ID, serves every batch
                // in the loop.
                RenriVioCode renriVioCode = new RenriVioCode(_sharedRenriVioInstanceURL, _sharedCookies, _sharedConfigID);

                // Accepted keys are collected here and removed after the loop, because removing
                // them inside the foreach would change the collection while it is being
                // enumerated.
                List<string> latestIDs = new List<string>();

                foreach (var item in _rejectedTasksOnUpdateDict)
                {
                    JArray taskWorkIDArr = new JArray();

                    foreach (var taskID in item.Value)
                    {
                        // Empty or non-GUID IDs are skipped without notice. For example, the
                        // values "", "abc" and one valid GUID give a one-element array. If no ID
                        // parses, the call still goes out with an empty array.
                        if (!string.IsNullOrEmpty(taskID) && Guid.TryParse(taskID, out Guid taskIDGuid))
                        {
                            taskWorkIDArr.Add(taskIDGuid);
                        }
                    }

                    // Passes the entry's key, the value 2 and the parsed IDs in one request per
                    // key.
                    var response = renriVioCode.SetTasksApproval(item.Key, 2, taskWorkIDArr);

                    // Success is judged by exact text: the response's ToString must equal the JSON
                    // string literal, quotes included. Any other reply, or null, leaves the key
                    // pending.
                    if (response != null && response.ToString() == "\"Update Successful\"")
                    {
                        latestIDs.Add(item.Key);
                    }
                }

                foreach (var id in latestIDs)
                {
                    _rejectedTasksOnUpdateDict.Remove(id);
                }
            }
        }

        /// <summary>
        /// Copies the COM Tasks collection into a List, in enumeration order, so callers get a
        /// plain list they can filter with LINQ.
        /// </summary>
        private List<Microsoft.Office.Interop.MSProject.Task> GetMPPTasks(Project pj)
        {
            List<Microsoft.Office.Interop.MSProject.Task> mppTasks = new List<Microsoft.Office.Interop.MSProject.Task>();

            foreach (Microsoft.Office.Interop.MSProject.Task task in pj.Tasks)
            {
                mppTasks.Add(task);
            }

            return mppTasks;
        }

        /// <summary>
        /// Copies the project's Resources collection into a List in enumeration order.
        /// GroupChangedDataClearing uses it to walk every resource.
        /// </summary>
        private List<Microsoft.Office.Interop.MSProject.Resource> GetMPPResources(Project pj)
        {
            List<Microsoft.Office.Interop.MSProject.Resource> mppResources = new List<Microsoft.Office.Interop.MSProject.Resource>();

            foreach (Microsoft.Office.Interop.MSProject.Resource resource in pj.Resources)
            {
                mppResources.Add(resource);
            }

            return mppResources;
        }

        /// <summary>
        /// Shows the RenriVio plan picker and stores the chosen plan's ID and name as document
        /// properties. It returns nothing, so callers read the properties back to learn whether a
        /// plan was stored. The client uses the config ID already saved in the file.
        /// </summary>
        private void PromptExistingPlanOnly(CookieContainer c, string okButtonText = "Ok")
        {
            RenriVioCode renriVioCode = new RenriVioCode(_renriVioInstanceURL, c, GetSavedMPPCustomDocumentPropertyValue("RenriVio Config ID",
                Office.MsoDocProperties.msoPropertyTypeString));

            string selectedPlanInfo_RenriVioKeyID = string.Empty;
            string selectedPlanInfo_RenriVioKeyName = string.Empty;

            // Stays empty for a file that has never been saved, so the picker then gets no project
            // name.
            string existingMPPName = string.Empty;

            if (_App.ActiveProject.LastSaveDate != null)
            {
                // Takes any trailing MPP ext out of the project name
                existingMPPName = _App.ActiveProject.Name.Replace(".mpp", "");
            }

            // The reply is "NONE" when there are no plans, "id+name" for a selection, or anything
            // else, which ends in the "No plan is selected" warning.
            string res = renriVioCode.PromptRenriVioPlan(okButtonText, existingMPPName);

            //Parsing to get keys
            if (res.Contains("+"))
            {
                // Splits at the first '+' only, so a name holding '+' stays whole. For example,
                // "<guid>+Plan+B" gives ID "<guid>" and name "Plan+B".
                List<string> resultList = res.Split(new[] { '+' }, 2).ToList();

                selectedPlanInfo_RenriVioKeyID = resultList[0];
                selectedPlanInfo_RenriVioKeyName = resultList[1];
            }

            // "NONE" has no '+', so the parsing above has left both keys empty when this branch is
            // taken.
            if (res == "NONE")
            {
                MessageBox.Show("Warning: There are no plans to select!", "RenriVio Plan Connection");
                return;
            }
            else if (!string.IsNullOrEmpty(selectedPlanInfo_RenriVioKeyID) &&                // If a plan was selected from the dialog.
                !string.IsNullOrEmpty(selectedPlanInfo_RenriVioKeyName) &&
                Guid.TryParse(selectedPlanInfo_RenriVioKeyID, out Guid outPlanID))
            {
                // For a file never saved, the plan is stored only if the SaveAs left the project
                // marked Saved. If the dialog is cancelled or the save throws, nothing is stored
                // and no message is shown.
                if (_App.ActiveProject.LastSaveDate == null)
                {
                    // Save the project using a SaveAs command

                    try
                    {
                        // This Save As triggers the closing event of the program/MSPJ properties window
                        _App.ActiveProject.SaveAs(Type.Missing, Microsoft.Office.Interop.MSProject.PjFileFormat.pjMPP, Type.Missing, Type.Missing,
                            Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                            Type.Missing, Type.Missing, Type.Missing);
                    }
                    catch
                    {
                        // Catch if the save doesn't work, due to the project never being saved before
                    }

                    if (_App.ActiveProject.Saved)
                    {
                        SaveToMPPCustomDocumentProperties("RenriVio Plan ID", selectedPlanInfo_RenriVioKeyID,
                            Office.MsoDocProperties.msoPropertyTypeString);
                        SaveToMPPCustomDocumentProperties("RenriVio Plan Name", selectedPlanInfo_RenriVioKeyName,
                            Office.MsoDocProperties.msoPropertyTypeString);
                    }
                }
                else
                {
                    // Proper save that does not trigger the closing event of the program/MSPJ properties window
                    SaveToMPPCustomDocumentProperties("RenriVio Plan ID", selectedPlanInfo_RenriVioKeyID,
                            Office.MsoDocProperties.msoPropertyTypeString);
                    SaveToMPPCustomDocumentProperties("RenriVio Plan Name", selectedPlanInfo_RenriVioKeyName,
                            Office.MsoDocProperties.msoPropertyTypeString);
                }
            }
            else
            {
                // Reached on a cancelled picker, a reply without '+', an ID that is not a GUID or
                // an empty name.
                MessageBox.Show("Warning: No plan is selected!", "RenriVio Plan Connection");
            }
        }

        /// <summary>
        /// Builds a client from the given cookies and config ID and returns the group name the
        /// server reports for that config ID.
        /// </summary>
        private string GetCurrentRenriVioGroupName(CookieContainer cookies, string configID)
        {
            RenriVioCode renriVioCode = new RenriVioCode(_renriVioInstanceURL, cookies, configID);

            return renriVioCode.GetRenriVioGroupName(configID);
        }

        /// <summary>
        /// Reads the config ID from the document properties for both the client and the check, and
        /// returns the server's answer on whether that group is valid.
        /// </summary>
        private bool CheckIfGroupIsValid(CookieContainer c)
        {
            RenriVioCode renriVioCode = new RenriVioCode(_renriVioInstanceURL, c, GetSavedMPPCustomDocumentPropertyValue("RenriVio Config ID", Office.MsoDocProperties.msoPropertyTypeString));

            return renriVioCode.IsGroupValid(GetSavedMPPCustomDocumentPropertyValue("RenriVio Config ID", Office.MsoDocProperties.msoPropertyTypeString));
        }

        /// <summary>
        /// Signs in, then makes sure the file points to a valid group, and for the connect button
        /// also to a plan. It returns the sign-in cookies, or null when sign-in gave no cookies or
        /// the user declined to replace a group that is no longer valid.
        /// </summary>
        private CookieContainer PromptingConnectionWithGroup(bool isConnectButton)
        {
            FormRenriVioAuth_WebView2 renriVioAuth = new FormRenriVioAuth_WebView2(_renriVioInstanceURL);

            System.Windows.Forms.Application.EnableVisualStyles();
            // Application.Run blocks until the sign-in form closes, and only then are its cookies
            // read.
            System.Windows.Forms.Application.Run(renriVioAuth);

            CookieContainer cookiesRes = renriVioAuth._cookies;

            // Without cookies nothing is checked or saved, and the method falls through to return
            // null.
            if (cookiesRes != null)
            {
                // retFlag becomes true only when the group was replaced during this call. It is
                // passed to the choice-field sync. shouldSelectNewGroup decides whether the sync
                // and the plan steps run.
                bool retFlag = false;
                bool shouldSelectNewGroup = false;

                if (!IsRenriVioGroupSelected())
                {
                    // No group saved yet: the picker's result alone decides whether the later
                    // steps run. retFlag stays false here even when a group is picked.
                    shouldSelectNewGroup = PromptGroupConnection_SavedToMPP(cookiesRes, isConnectButton);
                }
                else
                {
                    bool doesTheGroupExist = CheckIfGroupIsValid(cookiesRes);

                    var previousSavedRenriVioGrpName = GetSavedMPPCustomDocumentPropertyValue("RenriVio Group Name",
                        Office.MsoDocProperties.msoPropertyTypeString);

                    // Saying No to either dialog on this path returns null, even though sign-in
                    // gave valid cookies.
                    if (!doesTheGroupExist)
                    {
                        var dialogRes = MessageBox.Show($"You are unathorized to access this connected group ({previousSavedRenriVioGrpName})." +
                                $" The connected group has been removed or you don't have access to this group." +
                                $"{"\n" + "\nWould you like to re-connect this project to a new group?"}",
                                "RenriVio Connection",
                                MessageBoxButtons.YesNo);

                        if (dialogRes == DialogResult.Yes)
                        {
                            shouldSelectNewGroup = PromptGroupConnection_SavedToMPP(cookiesRes, isConnectButton);

                            if (shouldSelectNewGroup)
                            {
                                retFlag = true;

                                // Clearing after the new group is chosen removes the old plan
                                // properties, so the plan step below finds them empty and prompts
                                // for a plan.
                                GroupChangedDataClearing();
                            }
                            else
                            {
                                return null;
                            }
                        }
                        else
                        {
                            return null;
                        }
                    }
                    else
                    {
                        string currentGroupNameFromRenriVio = GetCurrentRenriVioGroupName(cookiesRes, GetSavedMPPCustomDocumentPropertyValue("RenriVio Config ID",
                            Office.MsoDocProperties.msoPropertyTypeString));

                        // The saved group name is refreshed only when the server returns a
                        // non-empty name that differs from it.
                        if (!string.IsNullOrEmpty(currentGroupNameFromRenriVio) &&
                            currentGroupNameFromRenriVio != previousSavedRenriVioGrpName)
                        {
                            previousSavedRenriVioGrpName = currentGroupNameFromRenriVio;

                            SaveToMPPCustomDocumentProperties("RenriVio Group Name", previousSavedRenriVioGrpName,
                                Office.MsoDocProperties.msoPropertyTypeString);
                        }

                        // Only the connect button offers to switch to another group. Other callers
                        // keep the valid group as it is.
                        if (isConnectButton)
                        {
                            string savedPlanID = GetSavedMPPCustomDocumentPropertyValue("RenriVio Plan ID",
                                            Office.MsoDocProperties.msoPropertyTypeString);
                            string savedPlanName = GetSavedMPPCustomDocumentPropertyValue("RenriVio Plan Name",
                                Office.MsoDocProperties.msoPropertyTypeString);

                            var dialogMessage = $"Connected Group: {previousSavedRenriVioGrpName}" + "\n";

                            if (!string.IsNullOrEmpty(savedPlanID) && !string.IsNullOrEmpty(savedPlanName))
                            {
                                dialogMessage += $"Connected Plan: {savedPlanName}" + "\n";
                            }

                            dialogMessage += $"\nWould you like to connect to a different group?";

                            var dialogRes = MessageBox.Show(dialogMessage,
                                "RenriVio Connection",
                                MessageBoxButtons.YesNo);

                            if (dialogRes == DialogResult.Yes)
                            {
                                shouldSelectNewGroup = PromptGroupConnection_SavedToMPP(cookiesRes, isConnectButton);

                                if (shouldSelectNewGroup)
                                {
                                    retFlag = true;

                                    GroupChangedDataClearing();
                                }
                            }
                        }

                        // With a valid group this is set to true whatever the user answered above,
                        // so the sync and the plan check always run on this path.
                        shouldSelectNewGroup = true;

                    }
                }

                // On the first-time path, if no group was picked, the sync and the plan steps are
                // skipped but the cookies are still returned.
                if (shouldSelectNewGroup)
                {
                    SynchMappedChoiceFieldsValuesToMPP(cookiesRes, retFlag, false);
                }


                if (isConnectButton && shouldSelectNewGroup)
                {
                    string savedPlanID = GetSavedMPPCustomDocumentPropertyValue("RenriVio Plan ID",
                                            Office.MsoDocProperties.msoPropertyTypeString);
                    string savedPlanName = GetSavedMPPCustomDocumentPropertyValue("RenriVio Plan Name",
                        Office.MsoDocProperties.msoPropertyTypeString);

                    // A plan is prompted for only when both ID and name are empty, which is always
                    // the case after a group change. If only one is empty, the validity check
                    // below runs.
                    if (string.IsNullOrEmpty(savedPlanID) && string.IsNullOrEmpty(savedPlanName))
                    {
                        PromptExistingPlanOnly(cookiesRes);

                        // Read back from the document because PromptExistingPlanOnly may have
                        // stored nothing.
                        string connectedPlanID = GetSavedMPPCustomDocumentPropertyValue("RenriVio Plan ID",
                                                Office.MsoDocProperties.msoPropertyTypeString);
                        string connectedPlanName = GetSavedMPPCustomDocumentPropertyValue("RenriVio Plan Name",
                            Office.MsoDocProperties.msoPropertyTypeString);

                        if (!string.IsNullOrEmpty(connectedPlanID) && !string.IsNullOrEmpty(connectedPlanName))
                        {
                            RenriVioCode renriVioCode = new RenriVioCode(_renriVioInstanceURL, cookiesRes, GetSavedMPPCustomDocumentPropertyValue("RenriVio Config ID",
                                Office.MsoDocProperties.msoPropertyTypeString));

                            var workTypes = renriVioCode.GetRenriVioWorkTypes();

                            // The first work type with ListType.Task is used both to check for
                            // tasks and to delete them.
                            var doesPlanHasTasks = renriVioCode.DoesPlanHasTasks(connectedPlanID, 
                                workTypes.FirstOrDefault(x => x.ListType == ListType.Task));

                            if (doesPlanHasTasks)
                            {
                                var dialogRes = MessageBox.Show($"There are tasks in {connectedPlanName}. Would you like to remove the tasks from this plan?",
                                        "Delete Existing Tasks in RenriVio",
                                        MessageBoxButtons.YesNo);

                                if (dialogRes == DialogResult.Yes)
                                {
                                    // Delete all tasks from the plan
                                    renriVioCode.DeleteCurrentPlanTasks(connectedPlanID, workTypes.FirstOrDefault(x => x.ListType == ListType.Task));
                                }
                            }

                            // The connected message is shown whether or not the existing tasks
                            // were deleted.
                            MessageBox.Show($"{connectedPlanName} plan has been connected to this project.", "RenriVio Connection");
                        }
                    }
                    else if (!CheckIfPlanIsValid(cookiesRes))
                    {
                        var dialogRes = MessageBox.Show($"The current connected plan ({savedPlanName}) in this project no longer exist/has been archived. Would you like to re-connect this project to a different plan?",
                                "Re-connect Plan to Project",
                                MessageBoxButtons.YesNo);

                        if (dialogRes == DialogResult.Yes)
                        {
                            // The plan is cleared before the picker opens, so if the user then
                            // cancels it, the file is left with no plan at all.
                            SaveToMPPCustomDocumentProperties("RenriVio Plan ID", string.Empty,
                                Office.MsoDocProperties.msoPropertyTypeString);
                            SaveToMPPCustomDocumentProperties("RenriVio Plan Name", string.Empty,
                                Office.MsoDocProperties.msoPropertyTypeString);

                            PromptExistingPlanOnly(cookiesRes);
                        }
                    }
                }

                // The cookies are returned once sign-in succeeds on any path that does not return
                // null above, whether or not a plan ended up connected.
                return cookiesRes;
            }

            return null;
        }

        /// <summary>
        /// Removes everything tied to the previous group: the plan ID and name, HasMappedResources,
        /// the FILTER_ string properties and each resource's Text30 value. It then saves the file.
        /// </summary>
        private void GroupChangedDataClearing()
        {
            DeleteSavedMPPCustomDocumentProperty("RenriVio Plan ID", Office.MsoDocProperties.msoPropertyTypeString);
            DeleteSavedMPPCustomDocumentProperty("RenriVio Plan Name", Office.MsoDocProperties.msoPropertyTypeString);
            DeleteSavedMPPCustomDocumentProperty("HasMappedResources", Office.MsoDocProperties.msoPropertyTypeString);

            // Only string-typed properties whose names start with FILTER_ are removed. FILTER_
            // properties of any other type are kept. A copy is walked, since deleting from the
            // live collection would skip the property after each one deleted.
            foreach (Office.DocumentProperty documentProperty in ((Office.DocumentProperties)_App.ActiveProject.CustomDocumentProperties).Cast<Office.DocumentProperty>().ToList())
            {
                if (documentProperty.Name.StartsWith("FILTER_"))
                {
                    if (documentProperty.Type.Equals(Office.MsoDocProperties.msoPropertyTypeString))
                    {
                        documentProperty.Delete();
                    }
                }
            }

            // Only resources with a non-empty Text30 are written to. The others are left as they
            // are.
            foreach (Resource resource in GetMPPResources(_App.ActiveProject))
            {
                if (!string.IsNullOrEmpty(resource.Text30))
                {
                    resource.Text30 = string.Empty;
                }
            }

            // A file never saved goes through SaveAs, and any failure is swallowed. A file saved
            // before is saved with FileSave only when it has unsaved changes.
            if (_App.ActiveProject.LastSaveDate == null)
            {
                // Save the project using a SaveAs command

                try
                {
                    // This Save As triggers the closing event of the program/MSPJ properties window
                    _App.ActiveProject.SaveAs(Type.Missing, Microsoft.Office.Interop.MSProject.PjFileFormat.pjMPP, Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing);
                }
                catch
                {
                    // Catch if the save doesn't work, due to the project never being saved before
                }
            }
            else if (!_App.ActiveProject.Saved) _App.FileSave();   // No SaveAs, do proper save
        }
    }
}
