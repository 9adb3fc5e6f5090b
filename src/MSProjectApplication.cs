/*
 * Links an open Microsoft Project file to a RenriVio instance and keeps the settings that link
 * needs. On construction it downloads the list of instances from the configured environments
 * service. It then takes the instance URL saved in the active project's custom document
 * properties, or asks the user to pick one, and reads the saved config ID. Both values are copied
 * into static fields, so static code sees the ones chosen by the most recently built instance.
 * Per-file settings live in custom document properties, accessed through helpers that match on
 * name and type, and a text file beside the add-in assembly holds name/value pairs kept outside
 * the file.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;

using Microsoft.Office.Core;
using Microsoft.Office.Interop.MSProject;
using Exception = System.Exception;

using Newtonsoft.Json;

using Formatting = Newtonsoft.Json.Formatting;

using System.Diagnostics;
using System.Windows.Forms;
using ListView = System.Windows.Forms.ListView;
using Project_and_RenriVio_Synch.Properties;

namespace Project_and_RenriVio_Synch
{
    partial class MSProjectApplication
    {
        /// <summary>
        /// Shared Project application object; every document property helper reads
        /// _App.ActiveProject, so it must be set, with a project open, before an instance is
        /// constructed.
        /// </summary>
        static public Microsoft.Office.Interop.MSProject.Application _App;
        private int _maxTaskProcess = 50;

        public readonly string _renriVioInstanceURL = "";
        /// <summary>
        /// Static copy of the instance URL, overwritten by each new instance so static code sees
        /// the latest selection.
        /// </summary>
        private static string _sharedRenriVioInstanceURL;

        public string _configID = "";
        private static string _sharedConfigID;

        public static CookieContainer _sharedCookies;

        /// <summary>
        /// The order matters: the location list must exist before GetSelectedInstanceURL can
        /// prompt, and the prompt only appears when the project has no saved URL.
        /// </summary>
        public MSProjectApplication()
        {
            Dictionary<string, string> locations = GetAvailableRenriVioLocations(Debug);
            _renriVioInstanceURL = GetSelectedInstanceURL(locations);
            _sharedRenriVioInstanceURL = _renriVioInstanceURL;

            //GetSavedMPPCustomDocumentPropertyValues READ BACK ON STARTUP
            _sharedConfigID = GetSavedMPPCustomDocumentPropertyValue("RenriVio Config ID", MsoDocProperties.msoPropertyTypeString);
            _configID = _sharedConfigID;

        }

        //Check if any pop-up dialog is already open by form title
        #region CHECK IF ANY FORM IS OPEN
        private bool IsFormOpen(string formName)
        {
            foreach (Form OpenForm in System.Windows.Forms.Application.OpenForms)
            {
                if (OpenForm.Text == formName)
                {
                    if (OpenForm.WindowState == FormWindowState.Minimized)
                    {
                        OpenForm.WindowState = FormWindowState.Normal;
                    }

                    OpenForm.BringToFront();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same check as IsFormOpen, but static so CheckOnUpdates can use it without an instance.
        /// </summary>
        private static bool IsFormOpenShared(string formName)
        {
            foreach (Form OpenForm in System.Windows.Forms.Application.OpenForms)
            {
                if (OpenForm.Text == formName)
                {
                    if (OpenForm.WindowState == FormWindowState.Minimized)
                    {
                        OpenForm.WindowState = FormWindowState.Normal;
                    }

                    OpenForm.BringToFront();
                    return true;
                }
            }
            return false;
        }

        #endregion

        //Check the url instance this file has been mapped with (or) prompt dropdown to map the url
        #region CONNECTION KEY RELATED METHODS

        //RUN ON STARTUP
        private string GetSelectedInstanceURL(Dictionary<string, string> locations)
        {
            // A URL already stored in the project file wins; the user is only asked when it is
            // missing or empty.
            string savedInstanceURL = GetSavedMPPCustomDocumentPropertyValue("RenriVio Instance URL", MsoDocProperties.msoPropertyTypeString);
            if (string.IsNullOrEmpty(savedInstanceURL))
            {
                string instanceQueryResult = PromptRenriVioInstance(locations); 
                if (!string.IsNullOrEmpty(instanceQueryResult))
                {
                    SaveToMPPCustomDocumentProperties("RenriVio Instance URL", instanceQueryResult, MsoDocProperties.msoPropertyTypeString);
                    savedInstanceURL = instanceQueryResult;
                }
                else
                {
                    savedInstanceURL = string.Empty;
                }
            }
            return savedInstanceURL;
        }

        /// <summary>
        /// Reads a value from configlocalmemory.txt in the assembly's folder; the first line
        /// beginning with "name:" wins, and a missing file, missing line or any exception gives an
        /// empty string.
        /// </summary>
        private string GetPropertyFromMemory(string property)
        {
            try
            {
                System.Uri UriCodeBase = new System.Uri(System.Reflection.Assembly.GetExecutingAssembly().CodeBase);
                string DLLLocalDir = System.IO.Path.GetDirectoryName(UriCodeBase.LocalPath.ToString());

                var filePath = DLLLocalDir + "\\configlocalmemory.txt";

                if (System.IO.File.Exists(filePath))
                {
                    // The colon is part of the prefix, so asking for "Plan" does not match a line
                    // for "PlanID".
                    string value = System.IO.File.ReadAllLines(filePath).FirstOrDefault(line => line.StartsWith(property + ":"));

                    if (!string.IsNullOrEmpty(value))
                    {
                        // The written format is "name: value"; only the first colon splits, so a
                        // value may hold colons, and Trim removes the space after it.
                        var splited = value.Split(new[] { ':' }, 2).ToList();
                        if (splited.Count > 1)
                        {
                            return splited[1].Trim();
                        }
                    }
                }

                return string.Empty;
            }
            catch (Exception ex)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Rewrites the file without any earlier lines for this name and then appends the new one,
        /// so each name keeps a single line, now at the end; AppendAllLines creates the file when
        /// it does not exist, and any error is dropped silently.
        /// </summary>
        private void WritePropertyToMemory(string propertyName, string value)
        {
            try
            {
                System.Uri UriCodeBase = new System.Uri(System.Reflection.Assembly.GetExecutingAssembly().CodeBase);
                string DLLLocalDir = System.IO.Path.GetDirectoryName(UriCodeBase.LocalPath.ToString());

                var filePath = DLLLocalDir + "\\configlocalmemory.txt";

                if (File.Exists(filePath))
                {
                    // Remove all lines starting with "propertyName:" from the existing file
                    var linesToKeep = File.ReadAllLines(filePath).Where(line => !line.StartsWith(propertyName + ":")).ToArray();

                    // Write the updated lines to the file
                    File.WriteAllLines(filePath, linesToKeep);
                }

                // Append a new line to the end of the file
                List<string> content = new List<string>() { $"{propertyName}: {value}" };
                File.AppendAllLines(filePath, content.ToArray());
            }
            catch (Exception ex)
            {

            }
        }

        //UI PROMPT FOR NEW MAP INSTANCE
        private string PromptRenriVioInstance(Dictionary<string, string> locations)
        {
            string result = "";
            // The preselected entry comes from the saved user setting, falling back to "United
            // States" when none is saved.
            string defaultText = !string.IsNullOrEmpty(Settings.Default.DefaultLocation) ? Settings.Default.DefaultLocation : "United States";

            FormPromptRenriVioURL instanceSelect = new FormPromptRenriVioURL();
            instanceSelect.label1.Text = "Please select a RenriVio instance for connection";
            if (locations != null)
            {
                foreach (var pair in locations)
                {
                    instanceSelect.comboBox1.Items.Add(pair.Key);
                }
            }

            if (instanceSelect.comboBox1.Items != null && instanceSelect.comboBox1.Items.Count > 0)
            {
                // If the saved default is not offered, the first entry is preselected, e.g. a list
                // of "Europe" and "Asia" with default "United States" preselects "Europe".
                if (!instanceSelect.comboBox1.Items.Contains(defaultText))
                {
                    defaultText = instanceSelect.comboBox1.Items[0].ToString();
                }

                instanceSelect.comboBox1.SelectedItem = defaultText;
            }

            instanceSelect.comboBox1.DropDownStyle = ComboBoxStyle.DropDownList;
            instanceSelect.button1.Text = "Select";
            // The button's DialogResult is what makes ShowDialog return Yes; the Click handler
            // only closes the form.
            instanceSelect.button1.DialogResult = DialogResult.Yes;
            instanceSelect.button1.Click += (sender, e) =>
            {
                instanceSelect.Close();
            };

            if (instanceSelect.ShowDialog() == DialogResult.Yes)
            {
                var selection = instanceSelect.comboBox1.SelectedItem;
                if (selection != null)
                {
                    if (locations.ContainsKey(selection.ToString()))
                    {
                        result = locations[selection.ToString()];
                    }

                    // Compared with the text actually preselected, so choosing a different entry
                    // stores it as the next default and choosing the preselected one writes
                    // nothing.
                    if (defaultText != selection.ToString())
                    {
                        Project_and_RenriVio_Synch.Properties.Settings.Default.DefaultLocation = selection.ToString();
                        Project_and_RenriVio_Synch.Properties.Settings.Default.Save();
                    }
                }
                else
                {
                    MessageBox.Show("Please select a valid RenriVio instance!", "RenriVio Connection");
                }
            }

            return result;
        }
        #endregion

        /// <summary>
        /// True only when a config ID is saved in the project and the service accepts it as a valid
        /// group; a missing ID or any exception gives false.
        /// </summary>
        public bool PingConnection(CookieContainer cookies)
        {
            try
            {
                RenriVioClient client = new RenriVioClient(_renriVioInstanceURL, cookies);
                string orgId = GetSavedMPPCustomDocumentPropertyValue("RenriVio Config ID", MsoDocProperties.msoPropertyTypeString);

                if (string.IsNullOrEmpty(orgId))
                {
                    return false;
                }

                RenriVioCode code = new RenriVioCode(_renriVioInstanceURL, cookies, orgId);
                return code.IsGroupValid(orgId);
            }
            catch (Exception)
            {
                return false;
            }
        }

        private bool IsRenriVioGroupSelected()
        {
            string groupSelected = GetSavedMPPCustomDocumentPropertyValue("RenriVio Config ID", MsoDocProperties.msoPropertyTypeString);
            if (!string.IsNullOrEmpty(groupSelected))
            {
                return true;
            }
            return false;
        }

        private bool IsRenriVioPlanIDMapped()
        {
            string savedPlanID = GetSavedMPPCustomDocumentPropertyValue("RenriVio Plan ID", MsoDocProperties.msoPropertyTypeString);
            if (!string.IsNullOrEmpty(savedPlanID))
            {
                return true;
            }
            return false;
        }

        private bool ShowMapResources()
        {
            string showMapResources = GetSavedMPPCustomDocumentPropertyValue("Show Map Resources", MsoDocProperties.msoPropertyTypeString);
            // A missing property counts as true; only the exact lowercase string "true" counts as
            // true when one is present.
            if (showMapResources == "true" || string.IsNullOrEmpty(showMapResources))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Updates an existing property of the same name and type in place, and adds a new one only
        /// when none was found.
        /// </summary>
        private void SaveToMPPCustomDocumentProperties(string propertyName, object value, MsoDocProperties type, bool linkedSource = false)
        {
            DocumentProperties properties = (DocumentProperties)_App.ActiveProject.CustomDocumentProperties;

            if (!ModifySavedMPPCustomDocumentPropertyValue(propertyName, value, type))
            {
                properties.Add(propertyName, linkedSource, type, value);
            }
        }

        /// <summary>
        /// A property with the right name but another type is skipped, so the result is then an
        /// empty string, the same as when the property is absent.
        /// </summary>
        private string GetSavedMPPCustomDocumentPropertyValue(string propertyName, MsoDocProperties type)
        {
            DocumentProperties properties = (DocumentProperties)_App.ActiveProject.CustomDocumentProperties;

            foreach (DocumentProperty property in properties)
            {
                if (property.Name == propertyName)
                {
                    if (property.Type.Equals(type))
                    {
                        return property.Value.ToString();
                    }
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Changes only the first property matching both name and type; returns false so the caller
        /// can add one instead.
        /// </summary>
        private bool ModifySavedMPPCustomDocumentPropertyValue(string propertyName, object value, MsoDocProperties type)
        {
            DocumentProperties properties = (DocumentProperties)_App.ActiveProject.CustomDocumentProperties;

            foreach (DocumentProperty property in properties)
            {
                if (property.Name == propertyName)
                {
                    if (property.Type.Equals(type))
                    {
                        property.Value = value;
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns whether a matching property was found and deleted.
        /// </summary>
        private bool DeleteSavedMPPCustomDocumentProperty(string propertyName, MsoDocProperties type)
        {
            DocumentProperties properties = (DocumentProperties)_App.ActiveProject.CustomDocumentProperties;

            foreach (DocumentProperty property in properties)
            {
                if (property.Name == propertyName)
                {
                    if (property.Type.Equals(type))
                    {
                        property.Delete();
                        return true;
                    }
                }
            }

            return false;

        }

        /// <summary>
        /// Returns the downloaded JSON as a dynamic object, or null when the request fails with a
        /// WebException; other exceptions, such as invalid JSON, reach the caller.
        /// </summary>
        private static dynamic GetVersion(string url)
        {
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls
                | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            try
            {
                using (var webClient = new System.Net.WebClient())
                {
                    var json = webClient.DownloadString(url);
                    var info = JsonConvert.DeserializeObject<dynamic>(json);
                    return info;
                }
            }
            catch (WebException ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Builds a map from location name to instance URL. The "QA" entry is hidden unless debug
        /// mode is on, and when a name repeats, the first entry wins.
        /// </summary>
        private static Dictionary<string, string> GetAvailableRenriVioLocations(bool IsDebugMode)
        {
            string url = ConfigurationManager.AppSettings["EnvironmentsURL"];
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls
                | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

            Dictionary<string, string> locations = new Dictionary<string, string>();
            try
            {
                using var webClient = new System.Net.WebClient();

                var environments = JsonConvert.DeserializeObject<List<EnvironmentInfo>>(webClient.DownloadString(url));
                foreach (EnvironmentInfo environment in environments)
                {
                    bool isVisible = true;
                    if (environment.Name == "QA" && IsDebugMode == false)
                    {
                        isVisible = false;
                    }

                    if (isVisible && !locations.ContainsKey(environment.Name))
                    {
                        // Guarantees a trailing slash, e.g. a URL without one gains one; the
                        // conditional also writes the slashed URL back into the environment
                        // object.
                        string value = environment.Url.EndsWith("/") ? environment.Url : environment.Url = environment.Url + "/";
                        locations.Add(environment.Name, value);
                    }
                }

                if (IsDebugMode)
                {
                    // Added after the service list, so it replaces an entry already named
                    // "Localhost" from the service.
                    locations["Localhost"] = "https://localhost:44311/";
                }

                return locations;
            }
            catch (Exception ex)
            {
                // A null result reaches PromptRenriVioInstance, which then shows an empty list.
                // A failed download and a reply that is not a list of environments both end here.
                return null;
            }
        }

        /// <summary>
        /// Compares the first three parts of the assembly version with the server's latest version;
        /// automatic checks stay silent unless an update exists, while manual ones also report
        /// being up to date or failing.
        /// </summary>
        public static void CheckOnUpdates(bool isAutoCheck)
        {
            string url = ConfigurationManager.AppSettings["InstallerDownloadURL"];
            List<string> version = Assembly.GetExecutingAssembly().GetName().Version.ToString().Split('.').ToList();

            string formattedVersion = version[0] + "." + version[1] + "." + version[2];

            string newVersion = GetLatestVersionNumber();
            if (!string.IsNullOrEmpty(newVersion))
            {
                Version latest = new Version(newVersion);
                Version current = new Version(formattedVersion);

                // e.g. current 2.3.1 against latest 2.4.0 compares below zero, so the download
                // prompt is shown, unless a "Download Update" form is already open.
                if (current.CompareTo(latest) < 0)
                {
                    if (IsFormOpenShared("Download Update")) { return; }

                    FormDownloadUpdatePrompt newVersionPrompt = new FormDownloadUpdatePrompt(url, newVersion, formattedVersion);
                    newVersionPrompt.ShowDialog();
                }
                else
                {
                    if (!isAutoCheck) { MessageBox.Show($"This app is already up to date. (V{formattedVersion})", "RenriVio Add-in Version"); }
                }
            }
            else
            {
                if (!isAutoCheck) { MessageBox.Show($"Could not get latest version number from the server.", "RenriVio Add-in Version"); }
            }
        }
    }
}
