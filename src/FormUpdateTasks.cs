/*
 * Shows RenriVio task changes in a grid and writes the ones the user accepts into the active
 * Microsoft Project file. Each grid row carries hidden cells with the project task object (or
 * DBNull for a task new from RenriVio), the field mapping, resource data and the RenriVio plan and
 * task ids. Clicking Update walks the rows in order: selected rows are created or updated in the
 * project, and rejected rows are only recorded. The plan-to-task id lists and the new-task id map
 * are collected in the public dictionaries, and a progress form tracks the work. Double-clicking a
 * data cell opens a details form for that row.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Office.Interop.MSProject;
using Newtonsoft.Json;
using RestSharp;
using Newtonsoft.Json.Linq;
using Project_and_RenriVio_Synch;
using System.Threading.Tasks;
using System.Globalization;
using System.Security.Cryptography;

namespace Project_and_RenriVio_Synch
{
    /// <summary>
    /// Modal task-update form; the grid it shows is filled from outside, since nothing here adds
    /// rows or columns.
    /// </summary>
    public class FormUpdateTasks : Form
    {
        /// <summary>
        /// RenriVio plan id mapped to the task ids accepted in that plan; filled by button1_Click,
        /// one entry appended per accepted row, so an id can appear more than once.
        /// </summary>
        public Dictionary<string, List<string>> _selectedTasksOnUpdateDict = new Dictionary<string, List<string>>();
        /// <summary>
        /// RenriVio plan id mapped to the task ids the user rejected, built the same way as the
        /// accepted list.
        /// </summary>
        public Dictionary<string, List<string>> _rejectedTasksOnUpdateDict = new Dictionary<string, List<string>>();
        /// <summary>
        /// RenriVio task id mapped to the lower-case Guid of the project task created for it during
        /// this update.
        /// </summary>
        public Dictionary<string, string> _newlyCreatedTasksDict = new Dictionary<string, string>();
        // One bold font for the rows of new tasks, which are formatted again on every paint.
        private static readonly System.Drawing.Font _newTaskFont = new System.Drawing.Font(Control.DefaultFont, FontStyle.Bold);
        /// <summary>
        /// Project field names whose values are reformatted as short dates before SetField; these
        /// are matched against the mapping's values, not against grid column names.
        /// </summary>
        private List<string> _dateFieldList = new List<string>(new string[] { "ActualFinish", "ActualStart", "BaselineDeliverableStart", "BaselineEstimatedStart", "BaselineStart",
                "Start", "Finish", "Baseline1DeliverableStart", "Baseline1EstimatedStart", "Baseline1Start",
                "Baseline2DeliverableStart", "Baseline2EstimatedStart", "Baseline2Start", "Baseline3DeliverableStart", "Baseline3EstimatedStart",
                "Baseline3Start", "Baseline4DeliverableStart", "Baseline4EstimatedStart", "Baseline4Start", "Baseline5DeliverableStart",
                "Baseline5EstimatedStart", "Baseline5Start", "Baseline6DeliverableStart", "Baseline6EstimatedStart", "Baseline6Start",
                "Baseline7DeliverableStart", "Baseline7EstimatedStart", "Baseline7Start", "Baseline8DeliverableStart", "Baseline8EstimatedStart",
                "Baseline8Start", "Baseline9DeliverableStart", "Baseline9EstimatedStart", "Baseline9Start", "Baseline10DeliverableStart",
                "Baseline10EstimatedStart", "Baseline10Start", "DeliverableStart", "EarlyStart", "LateStart",
                "PreleveledStart", "ScheduledStart", "SprintStart", "Start1", "Start2",
                "Start3", "Start4", "Start5", "Start6", "Start7",
                "Start8", "Start9", "Start10", "BaselineDeliverableFinish", "BaselineEstimatedFinish",
                "BaselineFinish", "Baseline1DeliverableFinish", "Baseline1EstimatedFinish", "Baseline1Finish", "Baseline2DeliverableFinish",
                "Baseline2EstimatedFinish", "Baseline2Finish", "Baseline3DeliverableFinish", "Baseline3EstimatedFinish", "Baseline3Finish",
                "Baseline4DeliverableFinish", "Baseline4EstimatedFinish", "Baseline4Finish", "Baseline5DeliverableFinish", "Baseline5EstimatedFinish",
                "Baseline5Finish", "Baseline6DeliverableFinish", "Baseline6EstimatedFinish", "Baseline6Finish", "Baseline7DeliverableFinish",
                "Baseline7EstimatedFinish", "Baseline7Finish", "Baseline8DeliverableFinish", "Baseline8EstimatedFinish", "Baseline8Finish",
                "Baseline9DeliverableFinish", "Baseline9EstimatedFinish", "Baseline9Finish", "Baseline10DeliverableFinish", "Baseline10EstimatedFinish",
                "Baseline10Finish", "DeliverableFinish", "EarlyFinish", "LateFinish", "PreleveledFinish",
                "ScheduledFinish", "SprintFinish", "Finish1", "Finish2", "Finish3",
                "Finish4", "Finish5", "Finish6", "Finish7", "Finish8",
                "Finish9", "Finish10", "Date1", "Date2", "Date3", "Date4",
                "Date5", "Date6", "Date7", "Date8", "Date9", "Date10" });
        /// <summary>
        /// Both dictionaries must be non-null, because Count() is called on them.
        /// </summary>
        public FormUpdateTasks(Dictionary<string, List<string>> selTasksRemain, Dictionary<string, List<string>> rejTasksRemain)
        {
            InitializeComponent();
            // A non-empty dictionary passed in is used as the same instance, so rows added during
            // the update go into the caller's dictionary. An empty one is replaced by the fresh
            // dictionary from the field initializer and is left untouched.
            if (selTasksRemain.Count() > 0)
            {
                _selectedTasksOnUpdateDict = selTasksRemain;
            }
            if (rejTasksRemain.Count() > 0)
            {
                _rejectedTasksOnUpdateDict = rejTasksRemain;
            }
            // CellFormatting is hooked here, not in InitializeComponent, so new-task rows get
            // their bold font and tooltips from construction on.
            this.dataGridView1.CellFormatting += new DataGridViewCellFormattingEventHandler(dataGridView1_CellFormatting);
        }

        private void label1_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Cancel closes the form without touching the project or either dictionary.
        /// </summary>
        private void button2_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void FormUpdateTasks_Load(object sender, EventArgs e)
        {
            
        }

        /// <summary>
        /// Looks for an open form whose caption equals formName; if it finds one, it restores it
        /// from minimized, brings it to the front and returns true, so callers can avoid opening a
        /// second copy.
        /// </summary>
        private bool IsFormOpen(string formName)
        {
            foreach (Form f in System.Windows.Forms.Application.OpenForms)
            {
                if (f.Text == formName)
                {
                    if (f.WindowState == FormWindowState.Minimized)
                    {
                        f.WindowState = FormWindowState.Normal;
                    }
                    f.BringToFront();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Rows with no project task object are new tasks from RenriVio. They are shown bold, with
        /// tooltips on the accept and reject cells.
        /// </summary>
        private void dataGridView1_CellFormatting(object sender, System.Windows.Forms.DataGridViewCellFormattingEventArgs e)
        {
            // Runs on every cell format pass, so no row stays highlighted while the grid repaints.
            dataGridView1.ClearSelection();
            DataGridViewRow row = this.dataGridView1.Rows[e.RowIndex];
            if (row.Cells[dataGridView1.Columns["MPPTaskOBJ_Hidden"].Index].Value == DBNull.Value)
            {
                row.DefaultCellStyle.Font = _newTaskFont;
                row.Cells[0].ToolTipText = "Accept this new task from RenriVio to get it created in MS Project.";
                row.Cells[1].ToolTipText = "Reject this new task from RenriVio to ignore it from getting created in MS Project.";
            }
        }

        /// <summary>
        /// Only the Select and Reject checkbox columns (indexes 0 and 1) are handled. When exactly
        /// one of the two reads true, both are set to false; when both or neither read true,
        /// nothing changes.
        /// </summary>
        private void dataGridView1_CellContentClick(object sender, System.Windows.Forms.DataGridViewCellEventArgs e)
        {
            if (e.ColumnIndex == 0 || e.ColumnIndex == 1)
            {
                bool isSelected = Convert.ToBoolean(dataGridView1.CurrentRow.Cells["Select"].Value);
                bool isRejected = Convert.ToBoolean(dataGridView1.CurrentRow.Cells["Reject"].Value);
                if (isSelected && !isRejected)
                {
                    dataGridView1.CurrentRow.Cells["Select"].Value = false;
                    dataGridView1.CurrentRow.Cells["Reject"].Value = false;
                }
                else if (!isSelected && isRejected)
                {
                    dataGridView1.CurrentRow.Cells["Select"].Value = false;
                    dataGridView1.CurrentRow.Cells["Reject"].Value = false;
                }
            }
        }

        /// <summary>
        /// Double-clicking any cell other than the two checkbox columns opens the details form for
        /// the current row. Nothing opens if the mapping column is absent or its value is null.
        /// </summary>
        private void dataGridView1_CellContentDoubleClick(object sender, System.Windows.Forms.DataGridViewCellEventArgs e)
        {
            if (e.ColumnIndex != 0 && e.ColumnIndex != 1)
            {
                // Only one details window at a time: an already open one captioned Task Changes
                // Details is brought forward instead.
                if (!this.IsFormOpen("Task Changes Details"))
                {
                    Microsoft.Office.Interop.MSProject.Task mppTask = null;
                    // A DBNull task cell marks a row new from RenriVio, so mppTask stays null and
                    // the details form gets null for it.
                    if (dataGridView1.Columns.Contains("MPPTaskOBJ_Hidden") && dataGridView1.CurrentRow.Cells[dataGridView1.Columns["MPPTaskOBJ_Hidden"].Index].Value != DBNull.Value)
                    {
                        mppTask = (Microsoft.Office.Interop.MSProject.Task)dataGridView1.CurrentRow.Cells[dataGridView1.Columns["MPPTaskOBJ_Hidden"].Index].Value;
                    }
                    Dictionary<string, string> taskMapping = null;
                    if (dataGridView1.Columns.Contains("MPPTaskMapping_Hidden"))
                    {
                        taskMapping = (Dictionary<string, string>)dataGridView1.CurrentRow.Cells[dataGridView1.Columns["MPPTaskMapping_Hidden"].Index].Value;
                    }
                    if (taskMapping != null)
                    {
                        if (mppTask != null)
                        {
                            FormUpdateTasksChanges fut = new FormUpdateTasksChanges(mppTask, taskMapping, dataGridView1.CurrentRow, dataGridView1.Columns);
                            fut.ShowDialog();
                        }
                        else
                        {
                            FormUpdateTasksChanges fut = new FormUpdateTasksChanges(null, taskMapping, dataGridView1.CurrentRow, dataGridView1.Columns);
                            fut.ShowDialog();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies the project's COM Resources collection into a List so it can be searched with
        /// LINQ.
        /// </summary>
        private List<Resource> GetMPPResources(Microsoft.Office.Interop.MSProject.Project pj)
        {
        	List<Resource> lstResource = new List<Resource>();
        	foreach(Resource res in pj.Resources)
        	{
        		lstResource.Add(res);
        	}
        	return lstResource;
        }
        
        /// <summary>
        /// Copies the task's current Assignments into a List; later additions to the task are not
        /// reflected in the returned list.
        /// </summary>
        private List<Assignment> GetMPPTaskAssignments(Microsoft.Office.Interop.MSProject.Task task)
        {
            List<Assignment> lstAssignment = new List<Assignment>();
        	foreach(Assignment assignment in task.Assignments)
        	{
        		lstAssignment.Add(assignment);
        	}
        	return lstAssignment;
        }

        /// <summary>
        /// Update button. It first counts marked rows, then applies each row to the project while
        /// advancing a progress form, and finally turns that form into a modal completion message.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            // A row with both boxes checked counts only as selected, and the processing loop below
            // uses the same else-if order, so the counts match the work done.
            int selCnt = 0, rejCnt = 0;
            foreach (DataGridViewRow row in dataGridView1.Rows)
            {
                if (Convert.ToBoolean(row.Cells[dataGridView1.Columns["Select"].Index].Value))
                {
                    selCnt++;
                }
                else if(Convert.ToBoolean(row.Cells[dataGridView1.Columns["Reject"].Index].Value))
                {
                    rejCnt++;
                }
            }
            // With nothing marked the form just closes; this also means Rows[0] is read only when
            // at least one row exists.
            if (selCnt > 0 || rejCnt > 0)
            {
                // The mapping is taken from the first row and used for every row. Only its values,
                // the project field names, are read.
                Dictionary<string, string> mapDict = (Dictionary<string, string>)dataGridView1.Rows[0].Cells[dataGridView1.Columns["MPPTaskMapping_Hidden"].Index].Value;
                this.Hide();
                FormTaskImportProgress progressForm = new FormTaskImportProgress();
                // Closing the progress form also closes this hidden form.
                progressForm.FormClosed += (s, args) =>
                {
                    
                    this.Close();
                };
                progressForm.Text = "Update Task Progress";
                progressForm.label1.Text = "Updating tasks to MPP...";
                // Each selected row advances the bar once after naming, once after resources, once
                // per mapping entry and once at the end, so it takes count+3 steps; each rejected
                // row takes one. For example, 2 selected rows with 5 mappings plus 1 rejected row
                // gives 2*8+1 = 17.
                progressForm.progressBar1.Maximum = (selCnt * (mapDict.Count() + 3)) + rejCnt;
                progressForm.button1.Hide();
                progressForm.Show();
                progressForm.Refresh();
                foreach (DataGridViewRow row in dataGridView1.Rows)
                {
                    if (Convert.ToBoolean(row.Cells[dataGridView1.Columns["Select"].Index].Value))
                    {
                        Microsoft.Office.Interop.MSProject.Task mppTask = null;
                        string taskName = "";
                        bool isNewTask = false;
                        if (dataGridView1.Columns.Contains("MPPTaskOBJ_Hidden")
                            && row.Cells[dataGridView1.Columns["MPPTaskOBJ_Hidden"].Index].Value != DBNull.Value)
                        {
                            mppTask = (Microsoft.Office.Interop.MSProject.Task)row.Cells[dataGridView1.Columns["MPPTaskOBJ_Hidden"].Index].Value;
                        }
                        if (dataGridView1.Columns.Contains("Task Name")
                            && row.Cells[dataGridView1.Columns["Task Name"].Index].Value != DBNull.Value)
                        {
                            taskName = row.Cells[dataGridView1.Columns["Task Name"].Index].Value.ToString();
                        }
                        // A row with no existing project task is a task that is new from RenriVio.
                        // It is added to the active project under the grid's task name, which may
                        // be empty.
                        if (mppTask == null)
                        {
                            // Tasks.Add creates the task in the active project and returns it; the
                            // isNewTask flag then limits resource syncing and the new-id map to
                            // such tasks.
                            mppTask = MSProjectApplication._App.ActiveProject.Tasks.Add(taskName);
                            isNewTask = true;
                        }
                        if (mppTask != null)
                        {
                            if (!string.IsNullOrEmpty(taskName))
                            {
                                mppTask.Name = taskName;
                            }
                            progressForm.progressBar1.Value += 1;
                            progressForm.progressBar1.Refresh();
                            // Resource assignments are synced only for tasks created in this pass,
                            // and only when both resource columns exist and hold values.
                            if (dataGridView1.Columns.Contains("Resource Names") 
                                && dataGridView1.Columns.Contains("MPPResourcesOBJ_Hidden") 
                                            && isNewTask
                                && row.Cells[dataGridView1.Columns["Resource Names"].Index].Value != DBNull.Value
                                && row.Cells[dataGridView1.Columns["MPPResourcesOBJ_Hidden"].Index].Value != null)
                            {
                                dynamic allRes = row.Cells[dataGridView1.Columns["MPPResourcesOBJ_Hidden"].Index].Value;
                                List<Resource> lstMPPResources = GetMPPResources(MSProjectApplication._App.ActiveProject);
                                List<Assignment> lstMPPAssignment = GetMPPTaskAssignments(mppTask);
                                List<string> lstSelectedResGuid = new List<string>();
                                // Each RenriVio resource exposes name, email, units and userid;
                                // only units and userid are used here.
                                foreach (dynamic res in allRes)
                                {
                                    string name = res.name.ToString();
                                    string email = res.email.ToString();
                                    string unitsVal = res.units.ToString();
                                    string userid = res.userid.ToString();
                                    double unitVal = 0;
                                    if (!string.IsNullOrEmpty(unitsVal))
                                    {
                                        // Units are given as a percentage and stored as a
                                        // fraction: "50" becomes 0.5. An empty or unparseable
                                        // value leaves unitVal at 0, because TryParse sets it to 0
                                        // on failure.
                                        if (Double.TryParse(unitsVal, out unitVal))
                                        {
                                            unitVal = unitVal / 100;
                                        }
                                    }
                                    // Project resources are matched to RenriVio users through
                                    // Text30 holding the user id. A RenriVio user with no matching
                                    // resource is skipped silently.
                                    Resource resFound = lstMPPResources.Where(x => x.Text30 == userid).FirstOrDefault();
                                    if (resFound != null)
                                    {
                                        // Guids are compared in lower case so differences in
                                        // letter case do not prevent a match; an existing
                                        // assignment only gets its units updated.
                                        Assignment resAssFound = lstMPPAssignment.Where(x => x.Resource.Guid.ToLower() == resFound.Guid.ToLower()).FirstOrDefault();
                                        if (resAssFound != null)
                                        {
                                            resAssFound.Units = unitVal;
                                        }
                                        else
                                        {
                                            // Assignments.Add takes the task ID, resource ID and
                                            // units.
                                            mppTask.Assignments.Add(mppTask.ID, resFound.ID, unitVal);
                                        }
                                        // The Guid of every matched resource is kept so that the
                                        // cleanup below spares its assignment.
                                        if (!lstSelectedResGuid.Contains(resFound.Guid.ToLower()))
                                        {
                                            lstSelectedResGuid.Add(resFound.Guid.ToLower());
                                        }
                                    }
                                }
                                List<Assignment> lstAssToDelete = new List<Assignment>();
                                // The task's live Assignments collection is read again, so
                                // assignments added above are included. Any assignment whose
                                // resource was not matched is collected first and deleted
                                // afterwards, which keeps the collection unchanged while it is
                                // being enumerated.
                                foreach (Assignment assFoundInMPP in mppTask.Assignments)
                                {
                                    if (!lstSelectedResGuid.Contains(assFoundInMPP.ResourceGuid.ToLower()) && !lstAssToDelete.Contains(assFoundInMPP))
                                    {
                                        lstAssToDelete.Add(assFoundInMPP);
                                    }
                                }
                                foreach(Assignment ass in lstAssToDelete)
                                {
                                    ass.Delete();
                                }
                            }
                            progressForm.progressBar1.Value += 1;
                            progressForm.progressBar1.Refresh();
                            // Percent complete is held back in this dictionary and written only
                            // after every other mapped field. The first value found is kept.
                            Dictionary<PjField, string> lstCompletePjField = new Dictionary<PjField, string>();
                            foreach (KeyValuePair<string, string> kvp in mapDict)
                            {
                                try
                                {
                                    // Converting the mapped name to a field constant and back
                                    // yields the project's own field name, which must equal a grid
                                    // column name. A missing column or a failed conversion or
                                    // SetField raises an exception that the empty catch ignores;
                                    // that field is then skipped, but the progress bar still
                                    // advances.
                                    PjField pjF = MSProjectApplication._App.FieldNameToFieldConstant(kvp.Value, PjFieldType.pjTask);
                                    string fieldName = MSProjectApplication._App.FieldConstantToFieldName(pjF);
                                    if (row.Cells[dataGridView1.Columns[fieldName].Index].Value != DBNull.Value)
                                    {
                                        string value = row.Cells[dataGridView1.Columns[fieldName].Index].Value.ToString();
                                        // Date fields are reformatted to the current regional
                                        // short date with the time dropped, so that SetField,
                                        // which takes text, reads them in the user's format.
                                        if (_dateFieldList.Contains(kvp.Value))
                                        {
                                            string shortDatePattern = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;
                                            DateTime parsedDate;
                                            if (DateTime.TryParse(value, out parsedDate))
                                            {
                                                // For example, a value with a time part is cut to
                                                // midnight and written in ShortDatePattern. Text
                                                // that fails to parse is passed to SetField
                                                // unchanged.
                                                value = parsedDate.Date.ToString(shortDatePattern);
                                            }
                                        }
                                        if (pjF == PjField.pjTaskPercentComplete)
                                        {
                                            if (!lstCompletePjField.ContainsKey(pjF))
                                            {
                                                lstCompletePjField.Add(pjF, value);
                                            }
                                        }
                                        else
                                        {
                                            mppTask.SetField(pjF, value);
                                        }
                                    }
                                }
                                catch { }
                                progressForm.progressBar1.Value += 1;
                                progressForm.progressBar1.Refresh();
                            }
                            // This writes percent complete last, after all the other mapped fields
                            // have been set.
                            foreach (KeyValuePair<PjField, string> kvp in lstCompletePjField)
                            {
                                mppTask.SetField(kvp.Key, kvp.Value);
                            }
                            // The ids are recorded only when both hidden id columns exist and both
                            // values are non-empty; a task id is appended even if it is already in
                            // the list.
                            if (dataGridView1.Columns.Contains("RenriVioPlanID_Hidden")
                                && dataGridView1.Columns.Contains("RenriVioTaskID_Hidden")
                                && row.Cells[dataGridView1.Columns["RenriVioPlanID_Hidden"].Index].Value != DBNull.Value
                                && row.Cells[dataGridView1.Columns["RenriVioTaskID_Hidden"].Index].Value != DBNull.Value)
                            {
                                string curPlanId = (string)row.Cells[dataGridView1.Columns["RenriVioPlanID_Hidden"].Index].Value;
                                string curTaskID = (string)row.Cells[dataGridView1.Columns["RenriVioTaskID_Hidden"].Index].Value;
                                if (!string.IsNullOrEmpty(curPlanId) && !string.IsNullOrEmpty(curTaskID))
                                {
                                    if (!_selectedTasksOnUpdateDict.ContainsKey(curPlanId))
                                    {
                                        _selectedTasksOnUpdateDict.Add(curPlanId, new List<string>() { curTaskID });
                                    }
                                    else
                                    {
                                        _selectedTasksOnUpdateDict[curPlanId].Add(curTaskID);
                                    }
                                    if (isNewTask)
                                    {
                                        // This maps the RenriVio task id to the new project task's
                                        // lower-case Guid, keeping the first mapping if the id
                                        // repeats.
                                        if (!_newlyCreatedTasksDict.ContainsKey(curTaskID))
                                        {
                                            _newlyCreatedTasksDict.Add(curTaskID, mppTask.Guid.ToLower());
                                        }
                                    }
                                }
                            }
                            progressForm.progressBar1.Value += 1;
                            progressForm.progressBar1.Refresh();
                        }
                    }
                    else if (Convert.ToBoolean(row.Cells[dataGridView1.Columns["Reject"].Index].Value))
                    {
                        // A rejected row never touches the project; only its ids are recorded, and
                        // the bar advances once whether or not ids were found.
                        if (dataGridView1.Columns.Contains("RenriVioPlanID_Hidden")
                            && dataGridView1.Columns.Contains("RenriVioTaskID_Hidden")
                            && row.Cells[dataGridView1.Columns["RenriVioPlanID_Hidden"].Index].Value != DBNull.Value
                            && row.Cells[dataGridView1.Columns["RenriVioTaskID_Hidden"].Index].Value != DBNull.Value)
                        {
                            string curPlanId = (string)row.Cells[dataGridView1.Columns["RenriVioPlanID_Hidden"].Index].Value;
                            string curTaskID = (string)row.Cells[dataGridView1.Columns["RenriVioTaskID_Hidden"].Index].Value;
                            if (!string.IsNullOrEmpty(curPlanId) && !string.IsNullOrEmpty(curTaskID))
                            {
                                if (!_rejectedTasksOnUpdateDict.ContainsKey(curPlanId))
                                {
                                    _rejectedTasksOnUpdateDict.Add(curPlanId, new List<string>() { curTaskID });
                                }
                                else
                                {
                                    _rejectedTasksOnUpdateDict[curPlanId].Add(curTaskID);
                                }
                            }
                        }
                        progressForm.progressBar1.Value += 1;
                        progressForm.progressBar1.Refresh();
                    }
                }
                // This form is closed before the completion message is shown; the progress form's
                // FormClosed handler also calls Close on it.
                this.Close();
                progressForm.button1.Text = "Close";
                progressForm.button1.DialogResult = System.Windows.Forms.DialogResult.OK;
                progressForm.button1.Show();
                // The Close button closes the progress form, which fires the FormClosed handler
                // above.
                progressForm.button1.Click += (a, b) =>
                {
                    progressForm.Close();
                };
                // Moves the bar straight to Maximum, covering any steps the loop did not take.
                progressForm.progressBar1.Value += (progressForm.progressBar1.Maximum - progressForm.progressBar1.Value);
                progressForm.progressBar1.Refresh();
                progressForm.label1.Font = new System.Drawing.Font("Arial", 9.0F);
                progressForm.label1.Text = "Your tasks selection have been updated.\nTo commit these changes please save your project.";
                progressForm.Refresh();
                // The form is hidden first because ShowDialog throws for a form that is already
                // visible. Showing it again as a dialog keeps the completion message modal until
                // the user closes it.
                progressForm.Hide();
                progressForm.ShowDialog();
            }
            else
            {
                this.Close();
            }
        }

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Disposes the designer component container when disposing is true, then calls the base
        /// Form's Dispose.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the label, grid and Update (button1) and Cancel (button2) buttons, and wires
        /// their Click, CellContentClick, CellContentDoubleClick and Load handlers. CellFormatting
        /// is wired in the constructor instead.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormUpdateTasks));
            this.label1 = new System.Windows.Forms.Label();
            this.dataGridView1 = new System.Windows.Forms.DataGridView();
            this.button1 = new System.Windows.Forms.Button();
            this.button2 = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Dock = System.Windows.Forms.DockStyle.Left;
            this.label1.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(0, 0);
            this.label1.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(353, 17);
            this.label1.TabIndex = 0;
            this.label1.Text = "Select tasks below to be updated back to Microsoft Project";
            this.label1.Click += new System.EventHandler(this.label1_Click);
            // 
            // dataGridView1
            // 
            this.dataGridView1.AllowUserToAddRows = false;
            this.dataGridView1.AllowUserToDeleteRows = false;
            this.dataGridView1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dataGridView1.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.AllCells;
            this.dataGridView1.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells;
            this.dataGridView1.BackgroundColor = System.Drawing.Color.White;
            this.dataGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView1.Location = new System.Drawing.Point(5, 25);
            this.dataGridView1.Margin = new System.Windows.Forms.Padding(2);
            this.dataGridView1.MultiSelect = false;
            this.dataGridView1.Name = "dataGridView1";
            this.dataGridView1.RowTemplate.Height = 24;
            this.dataGridView1.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dataGridView1.Size = new System.Drawing.Size(653, 364);
            this.dataGridView1.TabIndex = 1;
            this.dataGridView1.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridView1_CellContentClick);
            this.dataGridView1.CellContentDoubleClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridView1_CellContentDoubleClick);
            // 
            // button1
            // 
            this.button1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.button1.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.button1.Location = new System.Drawing.Point(578, 392);
            this.button1.Margin = new System.Windows.Forms.Padding(2);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(80, 30);
            this.button1.TabIndex = 2;
            this.button1.Text = "Update";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // button2
            // 
            this.button2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.button2.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.button2.Location = new System.Drawing.Point(508, 392);
            this.button2.Margin = new System.Windows.Forms.Padding(2);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(65, 30);
            this.button2.TabIndex = 3;
            this.button2.Text = "Cancel";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new System.EventHandler(this.button2_Click);
            // 
            // FormUpdateTasks
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(662, 425);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.dataGridView1);
            this.Controls.Add(this.label1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(2);
            this.Name = "FormUpdateTasks";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Update Tasks";
            this.Load += new System.EventHandler(this.FormUpdateTasks_Load);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// These controls are public, so other code can reach the grid and buttons directly.
        /// </summary>
        public System.Windows.Forms.Label label1;
        public System.Windows.Forms.DataGridView dataGridView1;
        public System.Windows.Forms.Button button1;
        public System.Windows.Forms.Button button2;
    }
}
