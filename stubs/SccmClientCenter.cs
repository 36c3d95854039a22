// Stand-in for the SCCM Client Center library (sccmclictr.automation and the namespaces that part 2 imports):
// the members that part 2 calls. It keeps all the client's state through the WMI stand-in, with the SMS Client
// Center stand-in's code where both libraries do the same work, so that both parts see one computer.
using System;
using System.Collections.Generic;
using System.Management;
using sccmclictr.automation.exceptions;
using sccmclictr.automation.functions;
using sccmclictr.automation.functions.Client;
using sccmclictr.automation.functions.softwaredistribution;
using smsclictr.automation;

namespace sccmclictr.wmi
{
    // The library's WMI access: the SMS Client Center stand-in's.
    public class WMIProvider : smsclictr.automation.WMIProvider
    {
        public WMIProvider(ManagementScope scope)
            : base(scope)
        {
        }
    }
}

namespace sccmclictr.automation.exceptions
{
    public class WMIObjectNotFoundException : Exception
    {
        public WMIObjectNotFoundException(string message)
            : base(message)
        {
        }
    }
}

namespace sccmclictr.automation.schedule
{
    public class ScheduleDecoding
    {
        public class SMS_ST_NonRecurring : smsclictr.automation.SMSSchedules.SMS_ST_NonRecurring
        {
        }
    }
}

namespace sccmclictr.automation
{
    public class SCCMAgent
    {
        ClientFunctions client;

        public SCCMAgent(string hostname)
            : this(hostname, null, null)
        {
        }

        // The credentials are taken as given.
        public SCCMAgent(string hostname, string username, string password)
        {
            // This stub ignores username and password and connects over WMI with the caller's own
            // rights, through a ManagementScope on ROOT\ccm. The library's SCCMAgent instead
            // passes the credentials to its remote connection.
            ManagementScope scope = new ManagementScope(@"\\" + hostname + @"\ROOT\ccm");
            scope.Connect();
            client = new ClientFunctions(new sccmclictr.wmi.WMIProvider(scope));
        }

        public ClientFunctions Client
        {
            get { return client; }
        }

        // Ends the session. Each call reads the computer afresh, so values read after it still answer.
        public void disconnect()
        {
        }
    }

    public class DDRFile : smsclictr.automation.DDRFile
    {
        [Flags]
        public new enum DDRPropertyFlagsEnum
        {
            None = 0,
            Key = 0x1,
            IsRequired = 0x2,
            IsPropertyMsft = 0x4,
            Notnull = 0x8
        }

        public DDRFile(string architecture, string agentName, string siteCode)
            : base(architecture, agentName, siteCode)
        {
        }

        public void DDRAddString(string propertyName, string value, int width, DDRPropertyFlagsEnum flags)
        {
            AddString(propertyName, value, width, (int)flags);
        }

        public void DDRAddStringArray(string propertyName, string[] values, int width, DDRPropertyFlagsEnum flags)
        {
            AddStringArray(propertyName, values, width, (int)flags);
        }

        public void DDRAddDateTime(string propertyName, DateTime value, DDRPropertyFlagsEnum flags)
        {
            string text = value.ToString("s");
            AddString(propertyName, text, text.Length, (int)flags);
        }
    }
}

namespace sccmclictr.automation.functions
{
    public class ClientFunctions
    {
        AgentProperties agentProperties;
        SWCache swCache;
        AgentActions agentActions;
        RequestedConfig requestedConfig;
        SoftwareDistribution softwareDistribution;
        SoftwareUpdates softwareUpdates;

        public ClientFunctions(WMIProvider connection)
        {
            agentProperties = new AgentProperties(connection);
            swCache = new SWCache(connection);
            agentActions = new AgentActions(connection);
            requestedConfig = new RequestedConfig(connection);
            softwareDistribution = new SoftwareDistribution(connection);
            softwareUpdates = new SoftwareUpdates(connection);
        }

        public AgentProperties AgentProperties
        {
            get { return agentProperties; }
        }

        public SWCache SWCache
        {
            get { return swCache; }
        }

        public AgentActions AgentActions
        {
            get { return agentActions; }
        }

        public RequestedConfig RequestedConfig
        {
            get { return requestedConfig; }
        }

        public SoftwareDistribution SoftwareDistribution
        {
            get { return softwareDistribution; }
        }

        public SoftwareUpdates SoftwareUpdates
        {
            get { return softwareUpdates; }
        }
    }
}

namespace sccmclictr.automation.functions.Client
{
    // The agent settings, kept as the SMS Client Center stand-in keeps them.
    public class AgentProperties
    {
        SMSClient agent;

        public AgentProperties(WMIProvider connection)
        {
            agent = new SMSClient(connection);
        }

