/*
 * Builds a dotted version string from installer version data at a configured URL, and sends
 * pending task approvals to a RenriVio instance. SetHasUpdateValueOnSelectedTasks reads shared
 * static session state (instance URL, config ID, cookies) and the per-key task lists in
 * _selectedTasksOnUpdateDict, and clears keys whose update succeeded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Security.Permissions;
using System.Configuration;
using Newtonsoft.Json.Linq;

namespace Project_and_RenriVio_Synch
{
    partial class MSProjectApplication
    {
        /// <summary>
        /// Fields Major 2, Minor 5 and Update 1 give "2.5.1"; a null result from GetVersion gives
        /// an empty string.
        /// </summary>
        public static string GetLatestVersionNumber()
        {
            string localUpdateInstallerVersionUrl = ConfigurationManager.AppSettings["InstallerVersionURL"];
            dynamic updateJson = GetVersion(localUpdateInstallerVersionUrl);
            if (updateJson != null)
            {
                var majorVersion = updateJson["Version"]["Major"].ToString();
                var minorVersion = updateJson["Version"]["Minor"].ToString();
                var updateVersion = updateJson["Version"]["Update"].ToString();
                return majorVersion + "." + minorVersion + "." + updateVersion;
            }
            return string.Empty;
        }

        public static void SetHasUpdateValueOnSelectedTasks()
        {
            // Does nothing unless session details are set and at least one key is pending.
            if (!string.IsNullOrEmpty(_sharedRenriVioInstanceURL) && !string.IsNullOrEmpty(_sharedConfigID) && _sharedCookies != null && _selectedTasksOnUpdateDict.Count() > 0)
            {
                RenriVioCode renriVioCode = new RenriVioCode(_sharedRenriVioInstanceURL, _sharedCookies, _sharedConfigID);
                List<string> removeKeys = new List<string>();
                foreach (KeyValuePair<string, List<string>> item in _selectedTasksOnUpdateDict)
                {
                    JArray tasks = new JArray();
                    foreach (string id in item.Value)
                    {
                        Guid taskId;
                        // Empty or non-GUID ids are skipped, so a key may still be sent with an
                        // empty array.
                        if (!string.IsNullOrEmpty(id) && Guid.TryParse(id, out taskId))
                        {
                            tasks.Add(taskId);
                        }
                    }
                    var response = renriVioCode.SetTasksApproval(item.Key, 1, tasks);
                    if (response != null)
                    {
                        // Only this exact JSON string result clears a key; any other result leaves
                        // it pending for a later call.
                        if (response.ToString() == "\"Update Successful\"")
                        {
                            removeKeys.Add(item.Key);
                        }
                    }
                }
                // Keys are removed after the loop, since changing the dictionary during
                // enumeration throws.
                foreach (string sKey in removeKeys)
                {
                    _selectedTasksOnUpdateDict.Remove(sKey);
                }
            }
        }
    }
}
