/*
 * Pulls pending task updates from a RenriVio plan back into the active Microsoft Project file and
 * lets the user review them first. UpdateTaskBackOnClick runs a chain of gates: connection, app
 * and licence checks, group selection, plan mapping and plan validity. It then reads the plan and
 * config IDs from the file's custom document properties, optionally syncs calendars, and fetches
 * the plan's tasks and the connector field mapping. Each task with pending updates becomes a
 * DataTable row, with one column per resolved Project field and hidden columns that carry the
 * Project task, the mapping, resource JSON and IDs. The table is shown in FormUpdateTasks. Its
 * accepted and rejected selections are copied into _selectedTasksOnUpdateDict and
 * _rejectedTasksOnUpdateDict, new task UIDs are saved to RenriVio, and a republish prompt can
 * follow.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Office.Interop.MSProject;
using Microsoft.Office.Core;
using System.Net;
using System.Linq;
using System.Drawing;
using Project_and_RenriVio_Synch.Properties;
using static Project_and_RenriVio_Synch.Extension.RenriVioObject;
using System.Net.Http;
using Microsoft.VisualBasic;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;
using Task = Microsoft.Office.Interop.MSProject.Task;
using Newtonsoft.Json;
using System.Globalization;

namespace Project_and_RenriVio_Synch
{
    partial class MSProjectApplication
    {
        /// <summary>
        /// Each failed gate shows one message box and ends the method, so at most one warning
        /// appears per click. Gates are checked outermost first: cookie container, then app and
        /// licence, group selection, plan mapping, plan validity, and finally a non-empty plan ID.
        /// </summary>
        public void UpdateTaskBackOnClick(CookieContainer CookieContainer)
        {
            // A null container is treated as an expired session, and no RenriVio call is made.
            if (CookieContainer != null)
            {
                // Both checks run before the combined test, so each always makes its call even
                // when the other one fails. Both results are needed again in the else branch to
                // pick the message.
                bool isProjectDesktopAppInstalled = IsProjectDesktopAppInstalled(CookieContainer);
                bool doesAccountHasPJOLicense = DoesAccountHasPJOLicense(CookieContainer);
                if (isProjectDesktopAppInstalled && doesAccountHasPJOLicense)
                {
                    if (IsRenriVioGroupSelected())
                    {
                        if (IsRenriVioPlanIDMapped())
                        {
                            // A plan that exists in the mapping but fails validation stops the
                            // update here, before any property beyond the plan mapping is read.
                            if (CheckIfPlanIsValid(CookieContainer) == false)
                            {
                                MessageBox.Show("The current connected plan in this project no longer exist/has been archived. Please proceed with publish to connect to a new plan.", "Update Tasks");
                                return;
                            }
                            else
                            {
                                // The plan ID comes from a custom document property stored in the
                                // Project file. An empty or missing value falls through to the
                                // cancellation warning at the end of this branch.
                                string planid = GetSavedMPPCustomDocumentPropertyValue("RenriVio Plan ID", MsoDocProperties.msoPropertyTypeString);
                                if (!string.IsNullOrEmpty(planid))
                                {
                                    string configid = GetSavedMPPCustomDocumentPropertyValue("RenriVio Config ID", MsoDocProperties.msoPropertyTypeString);

                                    // configid is passed as read. No emptiness check is made on it
                                    // here, unlike planid.
                                    RenriVioCode renriVioCodeObj = new RenriVioCode(_renriVioInstanceURL, CookieContainer, configid);

                                    string calendarUpdate = GetSavedMPPCustomDocumentPropertyValue("No Calendar Import on Update", MsoDocProperties.msoPropertyTypeString);
                                    // The calendar sync is skipped only when the stored flag
                                    // equals "true", ignoring case. A missing or empty property,
                                    // or any other text, lets the sync run. The same test later
                                    // decides whether the resource index is built.
                                    if (!string.Equals(calendarUpdate, "true", StringComparison.OrdinalIgnoreCase))
                                    {
                                        SynchCalendarsFromRenriVioToMPP(CookieContainer);
                                    }

                                    // FirstOrDefault gives null when no work type has
                                    // ListType.Task. The filter further down uses ?. for that
                                    // reason and then keeps no tasks.
                                    RenriVioWorkType renriVioWorkTypeModel = renriVioCodeObj.GetRenriVioWorkTypes().FirstOrDefault(x => x.ListType == ListType.Task);
                                    // The result is used as a JSON string further down. A null
                                    // result shows the no-tasks-found message.
                                    dynamic RenriVioTasksOBJ = renriVioCodeObj.GetRenriVioTasks(planid);
                                    if (RenriVioTasksOBJ != null)
                                    {
                                        // This stays null unless the connector mapping is found.
                                        // It is only read inside the non-null branch.
                                        Dictionary<string, string> dictRenriVioToMPPMappings = null;

                                        // MPP to RenriVio mappings 
                                        var RenriVioTaskMapping = renriVioCodeObj.GetMPPConnectorFieldsMapping();
                                        if (RenriVioTaskMapping != null)
                                        {
                                            // The resulting dictionary is keyed by RenriVio field
                                            // key and its values are Project field names. The row
                                            // loop looks up task fields by item.Key and resolves
                                            // item.Value through Project's field constants.
                                            dictRenriVioToMPPMappings = OrganizedMappedFieldsInDictionary(RenriVioTaskMapping, SynchDirection.MPP, IntegratedSystemKey.RenriVio);

                                            // The field list is keyed by RenriVio field key. Each
                                            // entry is later read for its "ColumnType" property.
                                            Dictionary<string, JToken> RenriVioTaskFieldList = renriVioCodeObj.GetRenriVioTaskFieldsList();
                                            // Values of this dictionary are JSON text for an
                                            // object that maps stored choice values to display
                                            // names. An empty value means no translation for that
                                            // field.
                                            Dictionary<string, string> RenriVioTaskChoiceFieldList = GetRenriVioTaskChoiceFieldsList(RenriVioTaskFieldList);

                                            // A mapping object that yields no entries shows the
                                            // "mapped fields" message instead of an empty dialog.
                                            if (dictRenriVioToMPPMappings != null && dictRenriVioToMPPMappings.Count() > 0)
                                            {
                                                // get the tasks
                                                List<dynamic> RenriVioTasks = new List<dynamic>();

                                                // RenriVioTasksOBJ must be a JSON string holding an
                                                // array of task objects. Each element is then
                                                // accessed dynamically, so a missing member throws
                                                // at runtime rather than at compile time.
                                                foreach (var task in JsonConvert.DeserializeObject(RenriVioTasksOBJ))
                                                {
                                                    // Only tasks whose work type matches the first
                                                    // Task-type entry are kept. If GetRenriVioWorkTypes
                                                    // has no such entry, no task is kept.
                                                    if (task.WorkTypeId != null && task.WorkTypeId.ToString() == renriVioWorkTypeModel?.WorkTypeId.ToString())
                                                        RenriVioTasks.Add(task);
                                                }

                                                // put the tasks in a data table
                                                DataTable dt = new DataTable("UpdatedTasks");
                                                // The two visible columns come first. Mapped field
                                                // columns are added after the hidden ones, so they
                                                // appear in mapping order after them in the grid.
                                                dt.Columns.Add("Task Name");
                                                dt.Columns.Add("Resource Names");
                                                // The five _Hidden columns are hidden by name after
                                                // binding. Renaming one here needs the same change
                                                // where Visible is set to false.
                                                dt.Columns.Add("MPPResourcesOBJ_Hidden", typeof(object));
                                                // Typed as the Project interop Task so the row can
                                                // hold the live task object, or null when the
                                                // RenriVio task has no matching UID.
                                                dt.Columns.Add("MPPTaskOBJ_Hidden", typeof(Task));
                                                dt.Columns.Add("MPPTaskMapping_Hidden", typeof(object));
                                                dt.Columns.Add("RenriVioPlanID_Hidden", typeof(string));
                                                dt.Columns.Add("RenriVioTaskID_Hidden", typeof(string));


                                                // add all dictRenriVioToMPPMappings columns, but keep track of and skip any added twice
                                                foreach (KeyValuePair<string, string> entry in dictRenriVioToMPPMappings)
                                                {
                                                    // FieldName starts as the mapped Project name and is
                                                    // only respaced for names listed in
                                                    // FieldsNeedingSpaces.
                                                    string FieldName = entry.Value;
                                                    // The same spacing rule has to be applied here and
                                                    // in the row loop below. Otherwise the column names and the
                                                    // row keys stop matching.
                                                    if (MSProjectFields.FieldsNeedingSpaces.Contains(entry.Value))
                                                    {
                                                        FieldName = AddSpacesToFieldName(FieldName);
                                                    }

                                                    // Mapped names are resolved through Project's own
                                                    // field constants, so a custom alias and its
                                                    // canonical name land in one column. Names that do
                                                    // not resolve produce no column. The row loop below
                                                    // never writes their values.
                                                    PjField MPPField = _App.FieldNameToFieldConstant(FieldName, PjFieldType.pjTask);
                                                    // Converting the constant back to a name yields the
                                                    // name used as the column header. The row loop
                                                    // repeats this same round trip so it writes to the
                                                    // same header.
                                                    String sRealFieldName = _App.FieldConstantToFieldName(MPPField);

                                                    if (!String.IsNullOrEmpty(sRealFieldName))
                                                    {
                                                        // Two mapping entries that resolve to the same
                                                        // Project field share one column. For example, keys
                                                        // "a" and "b" both mapped to Text1 give a single
                                                        // Text1 column, and the row keeps whichever of the
                                                        // two values is written last.
                                                        if (!dt.Columns.Contains(sRealFieldName))
                                                        {
                                                            dt.Columns.Add(sRealFieldName);
                                                        }
                                                    }
                                                }


                                                // Resources are indexed by Text30,
                                                // case-insensitively. If two resources share a code,
                                                // the first one kept wins. The index is filled only
                                                // when calendar import on update is on, the same
                                                // condition that gates the calendar sync. Note that it is not
                                                // read anywhere in this method.
                                                Dictionary<string, Microsoft.Office.Interop.MSProject.Resource> resourceMPPHashtable = new Dictionary<string, Microsoft.Office.Interop.MSProject.Resource>(StringComparer.OrdinalIgnoreCase);
                                                if (!string.Equals(calendarUpdate, "true", StringComparison.OrdinalIgnoreCase))
                                                {
                                                    foreach (Resource resource in _App.ActiveProject.Resources)
                                                    {
                                                        // Resources without a Text30 value are not indexed,
                                                        // since an empty key could not identify them.
                                                        if (resource != null && !string.IsNullOrEmpty(resource.Text30))
                                                        {
                                                            if (!resourceMPPHashtable.ContainsKey(resource.Text30))
                                                                resourceMPPHashtable.Add(resource.Text30, resource); // Text30 contains resource unique code
                                                        }
                                                    }
                                                }

                                                // Built once and reused for both the skip check and
                                                // the hidden task column in every row.
                                                Dictionary<string, Task> mppTasks = GetMPPTasksDictionary();
                                                foreach (var task in RenriVioTasks)
                                                {
                                                    // Tasks with no StatusUpdate, or whose HasUpdates is
                                                    // false, get no row at all. Only tasks with pending
                                                    // updates reach the dialog.
                                                    if (task.StatusUpdate != null && task.StatusUpdate.HasUpdates != false)
                                                    {
                                                        // staff update
                                                        if (task.Fields.ContainsKey("taskUID"))
                                                        {
                                                            string sCheckTaskUID = task.Fields["taskUID"].ToString();
                                                            // Lookup keys are lower-cased here and for the hidden task column.
                                                            // The dictionary from GetMPPTasksDictionary must
                                                            // therefore be keyed in lower case, or every task is
                                                            // skipped. A task whose UID no longer maps to a live
                                                            // task is dropped rather than shown. A task with no
                                                            // taskUID field is still listed, with a null task
                                                            // object.
                                                            if (!mppTasks.ContainsKey(sCheckTaskUID.ToLower()) || mppTasks[sCheckTaskUID.ToLower()] == null)
                                                            {
                                                                continue;
                                                            }
                                                        }

                                                        // A row is created only after the UID check passes,
                                                        // so a skipped task leaves nothing in the table.
                                                        DataRow dtRow = dt.NewRow();
                                                        dtRow["Task Name"] = task.Name.ToString();
                                                        foreach (var item in dictRenriVioToMPPMappings)
                                                        {
                                                            string mappedFieldName = item.Value;
                                                            if (MSProjectFields.FieldsNeedingSpaces.Contains(item.Value))
                                                            {
                                                                mappedFieldName = AddSpacesToFieldName(mappedFieldName);
                                                            }
                                                            // Uses the same spacing and name round trip as the
                                                            // column loop, so sRealFieldName matches the header
                                                            // created there.
                                                            PjField MPPField = _App.FieldNameToFieldConstant(mappedFieldName, PjFieldType.pjTask);
                                                            String sRealFieldName = _App.FieldConstantToFieldName(MPPField);

                                                            // The Contains check makes sure a mapped name
                                                            // resolves to a header that was actually added
                                                            // before the cell is written.
                                                            if (!String.IsNullOrEmpty(sRealFieldName) && dt.Columns.Contains(sRealFieldName))
                                                            {
                                                                // Values are searched in a fixed order: the status
                                                                // update's fields, then its calculated fields, then
                                                                // the task's own fields. If a key exists in both
                                                                // StatusUpdate.Fields and task.Fields, the status
                                                                // update value wins. When no source has the key, the
                                                                // cell is left as DBNull.
                                                                bool success = false;
                                                                string stringValue = string.Empty;
                                                                if (task.StatusUpdate.Fields.ContainsKey(item.Key))
                                                                {
                                                                    stringValue = task.StatusUpdate.Fields[item.Key].ToString();
                                                                    success = true;
                                                                }
                                                                else if (task.StatusUpdate.CalcFields.ContainsKey(item.Key))
                                                                {
                                                                    stringValue = task.StatusUpdate.CalcFields[item.Key].ToString();
                                                                    success = true;
                                                                }
                                                                else if (task.Fields.ContainsKey(item.Key))
                                                                {
                                                                    stringValue = task.Fields[item.Key].ToString();
                                                                    success = true;
                                                                }

                                                                if (success)
                                                                {
                                                                    // format date
                                                                    DateTime dtValue;
                                                                    // The date list is checked with the unspaced mapped
                                                                    // name, not the respaced one. Parsing uses the
                                                                    // current culture, and the value is re-rendered with
                                                                    // only the short date pattern, so any time part is
                                                                    // dropped. Text that does not parse stays unchanged.
                                                                    if (MSProjectFields.DateFieldList.Contains(item.Value) && DateTime.TryParse(stringValue, out dtValue))
                                                                    {
                                                                        string shortDatePattern = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;
                                                                        stringValue = dtValue.ToString(shortDatePattern);
                                                                    }

                                                                    // format choice value to name
                                                                    if (RenriVioTaskChoiceFieldList.ContainsKey(item.Key))
                                                                    {
                                                                        var choiceValue = RenriVioTaskChoiceFieldList[item.Key];
                                                                        if (!string.IsNullOrEmpty(choiceValue))
                                                                        {
                                                                            // The stored JSON must be an object of string to
                                                                            // string. Any other shape makes DeserializeObject
                                                                            // throw here.
                                                                            Dictionary<string, string> choices = JsonConvert.DeserializeObject<Dictionary<string, string>>(choiceValue);
                                                                            if (choices != null)
                                                                            {
                                                                                // If no choice key matches, the value is kept as it
                                                                                // came.
                                                                                var choice = choices.Where(x => x.Key == stringValue).FirstOrDefault();
                                                                                // When no key matches, FirstOrDefault returns a
                                                                                // default KeyValuePair whose Value is null. The ??
                                                                                // operator then falls back to the original value.
                                                                                stringValue = choice.Value ?? stringValue;
                                                                            }
                                                                        }
                                                                    }

                                                                    // use Progress Bucket Code if availble instead of value selected
                                                                    if (RenriVioTaskFieldList.ContainsKey(item.Key) && RenriVioTaskFieldList[item.Key]["ColumnType"].ToString() == "11")
                                                                    {
                                                                        if (stringValue.Contains("|"))
                                                                        {
                                                                            List<string> fields = stringValue.Split('|').ToList();
                                                                            stringValue = fields[0];
                                                                        }
                                                                    }

                                                                    // Mapped columns were added without a type, so they
                                                                    // hold strings and every value is stored as text.
                                                                    dtRow[sRealFieldName] = stringValue;

                                                                }
                                                            }
                                                        }

                                                        // Hide extra columns not meant to be seen
                                                        String sTaskUID = string.Empty;
                                                        {
                                                            // mppTask stays null when the RenriVio task has no
                                                            // taskUID field. Such rows still reach the dialog
                                                            // with a null task object.
                                                            Task mppTask = null;
                                                            if (task.Fields.ContainsKey("taskUID"))
                                                            {
                                                                sTaskUID = task.Fields["taskUID"].ToString();
                                                                if (mppTasks.ContainsKey(sTaskUID.ToLower()))
                                                                    mppTask = mppTasks[sTaskUID.ToLower()];
                                                            }

                                                            // Every row gets a reference to the same mapping
                                                            // dictionary instance, not a per-row copy.
                                                            dtRow["MPPTaskMapping_Hidden"] = dictRenriVioToMPPMappings;
                                                            dtRow["MPPTaskOBJ_Hidden"] = mppTask;

                                                            // The plan ID and task ID cells are set only inside
                                                            // this branch. For a task with no Assignments they
                                                            // stay DBNull, and Resource Names stays empty.
                                                            if (task.Assignments != null)
                                                            {
                                                                string RenriVioResourceNames = "";
                                                                JArray arrAllResources = new JArray();
                                                                foreach (var item in task.Assignments)
                                                                {
                                                                    // Assignments with an empty ResourceId are passed
                                                                    // over without a lookup.
                                                                    string RenriVioResourceID = item.ResourceId.ToString();
                                                                    if (!string.IsNullOrEmpty(RenriVioResourceID))
                                                                    {
                                                                        // This variable holds the assignment's Units text,
                                                                        // which is shown as a percentage in the display
                                                                        // list.
                                                                        string renriVioResourceDisplayNameString = item.Units.ToString();
                                                                        string renriVioResourceDisplayName = "";
                                                                        string RenriVioresourceEmail = "";
                                                                        // One GetSpecificRenriVioResource call is made per
                                                                        // assignment, so a task with n assignments triggers
                                                                        // n lookups.
                                                                        dynamic SpecificResource = JsonConvert.DeserializeObject(renriVioCodeObj.GetSpecificRenriVioResource(RenriVioResourceID));
                                                                        // A lookup that yields null adds nothing to the
                                                                        // display names or the resource array for that
                                                                        // assignment.
                                                                        if (SpecificResource != null)
                                                                        {
                                                                            if (SpecificResource.Fields.ContainsKey("displayName"))
                                                                            {
                                                                                renriVioResourceDisplayName = SpecificResource.Fields["displayName"].ToString();
                                                                            }
                                                                            // get MSP_EpmResource_ResourceEmailAddress_ValueText
                                                                            if (SpecificResource.Fields.ContainsKey("mail"))
                                                                            {
                                                                                RenriVioresourceEmail = SpecificResource.Fields["mail"].ToString();
                                                                            }

                                                                            // Units other than "100" are shown in brackets. For
                                                                            // example, A at "50" and B at "100" build
                                                                            // "A[50%],B," which the trim below turns into
                                                                            // "A[50%],B".
                                                                            if (renriVioResourceDisplayNameString != "100")
                                                                            {
                                                                                RenriVioResourceNames = RenriVioResourceNames + renriVioResourceDisplayName + "[" + renriVioResourceDisplayNameString + "%],";
                                                                            }
                                                                            else
                                                                                RenriVioResourceNames = RenriVioResourceNames + renriVioResourceDisplayName + @",";

                                                                            // the email is just a key, and name is the value to map
                                                                            dynamic obj = new JObject();
                                                                            obj.name = renriVioResourceDisplayName;
                                                                            obj.email = RenriVioresourceEmail;
                                                                            obj.units = renriVioResourceDisplayNameString;
                                                                            obj.userid = RenriVioResourceID;
                                                                            arrAllResources.Add(obj);
                                                                        }
                                                                    }
                                                                }
                                                                if (!String.IsNullOrEmpty(RenriVioResourceNames))
                                                                {
                                                                    // TrimEnd removes the trailing separator left by the
                                                                    // last appended name.
                                                                    RenriVioResourceNames = RenriVioResourceNames.TrimEnd(',');
                                                                }
                                                                dtRow["Resource Names"] = RenriVioResourceNames; // display purpose
                                                                dtRow["MPPResourcesOBJ_Hidden"] = arrAllResources; // hidden, use it for delta analysis 
                                                                dtRow["RenriVioPlanID_Hidden"] = planid; // hidden, use it for delta analysis 
                                                                // task.id is read dynamically, so a task object
                                                                // without an id member throws here.
                                                                dtRow["RenriVioTaskID_Hidden"] = task.id.ToString();
                                                            }

                                                            // add to datatable
                                                            dt.Rows.Add(dtRow);
                                                        }
                                                        // end Hide column
                                                    }
                                                }

                                                // If every task was filtered out or skipped, the
                                                // user gets a message and no dialog is shown.
                                                if (dt.Rows.Count > 0)
                                                {
                                                    // If an "Update Tasks" form is already open, nothing
                                                    // further happens and no message is shown.
                                                    if (!IsFormOpen("Update Tasks"))
                                                    {
                                                        // The form receives the current selected and
                                                        // rejected dictionaries. Its own copies are read
                                                        // back after it closes.
                                                        FormUpdateTasks fm = new FormUpdateTasks(_selectedTasksOnUpdateDict, _rejectedTasksOnUpdateDict);
                                                        DataGridViewCheckBoxColumn acceptColumn = new DataGridViewCheckBoxColumn();
                                                        acceptColumn.Name = "Select"; acceptColumn.HeaderText = "Accept"; acceptColumn.ReadOnly = false;

                                                        DataGridViewCheckBoxColumn rejectColumn = new DataGridViewCheckBoxColumn();
                                                        rejectColumn.Name = "Reject"; rejectColumn.HeaderText = "Reject"; rejectColumn.ReadOnly = false;

                                                        // Clearing first and then inserting the two checkbox
                                                        // columns at positions 0 and 1 puts Accept and
                                                        // Reject before the columns generated from the
                                                        // DataTable when DataSource is set.
                                                        fm.dataGridView1.Columns.Clear();
                                                        fm.dataGridView1.Columns.Insert(0, acceptColumn);
                                                        fm.dataGridView1.Columns.Insert(1, rejectColumn);
                                                        fm.dataGridView1.DataSource = dt;
                                                        // These lookups have to come after the DataSource
                                                        // assignment, because the bound columns exist only
                                                        // once binding has generated them.
                                                        fm.dataGridView1.Columns["MPPTaskOBJ_Hidden"].Visible = false;
                                                        fm.dataGridView1.Columns["MPPTaskMapping_Hidden"].Visible = false;
                                                        fm.dataGridView1.Columns["MPPResourcesOBJ_Hidden"].Visible = false;
                                                        fm.dataGridView1.Columns["RenriVioPlanID_Hidden"].Visible = false;
                                                        fm.dataGridView1.Columns["RenriVioTaskID_Hidden"].Visible = false;

                                                        fm.dataGridView1.ColumnHeadersDefaultCellStyle.BackColor = System.Drawing.Color.FromArgb(229, 229, 229);
                                                        fm.dataGridView1.EnableHeadersVisualStyles = false;
                                                        // Every column except the two checkboxes becomes
                                                        // read-only and not sortable, so only Accept and
                                                        // Reject can be changed.
                                                        foreach (var column in fm.dataGridView1.Columns)
                                                        {
                                                            if (!(column is DataGridViewCheckBoxColumn))
                                                            {
                                                                DataGridViewColumn gridColumn = (DataGridViewColumn)column;
                                                                gridColumn.ReadOnly = true;
                                                                gridColumn.SortMode = DataGridViewColumnSortMode.NotSortable;
                                                                gridColumn.HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
                                                                gridColumn.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
                                                            }
                                                        }
                                                        fm.dataGridView1.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
                                                        fm.dataGridView1.ScrollBars = System.Windows.Forms.ScrollBars.Both;
                                                        fm.dataGridView1.RowTemplate.Height = 25;
                                                        // ShowDialog blocks until the form closes, so
                                                        // everything below reads the user's final choices.
                                                        fm.ShowDialog();

                                                        // get the form
                                                        if (fm._selectedTasksOnUpdateDict.Count() > 0)
                                                        {
                                                            _selectedTasksOnUpdateDict = fm._selectedTasksOnUpdateDict;
                                                        }

                                                        if (fm._rejectedTasksOnUpdateDict.Count() > 0)
                                                        {
                                                            _rejectedTasksOnUpdateDict = fm._rejectedTasksOnUpdateDict;
                                                        }

                                                        // Tasks the form reports as newly created have their
                                                        // UIDs sent to RenriVio under the same plan ID.
                                                        if (fm._newlyCreatedTasksDict.Count() > 0)
                                                        {
                                                            renriVioCodeObj.SaveTaskUIDToRenriVio(fm._newlyCreatedTasksDict, planid);
                                                        }
                                                        // The form's dictionaries have already been read, so
                                                        // disposing it here loses nothing the method still
                                                        // needs.
                                                        fm.Dispose();

                                                        // This tests the class field, not the form's result.
                                                        // Selections kept from an earlier run can therefore
                                                        // still trigger the republish prompt.
                                                        if (_selectedTasksOnUpdateDict.Count() > 0)
                                                        {
                                                            if (!IsFormOpen("Republish Tasks"))
                                                            {
                                                                FormRepublishTasks fmRep = new FormRepublishTasks();
                                                                // Setting DialogResult on button1 makes ShowDialog
                                                                // return Yes when it is clicked. Any other way of
                                                                // closing returns a different result and skips the
                                                                // republish.
                                                                fmRep.button1.DialogResult = DialogResult.Yes;
                                                                fmRep.button1.Click += (sender, e) =>
                                                                {
                                                                    fmRep.Close();
                                                                };

                                                                DialogResult dialogResult = fmRep.ShowDialog();
                                                                if (dialogResult == DialogResult.Yes)
                                                                {
                                                                    // The publish runs with the same cookie container
                                                                    // and true as its second argument.
                                                                    PublishTaskOnClick(CookieContainer, true);
                                                                }
                                                                else
                                                                {
                                                                    fmRep.Close();
                                                                }
                                                                fmRep.Dispose();
                                                            }
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    MessageBox.Show("There are no tasks to be updated back into this project.", "Update Tasks");
                                                }
                                            }
                                            else
                                            {
                                                MessageBox.Show("Please mapped fields in the Project Connector apps in RenriVio!", "Update Tasks");
                                            }
                                        }
                                        else
                                        {
                                            MessageBox.Show("Please have the Project Connector APP installed in RenriVio for fields mapping!", "Update Tasks");
                                        }
                                    }
                                    else
                                    {
                                        MessageBox.Show("There are no tasks found in RenriVio to be updated back into this project.", "Update Tasks");
                                    }
                                }
                                else
                                {
                                    MessageBox.Show("Warning: Update tasks cancelled! There is no RenriVio plan connected to this project.", "Update Tasks");
                                }
                            }
                        }
                        else
                            MessageBox.Show("Warning: This project is not connected to a plan in RenriVio! Please do a publish to connect this project for the first time.", "Update Tasks");
                    }
                    else
                        MessageBox.Show("Warning: Update tasks cancelled! RenriVio group has not been selected! Click Connect to re-select group.", "Update Tasks");
                }
                else
                {
                    // The licence check is tested first, so when both checks fail only the licence
                    // message is shown.
                    if (!doesAccountHasPJOLicense)
                        MessageBox.Show("You must have a Project Plan 3 or Plan 5 license to publish to RenriVio.", "Licensing");
                    else if (!isProjectDesktopAppInstalled)
                        MessageBox.Show("Please install the Project Professional App in RenriVio!", "RenriVio Apps");
                }
            }
            else
                MessageBox.Show("Warning: Connection expired, please re-connect!", "RenriVio Connection");
        }
    }
}
