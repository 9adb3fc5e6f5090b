/*
 * Connects the add-in to Microsoft Project: startup passes the host application to
 * MSProjectApplication, hooks the before-save event and calls CheckOnUpdates, and each save marks
 * the selected tasks' update and rejected status.
 */
using Microsoft.Office.Interop.MSProject;

namespace Project_and_RenriVio_Synch
{
    public partial class ThisAddIn
    {
        public Microsoft.Office.Interop.MSProject.Application Application { get; set; }

        public void ThisAddIn_Startup(object sender, System.EventArgs e)
        {
            // Set before the later MSProjectApplication calls, which run on this application.
            MSProjectApplication._App = Application;
            // Accepted and rejected task updates are sent to RenriVio when the project is saved.
            Application.ProjectBeforeSave += new _EProjectApp2_ProjectBeforeSaveEventHandler(Application_ProjectBeforeSave);
            MSProjectApplication.CheckOnUpdates(true);
        }

        /// <summary>
        /// Cancel is never set, so the save always goes ahead.
        /// </summary>
        private void Application_ProjectBeforeSave(Project pj, bool SaveAsUi, ref bool Cancel)
        {
            MSProjectApplication.SetHasUpdateValueOnSelectedTasks();
            MSProjectApplication.SetRejectedStatusOnSelectedTasks();
        }

        public Microsoft.Office.Core.IRibbonExtensibility CreateRibbonExtensibilityObject()
        {
            return new MainRibbon();
        }
    }
}
