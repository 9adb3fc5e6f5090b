namespace Project_and_RenriVio_Synch
{
    partial class FormRenriVioAuth
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent(string renriVioInstanceURL)
        {
            this.RenriVioAuthSignIn = new System.Windows.Forms.WebBrowser();
            this.SuspendLayout();
            // 
            // Auth
            // 
            this.RenriVioAuthSignIn.Dock = System.Windows.Forms.DockStyle.Fill;
            this.RenriVioAuthSignIn.Location = new System.Drawing.Point(0, 0);
            this.RenriVioAuthSignIn.MinimumSize = new System.Drawing.Size(20, 20);
            this.RenriVioAuthSignIn.Name = "Auth";
            this.RenriVioAuthSignIn.Size = new System.Drawing.Size(639, 387);
            this.RenriVioAuthSignIn.TabIndex = 0;
            this.RenriVioAuthSignIn.Url = new System.Uri(renriVioInstanceURL + "account/signinaddin", System.UriKind.Absolute);
            this.RenriVioAuthSignIn.DocumentCompleted += new System.Windows.Forms.WebBrowserDocumentCompletedEventHandler(this.RenriVioAuthSignIn_DocumentCompleted);
            this.RenriVioAuthSignIn.Navigated += new System.Windows.Forms.WebBrowserNavigatedEventHandler(this.RenriVioAuthSignIn_Navigated);
            // 
            // Form1
            //
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormRenriVioAuth));
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(796, 709);
            this.Controls.Add(this.RenriVioAuthSignIn);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "RenriVio Authentication";
            this.Text = "RenriVio Authentication";
            this.ResumeLayout(false);

        }
        #endregion
    private System.Windows.Forms.WebBrowser RenriVioAuthSignIn;
    }
}
