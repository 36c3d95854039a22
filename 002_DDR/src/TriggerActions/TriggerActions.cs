/*
 * Runs one chosen configuration manager client action on a remote computer and publishes the
 * action's name. Design offers a fixed list of action names. Execute connects with or without
 * credentials and maps the lower-cased action name to one call on the agent actions or the
 * software cache. It then disconnects and echoes the action text back.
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


namespace OpalisAddOn.TriggerActions
{
    [ActivityAttribute(
       Name = "Trigger Agent Action",
       Description = "Trigger SCCM Agent Actions",
       ShowFilters = false
   )]
    public class TriggerAgentAction : IActivity
    {


        /// <summary>
        /// These fields are overwritten at the start of each Execute.
        /// </summary>
        string targetComputer;
        string userName;
        string password;

        #region IActivity Members

        public void Design(Microsoft.SystemCenter.Orchestrator.Integration.IActivityDesigner designer)
        {
            //TargetComputer Input
            designer.AddInput("TargetComputer").WithComputerBrowser();
            // These labels must match the lower-case cases of the switch in Execute after ToLower.
            // A renamed label with no matching case would run no action.
            designer.AddInput("Action").WithListBrowser("HW Inventory",
                                                        "SW Inventory",
                                                        "Heartbeat",
                                                        "Collect Files",
                                                        "Machine Policy",
                                                        "User Policy",
                                                        "MSI Source Update",
                                                        "DCM Scan",
                                                        "Metering Scan",
                                                        "OOB Discovery",
                                                        "Certificate Maintenance",
                                                        "Location Refresh",
                                                        "Refresh MP",
                                                        "Timeout Requests",
                                                        "Reset Policy",
                                                        "Delete orphaned cached packages",
                                                        "Delete all cached packages",
                                                        "Delete cached updates",
                                                        "Update Evaluation",
                                                        "Update Scan"
                                                        );
            designer.AddInput("UserName").NotRequired();

            designer.AddInput("Password").NotRequired().PasswordProtect();
            // The flag affects only the hardware and software inventory actions.
            designer.AddInput("Full Inventory").WithBooleanBrowser().WithDefaultValue(false).NotRequired();

            designer.AddOutput("Action").AsString().WithDescription("The last triggered action");


        }

        public void Execute(IActivityRequest request, IActivityResponse response)
        {
            targetComputer = request.Inputs["TargetComputer"].AsString();
            userName = request.Inputs["UserName"].AsString();
            password = request.Inputs["Password"].AsString();
            SCCMAgent ccmCtr;
            string action = request.Inputs["Action"].AsString();
            bool fullInventory = false; 
            // Any failure reading Full Inventory, such as a missing input or unparsable text, is
            // swallowed and leaves the flag false.
            try
            {
                fullInventory = request.Inputs["Full Inventory"].AsBoolean();
            }
            catch
            { }



            // With an empty user name, the agent is built from the computer name alone and no
            // credentials are passed.
            if (string.IsNullOrEmpty(userName))
            {
                ccmCtr = new SCCMAgent(targetComputer);
            }
            else
            {
                ccmCtr = new SCCMAgent(targetComputer, userName, password);
            }
            // Matching is case-insensitive on the action text. An action with no case runs nothing
            // but still disconnects and publishes.
            switch (action.ToLower())
            {
                case "hw inventory":
                    ccmCtr.Client.AgentActions.HardwareInventory(fullInventory);
                    break;
                case "sw inventory":
                    ccmCtr.Client.AgentActions.SoftwareInventory(fullInventory);
                    break;
                case "heartbeat":
                    // Heartbeat always passes false, whatever Full Inventory says.
                    ccmCtr.Client.AgentActions.DataDiscovery(false);
                    break;
                case "collect files":
                    ccmCtr.Client.AgentActions.FileCollection();
                    break;
                case "machine policy":
                    ccmCtr.Client.AgentActions.RequestMachinePolicyAssignments();
                    break;
                case "user policy":
                    ccmCtr.Client.AgentActions.RequestUserAssignments();
                    break;
                case "msi source update":
                    ccmCtr.Client.AgentActions.MSISourceListUpdate();
                    break;
                case "dcm scan":
                    ccmCtr.Client.AgentActions.DCMPolicy();
                    break;
                case "metering scan":
                    ccmCtr.Client.AgentActions.SWMeteringUsageReport();
                    break;
                case "oob discovery":
                    ccmCtr.Client.AgentActions.AMTProvisionCycle();
                    break;
                case "certificate maintenance":
                    ccmCtr.Client.AgentActions.CertificateMaintenanceCycle();
                    break;
                case "location refresh":
                    ccmCtr.Client.AgentActions.RefreshLocationServicesTask();
                    break;
                case "refresh mp":
                    ccmCtr.Client.AgentActions.RefreshDefaultMPTask();
                    break;
                case "timeout requests":
                    ccmCtr.Client.AgentActions.TimeoutLocationServicesTask();
                    break;
                case "reset policy":
                    // Reset policy always passes true; no input controls this argument.
                    ccmCtr.Client.AgentActions.ResetPolicy(true);
                    break;
                case "delete orphaned cached packages":
                    // The three cache actions go through SWCache; every other case goes through
                    // AgentActions.
                    ccmCtr.Client.SWCache.CleanupOrphanedCacheItems();
                    break;
                case "delete all cached packages":
                    ccmCtr.Client.SWCache.CleanupAllCacheItems();
                    break;
                case "delete cached updates":
                    ccmCtr.Client.SWCache.CleanupCachedUpdates();
                    break;
                case "update evaluation":
                    ccmCtr.Client.AgentActions.SoftwareUpdatesAgentAssignmentEvaluationCycle();
                    break;
                case "update scan":
                    ccmCtr.Client.AgentActions.ForceUpdateScan();
                    break;

            }
            // This line is reached only if connecting and the action did not throw, because
            // Execute has no exception handling of its own.
            ccmCtr.disconnect();

            // The action is published exactly as entered, with its original casing.
            response.Publish("Action", action);
        }

        #endregion



    }
}
