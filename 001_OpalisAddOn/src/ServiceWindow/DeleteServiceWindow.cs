/*
 * Deletes service window instances from a target SCCM client's RequestedConfig policy namespace
 * over WMI. It uses the attribute-based activity model: the runtime sets the write-only input
 * properties, which fill the private fields, and then calls Invoke. With a ServiceWindowGUID, only
 * the window with that ID is removed. Without one, every window whose PolicySource is Local is
 * removed, including any created by NewServiceWindow.
 */
using System;
using Microsoft.SystemCenter.Orchestrator.Integration;

namespace OpalisAddOn.ServiceWindow
{
    [Activity("DeleteServiceWindow", Description = "Delete localy created Service Windows...")]
    public class DeleteServiceWindow
    {
        string targetComputer;
        string userName;
        string password;
        string serviceWindowGUID;

        [ActivityInput()]
        public string TargetComputer { set { targetComputer = value; } }

        [ActivityInput(Optional=true)]
        public string UserName { set { userName = value; } }

        [ActivityInput(Optional = true, PasswordProtected=true)]
        public string Password { set { password = value; } }

        [ActivityInput(Optional = true)]
        public string ServiceWindowGUID { set { serviceWindowGUID = value; } }

        [ActivityMethod]
        public void Invoke()
        {
            try
            {
                smsclictr.automation.SMSClient sccmClient;

                if (string.IsNullOrEmpty(userName))
                {
                    sccmClient = new smsclictr.automation.SMSClient(targetComputer);
                }
                else
                {
                    sccmClient = new smsclictr.automation.SMSClient(targetComputer, userName, password);
                }

                // The scope is cloned so that pointing it at the policy namespace leaves the
                // client's own connection unchanged.
                smsclictr.automation.WMIProvider sccmClientWMI = new smsclictr.automation.WMIProvider(sccmClient.Connection.mScope.Clone());
                sccmClientWMI.mScope.Path.NamespacePath = @"ROOT\ccm\Policy\Machine\RequestedConfig";

                string query = "SELECT * FROM CCM_ServiceWindow WHERE ServiceWindowID='{0}'";

                // A null or empty GUID switches to the query for all local windows.
                if (string.IsNullOrEmpty(serviceWindowGUID))
                {
                    query = "SELECT * FROM CCM_ServiceWindow WHERE PolicySource = 'Local'";
                }

                // Backslashes are doubled before quotes are escaped, so the backslash added for a
                // quote is not doubled again: a'b becomes a\'b. When the query has no {0}
                // placeholder, string.Format ignores the argument, so a null value is harmless.
                string escapedGUID = serviceWindowGUID == null ? null : serviceWindowGUID.Replace("\\", "\\\\").Replace("'", "\\'");

                System.Management.ManagementObjectCollection sccmSWs = sccmClientWMI.ExecuteQuery(string.Format(query
                                                                                                                , escapedGUID));

                foreach (System.Management.ManagementObject sccmSW in sccmSWs)
                {
                    sccmSW.Delete();
                }

            }
            catch
            {
                // Any failure, including connection, query or delete errors, is reported as an
                // ActivityWarning without the original exception.
                throw new ActivityWarning();
            }
        }
    }
}
