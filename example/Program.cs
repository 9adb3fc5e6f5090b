// The host's part of Microsoft Project (stand-in): loads the add-in on a project file, shows its ribbon
// buttons in one window and calls the callbacks that the ribbon markup names.
using System;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Microsoft.Office.Core;
using Project_and_RenriVio_Synch;
using MSProject = Microsoft.Office.Interop.MSProject;

namespace Example
{
    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            // As Project does with add-in errors, in a ribbon callback or in one of the add-in's forms:
            // the error is shown and the host goes on.
            Application.ThreadException += (sender, e) =>
                MessageBox.Show((e.Exception as System.Reflection.TargetInvocationException)?.InnerException.Message ?? e.Exception.Message, "Add-in error");
            var app = new MSProject.Application(args.Length > 0 ? args[0] : "Sample Plan.mpp");
            var addIn = new ThisAddIn { Application = app };
            addIn.ThisAddIn_Startup(addIn, EventArgs.Empty);
            IRibbonExtensibility ribbon = addIn.CreateRibbonExtensibilityObject();

            var window = new Form { Text = "Microsoft Project - " + app.ActiveProject.Name, Width = 760, Height = 140 };
            var bar = new FlowLayoutPanel { Dock = DockStyle.Fill };
            var tips = new ToolTip();
            XNamespace ns = "http://schemas.microsoft.com/office/2009/07/customui";
            foreach (XElement element in XDocument.Parse(ribbon.GetCustomUI("Microsoft.Project.Project")).Descendants(ns + "button"))
            {
                var control = new RibbonControl((string)element.Attribute("id"));
                var button = new Button { Text = (string)element.Attribute("label"), AutoSize = true };
                tips.SetToolTip(button, (string)Callback(ribbon, element, "getScreentip", control));
                button.Click += (sender, e) => Callback(ribbon, element, "onAction", control);
                bar.Controls.Add(button);
            }
            var save = new Button { Text = "Save", AutoSize = true };
            save.Click += (sender, e) => app.FileSave();
            bar.Controls.Add(save);
            window.Controls.Add(bar);
            window.Show();
            // Project's own message loop is not a WinForms one, so the add-in's Application.Run and
            // ShowDialog calls start their own loops; the host only pumps messages.
            while (window.Visible)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
        }

        // The ribbon names its callbacks by method name; the host calls them with the control.
        private static object Callback(IRibbonExtensibility ribbon, XElement element, string attribute, IRibbonControl control)
        {
            string name = (string)element.Attribute(attribute);
            return name == null ? null : ribbon.GetType().GetMethod(name).Invoke(ribbon, new object[] { control });
        }
    }
}
