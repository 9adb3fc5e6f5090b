/*
 * Builds a read-only comparison of one task, one row per field. Each row holds the field name, the
 * value from the caller's grid row ("New Value") and the value read from the Microsoft Project
 * task ("Old Value"). The constructor creates the grid first, then fills a DataTable with Task
 * Name, Resource Names and each mapped field that resolves to a grid column and, for an existing
 * task, exists as a task property. Values are reformatted by field family (work, date, number,
 * percent, cost) so both sides compare as equal text. The CellFormatting handler then paints
 * yellow the rows whose two sides differ, using the two resource lists held in fields.
 */
using Microsoft.Office.Interop.MSProject;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Dynamic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace Project_and_RenriVio_Synch
{
    public partial class FormUpdateTasksChanges : Form
    {
        private IContainer components;
        private DataGridView dataGridView1;
        /// <summary>
        /// Resource entries of the existing task, each a name with an optional "[n%]" suffix, with
        /// duplicates skipped. InitializeTaskValueDifferences fills it and the CellFormatting
        /// handler reads it.
        /// </summary>
        private List<string> _oldResourcesList = new List<string>();
        /// <summary>
        /// Entries split from the grid's Resource Names cell. They are compared against
        /// _oldResourcesList as sets when rows are highlighted.
        /// </summary>
        private List<string> _newResourcesList = new List<string>();

        /// <summary>
        /// Property names whose values are shown in hours. The old value is read as minutes and
        /// divided by 60. Membership is checked against the mapped property name, not the display
        /// name.
        /// </summary>
        List<string> _workFieldList = new List<string>()
        {
            "ActualWork", "ActualOvertimeWork", "Work", "BaselineBudgetWork", "Baseline1BudgetWork",
            "Baseline2BudgetWork", "Baseline3BudgetWork", "Baseline4BudgetWork", "Baseline5BudgetWork", "Baseline6BudgetWork",
            "Baseline7BudgetWork", "Baseline8BudgetWork", "Baseline9BudgetWork", "Baseline10BudgetWork", "BaselineWork",
            "Baseline1Work", "Baseline2Work", "Baseline3Work", "Baseline4Work", "Baseline5Work", "Baseline6Work",
            "Baseline7Work", "Baseline8Work", "Baseline9Work", "Baseline10Work", "BudgetWork", "OvertimeWork",
            "RegularWork", "RemainingOvertimeWork", "RemainingWork",
            "WorkVariance"
        };

        /// <summary>
        /// Property names treated as dates on both sides and shown in the current culture's short
        /// date pattern.
        /// </summary>
        List<string> _dateFieldList = new List<string>()
        {
            "ActualFinish", "ActualStart", "BaselineDeliverableStart", "BaselineEstimatedStart", "BaselineStart", "Start",
            "Finish", "Baseline1DeliverableStart", "Baseline1EstimatedStart", "Baseline1Start",  "Baseline2DeliverableStart",
            "Baseline2EstimatedStart", "Baseline2Start", "Baseline3DeliverableStart", "Baseline3EstimatedStart", "Baseline3Start",
            "Baseline4DeliverableStart", "Baseline4EstimatedStart", "Baseline4Start", "Baseline5DeliverableStart", "Baseline5EstimatedStart",
            "Baseline5Start", "Baseline6DeliverableStart", "Baseline6EstimatedStart", "Baseline6Start", "Baseline7DeliverableStart",
            "Baseline7EstimatedStart",  "Baseline7Start", "Baseline8DeliverableStart", "Baseline8EstimatedStart", "Baseline8Start",
            "Baseline9DeliverableStart", "Baseline9EstimatedStart", "Baseline9Start", "Baseline10DeliverableStart", "Baseline10EstimatedStart",
            "Baseline10Start","DeliverableStart", "EarlyStart", "LateStart", "PreleveledStart",  "ScheduledStart",
            "SprintStart", "Start1", "Start2", "Start3", "Start4", "Start5", "Start6", "Start7", "Start8","Start9",
            "Start10", "BaselineDeliverableFinish", "BaselineEstimatedFinish", "BaselineFinish", "Baseline1DeliverableFinish",
            "Baseline1EstimatedFinish", "Baseline1Finish", "Baseline2DeliverableFinish", "Baseline2EstimatedFinish",
            "Baseline2Finish", "Baseline3DeliverableFinish", "Baseline3EstimatedFinish", "Baseline3Finish", "Baseline4DeliverableFinish",
            "Baseline4EstimatedFinish", "Baseline4Finish", "Baseline5DeliverableFinish", "Baseline5EstimatedFinish", "Baseline5Finish",
            "Baseline6DeliverableFinish", "Baseline6EstimatedFinish", "Baseline6Finish", "Baseline7DeliverableFinish", "Baseline7EstimatedFinish",
            "Baseline7Finish", "Baseline8DeliverableFinish", "Baseline8EstimatedFinish", "Baseline8Finish", "Baseline9DeliverableFinish",
            "Baseline9EstimatedFinish", "Baseline9Finish", "Baseline10DeliverableFinish", "Baseline10EstimatedFinish", "Baseline10Finish",
            "DeliverableFinish", "EarlyFinish", "LateFinish", "PreleveledFinish", "ScheduledFinish", "SprintFinish", "Finish1",
            "Finish2", "Finish3", "Finish4", "Finish5", "Finish6", "Finish7", "Finish8", "Finish9", "Finish10", "Date1", "Date2", "Date3","Date4",
            "Date5","Date6","Date7","Date8","Date9","Date10"
        };

        /// <summary>
        /// Percent fields get a trailing "%" on both sides if it is missing.
        /// </summary>
        List<string> _percentFieldList = new List<string>()
        {
            "PercentComplete", "PercentWorkComplete", "CVPercent", "PhysicalPercentComplete", "SVPercent"
        };

        /// <summary>
        /// Cost fields get a leading "$" on both sides if it is missing.
        /// </summary>
        List<string> _costFieldList = new List<string>()
        {
            "ActualCost", "ActualOvertimeCost", "BaselineBudgetCost", "BaselineCost", "BaselineFixedCost",
            "BaselineFixedCostAccrual", "Baseline1BudgetCost", "Baseline1Cost", "Baseline1FixedCost", "Baseline1FixedCostAccrual",
            "Baseline2BudgetCost", "Baseline2Cost", "Baseline2FixedCost", "Baseline2FixedCostAccrual", "Baseline3BudgetCost",
            "Baseline3Cost", "Baseline3FixedCost", "Baseline3FixedCostAccrual", "Baseline4BudgetCost", "Baseline4Cost",
            "Baseline4FixedCost", "Baseline4FixedCostAccrual", "Baseline5BudgetCost", "Baseline5Cost", "Baseline5FixedCost", "Baseline5FixedCostAccrual",
            "Baseline6BudgetCost", "Baseline6Cost", "Baseline6FixedCost", "Baseline6FixedCostAccrual", "Baseline7BudgetCost",
            "Baseline7Cost", "Baseline7FixedCost", "Baseline7FixedCostAccrual", "Baseline8BudgetCost", "Baseline8Cost", "Baseline8FixedCost", "Baseline8FixedCostAccrual",
            "Baseline9BudgetCost", "Baseline9Cost", "Baseline9FixedCost", "Baseline9FixedCostAccrual", "Baseline10BudgetCost", "Baseline10Cost", "Baseline10FixedCost",
            "Baseline10FixedCostAccrual", "Baseline10BudgetCost", "BudgetCost", "Cost", "CostRateTable", "CostVariance",
            "Cost1", "Cost2", "Cost3", "Cost4", "Cost5","Cost6","Cost7","Cost8","Cost9","Cost10", "FixedCost", "FixedCostAccrual", "OvertimeCost",
            "RemainingCost", "RemainingOvertimeCost"
        };

        /// <summary>
        /// Number fields are parsed and rounded to two decimals on both sides.
        /// </summary>
        List<string> _numberFieldList = new List<string>()
        {
            "Number1", "Number2", "Number3", "Number4", "Number5", "Number6", "Number7", "Number8", "Number9", "Number10",
            "Number11", "Number12", "Number13", "Number14", "Number15", "Number16", "Number17", "Number18", "Number19", "Number20"
        };

        /// <summary>
        /// mppTask is the existing task, or null for a task not yet in the plan. Only the values of
        /// mappedFieldsDict are read, as task property names. currentRow and parentColumns are the
        /// caller's grid row and the columns used to find its cells by header text.
        /// </summary>
        public FormUpdateTasksChanges(Task mppTask, Dictionary<string, string> mappedFieldsDict, DataGridViewRow currentRow, DataGridViewColumnCollection parentColumns)
		{
            // This must run first, because InitializeTaskValueDifferences binds data to
            // dataGridView1, which is created here.
            InitializeComponent();
            if (mppTask != null)
            {
                InitializeTaskValueDifferences(mppTask, mappedFieldsDict, currentRow, parentColumns);
            }
            else
            {
                // A null task is treated as a new task: its old values stay empty and no task
                // member is read.
                InitializeTaskValueDifferences(mppTask, mappedFieldsDict, currentRow, parentColumns, true);
            }
        }

        /// <summary>
        /// The column order Fields, New Value, Old Value, IsNewTask matters, because the
        /// CellFormatting handler reads cells by index 0 to 3.
        /// </summary>
        private void InitializeTaskValueDifferences(Task mppTask, Dictionary<string, string> mappedFieldsDict, DataGridViewRow currentRow, DataGridViewColumnCollection parentColumns, bool isNewTask = false)
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("Fields");
            dt.Columns.Add("New Value");
            dt.Columns.Add("Old Value");
            dt.Columns.Add("IsNewTask");

            //Adding task name to datatable
            DataRow taskNameRow = dt.NewRow();
            string taskName = "";
            // mppTask is null for a new task, so Name is read only when isNewTask is false.
            string oldTaskName = !isNewTask ? mppTask.Name : string.Empty;
            // A missing column or a DBNull cell leaves the new name empty.
            if (parentColumns.Contains("Task Name") && currentRow.Cells[parentColumns["Task Name"].Index].Value != DBNull.Value)
            {
                taskName = currentRow.Cells[parentColumns["Task Name"].Index].Value.ToString();
            }

            taskNameRow["Fields"] = "Task Name";
            taskNameRow["New Value"] = taskName;
            taskNameRow["Old Value"] = oldTaskName;

            //Adding resource names to datatable
            DataRow resourceRow = dt.NewRow();
            string resourceNames = "";
            string oldResourceNames = "";

            if (parentColumns.Contains("Resource Names") && currentRow.Cells[parentColumns["Resource Names"].Index].Value != DBNull.Value)
            {
                resourceNames = currentRow.Cells[parentColumns["Resource Names"].Index].Value.ToString();
            }
            // Empty entries are dropped, so an empty cell gives an empty list, as a task with no
            // assignments does.
            _newResourcesList = resourceNames.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();

            // Old resources come from the task's assignments. For a new task both the list and the
            // joined text stay empty.
            if (!isNewTask)
            {
                foreach (Assignment assignment in mppTask.Assignments)
                {
                    Resource resource = assignment.Resource;
                    // Units is a fraction, so 0.5 gives "50" and the entry becomes "Name[50%]". A
                    // full assignment of 1 gives "100", and the plain name is kept.
                    string percent = ((double)(assignment.Units * 100)).ToString();
                    string resourceName = resource.Name.ToString() ?? "";
                    if (percent != "100")
                    {
                        resourceName = resource.Name.ToString() + "[" + percent + "%]";
                    }
                    // Several assignments that give the same name and percent produce a single
                    // entry.
                    if (!_oldResourcesList.Contains(resourceName))
                    {
                        _oldResourcesList.Add(resourceName);
                    }
                }
                // Joins the entries with commas and then trims the last comma. For example, A and
                // B[50%] give "A,B[50%]".
                foreach (string res in _oldResourcesList)
                {
                    oldResourceNames += res + ",";
                }

                if (!string.IsNullOrEmpty(oldResourceNames))
                {
                    oldResourceNames = oldResourceNames.TrimEnd(',');
                }
            }
            
            resourceRow["Fields"] = "Resource Names";
            resourceRow["New Value"] = resourceNames;
            resourceRow["Old Value"] = oldResourceNames;
            // Only this row carries the IsNewTask flag. The handler reads it so that the resources
            // of a new task are never highlighted.
            resourceRow["IsNewTask"] = isNewTask.ToString().ToLower();

            dt.Rows.Add(taskNameRow);
            dt.Rows.Add(resourceRow);


            // Task properties keyed by name, read through TypeDescriptor. The dictionary is empty
            // when mppTask is null, which is why new tasks skip the ContainsKey test below.
            IDictionary<string, object> mppTaskExpandoObj = ToExpandoObject(mppTask);

            //Adding mapped task fields to datatable
            foreach (KeyValuePair<string, string> mappedFields in mappedFieldsDict)
            {
                // The mapped name is turned into a field constant and back into the field's
                // display name. That display name is the header looked up in parentColumns.
                PjField pjField = MSProjectApplication._App.FieldNameToFieldConstant(mappedFields.Value, PjFieldType.pjTask);
                string fieldName = MSProjectApplication._App.FieldConstantToFieldName(pjField);

                if (isNewTask || mppTaskExpandoObj.ContainsKey(mappedFields.Value))
                {
                    // A field whose display name is empty or has no matching grid column produces
                    // no row.
                    if (!string.IsNullOrEmpty(fieldName) && parentColumns.Contains(fieldName))
                    {
                        string newFieldValue = "";
                        string oldFieldValue = "";

                        if (currentRow.Cells[parentColumns[fieldName].Index].Value != DBNull.Value)
                        {
                            newFieldValue = currentRow.Cells[parentColumns[fieldName].Index].Value.ToString();
                        }

                        if (!isNewTask)
                        {
                            // A null property value reads as empty.
                            oldFieldValue = mppTaskExpandoObj[mappedFields.Value]?.ToString() ?? "";
                        }

                        // An old value of 480 gives 480 / 60 = 8, shown as "8 hrs", and an
                        // unparsable old value becomes "0 hrs". The new cell is taken to be in
                        // hours already and only gets the suffix; an empty new cell shows "0 hrs".
                        if (_workFieldList.Contains(mappedFields.Value))
                        {
                            double parsedOldFieldValue = 0;
                            double.TryParse(oldFieldValue, out parsedOldFieldValue);
                            oldFieldValue = Math.Round((parsedOldFieldValue / 60), 2).ToString() + " hrs";
                            if (!string.IsNullOrEmpty(newFieldValue))
                            {
                                newFieldValue = newFieldValue + " hrs";
                            }
                            else
                            {
                                newFieldValue = "0 hrs";
                            }
                        }
                        else if (_dateFieldList.Contains(mappedFields.Value))
                        {
                            // Both sides are parsed and printed in one pattern, so the same date
                            // written differently compares equal. A value that does not parse
                            // becomes empty.
                            string dateFormat = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;
                            DateTime outOldDateVal = DateTime.MinValue;
                            DateTime outNewDateVal = DateTime.MinValue;
                            oldFieldValue = DateTime.TryParse(oldFieldValue, out outOldDateVal) ? outOldDateVal.ToString(dateFormat) : "";
                            newFieldValue = DateTime.TryParse(newFieldValue, out outNewDateVal) ? outNewDateVal.ToString(dateFormat) : "";
                        }
                        else if (_numberFieldList.Contains(mappedFields.Value))
                        {
                            double outOldNumVal = 0;
                            double outNewNumVal = 0;
                            // For example, 3.14159 becomes "3.14". Text that does not parse
                            // becomes empty.
                            oldFieldValue = double.TryParse(oldFieldValue, out outOldNumVal) ? Math.Round(outOldNumVal, 2).ToString() : "";
                            newFieldValue = double.TryParse(newFieldValue, out outNewNumVal) ? Math.Round(outNewNumVal, 2).ToString() : "";
                        }
                        else if (_percentFieldList.Contains(mappedFields.Value))
                        {
                            // For example, "50" becomes "50%", while an empty value becomes "%".
                            oldFieldValue = !oldFieldValue.EndsWith("%") ? oldFieldValue + "%" : oldFieldValue;
                            newFieldValue = !newFieldValue.EndsWith("%") ? newFieldValue + "%" : newFieldValue;
                        }
                        else if (_costFieldList.Contains(mappedFields.Value))
                        {
                            // For example, "12" becomes "$12", while an empty value becomes "$".
                            oldFieldValue = !oldFieldValue.StartsWith("$") ? "$" + oldFieldValue : oldFieldValue;
                            newFieldValue = !newFieldValue.StartsWith("$") ? "$" + newFieldValue : newFieldValue;
                        }

                        DataRow dr = dt.NewRow();
                        dr["Fields"] = fieldName;
                        dr["New Value"] = newFieldValue;
                        // A new task's old side is always blank, so its row differs wherever the
                        // formatted new value is not empty. A work field, for example, always
                        // shows at least "0 hrs".
                        dr["Old Value"] = isNewTask ? String.Empty : oldFieldValue;

                        dt.Rows.Add(dr);
                    }
                }
            }

            // Binding creates the grid columns, so the column styling below must come after this
            // line.
            dataGridView1.DataSource = dt;
            dataGridView1.ColumnHeadersDefaultCellStyle.BackColor = System.Drawing.Color.FromArgb(229, 229, 229);
            dataGridView1.EnableHeadersVisualStyles = false;
            dataGridView1.Columns[0].HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
            dataGridView1.Columns[1].SortMode = DataGridViewColumnSortMode.NotSortable;
            dataGridView1.Columns[1].HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
            dataGridView1.Columns[1].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            dataGridView1.Columns[2].SortMode = DataGridViewColumnSortMode.NotSortable;
            dataGridView1.Columns[2].HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
            dataGridView1.Columns[2].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            // The flag column stays in the table for the handler but is hidden from view.
            dataGridView1.Columns["IsNewTask"].Visible = false;
            // On each cell formatting event the handler recomputes the highlighting of every bound
            // row.
            dataGridView1.CellFormatting += dataGridView1_CellFormatting;

            dataGridView1.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            dataGridView1.ScrollBars = ScrollBars.Both;
            dataGridView1.RowTemplate.Height = 25;
        }

        //Highlight the inconsistent old values with new values.
        private void dataGridView1_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            // Clearing the selection keeps a selected row's colour from covering the yellow. Every
            // row is then rechecked.
            dataGridView1.ClearSelection();
            foreach (DataGridViewRow row in dataGridView1.Rows)
            {
                // Resource Names rows compare as sets of entries rather than as text, so a change
                // only in order is not highlighted.
                if (row.Cells[0].Value.ToString() == "Resource Names")
                {
                    // Cells[3] is IsNewTask, which is "true" only for a new task. The Task Name
                    // row leaves it unset and falls to the text comparison below.
                    if(row.Cells[3] == null || row.Cells[3].Value == null || row.Cells[3].Value.ToString().ToLower() != "true")
                    {
                        // A difference in count is enough to highlight. For example, new "A,B"
                        // against old "A" highlights at once.
                        if (_newResourcesList.Count() != _oldResourcesList.Count())
                        {
                            row.DefaultCellStyle.BackColor = Color.Yellow;
                        }
                        else
                        {
                            bool mismatchIsFound = false;

                            // With equal counts, any entry missing from the other side highlights
                            // the row. Both directions are checked because the new list can hold
                            // duplicates: new "A,A" against old "A,B" passes this loop, but the
                            // loop below finds B missing.
                            foreach (string res in _newResourcesList)
                            {
                                if (!_oldResourcesList.Contains(res))
                                {
                                    row.DefaultCellStyle.BackColor = Color.Yellow;
                                    mismatchIsFound = true;
                                    break;
                                }
                            }

                            if (!mismatchIsFound)
                            {
                                foreach (string res in _oldResourcesList)
                                {
                                    if (!_newResourcesList.Contains(res))
                                    {
                                        row.DefaultCellStyle.BackColor = Color.Yellow;
                                        mismatchIsFound = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                else if (row.Cells[1].Value.ToString() != row.Cells[2].Value.ToString())
                {
                    row.DefaultCellStyle.BackColor = Color.Yellow;
                }
            }
        }

        /// <summary>
        /// Copies each TypeDescriptor property of the task into a dictionary by name, reading every
        /// value up front. A null task gives an empty dictionary.
        /// </summary>
        private static IDictionary<string, object> ToExpandoObject(Task obj)
        {
            IDictionary<string, object> expando = new ExpandoObject();

            if (obj == null)
            {
                return expando;
            }

            foreach (PropertyDescriptor propertyDescriptor in TypeDescriptor.GetProperties(obj))
            {
                expando.Add(propertyDescriptor.Name, propertyDescriptor.GetValue(obj));
            }

            return expando;
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Lays out one read-only, full-row-select grid that fills the form. The window icon comes
        /// from the form's resources, and the title is "Task Changes Details".
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormUpdateTasksChanges));
            dataGridView1 = new System.Windows.Forms.DataGridView();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();
            this.SuspendLayout();
            // 
            // dataGridView1
            // 
            this.dataGridView1.BackgroundColor = System.Drawing.Color.White;
            this.dataGridView1.ReadOnly = true;
            this.dataGridView1.AllowUserToAddRows = false;
            this.dataGridView1.AllowUserToDeleteRows = false;
            this.dataGridView1.AllowUserToResizeRows = false;
            this.dataGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dataGridView1.Location = new System.Drawing.Point(0, 0);
            this.dataGridView1.MultiSelect = false;
            this.dataGridView1.Name = "dataGridView1";
            this.dataGridView1.RowTemplate.Height = 24;
            this.dataGridView1.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dataGridView1.Size = new System.Drawing.Size(571, 479);
            this.dataGridView1.TabIndex = 0;

            // 
            // FormUpdateTasksChanges
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(120F, 120F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(571, 479);
            this.Controls.Add(this.dataGridView1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FormUpdateTasksChanges";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Task Changes Details";
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
            this.ResumeLayout(false);
            this.BackColor = Color.White;
        }
    }
}
