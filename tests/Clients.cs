using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Tests
{
    // Target computers in a folder of their own, and runs through the runbook server's host code.
    static class Clients
    {
        /// <summary>
        /// A new folder for each test process, so computers made here never meet files left by an
        /// earlier run.
        /// </summary>
        public static readonly string Folder = Path.Combine(Path.GetTempPath(), "sccm-clients-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Runs before Folder is first read, so the folder and the variable exist before any
        /// computer is made or any activity runs.
        /// </summary>
        static Clients()
        {
            Directory.CreateDirectory(Folder);
            Environment.SetEnvironmentVariable("SCCM_CLIENTS", Folder);
        }

        // Makes a computer whose file holds the instances given, each as an <Instance .../> element.
        public static string Make(string name, params string[] instances)
        {
            File.WriteAllText(Path.Combine(Folder, name + ".xml"), "<Computer>" + string.Join("", instances) + "</Computer>");
            return name;
        }

        public static List<XElement> Instances(string name, string className)
        {
            // Throws if the computer was never made; instances come back in file order.
            return XDocument.Load(Path.Combine(Folder, name + ".xml")).Root.Elements().Where(e => (string)e.Attribute("Class") == className).ToList();
        }

        // inputs: Name=Value
        public static IDictionary<string, object> Run(string assembly, string activity, params string[] inputs)
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            foreach (string input in inputs)
            {
                // Splitting at the first '=' only keeps any later '=' in the value; an input with
                // no '=' throws, and a repeated name keeps its last value.
                string[] parts = input.Split(new char[] { '=' }, 2);
                values[parts[0]] = parts[1];
            }
            return RunbookServer.Host.Run(assembly, activity, values);
        }
    }
}
