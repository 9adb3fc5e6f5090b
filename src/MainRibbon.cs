/*
 * Serves the Office ribbon for the add-in. GetCustomUI returns the ribbon XML from an embedded
 * resource, and GetButtonDescription supplies tooltip text by control Id. OnActionClick handles
 * every button click. Except for help and about, clicks share one session held in _cookies: a ping
 * validates it, a new connection replaces it when it is missing or invalid, and it is copied into
 * MSProjectApplication._sharedCookies. Each synchronization action runs only when both a session
 * and a configuration ID are present.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Project_and_RenriVio_Synch
{
    //declares this class to be a com visible
    [ComVisible(true)]
    public class MainRibbon : Microsoft.Office.Core.IRibbonExtensibility
    {
        /// <summary>
        /// Set by Ribbon_Load when Office loads the ribbon.
        /// </summary>
        private Microsoft.Office.Core.IRibbonUI ribbon;
        /// <summary>
        /// Session cookies kept across clicks for the lifetime of this ribbon object; null means
        /// there is no valid session.
        /// </summary>
        private CookieContainer _cookies;
        #region ribbon stuff
        public MainRibbon()
        {
        }
        /// <summary>
        /// Office calls this to get the ribbon XML. The name must match an embedded resource name,
        /// compared without regard to case.
        /// </summary>
        public string GetCustomUI(string ribbonID)
        {
            return GetResourceText("Project_and_RenriVio_Synch.MainRibbon.xml");
        }

        //checks to see if the system setting form is already open
        private bool IsFormOpen(string formName)
        {
            // Open forms are matched by window title, not by type. A match is restored if
            // minimized and brought to front, so a second click reuses the open window.
            foreach (Form f in Application.OpenForms)
            {
                if (f.Text == formName)
                {
                    if (f.WindowState == FormWindowState.Minimized)
                        f.WindowState = FormWindowState.Normal;
                    f.BringToFront();
                    return true;
                }
            }
            return false;
        }
        //open system settings form
        private void SystemSettings()
        {
            // The open form is found only if the settings form's title is exactly "Settings";
            // otherwise each click opens another form.
            if (!IsFormOpen("Settings"))
            {
                FormSystemSettings formOptions = new FormSystemSettings();
                formOptions.Show();
            }
        }
        /// <summary>
        /// Dispatches on control.Id. Help and about need no connection, and every other Id goes
        /// through the session check below.
        /// </summary>
        public void OnActionClick(Microsoft.Office.Core.IRibbonControl control)
        {
            if (control.Id == "Help_Link")
            {
                // Opens the help page through the system's default handler for the address.
                System.Diagnostics.Process.Start("https://support.example/hc/en-us/articles/project-connector");
            }
            else if (control.Id == "About_Info")
            {
                var addInVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString().Split('.').ToList();
                var installedAddInVersion = addInVersion[0] + "." + addInVersion[1] + "." + addInVersion[2];
                string serverVersion = MSProjectApplication.GetLatestVersionNumber();
                if (!string.IsNullOrEmpty(serverVersion))
                {
                    var newVersion = new Version(serverVersion);
                    var currVersion = new Version(installedAddInVersion);
                    string msgInfo = "RenriVio add-in for Microsoft Project Desktop\n";
                    // Version compares numerically part by part, so installed 2.1.5 against server
                    // 2.10.0 counts as older and the update notice is shown.
                    if (currVersion.CompareTo(newVersion) < 0)
                    {
                        msgInfo = msgInfo + "Installed Version: " + installedAddInVersion + " (Version " + serverVersion + " is available)\n";
                        msgInfo += "Please go to settings to download the latest update.\n";
                    }
                    else
                    {
                        msgInfo = msgInfo + "Installed Version: " + installedAddInVersion + " (Latest Version)\n";
                    }
                    MessageBox.Show(msgInfo, "RenriVio Add-in Version");
                }
                else
                {
                    MessageBox.Show("Could not get latest version number from the server.", "RenriVio Add-in Version");
                }
            }
            else
            {
                MSProjectApplication msApp = new MSProjectApplication();
                // Without an instance URL nothing else in this branch runs, so no action button
                // does anything.
                if (!string.IsNullOrEmpty(msApp._renriVioInstanceURL))
                {
                    // A cached session is pinged first. A failed ping clears it so that the check
                    // below reconnects.
                    if (_cookies != null)
                    {
                        bool isValidSession = msApp.PingConnection(_cookies);
                        if (!isValidSession)
                            _cookies = null;
                        else
                            MSProjectApplication._sharedCookies = _cookies;
                    }
                    // Connects when the Connect button was clicked, when there is no valid
                    // session, or when no configuration ID is set.
                    if (control.Id == "Connect_Synch" || _cookies == null || string.IsNullOrEmpty(msApp._configID))
                    {
                        bool isForceAuthentication = false;
                        // Only the Connect button forces fresh authentication. Other buttons reach
                        // ConnectOnClick without forcing it.
                        if (control.Id == "Connect_Synch")
                            isForceAuthentication = true;
                        var cookie = msApp.ConnectOnClick(isForceAuthentication);
                        // A null result leaves _cookies unchanged, which after a failed ping means
                        // null, so the action checks below are skipped.
                        if (cookie != null)
                        {
                            _cookies = cookie;
                            MSProjectApplication._sharedCookies = _cookies;
                        }
                        else
                        {
                            MessageBox.Show("RenriVio group authentication/connection is not successful!", "RenriVio Connection");
                        }
                    }
                    // Each action checks the session and configuration ID again, because the
                    // connection step above may have failed or set no configuration.
                    if (control.Id == "Publish_Synch" && _cookies != null && !string.IsNullOrEmpty(msApp._configID))
                    {
                        msApp.PublishTaskOnClick(_cookies, false);
                    }
                    if (control.Id == "Update_Synch" && _cookies != null && !string.IsNullOrEmpty(msApp._configID))
                    {
                        msApp.UpdateTaskBackOnClick(_cookies);
                    }
                    if (control.Id == "Map_Resources" && _cookies != null && !string.IsNullOrEmpty(msApp._configID))
                    {
                        msApp.MapResources(_cookies, false);
                    }
                    if (control.Id == "Open_Plan" && _cookies != null && !string.IsNullOrEmpty(msApp._configID))
                    {
                        msApp.OpenLinkedPlan(_cookies, "Details");
                    }
                    if (control.Id == "System_Settings" && _cookies != null && !string.IsNullOrEmpty(msApp._configID))
                    {
                        SystemSettings();
                    }
                    if (control.Id == "Publish_Progress_Info" && _cookies != null && !string.IsNullOrEmpty(msApp._configID))
                    {
                        msApp.PublishProgressInformation(_cookies);
                    }
                    if (control.Id == "Synch_Choices" && _cookies != null && !string.IsNullOrEmpty(msApp._configID))
                    {
                        msApp.SynchMappedChoiceFieldsValuesToMPP(_cookies, false, true);
                    }
                }
            }
        }
        //Button Description
        public string GetButtonDescription(Microsoft.Office.Core.IRibbonControl control)
        {
            // An Id not listed below gets an empty description.
            string description = "";
            switch (control.Id)
            {
                case "Publish_Synch":
                    description = "Publish Tasks (Assignments based) to RenriVio";
                    break;
                case "Connect_Synch":
                    description = "Connect to a RenriVio instance";
                    break;
                case "Update_Synch":
                    description = "Update Tasks back to MS Project";
                    break;
                case "Map_Fields":
                    description = "Map fields outside of what is mapped in RenriVio";
                    break;
                case "Map_Resources":
                    description = "Map resources between MS Project and RenriVio";
                    break;
                case "System_Settings":
                    description = "RenriVio add-ins configuration";
                    break;
                case "Synch_Choices":
                    description = "Synchronize choices value from RenriVio on mapped fields";
                    break;
                case "Help_Link":
                    description = "Click here for more information on this add-ins";
                    break;
                case "Open_Plan":
                    description = "Open linked plan";
                    break;
                case "About_Info":
                    description = "About this add-ins";
                    break;
                case "Publish_Progress_Info":
                    description = "Check recent publish progress information";
                    break;
            }
            return description;
        }
        //When the ribbon loads the settings go there
        public void Ribbon_Load(Microsoft.Office.Core.IRibbonUI ribbonUI)
        {
            this.ribbon = ribbonUI;
        }

        private static string GetResourceText(string resourceName)
        {
            Assembly asm = Assembly.GetExecutingAssembly();
            string[] resourceNames = asm.GetManifestResourceNames();
            // Scans the manifest resource names without regard to case and reads the first match
            // as text. Returns null when no resource matches.
            for (int i = 0; i < resourceNames.Length; ++i)
            {
                if (string.Compare(resourceName, resourceNames[i], StringComparison.OrdinalIgnoreCase) == 0)
                {
                    using (StreamReader resourceReader = new StreamReader(asm.GetManifestResourceStream(resourceNames[i])))
                    {
                        if (resourceReader != null)
                        {
                            return resourceReader.ReadToEnd();
                        }
                    }
                }
            }
            return null;
        }
        #endregion
    }
}
