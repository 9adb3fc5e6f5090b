/*
 * Clicks ribbon buttons through an AddInSession and checks what each click leaves behind: document
 * properties on the project, tasks on the service, the message shown or the page opened. Each
 * Click call takes the button id, then caption and handler pairs that answer the dialogs the
 * button raises.
 */
using System.Linq;
using Xunit;
using static Project_and_RenriVio_Synch.Tests.AddInSession;

namespace Project_and_RenriVio_Synch.Tests
{
    public class RibbonJobTests
    {
        [Fact]
        public void FirstUsePicksTheInstanceAndStoresItInTheProject()
        {
            // An unlinked project makes Connect start at the instance picker. Cancelling the group
            // list afterwards keeps the chosen instance URL but stores no group id.
            using (var session = new AddInSession(linked: false))
            {
                session.Click("Connect_Synch",
                    ("RenriVio Instance", Press("Select")),
                    ("RenriVio Groups", Press("Cancel")),
                    ("RenriVio Group Connection", Press("OK")));
                Assert.Equal(session.Service.BaseUrl, session.Property("RenriVio Instance URL"));
                Assert.Null(session.Property("RenriVio Config ID"));
            }
        }

        [Fact]
        public void ConnectLinksGroupAndPlan()
        {
            // Seeding the instance URL with the session's port lets Connect skip the instance
            // picker, so the script starts at the group list.
            using (var session = new AddInSession(linked: false, editProject: project =>
                AddProperty((Newtonsoft.Json.Linq.JArray)project["DocumentProperties"], "RenriVio Instance URL", "http://127.0.0.1:" + Port + "/")))
            {
                session.Click("Connect_Synch",
                    ("RenriVio Groups", Pick("Harbor Works", "Ok")),
                    ("RenriVio Group Connection", Press("OK")),
                    ("RenriVio Plans", Pick("Pier Renovation", "Ok")),
                    ("Delete Existing Tasks in RenriVio", Press("Yes")),
                    ("RenriVio Connection", Press("OK")));
                Assert.Equal(GroupId, session.Property("RenriVio Config ID"));
                Assert.Equal("Harbor Works", session.Property("RenriVio Group Name"));
                Assert.Equal(PlanId, session.Property("RenriVio Plan ID"));
                Assert.Equal("Pier Renovation", session.Property("RenriVio Plan Name"));
                // This holds only because the delete prompt above was answered Yes.
                Assert.Empty(session.Service.GetTasks(PlanId));
            }
        }

        [Fact]
        public void AboutShowsInstalledAndAvailableVersion()
        {
            // Setting the installer's minor version to 2 makes the service offer 1.2.0 against the
            // installed 1.0.0. The extra pair closes the Download Update prompt.
            using (var session = new AddInSession(data => data["Installer"]["Version"]["Minor"] = 2, null, true,
                ("Download Update", Press("Close"))))
            {
                session.Click("About_Info", ("RenriVio Add-in Version", Press("OK")));
                Assert.Contains("Installed Version: 1.0.0 (Version 1.2.0 is available)", session.Messages[0]);
            }
        }

        [Fact]
        public void HelpOpensTheHelpPage()
        {
            using (var session = new AddInSession())
            {
                const string help = "https://support.example/hc/en-us/articles/project-connector";
                // The recorder is set up before the click so the address the button opens can be
                // compared afterwards.
                string opened = RecordOpening(help);
                session.Click("Help_Link");
                AssertOpened(opened, help);
            }
        }
    }
}
