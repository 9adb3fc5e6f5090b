/*
 * Links each Microsoft Project resource to a RenriVio resource and stores the RenriVio Userid in
 * the resource's Text30. The constructor indexes the RenriVio resources by display text, restores
 * a filter saved as a FILTER_ document property, preselects each row from Text30 or by name or
 * e-mail, and then filters. ApplyFilter narrows every row's choices through IsFilterMatch. Ok
 * writes Text30 and saves or removes the filter properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Office.Interop.MSProject;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Project_and_RenriVio_Synch
{
    public class FormMapResources2 : Form
    {
        /// <summary>
        /// Keyed by the text shown in the combo cells, so a cell value maps straight back to its
        /// resource; a later resource with the same text is dropped.
        /// </summary>
        private Dictionary<string, MSProjectApplication.RenriVioRes> _resourcesByDisplay = new Dictionary<string, MSProjectApplication.RenriVioRes>();
        private List<MSProjectApplication.RenriVioCostCategory> _costCategories;
        private Dictionary<string, string> _customValueLists;
        /// <summary>
        /// Maps a field key to its field type; only the value "MULTICHOICE" changes how
        /// IsFilterMatch compares.
        /// </summary>
        private Dictionary<string, string> _customFieldsTypes;
        /// <summary>
        /// Runs parallel to comboBox1's items: index 0 is the empty key of "(No filter)", followed
        /// by one key per custom field.
        /// </summary>
        private List<string> _fieldNames = new List<string>();
        /// <summary>
        /// Holds the field whose FILTER_ property was found on opening; Ok deletes that property
        /// when the filter changes or is cleared.
        /// </summary>
        private string _savedFilterField = string.Empty;
        /// <summary>
        /// Field and trimmed text of the last ApplyFilter run; Ok saves these, not any combo box
        /// edits that were never applied.
        /// </summary>
        private string _filterField = string.Empty;
        private string _filterText = string.Empty;

        public FormMapResources2(List<object> renriVioResources, List<Resource> mppResources, Dictionary<string, string> renriVioResourcesCustomFields, Dictionary<string, string> renriVioResourcesCustomValueLists, Dictionary<string, string> renriVioResourcesMultiValuedCustomFields, List<string> resourceManagerIDs, List<object> renriVioCostCategories)
        {
            InitializeComponent();
            _customValueLists = renriVioResourcesCustomValueLists;
            _customFieldsTypes = renriVioResourcesMultiValuedCustomFields;
            // A null list becomes empty, and every item must be of the cast type or the cast
            // throws.
            _costCategories = (renriVioCostCategories ?? new List<object>()).Cast<MSProjectApplication.RenriVioCostCategory>().ToList();
            List<MSProjectApplication.RenriVioRes> resources = (renriVioResources ?? new List<object>()).Cast<MSProjectApplication.RenriVioRes>().ToList();
            foreach (MSProjectApplication.RenriVioRes res in resources)
            {
                // Plan managers are marked in the name offered for choice.
                bool isManager = resourceManagerIDs.Any(x => string.Equals(x, res.Userid, StringComparison.OrdinalIgnoreCase) || string.Equals(x, res.Email, StringComparison.OrdinalIgnoreCase));
                // For Name "Ann", no e-mail, Userid "u7" and a manager match, the text is "Ann
                // (u7) - Plan Manager"; the Userid is shown only when the e-mail is empty.
                string display = res.Name + " (" + (string.IsNullOrEmpty(res.Email) ? res.Userid : res.Email) + ")" + (isManager ? " - Plan Manager" : string.Empty);
                if (!_resourcesByDisplay.ContainsKey(display))
                {
                    _resourcesByDisplay.Add(display, res);
                }
            }

            string savedFilterText = string.Empty;
            comboBox1.Items.Add("(No filter)");
            _fieldNames.Add(string.Empty);
            foreach (KeyValuePair<string, string> field in renriVioResourcesCustomFields)
            {
                comboBox1.Items.Add(field.Value);
                _fieldNames.Add(field.Key);
                string saved = MSProjectApplication.GetSavedMPPCustomDocumentPropertyValue("FILTER_" + field.Key);
                // The first field with a non-empty saved value wins, and later saved values are
                // ignored.
                if (string.IsNullOrEmpty(_savedFilterField) && !string.IsNullOrEmpty(saved))
                {
                    _savedFilterField = field.Key;
                    savedFilterText = saved;
                }
            }

            foreach (Resource mppResource in mppResources.Where(x => x != null))
            {
                // Preselect by the saved link in Text30, else by name or e-mail.
                string text30 = mppResource.Text30;
                // The Userid match is case-sensitive and is skipped when Text30 is empty; no match
                // gives a default pair whose Key is null.
                KeyValuePair<string, MSProjectApplication.RenriVioRes> match = _resourcesByDisplay.FirstOrDefault(x => !string.IsNullOrEmpty(text30) && x.Value.Userid == text30);
                if (match.Key == null)
                {
                    // The name always counts, ignoring case, but the e-mail counts only when the
                    // RenriVio resource has one, so two empty addresses never match.
                    match = _resourcesByDisplay.FirstOrDefault(x => string.Equals(x.Value.Name, mppResource.Name, StringComparison.OrdinalIgnoreCase)
                        || (!string.IsNullOrEmpty(x.Value.Email) && string.Equals(x.Value.Email, mppResource.EMailAddress, StringComparison.OrdinalIgnoreCase)));
                }
                DataGridViewRow row = dataGridView1.Rows[dataGridView1.Rows.Add(mppResource.Name)];
                row.Tag = mppResource;
                // The cell's items are filled before its value is set, so the value is among them;
                // setting it raises CellValueChanged, which fills the e-mail and cost category
                // cells.
                FillChoices(row, match.Key ?? string.Empty, _resourcesByDisplay.Keys);
                row.Cells[1].Value = match.Key ?? string.Empty;
            }

            // Setting the index raises comboBox1_SelectedIndexChanged, which clears and refills
            // comboBox2, so the saved text can only be restored afterwards; with no saved field,
            // IndexOf finds the empty key at 0.
            comboBox1.SelectedIndex = Math.Max(0, _fieldNames.IndexOf(_savedFilterField));
            if (comboBox2.Items.Contains(savedFilterText))
            {
                comboBox2.SelectedItem = savedFilterText;
            }
            else
            {
                comboBox2.Text = savedFilterText;
            }
            ApplyFilter();
        }

        private Dictionary<string, string> GetChoices(string field)
        {
            string choices;
            if (_customValueLists.TryGetValue(field, out choices) && !string.IsNullOrEmpty(choices))
            {
                // The JSON maps choice id to label, for example {"c1":"Design"}, and comboBox2
                // lists the labels.
                return JsonConvert.DeserializeObject<Dictionary<string, string>>(choices);
            }
            return new Dictionary<string, string>();
        }

        // Choice fields match the choice id or label, multi-choice fields by containment, other fields by equal text.
        private bool IsFilterMatch(MSProjectApplication.RenriVioRes res)
        {
            JObject fields = res.Fields as JObject;
            JToken value = fields != null ? fields[_filterField] : null;
            if (value == null)
            {
                return false;
            }
            string fieldType;
            if (_customFieldsTypes.TryGetValue(_filterField, out fieldType) && fieldType == "MULTICHOICE")
            {
                // An array value matches when one element equals the filter text; any other value
                // matches when it contains the text, and both comparisons ignore case.
                return value is JArray ? value.Any(x => string.Equals(x.ToString(), _filterText, StringComparison.OrdinalIgnoreCase)) : value.ToString().IndexOf(_filterText, StringComparison.OrdinalIgnoreCase) >= 0;
            }
            // The label lookup is case-sensitive: with choices {"c1":"Design"}, filter text
            // "Design" matches a stored "c1", but "design" finds no id, so "c1" no longer matches.
            string choiceId = GetChoices(_filterField).FirstOrDefault(x => x.Value == _filterText).Key;
            return string.Equals(value.ToString(), _filterText, StringComparison.OrdinalIgnoreCase) || (choiceId != null && value.ToString() == choiceId);
        }

        private void ApplyFilter()
        {
            _filterField = _fieldNames[Math.Max(0, comboBox1.SelectedIndex)];
            // With no field chosen the text is ignored, and an empty text lists every resource
            // without calling IsFilterMatch.
            _filterText = _filterField == string.Empty ? string.Empty : comboBox2.Text.Trim();
            List<string> displays = _resourcesByDisplay.Where(x => _filterText == string.Empty || IsFilterMatch(x.Value)).Select(x => x.Key).ToList();
            foreach (DataGridViewRow row in dataGridView1.Rows)
            {
                FillChoices(row, row.Cells[1].Value as string ?? string.Empty, displays);
            }
        }

        // The row keeps its current choice even when the filter hides it.
        private void FillChoices(DataGridViewRow row, string current, IEnumerable<string> displays)
        {
            DataGridViewComboBoxCell cell = (DataGridViewComboBoxCell)row.Cells[1];
            // Items are rebuilt from scratch on each call, with an empty entry first so that a
            // link can be cleared and an empty value stays valid.
            cell.Items.Clear();
            cell.Items.Add(string.Empty);
            if (current != string.Empty && !displays.Contains(current))
            {
                cell.Items.Add(current);
            }
            foreach (string display in displays)
            {
                cell.Items.Add(display);
            }
        }

        private void comboBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            string field = _fieldNames[Math.Max(0, comboBox1.SelectedIndex)];
            Dictionary<string, string> choices = GetChoices(field);
            comboBox2.Items.Clear();
            comboBox2.Text = string.Empty;
            comboBox2.DropDownStyle = choices.Count > 0 ? ComboBoxStyle.DropDownList : ComboBoxStyle.DropDown;
            comboBox2.Items.AddRange(choices.Values.ToArray());
            // Changing the field does not filter by itself; the choices change only when
            // ApplyFilter runs.
            comboBox2.Enabled = field != string.Empty;
        }

        private void dataGridView1_CurrentCellDirtyStateChanged(object sender, EventArgs e)
        {
            if (dataGridView1.IsCurrentCellDirty)
            {
                // Commits a combo pick at once, so CellValueChanged fires on selection rather than
                // when the cell loses focus.
                dataGridView1.CommitEdit(DataGridViewDataErrorContexts.Commit);
            }
        }

        private void dataGridView1_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex < 0 || e.ColumnIndex != 1)
            {
                return;
            }
            DataGridViewRow row = dataGridView1.Rows[e.RowIndex];
            MSProjectApplication.RenriVioRes res;
            _resourcesByDisplay.TryGetValue(row.Cells[1].Value as string ?? string.Empty, out res);
            // The cost category is found by an Id equal to the resource's
            // OP_Financial_ResourceType; without a match, the raw value is shown.
            MSProjectApplication.RenriVioCostCategory costCategory = res == null ? null : _costCategories.FirstOrDefault(x => x.Id == res.OP_Financial_ResourceType);
            // An empty or unknown display text leaves res null and clears both cells.
            row.Cells[2].Value = res == null ? string.Empty : res.Email;
            row.Cells[3].Value = res == null ? string.Empty : (costCategory != null ? costCategory.Name : res.OP_Financial_ResourceType);
        }

        private void button1_Click(object sender, EventArgs e)
        {
            ApplyFilter();
        }

        private void button2_Click(object sender, EventArgs e)
        {
            // Selecting index 0 empties the filter field, so ApplyFilter ignores comboBox2 and
            // lists every resource.
            comboBox1.SelectedIndex = 0;
            ApplyFilter();
        }

        private void button4_Click(object sender, EventArgs e)
        {
            dataGridView1.EndEdit();
            foreach (DataGridViewRow row in dataGridView1.Rows)
            {
                MSProjectApplication.RenriVioRes res;
                _resourcesByDisplay.TryGetValue(row.Cells[1].Value as string ?? string.Empty, out res);
                Resource mppResource = (Resource)row.Tag;
                string userid = res != null ? res.Userid : string.Empty;
                // Text30 is written only when it differs, and an unlinked row sets it to the empty
                // string.
                if (mppResource.Text30 != userid)
                {
                    mppResource.Text30 = userid;
                }
            }
            // Example: with FILTER_dept saved and Apply run on field region with "North",
            // FILTER_dept is deleted and FILTER_region is saved; with the filter cleared, only the
            // deletion happens.
            if (_savedFilterField != string.Empty && (_savedFilterField != _filterField || _filterText == string.Empty))
            {
                MSProjectApplication.DeleteSavedMPPCustomDocumentProperty("FILTER_" + _savedFilterField);
            }
            if (_filterText != string.Empty)
            {
                MSProjectApplication.SaveToMPPCustomDocumentProperties("FILTER_" + _filterField, _filterText);
            }
            MSProjectApplication.SaveToMPPCustomDocumentProperties("HasMappedResources", "true");
            if (checkBox1.Checked)
            {
                MSProjectApplication.SaveToMPPCustomDocumentProperties("Show Map Resources", "false");
            }
        }

        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormMapResources2));
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.comboBox1 = new System.Windows.Forms.ComboBox();
            this.comboBox2 = new System.Windows.Forms.ComboBox();
            this.button1 = new System.Windows.Forms.Button();
            this.button2 = new System.Windows.Forms.Button();
            this.dataGridView1 = new System.Windows.Forms.DataGridView();
            this.Column1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Column2 = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.Column3 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Column4 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.checkBox1 = new System.Windows.Forms.CheckBox();
            this.button3 = new System.Windows.Forms.Button();
            this.button4 = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(12, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(380, 17);
            this.label1.TabIndex = 0;
            this.label1.Text = "Choose the RenriVio resource for each Microsoft Project resource";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.Location = new System.Drawing.Point(12, 39);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(170, 17);
            this.label2.TabIndex = 1;
            this.label2.Text = "Filter RenriVio resources by:";
            // 
            // comboBox1
            // 
            this.comboBox1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox1.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.comboBox1.Location = new System.Drawing.Point(190, 35);
            this.comboBox1.Name = "comboBox1";
            this.comboBox1.Size = new System.Drawing.Size(180, 25);
            this.comboBox1.TabIndex = 2;
            this.comboBox1.SelectedIndexChanged += new System.EventHandler(this.comboBox1_SelectedIndexChanged);
            // 
            // comboBox2
            // 
            this.comboBox2.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.comboBox2.Location = new System.Drawing.Point(378, 35);
            this.comboBox2.Name = "comboBox2";
            this.comboBox2.Size = new System.Drawing.Size(180, 25);
            this.comboBox2.TabIndex = 3;
            // 
            // button1
            // 
            this.button1.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.button1.Location = new System.Drawing.Point(566, 33);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(80, 29);
            this.button1.TabIndex = 4;
            this.button1.Text = "Apply";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // button2
            // 
            this.button2.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.button2.Location = new System.Drawing.Point(652, 33);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(80, 29);
            this.button2.TabIndex = 5;
            this.button2.Text = "Clear";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new System.EventHandler(this.button2_Click);
            // 
            // dataGridView1
            // 
            this.dataGridView1.AllowUserToAddRows = false;
            this.dataGridView1.AllowUserToDeleteRows = false;
            this.dataGridView1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dataGridView1.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dataGridView1.BackgroundColor = System.Drawing.Color.White;
            this.dataGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView1.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Column1,
            this.Column2,
            this.Column3,
            this.Column4});
            this.dataGridView1.Location = new System.Drawing.Point(12, 70);
            this.dataGridView1.MultiSelect = false;
            this.dataGridView1.Name = "dataGridView1";
            this.dataGridView1.RowHeadersVisible = false;
            this.dataGridView1.Size = new System.Drawing.Size(720, 330);
            this.dataGridView1.TabIndex = 6;
            this.dataGridView1.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridView1_CellValueChanged);
            this.dataGridView1.CurrentCellDirtyStateChanged += new System.EventHandler(this.dataGridView1_CurrentCellDirtyStateChanged);
            // 
            // Column1
            // 
            this.Column1.HeaderText = "Project Resource";
            this.Column1.Name = "Column1";
            this.Column1.ReadOnly = true;
            // 
            // Column2
            // 
            this.Column2.HeaderText = "RenriVio Resource";
            this.Column2.Name = "Column2";
            this.Column2.FillWeight = 200F;
            // 
            // Column3
            // 
            this.Column3.HeaderText = "E-mail";
            this.Column3.Name = "Column3";
            this.Column3.ReadOnly = true;
            // 
            // Column4
            // 
            this.Column4.HeaderText = "Cost Category";
            this.Column4.Name = "Column4";
            this.Column4.ReadOnly = true;
            // 
            // checkBox1
            // 
            this.checkBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.checkBox1.AutoSize = true;
            this.checkBox1.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.checkBox1.Location = new System.Drawing.Point(12, 414);
            this.checkBox1.Name = "checkBox1";
            this.checkBox1.Size = new System.Drawing.Size(210, 21);
            this.checkBox1.TabIndex = 7;
            this.checkBox1.Text = "Don't show before publishing";
            this.checkBox1.UseVisualStyleBackColor = true;
            this.checkBox1.Visible = false;
            // 
            // button3
            // 
            this.button3.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.button3.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button3.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.button3.Location = new System.Drawing.Point(566, 408);
            this.button3.Name = "button3";
            this.button3.Size = new System.Drawing.Size(80, 30);
            this.button3.TabIndex = 8;
            this.button3.Text = "Cancel";
            this.button3.UseVisualStyleBackColor = true;
            // 
            // button4
            // 
            this.button4.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.button4.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.button4.Location = new System.Drawing.Point(652, 408);
            this.button4.Name = "button4";
            this.button4.Size = new System.Drawing.Size(80, 30);
            this.button4.TabIndex = 9;
            this.button4.Text = "Ok";
            this.button4.UseVisualStyleBackColor = true;
            this.button4.Click += new System.EventHandler(this.button4_Click);
            // 
            // FormMapResources2
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.Color.White;
            this.CancelButton = this.button3;
            this.ClientSize = new System.Drawing.Size(744, 450);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.comboBox1);
            this.Controls.Add(this.comboBox2);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.dataGridView1);
            this.Controls.Add(this.checkBox1);
            this.Controls.Add(this.button3);
            this.Controls.Add(this.button4);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FormMapResources2";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Build Team";
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        public System.Windows.Forms.Label label1;
        public System.Windows.Forms.Label label2;
        public System.Windows.Forms.ComboBox comboBox1;
        public System.Windows.Forms.ComboBox comboBox2;
        public System.Windows.Forms.Button button1;
        public System.Windows.Forms.Button button2;
        public System.Windows.Forms.DataGridView dataGridView1;
        public System.Windows.Forms.DataGridViewTextBoxColumn Column1;
        /// <summary>
        /// Each cell's item list is set by FillChoices, not through this column's Items.
        /// </summary>
        public System.Windows.Forms.DataGridViewComboBoxColumn Column2;
        public System.Windows.Forms.DataGridViewTextBoxColumn Column3;
        public System.Windows.Forms.DataGridViewTextBoxColumn Column4;
        public System.Windows.Forms.CheckBox checkBox1;
        public System.Windows.Forms.Button button3;
        public System.Windows.Forms.Button button4;
    }
}
