// Stand-in for the WebView2 browser control (the served package needs Edge's native runtime, which Linux and
// Mono lack): the control browses with plain HTTP through its CoreWebView2.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;

namespace Microsoft.Web.WebView2.WinForms
{
    public class WebView2 : Control, ISupportInitialize
    {
        public bool AllowExternalDrop { get; set; }

        public CoreWebView2CreationProperties CreationProperties { get; set; }

        public Color DefaultBackgroundColor
        {
            get { return BackColor; }
            set { BackColor = value; }
        }

        public double ZoomFactor { get; set; } = 1;

        public CoreWebView2 CoreWebView2 { get; private set; }

        public event EventHandler<CoreWebView2NavigationStartingEventArgs> NavigationStarting;

        public Task EnsureCoreWebView2Async(CoreWebView2Environment environment = null)
        {
            return CoreWebView2Environment.Later(() => CoreWebView2 ?? (CoreWebView2 = new CoreWebView2(this, environment ?? new CoreWebView2Environment())));
        }

        internal void OnNavigationStarting(CoreWebView2NavigationStartingEventArgs e)
        {
            NavigationStarting?.Invoke(this, e);
        }

        void ISupportInitialize.BeginInit()
        {
        }

        void ISupportInitialize.EndInit()
        {
        }

        // The page itself is not rendered: the control shows the address being loaded, or why it failed.
        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            TextRenderer.DrawText(e.Graphics, Text, Font, ClientRectangle, ForeColor, TextFormatFlags.WordBreak);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                CoreWebView2?.Stop();
            }
            base.Dispose(disposing);
        }
    }

    public class CoreWebView2CreationProperties
    {
    }
}
