// Test helpers: the add-in started as the host starts it, on a project file the test writes, with the service
// stand-in in-process on 127.0.0.1:5123 (the port tests/App.config names), and a dialog answerer.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Office.Core;
using Newtonsoft.Json.Linq;
using Project_and_RenriVio_Synch;
using RenriVioServer;
using Xunit;
using MSProject = Microsoft.Office.Interop.MSProject;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Project_and_RenriVio_Synch.Tests
{
    public sealed class AddInSession : IDisposable
    {
        public const string GroupId = "0c9a4e27-6b1d-4f3a-8e52-7d1c3b9f2a10";
        public const string PlanId = "4d7f2a9c-8e1b-4c6d-9a3f-5b2e8c1d7f40";
        public const int Port = 5123;
        public static readonly string Root = FindRoot();
        public readonly RenriVioService Service;
        public readonly MSProject.Application App;
        public readonly MainRibbon Ribbon;
        public readonly string ProjectFile;
        public readonly List<string> Seen = new List<string>();
        public readonly List<string> Messages = new List<string>();
        private static readonly string StartDirectory = Directory.GetCurrentDirectory();
        private static string openerFolder;

        /// <summary>
        /// The service holds the sample data, changed by editData; the project is the example's sample plan,
        /// changed by editProject. With linked, the project already names the instance, group and plan.
        /// </summary>
        public AddInSession(Action<JObject> editData = null, Action<JObject> editProject = null, bool linked = true,
            params (string Caption, Action<Form> Answer)[] startupAnswers)
        {
            JObject data = JObject.Parse(File.ReadAllText(Path.Combine(Root, "stubs", "RenriVioServer", "sample-data.json")));
            editData?.Invoke(data);
            Service = new RenriVioService(Port, data) { PublishStepDelay = TimeSpan.FromMilliseconds(20) };
            Service.Start();
            try
            {
                JObject project = JObject.Parse(File.ReadAllText(Path.Combine(Root, "example", "Sample Plan.mpp")));
                var properties = new JArray();
                if (linked)
                {
                    AddProperty(properties, "RenriVio Instance URL", Service.BaseUrl);
                    AddProperty(properties, "RenriVio Config ID", GroupId);
                    AddProperty(properties, "RenriVio Group Name", "Harbor Works");
                    AddProperty(properties, "RenriVio Plan ID", PlanId);
                    AddProperty(properties, "RenriVio Plan Name", "Pier Renovation");
                }
                project["DocumentProperties"] = properties;
                editProject?.Invoke(project);
                string folder = Path.Combine(Path.GetTempPath(), "renrivio-tests", Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(folder);
                ProjectFile = Path.Combine(folder, "Test Plan.mpp");
                File.WriteAllText(ProjectFile, project.ToString());

                App = new MSProject.Application(ProjectFile);
                var addIn = new ThisAddIn { Application = App };
                Run(() => addIn.ThisAddIn_Startup(addIn, EventArgs.Empty), startupAnswers);
                Ribbon = (MainRibbon)addIn.CreateRibbonExtensibilityObject();
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        public static void AddProperty(JArray properties, string name, string value)
        {
            properties.Add(new JObject { ["Name"] = name, ["Type"] = "msoPropertyTypeString", ["Value"] = value });
        }

        public string Property(string name)
        {
            foreach (DocumentProperty property in (DocumentProperties)App.ActiveProject.CustomDocumentProperties)
            {
                if (property.Name == name)
                {
                    return property.Value.ToString();
                }
            }
            return null;
        }

        public void Click(string id, params (string Caption, Action<Form> Answer)[] answers)
        {
            Run(() => Ribbon.OnActionClick(new RibbonControl(id)), answers);
        }

        /// <summary>
        /// Runs the action; each dialog that opens is answered in turn by the next answer, which must have its
        /// caption. A dialog nobody expected is closed after five seconds and fails the test. The text of each
        /// message box answered is kept in Messages.
        /// </summary>
        public void Run(Action action, params (string Caption, Action<Form> Answer)[] answers)
        {
            Seen.Clear();
            Messages.Clear();
            var pending = new Queue<(string Caption, Action<Form> Answer)>(answers);
            var unexpected = new List<string>();
            DateTime since = DateTime.MaxValue;
            var timer = new Timer { Interval = 100 };
            timer.Tick += (sender, e) =>
            {
                Form open = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible);
                if (open == null)
                {
                    since = DateTime.MaxValue;
                    return;
                }
                if (pending.Count > 0 && open.Text == pending.Peek().Caption)
                {
                    Seen.Add(open.Text);
                    Messages.Add(open.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(open) as string);
                    since = DateTime.MaxValue;
                    pending.Dequeue().Answer(open);
                }
                else if (since == DateTime.MaxValue)
                {
                    since = DateTime.Now;
                }
                else if (DateTime.Now - since > TimeSpan.FromSeconds(5))
                {
                    unexpected.Add(open.Text);
                    since = DateTime.MaxValue;
                    open.Close();
                }
            };
            timer.Start();
            try
            {
                action();
            }
            finally
            {
                timer.Stop();
                timer.Dispose();
            }
            Assert.Empty(unexpected);
            Assert.Empty(pending.Select(p => p.Caption));
        }

        /// <summary>
        /// Presses the button with this text once the answering tick is over: Mono does not tick the timer again
        /// while a tick waits on a dialog that the press opens.
        /// </summary>
        public static Action<Form> Press(string text)
        {
            return form => form.BeginInvoke(new Action(() => Find<Button>(form).First(b => b.Text.Replace("&", "") == text).PerformClick()));
        }

        /// <summary>Selects the list row that shows this text, then presses the button.</summary>
        public static Action<Form> Pick(string row, string button)
        {
            return form =>
            {
                ListViewItem item = Find<ListView>(form).SelectMany(l => l.Items.Cast<ListViewItem>())
                    .First(i => i.SubItems.Cast<ListViewItem.ListViewSubItem>().Any(s => s.Text == row));
                item.Selected = true;
                Press(button)(form);
            };
        }

        /// <summary>
        /// Debian's Mono 6.8 does not hand an address to xdg-open: its shell execute gives up after finding it. It
        /// runs the address as a program, though, when a file of that relative path exists in the working directory,
        /// so the test puts a recording opener there. Returns the file that lists what was opened.
        /// </summary>
        public static string RecordOpening(string address)
        {
            string folder = openerFolder = Path.Combine(Path.GetTempPath(), "renrivio-tests", Guid.NewGuid().ToString("N"));
            string opener = Path.Combine(folder, address);
            string log = Path.Combine(folder, "opened.log");
            Directory.CreateDirectory(Path.GetDirectoryName(opener));
            File.WriteAllText(opener, "#!/bin/sh\necho \"$0\" >> '" + log + "'\n");
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("chmod", "+x '" + opener + "'") { UseShellExecute = false }).WaitForExit();
            Directory.SetCurrentDirectory(folder);
            return log;
        }

        /// <summary>Waits up to five seconds for the opener to log, then asserts it opened just this address.</summary>
        public static void AssertOpened(string log, string address)
        {
            for (int i = 0; i < 50 && !File.Exists(log); i++)
            {
                System.Threading.Thread.Sleep(100);
            }
            Assert.Equal(new[] { Path.Combine(Path.GetDirectoryName(log), address) }, File.ReadAllLines(log));
        }

        public static IEnumerable<T> Find<T>(Control parent) where T : Control
        {
            foreach (Control control in parent.Controls)
            {
                if (control is T match)
                {
                    yield return match;
                }
                foreach (T inner in Find<T>(control))
                {
                    yield return inner;
                }
            }
        }

        public void Dispose()
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
            {
                form.Close();
            }
            Service.Dispose();
            Directory.SetCurrentDirectory(StartDirectory);
            foreach (string folder in new[] { Path.GetDirectoryName(ProjectFile), openerFolder })
            {
                if (folder != null && Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }
            }
            openerFolder = null;
        }

        private static string FindRoot()
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(folder, "Project_and_RenriVio_Synch.sln")))
            {
                folder = Path.GetDirectoryName(folder.TrimEnd(Path.DirectorySeparatorChar));
            }
            return folder;
        }
    }
}
