/*
 * Reads the saved publish process ID and publish time from the project's custom document
 * properties, looks the process up in RenriVio, and shows a "Most Recent Publish Information"
 * window. A finished process fills the window once; an unfinished one gets an asynchronously
 * updated window. A message box appears when no ID is saved or the lookup returns null. A helper
 * maps the active project's active tasks by lowercase GUID.
 */
using Microsoft.Office.Core;
using Microsoft.Office.Interop.MSProject;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Windows.Forms;

namespace Project_and_RenriVio_Synch
{
    /// <summary>
    /// Methods 
    ///        PublishProgressInformation
    /// </summary>  
    internal partial class MSProjectApplication
    {
        public void PublishProgressInformation(CookieContainer c)
        {
            string processId = GetSavedMPPCustomDocumentPropertyValue("RenriVio Publish Process ID", MsoDocProperties.msoPropertyTypeString);
            string savedPublishDateTime = GetSavedMPPCustomDocumentPropertyValue("RenriVio Publish DateTime", MsoDocProperties.msoPropertyTypeDate);
            DateTime publishProcessSavedDateTime = DateTime.MinValue;
            // A missing or unparseable saved date leaves MinValue, which is still passed on to the
            // form.
            DateTime.TryParse(savedPublishDateTime, out publishProcessSavedDateTime);
            if (!string.IsNullOrEmpty(processId))
            {
                // When a window with this title is already open, the method does nothing, with no
                // second window and no message.
                if (!IsFormOpen("Most Recent Publish Information"))
                {
                    string configSetupId = GetSavedMPPCustomDocumentPropertyValue("RenriVio Config ID", MsoDocProperties.msoPropertyTypeString);
                    RenriVioCode thisRenriVioCode = new RenriVioCode(_renriVioInstanceURL, c, configSetupId);

                    //LookUpProcessIdInRenriVio
                    dynamic processInfo = thisRenriVioCode.GetPublishProcessInfoById(processId);
                    if (processInfo != null)
                    {
                        FormPublishInformation form = new FormPublishInformation();
                        form.Text = "Most Recent Publish Information";
                        // Completion is compared as text, so only a value whose string form is
                        // exactly "100" takes the one-time fill; any other value goes to the async
                        // branch.
                        if (processInfo.PercentComplete.ToString() == "100")
                        {
                            form.UpdateUIRegular(processInfo, publishProcessSavedDateTime);
                            form.Show();
                        }
                        else
                        {
                            // The async path receives the connection details and process ID rather
                            // than the fetched process info.
                            form.UpdateUIAsync(_renriVioInstanceURL, c, configSetupId, processId, publishProcessSavedDateTime);
                            form.Show();
                        }
                    }
                    else
                    {
                        MessageBox.Show($"Could not find any information on publish process with id: {processId}. Please re-publish tasks.", "RenriVio Publish Progress");
                    }
                }
            }
            else
            {
                MessageBox.Show("To view publish information, please publish tasks into RenriVio.", "RenriVio Publish Progress");
            }
        }
        private Dictionary<string, Microsoft.Office.Interop.MSProject.Task> GetMPPTasksDictionary()
        {
            Dictionary<string, Microsoft.Office.Interop.MSProject.Task> dict = new Dictionary<string, Microsoft.Office.Interop.MSProject.Task>();
            // add all active tasks into dict, keyed by task guid
            foreach (Microsoft.Office.Interop.MSProject.Task t in _App.ActiveProject.Tasks)
            {
                // Null entries are skipped, and Active is parsed from its string form; if a GUID
                // repeats, the first task with it is kept.
                if (t != null && t.Active != null && bool.Parse(t.Active.ToString()) == true && !dict.ContainsKey(t.Guid.ToString().ToLower()))
                {
                    // Keys are lowercased, so callers must look tasks up by lowercase GUID text.
                    dict.Add(t.Guid.ToString().ToLower(), t);
                }
            }
            return dict;
        }

    }
}
