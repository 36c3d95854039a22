// Stand-in for the SMS Client Center library (smsclictr.automation): the members that part 1 calls. The client's
// state is kept through the WMI stand-in (System.Management) on the target computer's file. Its WMIProvider,
// DDRFile and schedule token also serve the SCCM Client Center stand-in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Management;

namespace smsclictr.automation
{
    public class WMIProvider
    {
        public ManagementScope mScope;

        public WMIProvider(ManagementScope scope)
        {
            mScope = scope;
        }

        public ManagementObjectCollection ExecuteQuery(string query)
        {
            return ManagementObjectCollection.Query(mScope, query);
        }

        public ManagementClass GetClass(string className)
        {
            return new ManagementClass(mScope, className);
        }

        internal WMIProvider OnNamespace(string nameSpace)
        {
            WMIProvider provider = new WMIProvider(mScope.Clone());
            provider.mScope.Path.NamespacePath = nameSpace;
            return provider;
        }

        // The first instance that the query finds, or a new instance of the class when it finds none.
        internal ManagementObject FirstOrNew(string className, string query)
        {
            foreach (ManagementObject instance in ExecuteQuery(query))
            {
                return instance;
            }
            return GetClass(className).CreateInstance();
        }

        // A setting kept on the one instance of a class; empty when never set.
        internal string GetSetting(string nameSpace, string className, string property)
        {
            object value = OnNamespace(nameSpace).FirstOrNew(className, "SELECT * FROM " + className)[property];
            return value == null ? "" : value.ToString();
        }

        internal void SetSetting(string nameSpace, string className, string property, object value)
        {
            ManagementObject instance = OnNamespace(nameSpace).FirstOrNew(className, "SELECT * FROM " + className);
            instance[property] = value;
            instance.Put();
        }

        internal int DeleteAll(string query)
        {
            int deleted = 0;
            foreach (ManagementObject instance in ExecuteQuery(query))
            {
                instance.Delete();
                deleted++;
            }
            return deleted;
        }
    }

    public class SMSClient
    {
        const string Ccm = @"ROOT\ccm";
        const string SoftMgmtAgent = @"ROOT\ccm\SoftMgmtAgent";

        WMIProvider connection;

        public SMSClient(string hostname)
            : this(hostname, null, null)
        {
        }

