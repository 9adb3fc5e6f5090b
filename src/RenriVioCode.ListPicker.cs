using Project_and_RenriVio_Synch.Forms;
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;

namespace Project_and_RenriVio_Synch
{
    partial class RenriVioCode
    {
        public Dictionary<string, string> GetRenriVioPlans()
        {
            return null;
        }

        /// <summary>
        /// Returns "id+name" from the first two columns of the chosen row, for example "42+Alpha",
        /// or an empty string when nothing is chosen or the dialog is not closed with Ok.
        /// </summary>
        public static string ChooseRenriVioListObjects(System.Data.DataTable dt, string objectName, string objectNamePlural, string okButtonText = "Ok")
        {
            List<ListViewItem> items = new List<ListViewItem>();

            // Push the rows of the data table to a list that contains
            // items for the user to select.
            foreach (DataRow row in dt.Rows)
            {
                List<string> valuesList = new List<string>();
                foreach (DataColumn column in dt.Columns)
                {
                    // DataTable converts DBNull cells to an empty string here, so each item holds
                    // one text per column in table order.
                    valuesList.Add(row[column.ColumnName].ToString());
                }
                ListViewItem newListViewItem = new ListViewItem(valuesList.ToArray());
                items.Add(newListViewItem);
            }

            // Instantiate the dialog.
            FormListSelect_2 form = new FormListSelect_2(objectName, items);

            // Change the caption.
            form.Text = "RenriVio " + objectNamePlural;

            // Change the generic label.
            form.label1.Text = "Please select a RenriVio " + objectName;

            // Dynamically create the required columns from the data
            // table columns.
            foreach (DataColumn dc in dt.Columns)
            {
                if (dc.ColumnName.EndsWith("_Hidden"))
                {
                    // A width of 0 keeps "_Hidden" columns in each item's subitems while showing
                    // nothing, so their values stay reachable by index.
                    form.listView1.Columns.Add(dc.ColumnName, 0,
                        HorizontalAlignment.Left);
                }
                else
                {
                    // A width of -2 sizes the column to fit its header text.
                    form.listView1.Columns.Add(dc.ColumnName, -2,
                        HorizontalAlignment.Left);
                }
            }

            // Push the items into the list view control.
            
            foreach (ListViewItem item in items)
            {
                form.listView1.Items.Add(item);
            }

            // Set some options.
            form.listView1.View = View.Details;
            // Selecting a row in any column selects the whole item, so SelectedItems[0] is the
            // full row.
            form.listView1.FullRowSelect = true;
            form.listView1.LabelEdit = false;
            form.listView1.AllowColumnReorder = false;

            // This is just to force the dialog to close
            // when the Ok button is pressed.
            form.button1.DialogResult = DialogResult.OK;

            // This parameter optionally allows the user to specify text for the "Ok" button
            form.button1.Text = okButtonText;

            string result = string.Empty;
            
            // Show it as a dialog.
            if (form.ShowDialog() == DialogResult.OK)
            {
                // If we have selected something, retrieve the selected
                // items value by concatenating the ID (assumed to be in the 
                // first column of the data table as the first list view 
                // subitem) with the selected list item Name (assumed to be
                // in the 2nd column of the data table as the 2nd subitem).
                if (form.listView1.SelectedItems != null && form.listView1.SelectedItems.Count > 0)
                {
                    ListViewItem item = form.listView1.SelectedItems[0];
                    // SubItems[1] throws when the table has only one column; the null checks do
                    // not guard the index range.
                    string id = item.SubItems[0] != null ? item.SubItems[0].Text : string.Empty;
                    string name = item.SubItems[1] != null ? item.SubItems[1].Text : string.Empty;

                    // The result is built only when both id and name are non-empty, so a row with
                    // a blank first or second column yields an empty string, the same as
                    // cancelling.
                    if (!string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(id))
                    {
                        result = id + "+" + name;
                    }
                }
            }

            return result;
        }


    }
}
