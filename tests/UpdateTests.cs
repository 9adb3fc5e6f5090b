/*
 * Tests Update: pending status updates on service tasks are listed in Update Tasks, where each row
 * is accepted or rejected. Accepted values are written into the project, service tasks without a
 * taskUID become new project tasks, and rejected rows keep the project's values. After the project
 * is saved, the service tasks are expected to have their pending updates cleared and to carry the
 * project's values. Helpers build service task JSON, script the accept or reject decisions, and
 * look tasks up by name on both sides.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using Xunit;
using static Project_and_RenriVio_Synch.Tests.AddInSession;
using MSProject = Microsoft.Office.Interop.MSProject;

namespace Project_and_RenriVio_Synch.Tests
{
    public class UpdateTests
    {
        /// <summary>
        /// Seeded into the first project resource's Text30 so that a service assignment naming this
        /// id resolves to Dana Reyes.
        /// </summary>
        private const string Dana = "5e0b7c1a-3f2d-4c8e-9a61-0d2f4b6a8c01";

        [Fact]
        public void UpdateAppliesAcceptedCreatesNewSkipsRejectedAndSendsApprovalsOnSave()
        {
            using (var session = new AddInSession(data =>
            {
                JArray tasks = Tasks(data);
                // This first service task, "Survey pier", gets a pending update that the test
                // rejects.
                tasks[0]["StatusUpdate"] = Pending(new JObject { ["PercentComplete"] = "40", ["Priority"] = "3" });
                // The second service task, "Replace decking", already has a pending update; this
                // adds an end date to it.
                tasks[1]["StatusUpdate"]["CalcFields"]["EndDate"] = "2026-03-20T12:00:00";
                tasks.Add(ServiceTask("Inspect piles", null, new JObject { ["PercentComplete"] = "10", ["Priority"] = "2" }));
                // tasks[2] is the "Inspect piles" task just added. Units of 50 are expected as 0.5
                // on the project assignment.
                tasks[2]["Assignments"] = new JArray(new JObject { ["ResourceId"] = Dana, ["Units"] = 50 });
                // Its taskUID matches no project task, so it is expected neither to be created nor
                // to have its pending update cleared.
                tasks.Add(ServiceTask("Removed fence", "0badc0de-0000-4000-8000-000000000001", new JObject { ["PercentComplete"] = "90" }));
            }, project => project["Resources"][0]["Text30"] = Dana))
            {
                session.Service.SetTrial(GroupId, true);
                UpdateAndSave(session, "Survey pier");

                MSProject.Task accepted = Task(session, "Replace decking"), rejected = Task(session, "Survey pier"), created = Task(session, "Inspect piles");
                Assert.Equal(60.0, (double)accepted.PercentComplete);
                // A service Priority of 3 is expected as "High" in Text1, and 2 as "Medium"
                // further down.
                Assert.Equal("High", accepted.GetField(MSProject.PjField.pjTaskText1));
                // The service EndDate at 12:00 is expected to land as a 17:00 Finish on the same
                // day.
                Assert.Equal(new DateTime(2026, 3, 20, 17, 0, 0), (DateTime)accepted.Finish);
                // The rejected task keeps its project values of 100 percent and a blank Text1.
                Assert.Equal(100.0, (double)rejected.PercentComplete);
                Assert.Equal("", rejected.GetField(MSProject.PjField.pjTaskText1));
                Assert.Equal(10.0, (double)created.PercentComplete);
                Assert.Equal("Medium", created.GetField(MSProject.PjField.pjTaskText1));
                Assert.Equal("Dana Reyes", created.Assignments.Cast<MSProject.Assignment>().Single().Resource.Name);
                Assert.Equal(0.5, (double)created.Assignments[1].Units);
                Assert.Null(Task(session, "Removed fence"));

                JArray service = session.Service.GetTasks(PlanId);
                JToken survey = Service(service, "Survey pier"), decking = Service(service, "Replace decking"), piles = Service(service, "Inspect piles");
                // Rejected and accepted updates are both cleared after saving. The rejected task
                // takes the project's 100, and the accepted one keeps 60 and the new end date.
                Assert.Null(survey["StatusUpdate"]);
                Assert.Equal("100", (string)survey["Fields"]["PercentComplete"]);
                Assert.Null(decking["StatusUpdate"]);
                Assert.Equal("60", (string)decking["Fields"]["PercentComplete"]);
                Assert.Equal("2026-03-20T12:00:00", (string)decking["Fields"]["EndDate"]);
                Assert.Null(piles["StatusUpdate"]);
                // The created task's project guid is written back in lower case as its taskUID.
                Assert.Equal(created.Guid.ToLower(), (string)piles["Fields"]["taskUID"]);
                Assert.NotNull(Service(service, "Removed fence")["StatusUpdate"]);
            }
        }

        /// <summary>
        /// Direction 0 leaves Text2 empty, while direction 1 brings the value back. The mapped
        /// value "P2|In progress" arrives as "P2", the part before the bar.
        /// </summary>
        [Theory]
        [InlineData(0, "")]
        [InlineData(1, "P2")]
        public void UpdateBringsBackOnlyFieldsMappedTowardsTheProjectAndAProgressBucketAsItsCode(int direction, string text2)
        {
            using (var session = new AddInSession(data =>
            {
                JObject group = (JObject)data["Groups"][0];
                ((JArray)group["TaskFields"]).Add(new JObject { ["InternalName"] = "Progress", ["DisplayName"] = "Progress", ["ColumnType"] = 11 });
                ((JArray)group["ConnectorApp"]["FieldMapping"]).Add(new JObject { ["RenriVioField"] = "Progress", ["MPPField"] = "Text2", ["Direction"] = direction });
                Tasks(data)[1]["StatusUpdate"]["Fields"]["Progress"] = "P2|In progress";
            }))
            {
                session.Service.SetTrial(GroupId, true);
                UpdateAndSave(session, null);
                Assert.Equal(text2, Task(session, "Replace decking").GetField(MSProject.PjField.pjTaskText2));
                // Percent complete is brought back regardless of the extra mapping's direction.
                Assert.Equal(60.0, (double)Task(session, "Replace decking").PercentComplete);
            }
        }

        /// <summary>Dates go back in the regional format whatever the display language; a task's guid matches in any case, once.</summary>
        [Fact]
        public void UpdateWritesDatesInTheRegionalFormatAndMatchesTaskGuidsInAnyCase()
        {
            // Both cultures are saved and restored in finally so later tests run unaffected. en-US
            // and en-GB order day and month differently, so a date written with the display
            // culture would shift.
            CultureInfo regional = CultureInfo.CurrentCulture, display = CultureInfo.CurrentUICulture;
            CultureInfo.CurrentCulture = new CultureInfo("en-US");
            CultureInfo.CurrentUICulture = new CultureInfo("en-GB");
            try
            {
                // Two project tasks get the same upper-case guid. Only the first is expected to
                // match its service task, and the duplicate keeps 0 percent.
                using (var session = new AddInSession(editProject: project =>
                    project["Tasks"][2]["Guid"] = project["Tasks"][3]["Guid"] = "F0E1D2C3-B4A5-4968-8776-655443322102"))
                {
                    session.Service.SetTrial(GroupId, true);
                    UpdateAndSave(session, null);
                    Assert.Equal(new DateTime(2026, 3, 20, 17, 0, 0), (DateTime)Task(session, "Replace decking").Finish);
                    Assert.Equal(0.0, (double)Task(session, "Paint railings").PercentComplete);
                }
            }
            finally
            {
                CultureInfo.CurrentCulture = regional;
                CultureInfo.CurrentUICulture = display;
            }
        }

        /// <summary>A row's details mark the values that change; no resources on either side is no change.</summary>
        [Fact]
        public void TaskChangesDetailsMarkOnlyChangedValues()
        {
            // Both sides lose their assignments, so Resources must not be marked as a change.
            using (var session = new AddInSession(data => Tasks(data)[1]["Assignments"] = new JArray(), project => project["Tasks"][2]["Assignments"] = new JArray()))
            {
                session.Service.SetTrial(GroupId, true);
                string[] marked = null;
                session.Click("Update_Synch",
                    ("Update Tasks", form => form.BeginInvoke(new Action(() =>
                    {
                        DataGridView grid = Find<DataGridView>(form).Single();
                        grid.CurrentCell = grid.Rows[0].Cells["Task Name"];
                        typeof(DataGridView).GetMethod("OnCellContentDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance)
                            .Invoke(grid, new object[] { new DataGridViewCellEventArgs(grid.CurrentCell.ColumnIndex, 0) });
                    }))),
                    ("Task Changes Details", form =>
                    {
                        DataGridView grid = Find<DataGridView>(form).Single();
                        // Reading a formatted value raises the dialog's CellFormatting, which marks the rows.
                        marked = grid.Rows.Cast<DataGridViewRow>().Where(r => r.Cells[1].FormattedValue != null && r.DefaultCellStyle.BackColor == Color.Yellow)
                            .Select(r => (string)r.Cells[0].Value).ToArray();
                        // Closing the details returns control to Update Tasks, which the next pair
                        // then closes.
                        form.Close();
                    }),
                    ("Update Tasks", form => form.Close()));
                // Only these three rows are expected to be marked, in grid order.
                Assert.Equal(new[] { "Finish", "PercentComplete", "Text1" }, marked);
            }
        }

        [Fact]
        public void UpdateWithoutATaskWorkTypeHasNothingToBringBack()
        {
            // With the group's first work type removed, the update list is expected to be empty
            // and only the message dialog to appear.
            using (var session = new AddInSession(data => data["Groups"][0]["WorkTypes"][0].Remove()))
            {
                session.Service.SetTrial(GroupId, true);
                session.Click("Update_Synch", ("Update Tasks", Press("OK")));
                Assert.Contains("no tasks to be updated", session.Messages[0]);
            }
        }

        [Fact]
        public void StartOffersANewerInstallerAndDownloadOpensItsAddress()
        {
            const string download = "http://127.0.0.1:5123/installer/download";
            // The recorder is set up before the session because the update prompt is answered
            // while the session is being created.
            string opened = RecordOpening(download);
            // Raising the installer's Update version part makes it newer than the installed 1.0.0,
            // so Download is offered.
            using (var session = new AddInSession(data => data["Installer"]["Version"]["Update"] = 1, null, true,
                ("Download Update", Press("Download"))))
            {
                AssertOpened(opened, download);
            }
        }

        /// <summary>
        /// The first plan of the first group on the service side.
        /// </summary>
        private static JArray Tasks(JObject data) => (JArray)data["Groups"][0]["Plans"][0]["Tasks"];

        /// <summary>
        /// Wraps fields as a status update with HasUpdates set.
        /// </summary>
        private static JObject Pending(JObject fields) => new JObject { ["HasUpdates"] = true, ["Fields"] = fields };

        /// <summary>
        /// Each call gets a new random id. A null taskUID leaves the field out, which marks the
        /// task as new to the project.
        /// </summary>
        private static JObject ServiceTask(string name, string taskUid, JObject update)
        {
            var fields = new JObject();
            if (taskUid != null)
            {
                fields["taskUID"] = taskUid;
            }
            return new JObject
            {
                ["id"] = Guid.NewGuid().ToString(), ["Name"] = name, ["WorkTypeId"] = "a3f1c5d7-2b4e-4a6c-8d0e-1f3a5c7e9b21",
                ["Fields"] = fields, ["StatusUpdate"] = Pending(update)
            };
        }

        // Rejects the row named reject, accepts every other row listed, and presses Update.
        private static void Decide(Form form, string reject)
        {
            // The dialog must hold exactly one grid, or Single throws.
            DataGridView grid = Find<DataGridView>(form).Single();
            foreach (DataGridViewRow row in grid.Rows)
            {
                // Every listed row gets exactly one of its Reject or Select boxes ticked.
                row.Cells[(string)row.Cells["Task Name"].Value == reject ? "Reject" : "Select"].Value = true;
            }
            Press("Update")(form);
        }

        // Runs Update with those decisions, declines the republish and saves, which sends the approvals.
        private static void UpdateAndSave(AddInSession session, string reject)
        {
            // The scripted captions also close the progress dialog that follows the update.
            session.Click("Update_Synch",
                ("Update Tasks", form => Decide(form, reject)),
                ("Update Task Progress", Press("Close")),
                ("Republish Tasks", Press("No")));
            session.App.FileSave();
        }

        /// <summary>
        /// Blank rows in a Project task collection come back as null, hence the guard. A missing
        /// name yields null rather than throwing.
        /// </summary>
        private static MSProject.Task Task(AddInSession session, string name) =>
            session.App.ActiveProject.Tasks.Cast<MSProject.Task>().FirstOrDefault(t => t != null && t.Name == name);

        /// <summary>
        /// Single throws if the name is missing or repeated among the service tasks.
        /// </summary>
        private static JToken Service(JArray tasks, string name) => tasks.Single(t => (string)t["Name"] == name);
    }
}
