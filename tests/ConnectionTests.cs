/*
 * Drives the add-in's ribbon through AddInSession against the in-process service and checks what
 * connecting, opening a plan and synching choices leave behind: document properties, the Text1
 * task field's name and value list, and each resource's Text30. Each test shapes its world by
 * editing the sample service data and the project JSON before the session starts, then answers
 * dialogs by caption in the exact order they must appear. The private helpers at the end build
 * that data and read the value list back out of the Project application.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Newtonsoft.Json.Linq;
using RenriVioServer;
using Xunit;
using static Project_and_RenriVio_Synch.Tests.AddInSession;
using MSProject = Microsoft.Office.Interop.MSProject;

namespace Project_and_RenriVio_Synch.Tests
{
    public class ConnectionTests
    {
        /// <summary>
        /// DockId and DockPlanId are the second group and its only plan that AddDockGroup adds;
        /// WarehouseId is the plan id the reconnect test expects once "Warehouse Fit-out" is
        /// picked.
        /// </summary>
        private const string DockId = "6e2b8f41-9c3a-4d7e-b5f0-1a2c3d4e5f60";
        private const string DockPlanId = "7f3c9a52-0d4b-4e8f-a6b1-2b3c4d5e6f71";
        private const string WarehouseId = "8b3e6d1f-2a7c-4e9b-8d5f-0c4a7e2b9d51";

        /// <summary>Fills the mapped field; a later run on a new service session updates entries by id.</summary>
        [Fact]
        public void SynchChoicesFillsTheMappedFieldAndUpdatesItById()
        {
            using (var session = new AddInSession())
            {
                // Pressing OK on the mapped-field dialog must rename Text1 to "Priority" and fill
                // its value list with each choice's text, with its id kept in the description.
                session.Click("Synch_Choices", ("RenriVio Mapped Choice Fields", Press("OK")));
                Assert.Equal("Priority", session.App.CustomFieldGetName(Text1(session)));
                Assert.Equal(new[] { "High (Id: 1)", "Medium (Id: 2)", "Low (Id: 3)" }, ValueList(session));

                // Renaming choice "1" and adding choice "4" in a fresh service's data imitates a
                // later session. The expected list keeps entry 1 in its place with its new text
                // and appends 4 at the end, so entries are matched by id, not by text.
                JObject data = session.Service.GetState();
                data["Groups"][0]["TaskFields"][3]["Choices"]["1"] = "Urgent";
                data["Groups"][0]["TaskFields"][3]["Choices"]["4"] = "Blocker";
                // The first service is disposed so that the renewed one can listen on the same
                // Port.
                session.Service.Dispose();
                using (var renewed = new RenriVioService(Port, data))
                {
                    renewed.Start();
                    session.Click("Synch_Choices", ("RenriVio Mapped Choice Fields", Press("OK")));
                }
                // The value list lives in the project, so it can be read after the renewed service
                // is gone.
                Assert.Equal(new[] { "Urgent (Id: 1)", "Medium (Id: 2)", "Low (Id: 3)", "Blocker (Id: 4)" }, ValueList(session));
            }
        }

        [Fact]
        public void OpenPlanOpensTheLinkedPlansGrid()
        {
            using (var session = new AddInSession())
            {
                // The group is put on trial first, as PublishTests.Session does before publishing.
                session.Service.SetTrial(GroupId, true);
                // RecordOpening puts an opener script at this whole address, taken as a relative
                // path, and AssertOpened then expects exactly one logged line naming it.
                string grid = session.Service.BaseUrl + "?PlanId=" + PlanId + "&AppId=00000000-0000-0000-0000-000000000001&ConfigId=" + GroupId + "&GridApp=Details";
                string opened = RecordOpening(grid);
                session.Click("Open_Plan");
                AssertOpened(opened, grid);
            }
        }

        /// <summary>Another group, chosen freely or because the saved one is gone, drops the old group's links and choices.</summary>
        [Theory]
        [InlineData(true, "Would you like to connect to a different group?")]
        [InlineData(false, "you don't have access to this group")]
        public void ChoosingAnotherGroupClearsTheOldGroupsLinks(bool stillMember, string question)
        {
            // AddDockGroup adds "Dock Services"; with stillMember false it also empties the saved
            // group's members. OldGroupLinks gives the project the old group's mapping properties,
            // resource ids and Text1 choices.
            using (var session = new AddInSession(data => AddDockGroup(data, stillMember), OldGroupLinks))
            {
                // The answers must come in this order; the first message box's text, kept in
                // Messages[0], is the question that differs between the two cases.
                session.Click("Connect_Synch",
                    ("RenriVio Connection", Press("Yes")),
                    ("RenriVio Groups", Pick("Dock Services", "Ok")),
                    ("RenriVio Group Connection", Press("OK")),
                    ("RenriVio Plans", Pick("Berth Dredging", "Ok")),
                    ("RenriVio Connection", Press("OK")));
                Assert.Contains(question, session.Messages[0]);
                Assert.Equal(DockId, session.Property("RenriVio Config ID"));
                Assert.Equal("Dock Services", session.Property("RenriVio Group Name"));
                Assert.Equal(DockPlanId, session.Property("RenriVio Plan ID"));
                // Property returns null when no property of that name exists, so these prove the
                // old group's properties are removed. Every resource's Text30 must be cleared, and
                // the value list must hold only the new group's choices 5 and 6, not a merge with
                // High, Medium and Low.
                Assert.Null(session.Property("HasMappedResources"));
                Assert.Null(session.Property("FILTER_Department"));
                Assert.Null(session.Property("FILTER_Skills"));
                Assert.All(session.App.ActiveProject.Resources, r => Assert.Equal("", r.Text30));
                Assert.Equal(new[] { "Rush (Id: 5)", "Normal (Id: 6)" }, ValueList(session));
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ConnectReconnectsAnArchivedOrRemovedPlan(bool archived)
        {
            // Archiving the first plan or removing it from the group both leave the saved plan id
            // unusable, which should lead to the reconnect question.
            using (var session = new AddInSession(data =>
            {
                JObject pier = (JObject)data["Groups"][0]["Plans"][0];
                if (archived) pier["Archived"] = true; else pier.Remove();
            }))
            {
                // No to the first question, Yes to reconnecting, then another plan is picked from
                // the list.
                session.Click("Connect_Synch",
                    ("RenriVio Connection", Press("No")),
                    ("Re-connect Plan to Project", Press("Yes")),
                    ("RenriVio Plans", Pick("Warehouse Fit-out", "Ok")));
                Assert.Equal(WarehouseId, session.Property("RenriVio Plan ID"));
                Assert.Equal("Warehouse Fit-out", session.Property("RenriVio Plan Name"));
            }
        }

        /// <summary>No group for the user, or only archived plans: a warning and no link.</summary>
        [Fact]
        public void EmptyGroupOrPlanListLinksNothing()
        {
            // An empty Members list leaves the user in no group. KeepProperties(1) keeps only the
            // first property, the instance address, so no group is linked and only one dialog
            // appears.
            using (var session = new AddInSession(data => data["Groups"][0]["Members"] = new JArray(), KeepProperties(1)))
            {
                session.Click("Connect_Synch", ("RenriVio Group Connection", Press("OK")));
                Assert.Contains("no group(s) available", session.Messages[0]);
                Assert.Null(session.Property("RenriVio Config ID"));
            }
            // With every plan archived and three properties kept, the group stays linked but the
            // plan is not, so connecting reaches the plan step; its warning is the second dialog,
            // Messages[1].
            using (var session = new AddInSession(data => data["Groups"][0]["Plans"].ToList().ForEach(p => p["Archived"] = true), KeepProperties(3)))
            {
                session.Click("Connect_Synch",
                    ("RenriVio Connection", Press("No")),
                    ("RenriVio Plan Connection", Press("OK")));
                Assert.Contains("no plans to select", session.Messages[1]);
                Assert.Null(session.Property("RenriVio Plan ID"));
            }
        }

        private static void AddDockGroup(JObject data, bool stillMember)
        {
            JObject harbor = (JObject)data["Groups"][0];
            // DeepClone gives the new group its own copies of members, fields and the rest, so
            // emptying Harbor's members below does not touch Dock's.
            JObject dock = (JObject)harbor.DeepClone();
            dock["Id"] = DockId;
            dock["AccountName"] = "Dock Services";
            dock["TaskFields"][3]["Choices"] = new JObject { ["5"] = "Rush", ["6"] = "Normal" };
            dock["Plans"] = new JArray(new JObject { ["id"] = DockPlanId, ["Name"] = "Berth Dredging", ["Tasks"] = new JArray() });
            ((JArray)data["Groups"]).Add(dock);
            if (!stillMember) harbor["Members"] = new JArray();
        }

        private static void OldGroupLinks(JObject project)
        {
            AddProperty((JArray)project["DocumentProperties"], "HasMappedResources", "true");
            AddProperty((JArray)project["DocumentProperties"], "FILTER_Department", "1");
            AddProperty((JArray)project["DocumentProperties"], "FILTER_Skills", "2");
            foreach (JObject resource in project["Resources"])
            {
                // Each resource gets the same linked resource id, which switching groups must
                // clear.
                resource["Text30"] = "5e0b7c1a-3f2d-4c8e-9a61-0d2f4b6a8c01";
            }
            // Descriptions use the "(Id: n)" form the add-in writes, giving High, Medium and Low
            // ids 1 to 3.
            var values = new JArray(new[] { "High", "Medium", "Low" }.Select((v, i) => new JObject { ["Value"] = v, ["Description"] = $"(Id: {i + 1})" }));
            project["CustomFields"] = new JArray(new JObject { ["Field"] = "Text1", ["Name"] = "Priority", ["ValueList"] = true, ["Values"] = values });
        }

        private static Action<JObject> KeepProperties(int count)
        {
            // ToList takes the extra properties out of the array before any is removed, so removal
            // cannot disturb the enumeration; KeepProperties(3) on five properties removes the
            // last two.
            return project => ((JArray)project["DocumentProperties"]).Skip(count).ToList().ForEach(p => p.Remove());
        }

        private static MSProject.PjCustomField Text1(AddInSession session)
        {
            return (MSProject.PjCustomField)session.App.FieldNameToFieldConstant("Text1", MSProject.PjFieldType.pjTask);
        }

        /// <summary>
        /// Reads items from 1 upward until the application throws a COMException past the last one,
        /// which is the loop's only exit; each entry is value, a space and description, such as
        /// "High (Id: 1)". An empty list yields an empty array.
        /// </summary>
        private static string[] ValueList(AddInSession session)
        {
            var entries = new List<string>();
            try
            {
                for (int i = 1; ; i++)
                {
                    entries.Add(session.App.CustomFieldValueListGetItem(Text1(session), MSProject.PjValueListItem.pjValueListValue, i) + " "
                        + session.App.CustomFieldValueListGetItem(Text1(session), MSProject.PjValueListItem.pjValueListDescription, i));
                }
            }
            catch (COMException)
            {
            }
            return entries.ToArray();
        }
    }
}