        public string AssignedSite
        {
            get { return agent.SiteCode; }
            set { agent.SiteCode = value; }
        }

        public int? HTTPPort
        {
            get
            {
                string port = agent.HttpPort;
                return port.Length == 0 ? (int?)null : int.Parse(port);
            }
            set { agent.HttpPort = value.ToString(); }
        }

        public string ServerLocatorPoint
        {
            get { return agent.ServerLocatorPoint; }
            set { agent.ServerLocatorPoint = value; }
        }

        public string ManagementPointInternet
        {
            get { return agent.InternetMP; }
            set { agent.InternetMP = value; }
        }

        public string DNSSuffix
        {
            get { return agent.DNSSuffix; }
            set { agent.DNSSuffix = value; }
        }

        public string ClientVersion
        {
            get { return agent.SMSVersion; }
        }

        public string ManagementPoint
        {
            get { return agent.ManagementPoint; }
        }

        public string ManagementPointProxy
        {
            get { return agent.ProxyManagementPoint; }
        }

        public string ClientId
        {
            get { return agent.ClientId; }
        }
    }

    public class SWCache
    {
        WMIProvider connection;
        SMSClient agent;

        public SWCache(WMIProvider connection)
        {
            this.connection = connection.OnNamespace(@"ROOT\ccm\SoftMgmtAgent");
            agent = new SMSClient(connection);
        }

        public uint? CacheSize
        {
            get
            {
                string size = agent.CacheSize;
                return size.Length == 0 ? (uint?)null : uint.Parse(size);
            }
            set { agent.CacheSize = value.ToString(); }
        }

        public string CachePath
        {
            get { return agent.CachePath; }
            set { agent.CachePath = value; }
        }

        // Deletes the cache items that nothing uses.
        public void CleanupOrphanedCacheItems()
        {
            connection.DeleteAll("SELECT * FROM CacheInfoEx WHERE ReferenceCount = '0'");
        }

        // Deletes every cache item.
        public void CleanupAllCacheItems()
        {
            connection.DeleteAll("SELECT * FROM CacheInfoEx");
        }

        // Deletes the cached updates: an update's ContentId is a GUID, a package's is its package ID.
        public void CleanupCachedUpdates()
        {
            Guid contentId;
            foreach (ManagementObject item in connection.ExecuteQuery("SELECT * FROM CacheInfoEx"))
            {
                if (Guid.TryParse(Convert.ToString(item["ContentId"]), out contentId))
                {
                    item.Delete();
                }
            }
        }
    }

    // Each action triggers one of the agent's schedules.
    public class AgentActions
    {
        WMIProvider connection;

        public AgentActions(WMIProvider connection)
        {
            this.connection = connection;
        }

        public void HardwareInventory(bool full)
        {
            TriggerInventory("{00000000-0000-0000-0000-000000000001}", full);
        }

        public void SoftwareInventory(bool full)
        {
            TriggerInventory("{00000000-0000-0000-0000-000000000002}", full);
        }

        public void DataDiscovery(bool full)
        {
            TriggerInventory("{00000000-0000-0000-0000-000000000003}", full);
        }

        public void FileCollection()
        {
            TriggerSchedule("{00000000-0000-0000-0000-000000000010}");
        }

        public void RequestMachinePolicyAssignments()
        {
            TriggerSchedule("{00000000-0000-0000-0000-000000000021}");
        }

        public void RefreshDefaultMPTask()
        {
            TriggerSchedule("{00000000-0000-0000-0000-000000000023}");
        }

        public void RefreshLocationServicesTask()
        {
            TriggerSchedule("{00000000-0000-0000-0000-000000000024}");
        }

        public void TimeoutLocationServicesTask()
        {
            TriggerSchedule("{00000000-0000-0000-0000-000000000025}");
        }

        public void RequestUserAssignments()
        {
            TriggerSchedule("{00000000-0000-0000-0000-000000000026}");
        }

        public void SWMeteringUsageReport()
        {
            TriggerSchedule("{00000000-0000-0000-0000-000000000031}");
        }

        public void MSISourceListUpdate()
        {
            TriggerSchedule("{00000000-0000-0000-0000-000000000032}");
        }

        public void CertificateMaintenanceCycle()
        {
            TriggerSchedule("{00000000-0000-0000-0000-000000000051}");
        }

        public void SoftwareUpdatesAgentAssignmentEvaluationCycle()
        {
            TriggerSchedule("{00000000-0000-0000-0000-000000000108}");
        }

        public void DCMPolicy()
        {
            TriggerSchedule("{00000000-0000-0000-0000-000000000110}");
        }

