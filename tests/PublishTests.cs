/*
 * Publishes the sample project through the ribbon and checks what the service then holds for the
 * plan: tasks, parents, links, assignments, fields and calendars, plus the publish process id kept
 * in the project. Session starts an AddInSession with the group on trial. Publish clicks
 * Publish_Synch, answering Update first, any extra dialogs next and Done last, then Finished polls
 * the service until its last process reports 100 percent. Tasks, Links and Assignments turn the
 * service's JSON into name-keyed dictionaries or sorted strings, so each assertion compares
 * compact text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Office.Interop.MSProject;
using Newtonsoft.Json.Linq;
using Xunit;
using static Project_and_RenriVio_Synch.Tests.AddInSession;
using Application = System.Windows.Forms.Application;

namespace Project_and_RenriVio_Synch.Tests
{
    public class PublishTests
    {
        /// <summary>
        /// Crew is the group calendar CrewCalendar adds; Survey is the id the "Survey pier" task
        /// must keep on a plain publish and lose when the plan's tasks are overwritten. Dana, Sam
        /// and Crane are resource ids used as Text30 values and expected in assignments.
        /// </summary>
        private const string Crew = "6a1e0c3b-5d2f-4e8a-9b7c-3f1d5e7a9c11", Survey = "e1a2b3c4-d5e6-4f70-8192-a3b4c5d6e701";
        private const string Dana = "5e0b7c1a-3f2d-4c8e-9a61-0d2f4b6a8c01", Sam = "7a2c9e4b-1d3f-4e5a-8b7c-9d0e1f2a3b02", Crane = "9b4d1f6c-2e8a-4b3c-9d5e-6f7a8b9c0d03";
        /// <summary>
        /// Every publish here shows the Update dialog, answered No, and ends with the Publish
        /// dialog, answered OK.
        /// </summary>
        private static readonly (string, Action<Form>) Update = ("RenriVio Update", Press("No")), Done = ("RenriVio Publish", Press("OK"));

        [Fact]
        public void PublishSendsTheProjectTasksToThePlan()
        {
            // The Work mapping has Direction 1 and the test expects Work not to be sent, while the
            // import test's Directions 2 and 0 do send Duration and Work. Text1 "High" on the
            // second task comes back as Priority 1, the id of High in the group's choices.
            using (var session = Session(data => Add(data["Groups"][0]["ConnectorApp"]["FieldMapping"], "[{RenriVioField: 'Work', MPPField: 'Work', Direction: 1}]"),
                p => p["Tasks"][1]["Text1"] = "High"))
            {
                // "Build Team" is answered between Update and Done; tests that call NoMap leave
                // this dialog out.
                JObject process = Publish(session, ("Build Team", Press("Publish")));
                Assert.Contains("queued for publish", session.Messages.Last());
                var tasks = Tasks(session);
                JObject survey = tasks["Survey pier"], decking = tasks["Replace decking"], paint = tasks["Paint railings"];
                // The three project tasks plus the summary "Pier Renovation", which must be the
                // parent of each.
                Assert.Equal(4, tasks.Count);
                Assert.Equal(Survey, (string)survey["id"]);
                Assert.All(new[] { survey, decking, paint }, t => Assert.Equal((string)tasks["Pier Renovation"]["id"], (string)t["ParentId"]));
                // Each link reads "from>to type lag unit"; for example "Survey pier>Replace
                // decking 2 0 d" is a type 2 link with no lag, in days.
                Assert.Equal(new[] { "Replace decking>Paint railings 2 1 d", "Survey pier>Replace decking 2 0 d" }, Links(session));
                // Each assignment reads "resource units work quantity cost".
                Assert.Equal(new[] { Dana + " 100 24 0 0", Sam + " 50 40 0 0" }, new[] { survey, decking }.SelectMany(Assignments));
                Assert.Equal("2026-03-02T08:00:00 2026-03-04T17:00:00 100% 1", string.Join(" ", new[] { "StartDate", "EndDate", "PercentComplete", "Priority" }.Select(f => survey["Fields"][f])));
                Assert.Null(survey["Fields"]["Work"]);
                Assert.Equal((string)process["id"], session.Property("RenriVio Publish Process ID"));
                // The process id must also reach the project file on disk, not only the open
                // project's properties.
                Assert.Contains((string)process["id"], File.ReadAllText(session.ProjectFile));
                Assert.Equal("true", session.Property("HasMappedResources"));
            }
        }

        [Fact]
        public void PublishWithoutLicenceIsRefused()
        {
            using (var session = new AddInSession())
            {
                // Without the trial set by Session, publishing stops at Licensing: no process is
                // created and the service's task keeps its percent complete of 20.
                session.Click("Publish_Synch", ("Licensing", Press("OK")));
                Assert.Contains("license to publish", session.Messages[0]);
                Assert.Null(session.Service.GetState()["Processes"]);
                Assert.Equal("20", (string)Tasks(session)["Replace decking"]["Fields"]["PercentComplete"]);
                Assert.Null(session.Property("RenriVio Publish Process ID"));
            }
        }

        [Fact]
        public void PublishToANewlyChosenPlanAsksBeforeOverwritingItsTasks()
        {
            using (var session = Session(editProject: p =>
            {
                // Keeping three properties drops the plan id and name, so publishing first asks
                // for a plan.
                p["DocumentProperties"] = new JArray(p["DocumentProperties"].Take(3));
                NoMap(p);
            }))
            {
                var plan = ("RenriVio Plans", Pick("Pier Renovation", "Publish"));
                // Cancel at the overwrite question must leave no process and the plan id property
                // empty.
                session.Click("Publish_Synch", plan, Update, ("Overwrite RenriVio Tasks", Press("Cancel")));
                Assert.Null(session.Service.GetState()["Processes"]);
                Assert.Equal("", session.Property("RenriVio Plan ID"));
                // Yes replaces the plan's tasks with new ones, so "Survey pier" then has an id
                // other than Survey.
                session.Click("Publish_Synch", plan, Update, ("Overwrite RenriVio Tasks", Press("Yes")), Done);
                Finished(session);
                Assert.Equal(PlanId, session.Property("RenriVio Plan ID"));
                Assert.Equal(4, Tasks(session).Count);
                Assert.NotEqual(Survey, (string)Tasks(session)["Survey pier"]["id"]);
            }
        }

        [Fact]
        public void PublishInfoShowsThePublishProcess()
        {
            using (var session = Session(editProject: NoMap))
            {
                // Before any publish, the information dialog only asks the user to publish.
                session.Click("Publish_Progress_Info", ("RenriVio Publish Progress", Press("OK")));
                Assert.Contains("please publish tasks", session.Messages[0]);
                // Each publish step is slowed to 300 ms so the information form opens while
                // publishing is under way and its label is not yet at 100%.
                session.Service.PublishStepDelay = TimeSpan.FromMilliseconds(300);
                session.Click("Publish_Synch", Update, Done);
                const string shown = "Most Recent Publish Information|Progress: 100%|Publish completed: 4 tasks published";
                session.Click("Publish_Progress_Info");
                var form = Application.OpenForms.OfType<FormPublishInformation>().Single();
                Assert.NotEqual("Progress: 100%", form.label2.Text);
                // The form updates on the UI thread, so events are pumped every 20 ms until the
                // bar reaches 100 or ten seconds pass; reopening must then show the same final
                // text and a publish date.
                for (DateTime until = DateTime.Now.AddSeconds(10); form.progressBar1.Value < 100 && DateTime.Now < until; Thread.Sleep(20))
                {
                    Application.DoEvents();
                }
                Assert.Equal(shown, $"{form.Text}|{form.label2.Text}|{form.textBox1.Text}");
                form.Close();
                session.Click("Publish_Progress_Info");
                form = Application.OpenForms.OfType<FormPublishInformation>().Single();
                Assert.Equal(shown, $"{form.Text}|{form.label2.Text}|{form.textBox1.Text}");
                Assert.NotEqual("Published on: -", form.label1.Text);
            }
        }

        [Fact]
        public void ImportCarriesLinksParentsAssignmentsConstraintsAndFieldUnits()
        {
            // Duration is mapped with Direction 2 and Work with Direction 0, and both come back in
            // the published fields.
            using (var session = Session(data => Add(data["Groups"][0]["ConnectorApp"]["FieldMapping"],
                "[{RenriVioField: 'Duration', MPPField: 'Duration', Direction: 2}, {RenriVioField: 'Work', MPPField: 'Work', Direction: 0}]"), p =>
            {
                NoMap(p);
                JToken tasks = p["Tasks"];
                // Task numbers start at 1 with the summary first, so Task 2 is "Survey pier". Lags
                // are in minutes: 960 becomes 2 d and -480 becomes -1 d at eight-hour days. The
                // expected links give StartToStart type 0, StartToFinish 1, FinishToStart 2 and
                // FinishToFinish 3.
                tasks[2]["Predecessors"] = JArray.Parse("[{Task: 2, Type: 'pjStartToStart', Lag: 960}]");
                tasks[2]["ConstraintType"] = "pjMFO";
                tasks[2]["ConstraintDate"] = "2026-03-18";
                tasks[3]["Predecessors"] = JArray.Parse("[{Task: 3, Type: 'pjFinishToFinish', Lag: -480}, {Task: 2, Type: 'pjStartToFinish', Lag: 0}]");
                tasks[3]["ConstraintType"] = "pjSNET";
                tasks[3]["ConstraintDate"] = "2026-03-20";
                // Paint railings also gets Crane, a material resource, whose units come back as
                // Quantity 2, and Permit, a cost resource, whose cost comes back as 350.
                Add(tasks[3]["Assignments"], "[{Resource: 3, Units: 2}, {Resource: 4, Cost: 350}]");
                // The inactive "Inspect" is not published, and "Clean up", outlined under it, must
                // come back with no parent.
                Add(tasks, "[{Name: 'Inspect', OutlineLevel: 2, Active: false}, {Name: 'Clean up', OutlineLevel: 3}]");
                p["Resources"][1]["Text30"] = Sam;
                // The second Friday shift ends at 00:00, which the expected Crane segment shows as
                // midnight at the start of the next day.
                p["Calendars"] = JArray.Parse("[{Name: 'Standard', WeekDays: {Friday: {Working: true, Shifts: ['08:00-12:00', '16:00-00:00']}}}]");
                Add(p["Resources"], "[{Name: 'Crane', Type: 'pjResourceTypeMaterial', Text30: '" + Crane + "'}, {Name: 'Permit', Type: 'pjResourceTypeCost', Text30: 'permit'}]");
            }))
            {
                Publish(session);
                var tasks = Tasks(session);
                JObject survey = tasks["Survey pier"], decking = tasks["Replace decking"], paint = tasks["Paint railings"];
                Assert.False(tasks.ContainsKey("Inspect"));
                Assert.Null((string)tasks["Clean up"]["ParentId"]);
                Assert.Equal(new[] { "Replace decking>Paint railings 3 -1 d", "Survey pier>Paint railings 1 0 d", "Survey pier>Replace decking 0 2 d" }, Links(session));
                Assert.Empty(survey["Assignments"]);
                Assert.Equal(new[] { Sam + " 100 24 0 0", Crane + " 0 0 2 0", "permit 0 0 0 350" }, Assignments(paint));
                JToken friday = paint["Assignments"][1]["Segments"][0];
                Assert.Equal("2026-03-20T08:00:00 2026-03-21T00:00:00", $"{friday["Start"]} {friday["Due"]}");
                // Survey pier has no constraint, so it reads "assoonaspossible" with an empty
                // date, leaving two spaces.
                Assert.Equal("assoonaspossible  mustfinishon 03/18/2026 17:00:00 startnoearlierthan 03/20/2026 08:00:00",
                    string.Join(" ", new[] { survey, decking, paint }.Select(t => $"{t["Fields"]["constraintType"]} {t["Fields"]["constraintDate"]}")));
                Assert.Equal("3 24", $"{survey["Fields"]["Duration"]} {survey["Fields"]["Work"]}");
            }
        }

        [Fact]
        public void PublishBringsTheGroupCalendarsIntoTheProject()
        {
            // The group's calendar name keeps its first 16 characters plus the id, "Standard
            // (RenriVio)" is created for the second task's calendar, and the Crew calendar takes
            // the group's working week and holidays in place of the project's own exceptions. The
            // expected week works PjWeekday 1 to 5 and rests on 6 and 7, matching WeekendFirstDay
            // 5 and WeekendSecondDay 6.
            using (var session = Session(CrewCalendar, p => CrewProject(p)))
            {
                Publish(session);
                Calendars calendars = session.App.ActiveProject.BaseCalendars;
                Assert.Equal(new[] { "Standard", $"Night Shift Harb ({Crew})", "Standard (RenriVio)" }, calendars.Select(c => c.Name));
                string night = "18:00-22:00,22:30-23:30";
                Assert.Equal($"{night} {night} {night} {night} {night} - -|2026-04-06 Easter Monday 2026-06-01 Crew Day", Describe(calendars[2]));
                Assert.Equal($"{Crew} General ", string.Join(" ", new[] { "Survey pier", "Replace decking", "Paint railings" }.Select(n => Tasks(session)[n]["Fields"]["CalendarId"])));
            }
        }

        [Fact]
        public void NoCalendarImportOnPublishLeavesTheCalendarsAlone()
        {
            // With "No Calendar Import on Publish" set, the project's calendars stay as they were
            // and no task is sent a CalendarId.
            using (var session = Session(CrewCalendar, p => AddProperty(CrewProject(p), "No Calendar Import on Publish", "true")))
            {
                Publish(session);
                Assert.Equal(new[] { "Standard", $"Crew ({Crew})" }, session.App.ActiveProject.BaseCalendars.Select(c => c.Name));
                Assert.Null(Tasks(session)["Survey pier"]["Fields"]["CalendarId"]);
            }
        }

        private static AddInSession Session(Action<JObject> editData = null, Action<JObject> editProject = null)
        {
            var session = new AddInSession(editData, editProject);
            // The trial lets publishing pass the licence check.
            session.Service.SetTrial(GroupId, true);
            return session;
        }

        private static void NoMap(JObject project) => AddProperty((JArray)project["DocumentProperties"], "Show Map Resources", "false");

        private static JObject Publish(AddInSession session, params (string, Action<Form>)[] answers)
        {
            session.Click("Publish_Synch", new[] { Update }.Concat(answers).Append(Done).ToArray());
            return Finished(session);
        }

        private static JObject Finished(AddInSession session)
        {
            JObject process = null;
            // Polls up to 200 times, 50 ms apart, for about ten seconds; it returns null if no
            // process appears, or the last process read if none reached 100 in time.
            for (int i = 0; i < 200 && (int?)process?["PercentComplete"] != 100; i++, Thread.Sleep(50))
            {
                process = session.Service.GetState()["Processes"]?.Last as JObject;
            }
            return process;
        }

        /// <summary>
        /// Keyed by task name, so two tasks with the same name would make ToDictionary throw.
        /// </summary>
        private static Dictionary<string, JObject> Tasks(AddInSession session) => session.Service.GetTasks(PlanId).Cast<JObject>().ToDictionary(t => (string)t["Name"]);

        private static IEnumerable<string> Links(AddInSession session)
        {
            // Maps each service task id back to its name so links read as task names, sorted for a
            // stable order.
            var names = Tasks(session).ToDictionary(t => (string)t.Value["id"], t => t.Key);
            return session.Service.GetState()["Groups"][0]["Plans"][0]["Dependencies"].Select(l => $"{names[(string)l["FromId"]]}>{names[(string)l["ToId"]]} {l["Type"]} {l["Lag"]} {l["LagUnit"]}").OrderBy(l => l);
        }

        private static IEnumerable<string> Assignments(JObject task) => task["Assignments"].Select(a => $"{a["ResourceId"]} {a["Units"]} {a["Work"]} {a["Quantity"]} {a["Cost"]}");

        private static void Add(JToken array, string items)
        {
            // Newtonsoft's parser accepts the loose JSON used here, unquoted names and single
            // quotes, and each item is appended to the given array in place.
            foreach (JToken item in JArray.Parse(items))
            {
                ((JArray)array).Add(item);
            }
        }

        private static void CrewCalendar(JObject data) => Add(data["Groups"][0]["Calendars"], "[{Id: '" + Crew + "', Name: 'Night Shift Harbour Crew', WeekendsAreWorkdays: false, " +
            "WeekendFirstDay: 5, WeekendSecondDay: 6, DefaultAvailability: ['18:00-22:00', '22:30-23:30'], Days: {rows: [{Date: '2026-04-06', Name: 'Easter Monday'}, {Date: '2026-06-01', Name: 'Crew Day'}]}}]");

        private static JArray CrewProject(JObject project)
        {
            // The project gets its own Crew calendar with two exceptions, the second task uses it
            // and the third names a calendar the project lacks. The property array is returned so
            // a caller can add a property, as the no-import test does.
            project["Calendars"] = JArray.Parse("[{Name: 'Standard'}, {Name: 'Crew (" + Crew + ")', Exceptions: [{Start: '2026-04-06', Finish: '2026-04-06', Name: 'Easter'}, " +
                "{Start: '2026-05-01', Finish: '2026-05-01', Name: 'May Day'}]}]");
            project["Tasks"][1]["Calendar"] = "Crew (" + Crew + ")";
            project["Tasks"][2]["Calendar"] = "Standard (RenriVio)";
            NoMap(project);
            return (JArray)project["DocumentProperties"];
        }

        /// <summary>
        /// For PjWeekday 1 to 7 it writes "-" for a day off, or the shifts with a start joined by
        /// commas; after a "|" come the exceptions as date and name.
        /// </summary>
        private static string Describe(Calendar calendar) => string.Join(" ", Enumerable.Range(1, 7).Select(d => calendar.WeekDays[(PjWeekday)d]).Select(w => !w.get_Working() ? "-"
            : string.Join(",", new[] { w.Shift1, w.Shift2, w.Shift3, w.Shift4, w.Shift5 }.Where(s => s.Start != null).Select(s => $"{s.Start}-{s.Finish}"))))
            + "|" + string.Join(" ", calendar.Exceptions.Select(e => $"{e.Start:yyyy-MM-dd} {e.Name}"));
    }
}
