/*
 * Reads, and optionally changes, settings of an SCCM client on a target computer, then publishes
 * the resulting values. Execute connects with the given credentials or, when no user name is
 * supplied, through the constructor that takes none. It applies a setter for each optional input
 * that is present. It then reads every published value back from the same client object, so the
 * outputs reflect the state after any changes. The output names declared in Design must match the
 * names passed to Publish.
 */
using System;
using System.Linq;
using Microsoft.SystemCenter.Orchestrator.Integration;

namespace OpalisAddOn.Properties
{
    [Activity("Agent Properties", Description = "Get or Set common Agent Properties", ShowFilters = false)]
    public class AgentProperties : IActivity
    {
        /// <summary>
        /// Connection inputs are copied into these fields on each Execute call; only Execute reads
        /// them.
        /// </summary>
        string targetComputer;
        string userName;
        string password;

        public void Design(IActivityDesigner designer)
        {
            designer.AddInput("TargetComputer").WithComputerBrowser();
            designer.AddInput("UserName").NotRequired();
            designer.AddInput("Password").NotRequired().PasswordProtect();
            designer.AddInput("SiteCode").NotRequired();
            designer.AddInput("HTTP Port").NotRequired();
            designer.AddInput("ServerLocatorPoint").NotRequired();
            designer.AddInput("Internet MP").NotRequired();
            designer.AddInput("DNS Suffix").NotRequired();
            designer.AddInput("Cache Size").NotRequired();
            designer.AddInput("Cache Path").NotRequired();


            designer.AddOutput("SiteCode").AsString().WithDescription("SCCM Agent Site Code (3Digit)");
            designer.AddOutput("Agent Version").AsString().WithDescription("SCCM Agent Version");
            designer.AddOutput("HTTP Port").AsString().WithDescription("SCCM Agent HTTP Port");
            designer.AddOutput("Assigned MP").AsString().WithDescription("Assigned Management Point (always primary site)");
            designer.AddOutput("Proxy MP").AsString().WithDescription("Proxy Management Point");
            designer.AddOutput("ServerLocatorPoint").AsString().WithDescription("ServerLocatorPoint");
            designer.AddOutput("Internet MP").AsString().WithDescription("Internet Management Point");
            designer.AddOutput("DNS Suffix").AsString().WithDescription("SCCM Agent DNS Suffix");
            designer.AddOutput("Cache Size").AsString().WithDescription("SCCM Agent Cache Size");
            designer.AddOutput("Cache Path").AsString().WithDescription("SCCM Agent Cache Path");
            designer.AddOutput("GUID").AsString().WithDescription("SCCM Agent GUID");

            
        }

        public void Execute(IActivityRequest request, IActivityResponse response)
        {
            targetComputer = request.Inputs["TargetComputer"].As<string>();
            userName = request.Inputs["UserName"].AsString();
            password = request.Inputs["Password"].AsString();
            smsclictr.automation.SMSClient sccmClient;
            
            // IsNullOrEmpty treats a missing and an empty user name alike, and in that case the
            // Password input is not used.
            if (string.IsNullOrEmpty(userName))
            {
                sccmClient = new smsclictr.automation.SMSClient(targetComputer);
            }
            else
            {
                sccmClient = new smsclictr.automation.SMSClient(targetComputer, userName, password);
            }

            // The pending site assignment is cleared first and the new site code is assigned
            // afterwards. Both steps happen only when SiteCode was supplied.
            if (request.Inputs.Contains("SiteCode"))
            {
                sccmClient.DeletePendingSiteAssignment();
                sccmClient.SiteCode = request.Inputs["SiteCode"].AsString();
            }

            // Each remaining setting is written only when its input is present, and always as a
            // string, even for numeric values such as the port or the cache size.
            if (request.Inputs.Contains("HTTP Port"))
            {
                sccmClient.HttpPort = request.Inputs["HTTP Port"].AsString();
            }
            
            if (request.Inputs.Contains("ServerLocatorPoint"))
            {
                sccmClient.ServerLocatorPoint = request.Inputs["ServerLocatorPoint"].AsString();
            }

            if (request.Inputs.Contains("Internet MP"))
            {
                sccmClient.InternetMP = request.Inputs["Internet MP"].AsString();
            }

            if (request.Inputs.Contains("DNS Suffix"))
            {
                sccmClient.DNSSuffix = request.Inputs["DNS Suffix"].AsString();
            }

            if (request.Inputs.Contains("Cache Size"))
            {
                sccmClient.CacheSize = request.Inputs["Cache Size"].AsString();
            }

            if (request.Inputs.Contains("Cache Path"))
            {
                sccmClient.CachePath = request.Inputs["Cache Path"].AsString();
            }

            // Values are read back after all the sets, from the same client. A value that was just
            // set is therefore published as the client returns it, not as the input text.
            response.Publish("SiteCode", sccmClient.SiteCode);
            response.Publish("Agent Version", sccmClient.SMSVersion);
            response.Publish("HTTP Port", sccmClient.HttpPort);
            response.Publish("Assigned MP", sccmClient.ManagementPoint);
            response.Publish("Proxy MP", sccmClient.ProxyManagementPoint);
            response.Publish("ServerLocatorPoint", sccmClient.ServerLocatorPoint);
            response.Publish("Internet MP", sccmClient.InternetMP);
            response.Publish("DNS Suffix", sccmClient.DNSSuffix);
            response.Publish("Cache Size", sccmClient.CacheSize);
            response.Publish("Cache Path", sccmClient.CachePath);
            response.Publish("GUID", sccmClient.ClientId);
        }


        
    }
}
