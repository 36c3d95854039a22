/*
 * Runs each activity of the OpalisAddOn pack through Clients.Run, which passes Name=Value inputs
 * to the runbook server host and returns what the activity published. Computers are XML files that
 * Clients.Make writes into a shared temporary folder; each file holds WMI instances as Instance
 * elements with Namespace and Class attributes. Tests read those files back with Clients.Instances
 * to check what an activity changed. Each test names its own computer or DDR file, so tests share
 * the folder without sharing state. NOWHERE has no file in the folder, and the tests expect a run
 * against it to fail.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using Xunit;

namespace Tests
{
    // Part 1 (OpalisAddOn), each activity run through the runbook server stand-in.
    public class Part1Tests
    {
        const string Part = "OpalisAddOn";
        /// <summary>
        /// The instances use single-quoted attributes inside the XML file, and the doubled
        /// backslashes in the C# literal become single ones in the Namespace. This window's
        /// PolicySource is not Local, so every delete test expects it to survive.
        /// </summary>
        const string SiteWindow = "<Instance Namespace='ROOT\\ccm\\Policy\\Machine\\RequestedConfig' Class='CCM_ServiceWindow' ServiceWindowID='site' PolicySource='CcmTaskSequence' />";
        /// <summary>
        /// This is a format string: string.Format puts the window's ID in place of {0}, so one
        /// template yields both windows a and b.
        /// </summary>
        const string LocalWindow = "<Instance Namespace='ROOT\\ccm\\Policy\\Machine\\RequestedConfig' Class='CCM_ServiceWindow' ServiceWindowID='{0}' PolicySource='Local' />";

        [Fact]
        public void GetDatePublishesTheCurrentDate()
        {
            DateTime before = DateTime.Now;
            // Get Date takes no inputs. Reading the clock before the run and again after it
            // brackets the published value, so the check holds at any time of day.
            DateTime published = (DateTime)Clients.Run(Part, "Get Date")["CurrentDate"];
            Assert.InRange(published, before, DateTime.Now);
        }

        [Fact]
        public void GetComputerListPublishesTheComputerGiven()
        {
            Assert.Equal("PC01", Clients.Run(Part, "Get ComputerList", "Computer=PC01")["TargetComputers"]);
        }

        [Fact]
        public void NewComputerDdrWritesTheRecord()
        {
            string file = Path.Combine(Clients.Folder, "ddr1.ddr");
            // The lower-case site code abc must come back as ABC, both as the site code and as the
            // assigned site. The bare MAC 001122aabbcc must come back upper-cased with a colon
            // after every two digits. Role is not one of the fixed properties, yet it is still
            // written as its own line with flags 0x0 and width 64. Location is never given, so no
            // line for it may appear.
            Clients.Run(Part, "New Computer DDR", "SiteCode=abc", "Computer Name=PC10", "TargetFile=" + file,
                "MAC Address=001122aabbcc", "CreateNewGUID=true", "Role=Kiosk");
            string ddr = File.ReadAllText(file);
            Assert.Contains("Site Code: ABC", ddr);
            Assert.Contains("Name (flags 0x4C, width 16): PC10", ddr);
            Assert.Contains("Netbios Name (flags 0x44, width 16): PC10", ddr);
            Assert.Contains("SMS Assigned Sites (flags 0x1, width 16): ABC", ddr);
            Assert.Contains("MAC Addresses (flags 0x8, width 64): 00:11:22:AA:BB:CC", ddr);
            Assert.Contains("Role (flags 0x0, width 64): Kiosk", ddr);
            // Only the identifier's shape is checked, GUID: followed by 36 hex digits and dashes,
            // because a new one is made on each run.
            Assert.Matches(@"SMS Unique Identifier \(flags 0xA, width 42\): GUID:[0-9a-f-]{36}", ddr);
            Assert.DoesNotContain("Location", ddr);
        }

        [Fact]
        public void NewComputerDdrNormalisesADashedMacAddress()
        {
            string file = Path.Combine(Clients.Folder, "ddr2.ddr");
            Clients.Run(Part, "New Computer DDR", "SiteCode=ABC", "Computer Name=PC11", "TargetFile=" + file, "MAC Address=00-11-22-aa-bb-cc");
            Assert.Contains("MAC Addresses (flags 0x8, width 64): 00:11:22:AA:BB:CC", File.ReadAllText(file));
        }

        [Fact]
        public void NewComputerDdrRefusesANameLongerThanItsWidth()
        {
            string file = Path.Combine(Clients.Folder, "ddr3.ddr");
            // PC-WITH-A-LONG-NAME has 19 characters against a width of 16, so the run must throw
            // ArgumentException, and no file may be left behind.
            Assert.Throws<ArgumentException>(() => Clients.Run(Part, "New Computer DDR", "SiteCode=ABC", "Computer Name=PC-WITH-A-LONG-NAME", "TargetFile=" + file));
            Assert.False(File.Exists(file));
        }

        [Fact]
        public void ARunStopsBeforeTheActivityOnAMissingRequiredOrAnUnknownInput()
        {
            string file = Path.Combine(Clients.Folder, "ddr4.ddr");
            // The first call leaves out the required Computer Name, and the second adds Colour,
            // which the activity does not declare. Both must throw ArgumentException before
            // anything is written to the ddr4 file.
            Assert.Throws<ArgumentException>(() => Clients.Run(Part, "New Computer DDR", "SiteCode=ABC", "TargetFile=" + file));
            Assert.Throws<ArgumentException>(() => Clients.Run(Part, "New Computer DDR", "SiteCode=ABC", "Computer Name=PC12", "TargetFile=" + file, "Colour=red"));
            Assert.False(File.Exists(file));
        }

        [Fact]
        public void AgentPropertiesSetsTheInputsGivenAndPublishesTheAgentsValues()
        {
            string computer = Clients.Make("AP1",
                "<Instance Namespace='ROOT\\ccm' Class='SMS_Client' AssignedSite='OLD' ClientVersion='4.00' ProxyManagementPoint='proxy' HttpPort='80' />",
                "<Instance Namespace='ROOT\\ccm' Class='SMS_PendingSiteAssignment' SiteCode='XYZ' />",
                "<Instance Namespace='ROOT\\ccm\\SoftMgmtAgent' Class='CacheConfig' Size='5120' Location='C:\\cache' />");
            // SiteCode, Cache Size and DNS Suffix are set here but HTTP Port is not, so the
            // published port is the 80 already on the computer. This part publishes every value as
            // a string: Cache Size comes back as "10240", and an Internet MP that was never set
            // comes back as an empty string.
            IDictionary<string, object> published = Clients.Run(Part, "Agent Properties", "TargetComputer=" + computer, "SiteCode=NEW", "Cache Size=10240", "DNS Suffix=example.com");

            Assert.Equal("NEW", published["SiteCode"]);
            Assert.Equal("4.00", published["Agent Version"]);
            Assert.Equal("80", published["HTTP Port"]);
            Assert.Equal("proxy", published["Proxy MP"]);
            Assert.Equal("example.com", published["DNS Suffix"]);
            Assert.Equal("10240", published["Cache Size"]);
            Assert.Equal("C:\\cache", published["Cache Path"]);
            Assert.Equal("", published["Internet MP"]);
            Assert.Equal("NEW", Clients.Instances(computer, "SMS_Client")[0].Attribute("AssignedSite").Value);
            // Once the new site is set, no SMS_PendingSiteAssignment instance may remain, so the
            // pending entry for XYZ must be gone too.
            Assert.Empty(Clients.Instances(computer, "SMS_PendingSiteAssignment"));
        }

        [Fact]
        public void AgentPropertiesFailsOnAComputerThatCannotBeReached()
        {
            // NOWHERE has no file in the clients folder. Any exception type is accepted, but its
            // message must name the computer.
            Exception error = Assert.ThrowsAny<Exception>(() => Clients.Run(Part, "Agent Properties", "TargetComputer=NOWHERE"));
            Assert.Contains("NOWHERE", error.Message);
        }

        [Fact]
        public void NewServiceWindowAddsALocalWindowWithTheScheduleToken()
        {
            string computer = Clients.Make("SW1");
            // The start is given as yyyy-MM-dd HH:mm and the duration in hours. Part2Tests gives
            // the same start in a US format and expects the same Schedules token.
            IDictionary<string, object> published = Clients.Run(Part, "NewServiceWindow", "TargetComputer=" + computer, "StartDate=2026-12-24 13:30", "HourDuration=2");

            XElement window = Clients.Instances(computer, "CCM_ServiceWindow")[0];
            Assert.Equal(published["ServiceWindowGUID"], window.Attribute("ServiceWindowID").Value);
            Assert.Equal("Local", window.Attribute("PolicySource").Value);
            Assert.Equal("79B8CE0010080000", window.Attribute("Schedules").Value);
        }

        [Fact]
        public void DeleteServiceWindowDeletesTheWindowGiven()
        {
            string computer = Clients.Make("SW2", SiteWindow, string.Format(LocalWindow, "a"), string.Format(LocalWindow, "b"));
            // Only the window with ID a is removed; the site window and local window b stay, in
            // their order in the file.
            Clients.Run(Part, "DeleteServiceWindow", "TargetComputer=" + computer, "ServiceWindowGUID=a");

            List<XElement> windows = Clients.Instances(computer, "CCM_ServiceWindow");
            Assert.Equal(new string[] { "site", "b" }, windows.ConvertAll(w => w.Attribute("ServiceWindowID").Value));
        }

        [Theory]
        [InlineData("DeleteServiceWindow")]
        [InlineData("DeleteAllLocalServiceWindows")]
        public void DeletingWithoutAGuidDeletesEveryLocalWindow(string activity)
        {
            // Appending the activity name gives each case of the theory its own computer file, so
            // one case never sees the other's deletions. Run without ServiceWindowGUID, both
            // activities must remove local windows a and b and keep the site window.
            string computer = Clients.Make("SW3" + activity, SiteWindow, string.Format(LocalWindow, "a"), string.Format(LocalWindow, "b"));
            Clients.Run(Part, activity, "TargetComputer=" + computer);

            List<XElement> windows = Clients.Instances(computer, "CCM_ServiceWindow");
            Assert.Equal(new string[] { "site" }, windows.ConvertAll(w => w.Attribute("ServiceWindowID").Value));
        }
    }
}