        public void ForceUpdateScan()
        {
            TriggerSchedule("{00000000-0000-0000-0000-000000000113}");
        }

        public void AMTProvisionCycle()
        {
            TriggerSchedule("{00000000-0000-0000-0000-000000000120}");
        }

        // A hard reset deletes the machine policies that came from the site.
        public void ResetPolicy(bool hardReset)
        {
            if (hardReset)
            {
                WMIProvider requestedConfig = connection.OnNamespace(@"ROOT\ccm\Policy\Machine\RequestedConfig");
                foreach (ManagementObject policy in new ManagementObjectCollection(requestedConfig.mScope, null, null, null))
                {
                    if (!"Local".Equals(policy["PolicySource"]))
                    {
                        policy.Delete();
                    }
                }
            }
        }

        // A full inventory first deletes the status of the last report, so that the next one is full.
        void TriggerInventory(string scheduleID, bool full)
        {
            if (full)
            {
                connection.OnNamespace(@"ROOT\ccm\InvAgt").DeleteAll("SELECT * FROM InventoryActionStatus WHERE InventoryActionID = '" + scheduleID + "'");
            }
            TriggerSchedule(scheduleID);
        }

        /// <summary>
        /// This stub records a trigger by writing LastTriggerTime into the schedule's
        /// CCM_Scheduler_History entry, creating the entry when there is none. The library instead
        /// asks the agent to run the schedule through the SMS_Client TriggerSchedule method.
        /// </summary>
        void TriggerSchedule(string scheduleID)
        {
            ManagementObject history = connection.OnNamespace(@"ROOT\ccm\Scheduler").FirstOrNew("CCM_Scheduler_History", "SELECT * FROM CCM_Scheduler_History WHERE ScheduleID = '" + scheduleID + "'");
            history["ScheduleID"] = scheduleID;
            history["LastTriggerTime"] = DateTime.Now.ToString("s");
            history.Put();
        }
    }

    public class RequestedConfig
    {
        WMIProvider connection;

        public RequestedConfig(WMIProvider connection)
        {
            this.connection = connection.OnNamespace(@"ROOT\ccm\Policy\Machine\RequestedConfig");
        }

        // Adds a local service window and returns its ID.
        public string CreateServiceWindow(string schedules, int serviceWindowType)
        {
            string serviceWindowID = Guid.NewGuid().ToString();
            ManagementObject serviceWindow = connection.GetClass("CCM_ServiceWindow").CreateInstance();
            serviceWindow["ServiceWindowID"] = serviceWindowID;
            serviceWindow["PolicySource"] = "Local";
            serviceWindow["ServiceWindowType"] = serviceWindowType;
            serviceWindow["Schedules"] = schedules;
            serviceWindow["PolicyVersion"] = "1";
            serviceWindow.Put();
            return serviceWindowID;
        }

        public void DeleteServiceWindow(string serviceWindowID)
        {
            string escapedID = serviceWindowID.Replace("\\", "\\\\").Replace("'", "\\'");
            if (connection.DeleteAll("SELECT * FROM CCM_ServiceWindow WHERE ServiceWindowID = '" + escapedID + "'") == 0)
            {
                throw new WMIObjectNotFoundException("No service window " + serviceWindowID);
            }
        }
    }

    public class SoftwareUpdates
    {
        WMIProvider connection;

        public SoftwareUpdates(WMIProvider connection)
        {
            this.connection = connection.OnNamespace(@"ROOT\ccm\ClientSDK");
        }

        // Hands every missing update to the agent, which marks it submitted.
        public void InstallAllApprovedUpdates()
        {
            foreach (ManagementObject update in connection.ExecuteQuery("SELECT * FROM CCM_SoftwareUpdate WHERE ComplianceState = '0'"))
            {
                update["EvaluationState"] = 2;
                update.Put();
            }
        }
    }
}

namespace sccmclictr.automation.functions.softwaredistribution
{
    /// <summary>
    /// This stub keeps only EvaluationState, while the library's Application carries many more
    /// CCM_Application properties.
    /// </summary>
    public class Application
    {
        public uint EvaluationState { get; set; }
    }

    public class SoftwareDistribution
    {
        WMIProvider connection;

        public SoftwareDistribution(WMIProvider connection)
        {
            this.connection = connection.OnNamespace(@"ROOT\ccm\ClientSDK");
        }

        public List<Application> Applications
        {
            get
            {
                List<Application> applications = new List<Application>();
                foreach (ManagementObject instance in connection.ExecuteQuery("SELECT * FROM CCM_Application"))
                {
                    Application application = new Application();
                    application.EvaluationState = uint.Parse((string)instance["EvaluationState"]);
                    applications.Add(application);
                }
                return applications;
            }
        }
    }
}
