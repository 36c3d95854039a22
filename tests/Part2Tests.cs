/*
 * Runs each activity of the SCCMCliCtrSCO pack through Clients.Run against the same kind of XML
 * computer files as Part1Tests, then checks the published values and the instances left in each
 * file. Unlike part 1, this part publishes typed values, such as an int port, a uint cache size
 * and DateTime patch dates. It also reports some failures as ActivityWarning, which the tests
 * catch by type. Each test names its own computer or DDR file, and theories add the case's data to
 * the name, so no two cases share a file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.SystemCenter.Orchestrator.Integration;
using Xunit;

namespace Tests
{
    // Part 2 (SCCMCliCtrSCO), each activity run through the runbook server stand-in.
    public class Part2Tests
    {
        const string Part = "SCCMCliCtrSCO";

        [Fact]
        public void GetPatchDatesPublishesTheSecondTuesdayAtTheTimeGiven()
        {
            // In that year September starts on a Tuesday, so its second Tuesday is the 8th;
            // October starts on a Thursday, which makes the 13th the next patchday. The Time input
            // sets the hour and minute of both. Without Occurence, no Date_Target is published.
            IDictionary<string, object> published = Clients.Run(Part, "Get Patch Dates", "Year=2026", "Month=9", "Time=22:15");
            Assert.Equal(new DateTime(2026, 9, 8, 22, 15, 0), published["Date_Patchday"]);
            Assert.Equal(new DateTime(2026, 10, 13, 22, 15, 0), published["Date_PatchdayNext"]);
            Assert.False(published.ContainsKey("Date_Target"));
        }

        [Theory]
        [InlineData(2020, 12, "fourth", "Monday", "2021-01-04", "2021-02-08", true)]
        [InlineData(2099, 3, "second", "Saturday", "2099-03-21", "2099-03-21", false)]
        public void GetPatchDatesCountsTheTargetFromThePatchday(int year, int month, string occurence, string weekday, string target, string targetNext, bool isPast)
        {
            // The target is the given occurrence of the weekday, counted after the patchday. In
            // the first case the December patchday is the 8th, and the Mondays after it fall on
            // the 14th, 21st, 28th and then the 4th of January, the fourth. Once a target has
            // passed, Date_TargetNext is counted from the next month's patchday. In the second
            // case the target is still ahead, so both values are the same Saturday: the 21st,
            // after a patchday on the 10th. No Time is given, so the expected values are at
            // midnight.
            IDictionary<string, object> published = Clients.Run(Part, "Get Patch Dates", "Year=" + year, "Month=" + month, "Occurence=" + occurence, "Weekday=" + weekday);
            Assert.Equal(DateTime.Parse(target), published["Date_Target"]);
            Assert.Equal(DateTime.Parse(targetNext), published["Date_TargetNext"]);
            Assert.Equal(isPast, published["Date_isPast"]);
            Assert.Equal(false, published["Date_isTargetToday"]);
        }

        [Fact]
        public void NewComputerDdrWritesTheRecord()
        {
            string file = Path.Combine(Clients.Folder, "ddr20.ddr");
            // SCS-AssetNumber and OS are extra inputs, and OS is written under the property name
            // Operating System Name and Version. Site ABC is expected as both the assigned and the
            // installed site.
            Clients.Run(Part, "New Computer DDR", "SiteCode=abc", "Computer Name=PC20", "TargetFile=" + file,
                "MAC Address=001122aabbcc", "SCS-AssetNumber=A-17", "OS=Windows 7");
            string ddr = File.ReadAllText(file);
            // In the stub DDRFile's DDRPropertyFlagsEnum, 0x6 is IsRequired with IsPropertyMsft,
            // 0x1 is Key and 0x4 is IsPropertyMsft. Part 1 writes the same name and MAC lines with
            // flags 0x4C and 0x8.
            Assert.Contains("Name (flags 0x6, width 16): PC20", ddr);
            Assert.Contains("SMS Assigned Sites (flags 0x1, width 16): ABC", ddr);
            Assert.Contains("SMS Installed Sites (flags 0x1, width 16): ABC", ddr);
            Assert.Contains("MAC Addresses (flags 0x4, width 64): 00:11:22:AA:BB:CC", ddr);
            Assert.Contains("SCS-AssetNumber (flags 0x0, width 64): A-17", ddr);
            Assert.Contains("Operating System Name and Version (flags 0x0, width 64): Windows 7", ddr);
            // The timestamp is written in the sortable form yyyy-MM-ddTHH:mm:ss, whose 19
            // characters give the width. Only the date part is compared, since the time moves on
            // between the write and the check.
            Assert.Contains("SCS-RequestTimeStamp (flags 0x0, width 19): " + DateTime.Now.ToString("yyyy-MM-dd"), ddr);
        }

        [Fact]
        public void AgentPropertiesSetsTheInputsGivenAndPublishesTheAgentsValues()
        {
            string computer = Clients.Make("AP2",
                "<Instance Namespace='ROOT\\ccm' Class='SMS_Client' AssignedSite='OLD' ManagementPoint='mp' ClientId='GUID:1' />",
                "<Instance Namespace='ROOT\\ccm\\SoftMgmtAgent' Class='CacheConfig' Location='C:\\cache' />");
            // Here HTTP Port is set, unlike in part 1. It comes back as the int 8080, while the
            // file keeps the string. Cache Size comes back as a uint, and both sides of
            // Assert.Equal are compared as object, so the expected value needs the u suffix to be
            // equal. The computer's CacheConfig has no Size, so the published size can only come
            // from the input.
            IDictionary<string, object> published = Clients.Run(Part, "Agent Properties", "TargetComputer=" + computer, "SiteCode=NEW", "HTTP Port=8080", "Cache Size=2048", "Internet MP=imp");

            Assert.Equal("NEW", published["SiteCode"]);
            Assert.Equal(8080, published["HTTP Port"]);
            Assert.Equal("mp", published["Assigned MP"]);
            Assert.Equal("imp", published["Internet MP"]);
            Assert.Equal(2048u, published["Cache Size"]);
            Assert.Equal("C:\\cache", published["Cache Path"]);
            Assert.Equal("GUID:1", published["GUID"]);
            Assert.Equal("8080", Clients.Instances(computer, "SMS_Client")[0].Attribute("HttpPort").Value);
        }

        [Fact]
        public void NewServiceWindowAddsALocalWindowOfType6()
        {
            string computer = Clients.Make("SW20");
            // The start is given in a US format with AM/PM, yet the token must match the one part
            // 1 stores for the same start given as yyyy-MM-dd HH:mm. The window type stored is 6.
            IDictionary<string, object> published = Clients.Run(Part, "NewServiceWindow", "TargetComputer=" + computer, "StartDate=12/24/2026 1:30 PM", "HourDuration=2");

            XElement window = Clients.Instances(computer, "CCM_ServiceWindow")[0];
            Assert.Equal(published["ServiceWindowGUID"], window.Attribute("ServiceWindowID").Value);
            Assert.Equal("6", window.Attribute("ServiceWindowType").Value);
            Assert.Equal("79B8CE0010080000", window.Attribute("Schedules").Value);
        }

        [Fact]
        public void DeleteServiceWindowDeletesTheWindowGivenAndWarnsOnAnUnknownOne()
        {
            string computer = Clients.Make("SW21", "<Instance Namespace='ROOT\\ccm\\Policy\\Machine\\RequestedConfig' Class='CCM_ServiceWindow' ServiceWindowID='a' PolicySource='Local' />");
            Clients.Run(Part, "DeleteServiceWindow", "TargetComputer=" + computer, "ServiceWindowGUID=a");
            Assert.Empty(Clients.Instances(computer, "CCM_ServiceWindow"));
            // Deleting a a second time finds nothing, and the stub's DeleteServiceWindow then
            // throws WMIObjectNotFoundException. The run must end in an ActivityWarning instead.
            Assert.Throws<ActivityWarning>(() => Clients.Run(Part, "DeleteServiceWindow", "TargetComputer=" + computer, "ServiceWindowGUID=a"));
        }

        [Theory]
        [InlineData("2", "false")]
        [InlineData("3", "true")]
        [InlineData("7", "true")]
        [InlineData("8", "false")]
        [InlineData("11", "true")]
        public void ApplicationIsRunningWhenOneIsInAnEvaluationStateOfARun(string evaluationState, string running)
        {
            // Each case puts an idle application in state 1 beside one in the state under test.
            // States 3, 7 and 11 count as running, 2 and 8 do not, and the answer is published as
            // the string true or false.
            string computer = Clients.Make("APP" + evaluationState,
                "<Instance Namespace='ROOT\\ccm\\ClientSDK' Class='CCM_Application' Name='Idle' EvaluationState='1' />",
                "<Instance Namespace='ROOT\\ccm\\ClientSDK' Class='CCM_Application' Name='Editor' EvaluationState='" + evaluationState + "' />");
            Assert.Equal(running, Clients.Run(Part, "Applicationis Running", "TargetComputer=" + computer)["AppIsRunning"]);
        }

        [Fact]
        public void ApplicationIsRunningWarnsOnAComputerThatCannotBeReached()
        {
            // Part 1 accepts any exception for an unreachable computer, but this activity must
            // report it as an ActivityWarning.
            Assert.Throws<ActivityWarning>(() => Clients.Run(Part, "Applicationis Running", "TargetComputer=NOWHERE"));
        }

        [Theory]
        [InlineData("HW Inventory", "001")]
        [InlineData("SW Inventory", "002")]
        [InlineData("Heartbeat", "003")]
        [InlineData("Collect Files", "010")]
        [InlineData("Machine Policy", "021")]
        [InlineData("Refresh MP", "023")]
        [InlineData("Location Refresh", "024")]
        [InlineData("Timeout Requests", "025")]
        [InlineData("User Policy", "026")]
        [InlineData("Metering Scan", "031")]
        [InlineData("MSI Source Update", "032")]
        [InlineData("Certificate Maintenance", "051")]
        [InlineData("Update Evaluation", "108")]
        [InlineData("DCM Scan", "110")]
        [InlineData("Update Scan", "113")]
        [InlineData("OOB Discovery", "120")]
        public void TriggerAgentActionTriggersTheActionsSchedule(string action, string schedule)
        {
            // Each action gets its own computer, named after its schedule, so exactly one
            // CCM_Scheduler_History entry may exist after the run. The three digits complete the
            // twelve-digit last group of the schedule ID, for example 001 for HW Inventory. The
            // Action input is published back unchanged.
            string computer = Clients.Make("TA" + schedule);
            Assert.Equal(action, Clients.Run(Part, "Trigger Agent Action", "TargetComputer=" + computer, "Action=" + action)["Action"]);
            List<XElement> history = Clients.Instances(computer, "CCM_Scheduler_History");
            Assert.Equal("{00000000-0000-0000-0000-000000000" + schedule + "}", Assert.Single(history).Attribute("ScheduleID").Value);
        }

        [Fact]
        public void AFullInventoryClearsItsLastStatusFirst()
        {
            string status = "<Instance Namespace='ROOT\\ccm\\InvAgt' Class='InventoryActionStatus' InventoryActionID='{00000000-0000-0000-0000-00000000000";
            // The status template stops eleven zeros into the last group, so appending 1 or 2
            // gives the IDs of the hardware and software inventory schedules. A full hardware run
            // must delete only the hardware status. The software run that follows leaves out Full
            // Inventory, so it must keep its own status.
            string computer = Clients.Make("TAFULL", status + "1}' />", status + "2}' />");
            Clients.Run(Part, "Trigger Agent Action", "TargetComputer=" + computer, "Action=HW Inventory", "Full Inventory=true");
            Assert.Equal("{00000000-0000-0000-0000-000000000002}", Assert.Single(Clients.Instances(computer, "InventoryActionStatus")).Attribute("InventoryActionID").Value);
            Clients.Run(Part, "Trigger Agent Action", "TargetComputer=" + computer, "Action=SW Inventory");
            Assert.Single(Clients.Instances(computer, "InventoryActionStatus"));
        }

        [Theory]
        [InlineData("Delete orphaned cached packages", "ABC00002,0b7c2f5e-3d1a-4c8e-9f61-2a4d5e6f7a8b")]
        [InlineData("Delete all cached packages", "")]
        [InlineData("Delete cached updates", "ABC00001,ABC00002")]
        public void TheCacheActionsDeleteTheirItems(string action, string left)
        {
            // The three action names have 31, 26 and 21 characters, so the length alone gives each
            // case its own computer. Only ABC00001 has a reference count of 0, so it alone counts
            // as orphaned. The GUID content ID is the only one treated as an update.
            string computer = Clients.Make("TACACHE" + action.Length,
                "<Instance Namespace='ROOT\\ccm\\SoftMgmtAgent' Class='CacheInfoEx' ContentId='ABC00001' ReferenceCount='0' />",
                "<Instance Namespace='ROOT\\ccm\\SoftMgmtAgent' Class='CacheInfoEx' ContentId='ABC00002' ReferenceCount='1' />",
                "<Instance Namespace='ROOT\\ccm\\SoftMgmtAgent' Class='CacheInfoEx' ContentId='0b7c2f5e-3d1a-4c8e-9f61-2a4d5e6f7a8b' ReferenceCount='1' />");
            Clients.Run(Part, "Trigger Agent Action", "TargetComputer=" + computer, "Action=" + action);
            Assert.Equal(left, string.Join(",", Clients.Instances(computer, "CacheInfoEx").Select(e => e.Attribute("ContentId").Value)));
        }

        [Fact]
        public void ResetPolicyDeletesThePoliciesFromTheSite()
        {
            string computer = Clients.Make("TARESET",
                "<Instance Namespace='ROOT\\ccm\\Policy\\Machine\\RequestedConfig' Class='CCM_ServiceWindow' ServiceWindowID='site' PolicySource='CcmTaskSequence' />",
                "<Instance Namespace='ROOT\\ccm\\Policy\\Machine\\RequestedConfig' Class='CCM_SoftwareDistribution' PolicySource='SMS:ABC' />",
                "<Instance Namespace='ROOT\\ccm\\Policy\\Machine\\RequestedConfig' Class='CCM_ServiceWindow' ServiceWindowID='local' PolicySource='Local' />");
            // The stub's ResetPolicy deletes only on a hard reset, so this test expects the
            // activity to request one. The task-sequence window and the site's distribution policy
            // must go, and the Local window must stay.
            Clients.Run(Part, "Trigger Agent Action", "TargetComputer=" + computer, "Action=Reset Policy");
            Assert.Equal("local", Assert.Single(Clients.Instances(computer, "CCM_ServiceWindow")).Attribute("ServiceWindowID").Value);
            Assert.Empty(Clients.Instances(computer, "CCM_SoftwareDistribution"));
        }

        [Fact]
        public void UpdateDeploymentHandsEveryMissingUpdateToTheAgent()
        {
            string computer = Clients.Make("UD1",
                "<Instance Namespace='ROOT\\ccm\\ClientSDK' Class='CCM_SoftwareUpdate' ArticleID='1' ComplianceState='0' EvaluationState='0' />",
                "<Instance Namespace='ROOT\\ccm\\ClientSDK' Class='CCM_SoftwareUpdate' ArticleID='2' ComplianceState='1' EvaluationState='0' />",
                "<Instance Namespace='ROOT\\ccm\\ClientSDK' Class='CCM_SoftwareUpdate' ArticleID='3' ComplianceState='0' EvaluationState='0' />");
            // Articles 1 and 3 have ComplianceState 0 and must move to EvaluationState 2. Article
            // 2 is compliant and keeps 0, and the file keeps the articles in their order.
            Clients.Run(Part, "Update Deployment", "TargetComputer=" + computer);
            List<XElement> updates = Clients.Instances(computer, "CCM_SoftwareUpdate");
            Assert.Equal(new string[] { "2", "0", "2" }, updates.ConvertAll(u => u.Attribute("EvaluationState").Value));
        }
    }
}