        // The credentials are taken as given.
        public SMSClient(string hostname, string username, string password)
            : this(new WMIProvider(new ManagementScope(@"\\" + hostname + @"\" + Ccm)))
        {
            // The username and password are never used: the connection only reads the target's
            // file, where the library passes them to WMI as the connection's credentials.
            connection.mScope.Connect();
        }

        internal SMSClient(WMIProvider connection)
        {
            this.connection = connection;
        }

        public WMIProvider Connection
        {
            get { return connection; }
        }

        public string SiteCode
        {
            get { return connection.GetSetting(Ccm, "SMS_Client", "AssignedSite"); }
            set { connection.SetSetting(Ccm, "SMS_Client", "AssignedSite", value); }
        }

        public string HttpPort
        {
            get { return connection.GetSetting(Ccm, "SMS_Client", "HttpPort"); }
            set { connection.SetSetting(Ccm, "SMS_Client", "HttpPort", value); }
        }

        public string ServerLocatorPoint
        {
            get { return connection.GetSetting(Ccm, "SMS_Client", "ServerLocatorPoint"); }
            set { connection.SetSetting(Ccm, "SMS_Client", "ServerLocatorPoint", value); }
        }

        public string InternetMP
        {
            get { return connection.GetSetting(Ccm, "SMS_Client", "InternetManagementPoint"); }
            set { connection.SetSetting(Ccm, "SMS_Client", "InternetManagementPoint", value); }
        }

        public string DNSSuffix
        {
            get { return connection.GetSetting(Ccm, "SMS_Client", "DNSSuffix"); }
            set { connection.SetSetting(Ccm, "SMS_Client", "DNSSuffix", value); }
        }

        public string CacheSize
        {
            get { return connection.GetSetting(SoftMgmtAgent, "CacheConfig", "Size"); }
            set { connection.SetSetting(SoftMgmtAgent, "CacheConfig", "Size", value); }
        }

        public string CachePath
        {
            get { return connection.GetSetting(SoftMgmtAgent, "CacheConfig", "Location"); }
            set { connection.SetSetting(SoftMgmtAgent, "CacheConfig", "Location", value); }
        }

        public string SMSVersion
        {
            get { return connection.GetSetting(Ccm, "SMS_Client", "ClientVersion"); }
        }

        public string ManagementPoint
        {
            get { return connection.GetSetting(Ccm, "SMS_Client", "ManagementPoint"); }
        }

        public string ProxyManagementPoint
        {
            get { return connection.GetSetting(Ccm, "SMS_Client", "ProxyManagementPoint"); }
        }

        public string ClientId
        {
            get { return connection.GetSetting(Ccm, "SMS_Client", "ClientId"); }
        }

        public void DeletePendingSiteAssignment()
        {
            connection.OnNamespace(Ccm).DeleteAll("SELECT * FROM SMS_PendingSiteAssignment");
        }
    }

    // A discovery data record, written as plain text: a header, then a line for each property.
    public class DDRFile
    {
        [Flags]
        public enum DDRPropertyFlagsEnum
        {
            ADDPROP_NONE = 0,
            ADDPROP_REPLACE = 0x1, // not given in the design: a bit of the stand-in's choosing
            ADDPROP_GUID = 0x2,
            ADDPROP_KEY = 0x8,
            ADDPROP_NAME = 0x44
        }

        List<string> lines = new List<string>();

        public DDRFile(string architecture, string agentName, string siteCode)
        {
            lines.Add("Architecture: " + architecture);
            lines.Add("Agent: " + agentName);
            lines.Add("Site Code: " + siteCode);
        }

        public void DDRAddString(string propertyName, string value, int width, DDRPropertyFlagsEnum flags)
        {
            AddString(propertyName, value, width, (int)flags);
        }

        public void DDRAddStringArray(string propertyName, string[] values, int width, DDRPropertyFlagsEnum flags)
        {
            AddStringArray(propertyName, values, width, (int)flags);
        }

        public void DDRWrite(string fileName)
        {
            File.WriteAllLines(fileName, lines.ToArray());
        }

        protected void AddString(string propertyName, string value, int width, int flags)
        {
            if (value.Length > width)
            {
                throw new ArgumentException("The value of " + propertyName + " is longer than " + width + " characters");
            }
            AddProperty(propertyName, new string[] { value }, width, flags);
        }

        protected void AddStringArray(string propertyName, string[] values, int width, int flags)
        {
            string[] cut = new string[values.Length];
            for (int i = 0; i < values.Length; i++)
            {
                cut[i] = values[i].Length > width ? values[i].Substring(0, width) : values[i];
            }
            AddProperty(propertyName, cut, width, flags);
        }

        void AddProperty(string propertyName, string[] values, int width, int flags)
        {
            lines.Add(string.Format("{0} (flags 0x{1:X}, width {2}): {3}", propertyName, flags, width, string.Join("; ", values)));
        }
    }

    public class SMSSchedules
    {
        // A non-recurring schedule and its 16 hex digit token.
        public class SMS_ST_NonRecurring
        {
            public DateTime StartTime { get; set; }
            public bool IsGMT { get; set; }
            public int MinuteDuration { get; set; }
            public int HourDuration { get; set; }
            public int DayDuration { get; set; }

            public string ScheduleID
            {
                get
                {
                    uint start = (uint)StartTime.Minute << 26 | (uint)StartTime.Hour << 21 | (uint)StartTime.Day << 16
                        | (uint)StartTime.Month << 12 | (uint)(StartTime.Year - 1970) << 6 | (uint)MinuteDuration;
                    uint duration = (uint)HourDuration << 27 | (uint)DayDuration << 22 | 1u << 19 | (IsGMT ? 1u : 0u);
                    return start.ToString("X8") + duration.ToString("X8");
                }
            }
        }
    }
}
