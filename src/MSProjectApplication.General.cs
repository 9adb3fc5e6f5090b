/*
 * Gathers general routines of the Project connector: listing fields to skip, opening the linked
 * plan in a browser, and checking account access. OpenLinkedPlan drives the flow: it asks
 * IsProjectDesktopAppInstalled and DoesAccountHasPJOLicense first, then works from the plan ID
 * stored in the document's custom properties. It re-prompts for a plan if none is stored or if
 * CheckIfPlanIsValid rejects it. Each check builds a fresh RenriVioCode from the instance URL, the
 * given cookie container and the stored config ID, so the cookies must come from a live
 * connection, such as one returned by ConnectOnClick.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Windows.Forms;

namespace Project_and_RenriVio_Synch
{
    // Contains general functions for the MS Project Application/Connector
    internal partial class MSProjectApplication
    {
        #region Supporting functions for the properties
        /// <summary>
        /// Name and ResourceAssignment always come first, then each mapped key once, in dictionary
        /// order; a null map gives just those two. Example: keys {EndDate, Cost} give Name,
        /// ResourceAssignment, EndDate, Cost, Duration.
        /// </summary>
        public List<string> GetReadOnlyFields(Dictionary<string, string> mappedFields)
        {
            var strColumnsToIgnore = new List<string>();

            if (!strColumnsToIgnore.Contains("Name")) { strColumnsToIgnore.Add("Name"); }
            if (!strColumnsToIgnore.Contains("ResourceAssignment")) { strColumnsToIgnore.Add("ResourceAssignment"); }

            if (mappedFields != null)
            {
                foreach (var mappedField in mappedFields)
                {
                    if (!strColumnsToIgnore.Contains(mappedField.Key)) { strColumnsToIgnore.Add(mappedField.Key); }
                }
            }

            // This runs after the mapped keys are added, so Duration joins the list exactly when
            // EndDate was mapped.
            if (strColumnsToIgnore.Contains("EndDate")) { strColumnsToIgnore.Add("Duration"); }

            return strColumnsToIgnore;
        }
        #endregion

        #region Open RenriVio Linked files
        /// <summary>
        /// appType becomes the GridApp query value in the opened address. A null container only
        /// shows the expired-connection warning.
        /// </summary>
        public void OpenLinkedPlan(CookieContainer c, string appType = "Details")
        {
            if (c != null)
            {
                // Checking if the user/tenant has the necessary access
                bool hasProjectDesktopAppInstalled = IsProjectDesktopAppInstalled(c);
                // Both checks run before branching so the else branch below can report which one
                // failed; each check queries the service separately.
                bool hasPJOLicense = DoesAccountHasPJOLicense(c);

                if (hasProjectDesktopAppInstalled && hasPJOLicense)
                {
                    // Always prompt to re-connect the project to plan
                    if (!IsRenriVioPlanIDMapped())
                    {
                        // Always prompt to connect a plan!
                        PromptExistingPlanOnly(c, "Open");
                    }
                    else if (!CheckIfPlanIsValid(c))
                    {
                        // check if there's the Plan ID and the plan is invalid
                        var result = MessageBox.Show("The current connected plan in this project no longer exist/has been archived. Would you like to re-connect this project to a different plan?", "Re-connect Plan to Project", MessageBoxButtons.YesNo);
                        if (result == DialogResult.Yes)
                        {
                            // Reset properties
                            SaveToMPPCustomDocumentProperties("RenriVio Plan ID", string.Empty, Microsoft.Office.Core.MsoDocProperties.msoPropertyTypeString, false);
                            SaveToMPPCustomDocumentProperties("RenriVio Plan Name", string.Empty, Microsoft.Office.Core.MsoDocProperties.msoPropertyTypeString, false);

                            // Re-prompt connect data (existing)
                            PromptExistingPlanOnly(c, "Open");
                        }
                        else
                        {
                            // Answering No leaves the invalid plan ID stored and opens nothing.
                            return;
                        }
                    }

                    // Do a sanity check first if Plan IDs are available (e.g. when opening a project that hasn't been linked)
                    var projectGuid = GetSavedMPPCustomDocumentPropertyValue("RenriVio Plan ID", Microsoft.Office.Core.MsoDocProperties.msoPropertyTypeString);
                    // The ID is read again rather than reused, because the prompt above may have
                    // just stored a new one.
                    if (!string.IsNullOrEmpty(projectGuid))
                    {
                        var mppConfigId = GetSavedMPPCustomDocumentPropertyValue("RenriVio Config ID", Microsoft.Office.Core.MsoDocProperties.msoPropertyTypeString);

                        // Verify if the plan is really there when opened
                        if (!string.IsNullOrEmpty(projectGuid) && !string.IsNullOrEmpty(mppConfigId) && !string.IsNullOrEmpty(_sharedRenriVioInstanceURL))
                        {
                            var appid = "00000000-0000-0000-0000-000000000001"; // Hard code on plan grid
                            // Only reached when the plan ID, config ID and shared instance URL are
                            // all non-empty; otherwise nothing opens and no message is shown. The
                            // browser address uses _sharedRenriVioInstanceURL, while the checks
                            // use _renriVioInstanceURL.
                            Process.Start($"{_sharedRenriVioInstanceURL}?PlanId={projectGuid}&AppId={appid}&ConfigId={mppConfigId}&GridApp={appType}");
                        }
                    }
                }
                else
                {
                    // The license failure is checked first, so when both checks fail only the
                    // license message appears.
                    if (!hasPJOLicense) { MessageBox.Show("You must have a Project Plan 3 or Plan 5 license to publish to RenriVio.", "Licensing"); return; }
                    if (!hasProjectDesktopAppInstalled) { MessageBox.Show("Please install the Project Professional App in RenriVio!", "RenriVio Apps"); return; }
                }
            }
            else
            {
                MessageBox.Show("Warning: Connection expired, please re-connect!", "RenriVio Connection");
            }
        }
        #endregion

        #region Connect/Re-connect
        public CookieContainer ConnectOnClick(bool isConnectButton)
        {
            // The returned container is what OpenLinkedPlan and the checks below expect as their
            // argument.
            return PromptingConnectionWithGroup(isConnectButton);
        }
        #endregion

        #region Validity check
        public bool IsProjectDesktopAppInstalled(CookieContainer c)
        {
            var result = false;

            if (c != null)
            {
                var mppConfigId = GetSavedMPPCustomDocumentPropertyValue("RenriVio Config ID", Microsoft.Office.Core.MsoDocProperties.msoPropertyTypeString);
                RenriVioCode op = new RenriVioCode(_renriVioInstanceURL, c, mppConfigId);

                if (op.IsProjectConnectAppInstalled()) { result = true; }
            }

            return result;
        }

        public bool DoesAccountHasPJOLicense(CookieContainer c)
        {
            var result = false;

            if (c != null)
            {
                var mppConfigId = GetSavedMPPCustomDocumentPropertyValue("RenriVio Config ID", Microsoft.Office.Core.MsoDocProperties.msoPropertyTypeString);
                RenriVioCode op = new RenriVioCode(_renriVioInstanceURL, c, mppConfigId);

                // Check if the tenant/org is in trial mode then automatically accept it
                if (op.IsGroupInTrialMode()) { return true; }

                if (op.DoesAccountHasPJOLicense()) { result = true; }
            }

            return result;
        }

        public bool CheckIfPlanIsValid(CookieContainer c)
        {
            var mppConfigId = GetSavedMPPCustomDocumentPropertyValue("RenriVio Config ID", Microsoft.Office.Core.MsoDocProperties.msoPropertyTypeString);
            RenriVioCode op = new RenriVioCode(_renriVioInstanceURL, c, mppConfigId);

            // The plan ID is read at call time, so this validates whatever ID is saved in the
            // document at that moment.
            return op.IsPlanStillValid(GetSavedMPPCustomDocumentPropertyValue("RenriVio Plan ID", Microsoft.Office.Core.MsoDocProperties.msoPropertyTypeString));
        }
        #endregion
    }
}
