/*
 * Edits four flags kept through MSProjectApplication's saved custom document properties. The
 * constructor reads each stored value into a check box. Save writes all four back as "true" or
 * "false" and closes the form, Cancel closes without writing, and the third button runs an update
 * check. Nothing is stored until Save is clicked, and Save always writes all four values, even
 * unchanged ones.
 */
using System;
using System.Windows.Forms;

namespace Project_and_RenriVio_Synch
{
    public class FormSystemSettings : Form
    {
        public FormSystemSettings()
        {
            InitializeComponent();
            string showMapResources = MSProjectApplication.GetSavedMPPCustomDocumentPropertyValue("Show Map Resources");
            // Show Map Resources defaults to checked: a null or empty value counts as true.
            // Otherwise only an exact, case-sensitive "true" checks it, so "True" leaves it
            // unchecked.
            checkBox1.Checked = showMapResources == "true" || string.IsNullOrEmpty(showMapResources);
            // Both calendar flags compare without regard to case, so "TRUE" checks them; a missing
            // value leaves them unchecked.
            checkBox2.Checked = string.Equals(MSProjectApplication.GetSavedMPPCustomDocumentPropertyValue("No Calendar Import on Publish"), "true", StringComparison.OrdinalIgnoreCase);
            checkBox3.Checked = string.Equals(MSProjectApplication.GetSavedMPPCustomDocumentPropertyValue("No Calendar Import on Update"), "true", StringComparison.OrdinalIgnoreCase);
            // Synch Cost Tables needs exactly "true", case-sensitive, and is unchecked when the
            // value is missing.
            checkBox4.Checked = MSProjectApplication.GetSavedMPPCustomDocumentPropertyValue("Synch Cost Tables") == "true";
        }

        private void button1_Click(object sender, EventArgs e)
        {
            MSProjectApplication.SaveToMPPCustomDocumentProperties("Show Map Resources", checkBox1.Checked ? "true" : "false");
            MSProjectApplication.SaveToMPPCustomDocumentProperties("No Calendar Import on Publish", checkBox2.Checked ? "true" : "false");
            MSProjectApplication.SaveToMPPCustomDocumentProperties("No Calendar Import on Update", checkBox3.Checked ? "true" : "false");
            MSProjectApplication.SaveToMPPCustomDocumentProperties("Synch Cost Tables", checkBox4.Checked ? "true" : "false");
            this.Close();
        }

        private void button2_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void button3_Click(object sender, EventArgs e)
        {
            // Runs the update check with false as its argument; the settings form stays open and
            // no settings are saved.
            MSProjectApplication.CheckOnUpdates(false);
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormSystemSettings));
            this.checkBox1 = new System.Windows.Forms.CheckBox();
            this.checkBox2 = new System.Windows.Forms.CheckBox();
            this.checkBox3 = new System.Windows.Forms.CheckBox();
            this.checkBox4 = new System.Windows.Forms.CheckBox();
            this.button1 = new System.Windows.Forms.Button();
            this.button2 = new System.Windows.Forms.Button();
            this.button3 = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // checkBox1
            // 
            this.checkBox1.AutoSize = true;
            this.checkBox1.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.checkBox1.Location = new System.Drawing.Point(12, 12);
            this.checkBox1.Name = "checkBox1";
            this.checkBox1.Size = new System.Drawing.Size(280, 21);
            this.checkBox1.TabIndex = 0;
            this.checkBox1.Text = "Show Map Resources";
            this.checkBox1.UseVisualStyleBackColor = true;
            // 
            // checkBox2
            // 
            this.checkBox2.AutoSize = true;
            this.checkBox2.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.checkBox2.Location = new System.Drawing.Point(12, 39);
            this.checkBox2.Name = "checkBox2";
            this.checkBox2.Size = new System.Drawing.Size(280, 21);
            this.checkBox2.TabIndex = 1;
            this.checkBox2.Text = "No Calendar Import on Publish";
            this.checkBox2.UseVisualStyleBackColor = true;
            // 
            // checkBox3
            // 
            this.checkBox3.AutoSize = true;
            this.checkBox3.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.checkBox3.Location = new System.Drawing.Point(12, 66);
            this.checkBox3.Name = "checkBox3";
            this.checkBox3.Size = new System.Drawing.Size(280, 21);
            this.checkBox3.TabIndex = 2;
            this.checkBox3.Text = "No Calendar Import on Update";
            this.checkBox3.UseVisualStyleBackColor = true;
            // 
            // checkBox4
            // 
            this.checkBox4.AutoSize = true;
            this.checkBox4.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.checkBox4.Location = new System.Drawing.Point(12, 93);
            this.checkBox4.Name = "checkBox4";
            this.checkBox4.Size = new System.Drawing.Size(280, 21);
            this.checkBox4.TabIndex = 3;
            this.checkBox4.Text = "Synch Cost Tables";
            this.checkBox4.UseVisualStyleBackColor = true;
            // 
            // button1
            // 
            this.button1.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.button1.Location = new System.Drawing.Point(214, 130);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(80, 30);
            this.button1.TabIndex = 5;
            this.button1.Text = "Save";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // button2
            // 
            this.button2.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.button2.Location = new System.Drawing.Point(300, 130);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(80, 30);
            this.button2.TabIndex = 6;
            this.button2.Text = "Cancel";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new System.EventHandler(this.button2_Click);
            // 
            // button3
            // 
            this.button3.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.button3.Location = new System.Drawing.Point(12, 130);
            this.button3.Name = "button3";
            this.button3.Size = new System.Drawing.Size(140, 30);
            this.button3.TabIndex = 4;
            this.button3.Text = "Check for updates";
            this.button3.UseVisualStyleBackColor = true;
            this.button3.Click += new System.EventHandler(this.button3_Click);
            // 
            // FormSystemSettings
            // 
            this.AcceptButton = this.button1;
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.Color.White;
            this.CancelButton = this.button2;
            this.ClientSize = new System.Drawing.Size(392, 172);
            this.Controls.Add(this.checkBox1);
            this.Controls.Add(this.checkBox2);
            this.Controls.Add(this.checkBox3);
            this.Controls.Add(this.checkBox4);
            this.Controls.Add(this.button3);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.button2);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormSystemSettings";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Settings";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        public System.Windows.Forms.CheckBox checkBox1;
        public System.Windows.Forms.CheckBox checkBox2;
        public System.Windows.Forms.CheckBox checkBox3;
        public System.Windows.Forms.CheckBox checkBox4;
        public System.Windows.Forms.Button button1;
        public System.Windows.Forms.Button button2;
        public System.Windows.Forms.Button button3;
    }
}
