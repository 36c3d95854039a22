/*
 * Runs as an attribute-based Orchestrator activity: the host sets the input properties and then
 * calls Invoke. Invoke connects to the target client agent, asks it to install all approved
 * software updates, and disconnects. Any exception is rethrown as an ActivityWarning carrying the
 * original message.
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


namespace OpalisAddOn.Updates
{
    [ActivityAttribute(
      Name = "Update Deployment",
      Description = "Deploy authorized Software updates..."
  )]
    public class UpdateDeploy
    {
       

        // clients computer account name to execute our action
        string targetComputer;
        string userName;
        string password;

        /// <summary>
        /// These setters only store into fields. Invoke reads the fields, so the inputs must be
        /// assigned before Invoke runs.
        /// </summary>
        [ActivityInput]
        public string TargetComputer { set { targetComputer = value; } }

        [ActivityInput(Optional = true)]
        public string UserName { set { userName = value; } }

        [ActivityInput(Optional = true, PasswordProtected = true)]
        public string Password { set { password = value; } }


        [ActivityMethod]
        public void Invoke()
        {

            try
            {

                SCCMAgent ccmCtr;
                // An empty or null UserName connects without explicit credentials.
                if (string.IsNullOrEmpty(userName))
                {
                    ccmCtr = new SCCMAgent(targetComputer);
                }
                else
                {
                    ccmCtr = new SCCMAgent(targetComputer, userName, password);
                }
                // One call starts installation of every approved update; this method does not
                // filter or select individual updates.
                ccmCtr.Client.SoftwareUpdates.InstallAllApprovedUpdates();
                ccmCtr.disconnect();


            }
            catch (Exception ex)
            {

                // Only the message is kept. The original exception and its stack are not passed
                // on.
                throw new ActivityWarning(ex.Message);
            }
            
        }
    }
}
