/*
 * Runs as an Orchestrator activity that connects to the client agent on a target computer, writes
 * any agent or cache settings given as inputs, and then publishes the agent's current values.
 * Design registers the input and output names, and Execute reads and publishes under those same
 * strings, so a renamed entry must change in both places. Execute first picks how to connect, then
 * writes each setting whose input is present, then disconnects, and only then reads the values it
 * publishes from the same agent object.
 */
using System;
using System.Security;
using Microsoft.SystemCenter.Orchestrator.Integration;
using sccmclictr.automation;
using sccmclictr.automation.functions;
using sccmclictr.automation.functions.Client;
using sccmclictr.automation.schedule;
using sccmclictr.automation.exceptions;
using sccmclictr.wmi;


namespace OpalisAddOn.Properties
{
    [ActivityAttribute(
        Name = "Agent Properties",
        Description = "Get or Set common Agent Properties",
        ShowFilters = false
    )]
    public class AgentProperties : IActivity
    {
        /// <summary>
        /// These fields hold the inputs of the most recent Execute call and are overwritten on each
        /// call. They are not cleared afterwards.
        /// </summary>
        string targetComputer;
        string userName;
        string password;

        #region IActivity Members

        /// <summary>
        /// Only TargetComputer is required. Every other input may be left out, and Execute treats a
        /// missing setting input as "leave unchanged".
        /// </summary>
        public void Design(Microsoft.SystemCenter.Orchestrator.Integration.IActivityDesigner designer)
        {
            //TargetComputer Input
            designer.AddInput("TargetComputer").WithComputerBrowser();

            // UserName and Password decide how the connection is made. They are never written to
            // the agent.
            designer.AddInput("UserName").NotRequired();
            designer.AddInput("Password").NotRequired().PasswordProtect();
            // Each of these setting inputs has a matching output of the same name, so a value that
            // was set is published back after the write.
            designer.AddInput("SiteCode").NotRequired();
            designer.AddInput("HTTP Port").NotRequired();
            designer.AddInput("ServerLocatorPoint").NotRequired();
            designer.AddInput("Internet MP").NotRequired();
            designer.AddInput("DNS Suffix").NotRequired();
            designer.AddInput("Cache Size").NotRequired();
            designer.AddInput("Cache Path").NotRequired();

        
            // Agent Version, Assigned MP, Proxy MP and GUID are output-only. No input exists that
            // changes them.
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
            //get parameters 
            targetComputer = request.Inputs["TargetComputer"].As<string>();
            // Password is read even when UserName is empty. In that case it is ignored.
            userName = request.Inputs["UserName"].AsString();
            password = request.Inputs["Password"].AsString();

            // create SCCMAgent object, initializing all common needed properties

            SCCMAgent ccmCtr;
            // A null or empty UserName selects the constructor that takes only the computer name.
            // Otherwise the username and password are passed explicitly.
            if (string.IsNullOrEmpty(userName))
            {
                ccmCtr = new SCCMAgent(targetComputer);
            }
            else
            {
                ccmCtr = new SCCMAgent(targetComputer, userName, password);
            }
            //set AgentProperties

            if (request.Inputs.Contains("SiteCode"))
            {
                // Contains guards every write. A setting input the runbook did not supply leaves
                // the agent's current value untouched.
                ccmCtr.Client.AgentProperties.AssignedSite = request.Inputs["SiteCode"].AsString();

            }
            if (request.Inputs.Contains("HTTP Port"))
            {
                // The port is parsed as a 16-bit integer. For example, "8080" becomes 8080.
                ccmCtr.Client.AgentProperties.HTTPPort = request.Inputs["HTTP Port"].AsInt16();

            }
            if (request.Inputs.Contains("ServerLocatorPoint"))
            {
                ccmCtr.Client.AgentProperties.ServerLocatorPoint = request.Inputs["ServerLocatorPoint"].AsString();

            }
            if (request.Inputs.Contains("Internet MP"))
            {
                ccmCtr.Client.AgentProperties.ManagementPointInternet = request.Inputs["Internet MP"].AsString();

            }
            if (request.Inputs.Contains("DNS Suffix"))
            {
                ccmCtr.Client.AgentProperties.DNSSuffix = request.Inputs["DNS Suffix"].AsString();

            }
            if (request.Inputs.Contains("Cache Size"))
            {
                // The size goes through a 32-bit signed parse and is then cast to unsigned. For
                // example, "5120" gives 5120u.
                ccmCtr.Client.SWCache.CacheSize = (uint)request.Inputs["Cache Size"].AsInt32();

            }
            if (request.Inputs.Contains("Cache Path"))
            {
                // Cache settings are written through SWCache, while the other settings go through
                // AgentProperties.
                ccmCtr.Client.SWCache.CachePath = request.Inputs["Cache Path"].AsString();

            }

            // Disconnect comes after all writes and before the values are published below.
            ccmCtr.disconnect();

            //display current properties
            response.Publish("SiteCode", ccmCtr.Client.AgentProperties.AssignedSite);
            response.Publish("Agent Version", ccmCtr.Client.AgentProperties.ClientVersion);
            response.Publish("HTTP Port", ccmCtr.Client.AgentProperties.HTTPPort);
            response.Publish("Assigned MP", ccmCtr.Client.AgentProperties.ManagementPoint);
            response.Publish("Proxy MP", ccmCtr.Client.AgentProperties.ManagementPointProxy);
            response.Publish("ServerLocatorPoint", ccmCtr.Client.AgentProperties.ServerLocatorPoint);
            response.Publish("Internet MP", ccmCtr.Client.AgentProperties.ManagementPointInternet);
            response.Publish("DNS Suffix", ccmCtr.Client.AgentProperties.DNSSuffix);
            response.Publish("Cache Size", ccmCtr.Client.SWCache.CacheSize);
            response.Publish("Cache Path", ccmCtr.Client.SWCache.CachePath);
            // The agent's ClientId is published under the output name GUID.
            response.Publish("GUID", ccmCtr.Client.AgentProperties.ClientId);

        }

        #endregion



    }
}
