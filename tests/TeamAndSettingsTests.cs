/*
 * Exercises the Build Team resource-mapping dialog and the Settings dialog. The Project builder
 * edits the seeded project JSON: it links the second resource to Crane, adds one resource known
 * only by email and one holding Lee's id, and appends document properties. Row and Text30 read the
 * mapping grid and, after the dialog closes, the live project's Text30 field, which holds each
 * resource's service id. Settings is not scripted like the other dialogs; it is found among
 * Application.OpenForms after the click returns.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using Xunit;
using static Project_and_RenriVio_Synch.Tests.AddInSession;

namespace Project_and_RenriVio_Synch.Tests
{
    public class TeamAndSettingsTests
    {
        private const string Dana = "5e0b7c1a-3f2d-4c8e-9a61-0d2f4b6a8c01", Sam = "7a2c9e4b-1d3f-4e5a-8b7c-9d0e1f2a3b02";
        private const string Crane = "9b4d1f6c-2e8a-4b3c-9d5e-6f7a8b9c0d03", Lee = "3c8e5a1d-7f2b-4d9c-8a6e-1b3d5f7a9c04";

        /// <summary>
        /// The arguments are flat name, value pairs, so the count must be even or properties[i + 1]
        /// runs past the end.
        /// </summary>
        private static Action<JObject> Project(params string[] properties)
        {
            return project =>
            {
                var resources = (JArray)project["Resources"];
                // This pre-existing link is expected to survive mapping untouched.
                resources[1]["Text30"] = Crane;
                // This resource has only an email address. The mapping test expects it to receive
                // Sam's id, matching the address shown in Sam's option.
                resources.Add(new JObject { ["Name"] = "Samuel Ortiz", ["EMailAddress"] = "sam.ortiz@example.test" });
                // This id is expected to be cleared to an empty string after mapping.
                resources.Add(new JObject { ["Name"] = "Pat Lane", ["Text30"] = Lee });
                for (int i = 0; i < properties.Length; i += 2)
                {
                    AddProperty((JArray)project["DocumentProperties"], properties[i], properties[i + 1]);
                }
            };
        }

        private static DataGridViewRow Row(Form form, string resource)
        {
            // Column 0 holds the project resource name and column 1 the chosen service resource.
            // First throws if the name is not listed.
            return ((FormMapResources2)form).dataGridView1.Rows.Cast<DataGridViewRow>().First(r => (string)r.Cells[0].Value == resource);
        }

        private static string Text30(AddInSession session, string resource)
        {
            return session.App.ActiveProject.Resources.Cast<Microsoft.Office.Interop.MSProject.Resource>().First(r => r.Name == resource).Text30;
        }

        [Fact]
        public void MapResourcesWritesTheChosenServiceResources()
        {
            using (var session = new AddInSession(editProject: Project()))
            {
                session.Service.SetTrial(GroupId, true);
                session.Click("Map_Resources", ("Build Team", form =>
                {
                    // Options read "Name (email)", and this reassigns Dana Reyes to Sam.
                    Row(form, "Dana Reyes").Cells[1].Value = "Sam Ortiz (sam.ortiz@example.test)";
                    Press("Ok")(form);
                }));
                Assert.Equal(Sam, Text30(session, "Dana Reyes"));
                Assert.Equal(Crane, Text30(session, "Sam Ortiz"));
                Assert.Equal(Sam, Text30(session, "Samuel Ortiz"));
                Assert.Equal("", Text30(session, "Pat Lane"));
                // Confirming the dialog marks the project as mapped but leaves the Show Map
                // Resources property unset.
                Assert.Equal("true", session.Property("HasMappedResources"));
                Assert.Null(session.Property("Show Map Resources"));
            }
        }

        /// <summary>
        /// Cases: no saved filter, then Department "Field Crew" offers Sam Ortiz and Crane. A saved
        /// Engineering filter replaced by Skills "3" offers Sam Ortiz only. A saved Engineering
        /// filter left alone offers Dana Reyes only, so the saved value is applied when the dialog
        /// opens.
        /// </summary>
        [Theory]
        [InlineData(null, "Department", "Field Crew", "Sam Ortiz|Crane")]
        [InlineData("Engineering", "Skills", "3", "Sam Ortiz")]
        [InlineData("Engineering", null, null, "Dana Reyes")]
        public void BuildTeamFilterNarrowsTheOfferedResourcesAndIsKept(string saved, string field, string text, string offered)
        {
            using (var session = new AddInSession(editProject: saved == null ? Project() : Project("FILTER_Department", saved)))
            {
                session.Service.SetTrial(GroupId, true);
                string shown = null;
                session.Click("Map_Resources", ("Build Team", form =>
                {
                    var team = (FormMapResources2)form;
                    if (field != null)
                    {
                        team.comboBox1.SelectedItem = field;
                        // The value box is a fixed list for some fields and free text for others,
                        // so the value is set through SelectedItem or Text to match.
                        if (team.comboBox2.DropDownStyle == ComboBoxStyle.DropDownList)
                        {
                            team.comboBox2.SelectedItem = text;
                        }
                        else
                        {
                            team.comboBox2.Text = text;
                        }
                        team.button1.PerformClick();
                    }
                    shown = string.Join("|", ((DataGridViewComboBoxCell)Row(form, "Pat Lane").Cells[1]).Items.Cast<string>().Skip(1).Select(x => x.Substring(0, x.IndexOf(" ("))));
                    Press("Ok")(form);
                }));
                Assert.Equal(offered, shown);
                // The filter is stored under FILTER_ plus the field name. With no new filter the
                // Department key keeps the saved value.
                Assert.Equal(text ?? saved, session.Property("FILTER_" + (field ?? "Department")));
                // Choosing Skills clears FILTER_Department, so case two ends with FILTER_Skills
                // "3" and FILTER_Department null.
                Assert.Equal(field == "Skills" ? null : text ?? saved, session.Property("FILTER_Department"));
            }
        }

        [Fact]
        public void BuildTeamBeforePublishingCanBeTurnedOff()
        {
            using (var session = new AddInSession(editProject: Project()))
            {
                session.Service.SetTrial(GroupId, true);
                session.Click("Publish_Synch",
                    ("RenriVio Update", Press("No")),
                    ("Build Team", form =>
                    {
                        ((FormMapResources2)form).checkBox1.Checked = true;
                        Press("Publish")(form);
                    }),
                    ("RenriVio Publish", Press("OK")));
                // Ticking checkBox1 in Build Team stores Show Map Resources as "false".
                Assert.Equal("false", session.Property("Show Map Resources"));
                Assert.Equal("true", session.Property("HasMappedResources"));
                // This second publish omits Build Team from the script, since the stored "false"
                // is expected to keep it from appearing.
                session.Click("Publish_Synch", ("RenriVio Update", Press("No")), ("RenriVio Publish", Press("OK")));
            }
        }

        [Theory]
        [InlineData(null, "true", null, "true")]
        public void SettingsShowAndSaveTheProjectsProperties(string showMap, string noCalendarPublish, string noCalendarUpdate, string costTables)
        {
            string[] names = { "Show Map Resources", "No Calendar Import on Publish", "No Calendar Import on Update", "Synch Cost Tables" };
            string[] values = { showMap, noCalendarPublish, noCalendarUpdate, costTables };
            // Expected box states come from the property values. Show Map Resources is ticked when
            // the property is absent, the calendar-on-update box whenever the property is present,
            // and the other two only for "true". The inline case gives true, true, false, true.
            bool[] shown = { showMap == null, noCalendarPublish == "true", noCalendarUpdate != null, costTables == "true" };
            using (var session = new AddInSession(editProject: project =>
            {
                for (int i = 0; i < names.Length; i++)
                {
                    // A null value leaves the property out of the project entirely.
                    if (values[i] != null)
                    {
                        AddProperty((JArray)project["DocumentProperties"], names[i], values[i]);
                    }
                }
            }))
            {
                session.Click("System_Settings");
                // Single throws unless exactly one open form is titled Settings.
                var settings = (FormSystemSettings)Application.OpenForms.Cast<Form>().Single(f => f.Text == "Settings");
                CheckBox[] boxes = { settings.checkBox1, settings.checkBox2, settings.checkBox3, settings.checkBox4 };
                Assert.Equal(shown, boxes.Select(b => b.Checked));
                foreach (CheckBox box in boxes)
                {
                    // Every box is flipped, so the saved values must be the inverse of the shown
                    // states.
                    box.Checked = !box.Checked;
                }
                settings.button1.PerformClick();
                // Each box is saved as "true" or "false". The inline case therefore expects
                // "true", "false", "true", "false".
                Assert.Equal(shown.Select(s => s ? "false" : "true"), names.Select(session.Property));
                // button1 both saves and closes the form.
                Assert.DoesNotContain(settings, Application.OpenForms.Cast<Form>());
            }
        }

        [Fact]
        public void SettingsChecksForUpdates()
        {
            using (var session = new AddInSession())
            {
                session.Click("System_Settings");
                var settings = (FormSystemSettings)Application.OpenForms.Cast<Form>().Single(f => f.Text == "Settings");
                // Run performs the update check while answering the version dialog it raises.
                session.Run(() => settings.button3.PerformClick(), ("RenriVio Add-in Version", Press("OK")));
                // The default installer data offers nothing newer than 1.0.0.
                Assert.Equal("This app is already up to date. (V1.0.0)", session.Messages[0]);
            }
        }
    }
}
