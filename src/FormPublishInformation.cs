/*
 * Shows the progress of a publish process and keeps polling it until it is done. UpdateUIAsync
 * stores the connection details, the process id and the publish time, then runs the tick handler
 * at once. Each tick asks RenriVioCode for the process info and hands it to UpdateUIRegular, which
 * fills the date label, the progress bar, the percent label and the message box. The timer is
 * started only from the tick handler, so nothing polls until UpdateUIAsync has been called.
 */
using System;
using System.Globalization;
using System.Net;
using System.Windows.Forms;

namespace Project_and_RenriVio_Synch
{
    public class FormPublishInformation : Form
    {
        private RenriVioCode _renriVioCode;
        private string _processId;
        private DateTime _publishDateTime;

        public FormPublishInformation()
        {
            InitializeComponent();
        }

        public void UpdateUIRegular(dynamic processInfo, DateTime publishDateTime)
        {
            // DateTime.MinValue stands for no publish time and shows as a dash; any other time is
            // converted to local time first.
            label1.Text = "Published on: " + (publishDateTime == DateTime.MinValue ? "-" : publishDateTime.ToLocalTime().ToString(CultureInfo.CurrentCulture));
            string percent = processInfo.PercentComplete != null ? processInfo.PercentComplete.ToString() : "0";
            double value;
            // The percent is parsed with the invariant culture and clamped for the bar: "120"
            // gives 100 and "-5" gives 0. An unparsable value leaves 0 on the bar, while the label
            // still shows the raw text.
            double.TryParse(percent, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
            progressBar1.Value = (int)Math.Max(0, Math.Min(100, value));
            label2.Text = "Progress: " + percent + "%";
            textBox1.Text = processInfo.Message != null ? processInfo.Message.ToString() : string.Empty;
        }

        public void UpdateUIAsync(string url, CookieContainer cookies, string configId, string processId, DateTime publishDateTime)
        {
            // Each call builds a new RenriVioCode from the url, cookies and config id, and later
            // ticks use that instance.
            _renriVioCode = new RenriVioCode(url, cookies, configId);
            _processId = processId;
            _publishDateTime = publishDateTime;
            // Calling the handler directly gives an immediate first update instead of waiting one
            // interval, and it starts the timer if the process is not finished.
            timer1_Tick(this, EventArgs.Empty);
        }

        // Polls the publish process until it reports 100 percent; a failed request is retried on the next tick.
        private void timer1_Tick(object sender, EventArgs e)
        {
            // Stopping before the request and restarting after it puts the next request one 2000
            // ms interval after this one ends, not on a fixed beat.
            timer1.Stop();
            dynamic processInfo = _renriVioCode.GetPublishProcessInfoById(_processId);
            if (processInfo != null)
            {
                UpdateUIRegular(processInfo, _publishDateTime);
            }
            // The check compares text, so polling stops only when PercentComplete prints exactly
            // as "100". A null result or a null percent keeps the timer running.
            if (processInfo == null || processInfo.PercentComplete == null || processInfo.PercentComplete.ToString() != "100")
            {
                timer1.Start();
            }
        }

        private void button1_Click(object sender, EventArgs e)
        {
            this.Close();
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormPublishInformation));
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.button1 = new System.Windows.Forms.Button();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(12, 12);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(90, 17);
            this.label1.TabIndex = 0;
            this.label1.Text = "Published on:";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.Location = new System.Drawing.Point(12, 38);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(62, 17);
            this.label2.TabIndex = 1;
            this.label2.Text = "Progress:";
            // 
            // progressBar1
            // 
            this.progressBar1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.progressBar1.Location = new System.Drawing.Point(12, 62);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(396, 23);
            this.progressBar1.TabIndex = 2;
            // 
            // textBox1
            // 
            this.textBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBox1.BackColor = System.Drawing.Color.White;
            this.textBox1.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.textBox1.Location = new System.Drawing.Point(12, 94);
            this.textBox1.Multiline = true;
            this.textBox1.Name = "textBox1";
            this.textBox1.ReadOnly = true;
            this.textBox1.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textBox1.Size = new System.Drawing.Size(396, 90);
            this.textBox1.TabIndex = 3;
            // 
            // button1
            // 
            this.button1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.button1.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.button1.Location = new System.Drawing.Point(328, 192);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(80, 30);
            this.button1.TabIndex = 4;
            this.button1.Text = "Close";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // timer1
            // 
            this.timer1.Interval = 2000;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // FormPublishInformation
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.Color.White;
            this.CancelButton = this.button1;
            this.ClientSize = new System.Drawing.Size(420, 234);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.textBox1);
            this.Controls.Add(this.button1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FormPublishInformation";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Publish Information";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        public System.Windows.Forms.Label label1;
        public System.Windows.Forms.Label label2;
        public System.Windows.Forms.ProgressBar progressBar1;
        public System.Windows.Forms.TextBox textBox1;
        public System.Windows.Forms.Button button1;
        public System.Windows.Forms.Timer timer1;
    }
}
