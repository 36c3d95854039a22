// Stand-in for WMI (System.Management). The SCCM client on a target computer is a device these machines lack:
// that computer's WMI repository is kept in a file, <SCCM_CLIENTS folder>/<ComputerName>.xml, one <Instance>
// element for each instance. Namespace, class and property names compare case-insensitively, as in WMI.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace System.Management
{
    public class ManagementPath
    {
        internal string Server;

        public string NamespacePath { get; set; }
    }

    public class ManagementScope
    {
        ManagementPath path = new ManagementPath();

        // path: \\Computer\Namespace
        public ManagementScope(string path)
        {
            // Unlike WMI, which reads a path without a leading computer name as a namespace on the
            // local machine, this stub always takes the text before the first backslash as the
            // server, so "root\ccm" gives server "root" and namespace "ccm".
            string[] parts = path.TrimStart('\\').Split(new char[] { '\\' }, 2);
            this.path.Server = parts[0];
            this.path.NamespacePath = parts[1];
        }

        public ManagementPath Path
        {
            get { return path; }
        }

        public ManagementScope Clone()
        {
            return new ManagementScope(@"\\" + path.Server + @"\" + path.NamespacePath);
        }

        public void Connect()
        {
            Load();
        }

        internal XDocument Load()
        {
            if (!File.Exists(FileName))
            {
                throw new COMException("The RPC server is unavailable: cannot connect to " + path.Server);
            }
            return XDocument.Load(FileName);
        }

        internal void Save(XDocument computer)
        {
            computer.Save(FileName);
        }

        internal bool Holds(XElement instance, string className)
        {
            return Is(instance, "Namespace", path.NamespacePath) && (className == null || Is(instance, "Class", className));
        }

        internal static bool Is(XElement instance, string property, string value)
        {
            return string.Equals(Get(instance, property), value, StringComparison.OrdinalIgnoreCase);
        }

        internal static string Get(XElement instance, string property)
        {
            XAttribute attribute = Find(instance, property);
            return attribute == null ? null : attribute.Value;
        }

        internal static XAttribute Find(XElement instance, string property)
        {
            return instance.Attributes().FirstOrDefault(a => string.Equals(a.Name.LocalName, property, StringComparison.OrdinalIgnoreCase));
        }

        string FileName
        {
            get
            {
                string folder = Environment.GetEnvironmentVariable("SCCM_CLIENTS");
                return System.IO.Path.Combine(string.IsNullOrEmpty(folder) ? "clients" : folder, path.Server + ".xml");
            }
        }
    }

    public class ManagementObject
    {
        ManagementScope scope;
        XElement stored;
        XElement instance;

        // stored: the instance as it stands in the computer's file; null for a new one.
        internal ManagementObject(ManagementScope scope, XElement stored, XElement instance)
        {
            this.scope = scope;
            this.stored = stored;
            this.instance = instance;
        }

        public object this[string propertyName]
        {
            // A property the instance lacks gives null here, where WMI throws a
            // ManagementException; values come back as strings, not as the property's CIM type.
            get
            {
                return ManagementScope.Get(instance, propertyName);
            }
            // Values are stored as invariant-culture strings, and a name the class does not have
            // is added as a new property, where WMI rejects it.
            set
            {
                XAttribute attribute = ManagementScope.Find(instance, propertyName);
                if (attribute == null)
                {
                    instance.SetAttributeValue(propertyName, Convert.ToString(value, CultureInfo.InvariantCulture));
                }
                else
                {
                    attribute.Value = Convert.ToString(value, CultureInfo.InvariantCulture);
                }
            }
        }

        public void Put()
        {
            // WMI finds the instance to overwrite by its key properties; this stub looks for an
            // element equal in every attribute to the copy taken at load or at the last Put, so a
            // change made to the file in between makes Put add a second instance.
            XDocument computer = scope.Load();
            XElement saved = new XElement(instance);
            XElement current = Current(computer);
            if (current == null)
            {
                computer.Root.Add(saved);
            }
            else
            {
                current.ReplaceWith(saved);
            }
            scope.Save(computer);
            stored = new XElement(instance);
        }

        public void Delete()
        {
            XDocument computer = scope.Load();
            XElement current = Current(computer);
            if (current != null)
            {
                current.Remove();
                scope.Save(computer);
            }
            stored = null;
        }

        XElement Current(XDocument computer)
        {
            return stored == null ? null : computer.Root.Elements().FirstOrDefault(e => XNode.DeepEquals(e, stored));
        }
    }

    public class ManagementClass
    {
        ManagementScope scope;
        string className;

        internal ManagementClass(ManagementScope scope, string className)
        {
            this.scope = scope;
            this.className = className;
        }

        public ManagementObject CreateInstance()
        {
            XElement instance = new XElement("Instance", new XAttribute("Namespace", scope.Path.NamespacePath), new XAttribute("Class", className));
            return new ManagementObject(scope, null, instance);
        }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        /// <summary>
        /// Only this query form is understood; column lists, AND, OR or double-quoted values give
        /// ArgumentException here.
        /// </summary>
        static readonly Regex Wql = new Regex(@"^\s*SELECT\s+\*\s+FROM\s+(\w+)(?:\s+WHERE\s+(\w+)\s*=\s*'((?:[^'\\]|\\.)*)')?\s*$", RegexOptions.IgnoreCase);

        List<ManagementObject> instances = new List<ManagementObject>();

        // The instances of className (of every class when it is null) in the scope's namespace, those whose
        // property has the value when property is given.
        internal ManagementObjectCollection(ManagementScope scope, string className, string property, string value)
        {
            foreach (XElement instance in scope.Load().Root.Elements())
            {
                if (scope.Holds(instance, className) && (property == null || ManagementScope.Is(instance, property, value)))
                {
                    instances.Add(new ManagementObject(scope, new XElement(instance), new XElement(instance)));
                }
            }
        }

        // query: SELECT * FROM Class [WHERE Property = 'value'], where \\ and \' are escapes in the value.
        internal static ManagementObjectCollection Query(ManagementScope scope, string query)
        {
            Match match = Wql.Match(query);
            if (!match.Success)
            {
                throw new ArgumentException("Invalid query: " + query);
            }
            string value = Regex.Replace(match.Groups[3].Value, @"\\(.)", "$1");
            return new ManagementObjectCollection(scope, match.Groups[1].Value, match.Groups[2].Success ? match.Groups[2].Value : null, value);
        }

        public IEnumerator GetEnumerator()
        {
            return instances.GetEnumerator();
        }
    }
}
