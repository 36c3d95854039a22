/*
 * Connects to the SCCM client on a target computer and deletes every service window whose policy
 * source is Local. Orchestrator sets the write-only inputs before calling Invoke. Invoke queries
 * the machine's requested-config policy namespace and removes each matching WMI instance.
 */
using System.Management;
using Microsoft.SystemCenter.Orchestrator.Integration;
using smsclictr.automation;

namespace OpalisAddOn.ServiceWindow
{
    [Activity("DeleteAllLocalServiceWindows", Description = "Delelete all Service Windows defined in a local policy...")]
    public class DeleteAllLocalServiceWindow
    {
        // Input properties
        [ActivityInput]
        public string TargetComputer { set { targetComputer = value; } }
        [ActivityInput(Optional = true)]
        public string UserName { set { userName = value; } }
        [ActivityInput(Optional = true, PasswordProtected = true)]
        public string Password { set { password = value; } }

        private string targetComputer;
        private string userName;
        private string password;

        [ActivityMethod]
        public void Invoke()
        {   // Create Connection to SCCM Client
            SMSClient sccmClient; 
            // Null or empty UserName selects the single-argument constructor, so Password is then
            // ignored.
            if (string.IsNullOrEmpty(userName))
            {
                sccmClient = new SMSClient(targetComputer);
            }
            else
            {
                sccmClient = new SMSClient(targetComputer, userName, password);
            }

            // Create WMI querry and execute on Client to return all local service windows.

            WMIProvider sccmWMIClient = new WMIProvider(sccmClient.Connection.mScope.Clone());
            // The namespace is changed on a cloned scope, so sccmClient's own connection scope
            // keeps its path.
            sccmWMIClient.mScope.Path.NamespacePath = @"ROOT\ccm\Policy\Machine\RequestedConfig";
            // If no local windows exist, the collection is empty and nothing is deleted.
            ManagementObjectCollection searchResults = sccmWMIClient.ExecuteQuery("SELECT * FROM CCM_ServiceWindow WHERE PolicySource = 'Local'");


            // Loop through the results and delete each service window
            foreach (ManagementObject sccmSW in searchResults)
            {
                // Exceptions are not caught, so a failed delete stops the loop and leaves later
                // windows in place.
                sccmSW.Delete();
            }
        }

    }
}
