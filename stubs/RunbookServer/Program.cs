// Stand-in for the Orchestrator runbook server: runs one activity of an integration pack as the host does.
//   dotnet run --project stubs/RunbookServer -- <assembly> "<activity name>" [Input=Value ...]
using System;
using System.Collections.Generic;
using Microsoft.SystemCenter.Orchestrator.Integration;

namespace RunbookServer
{
    public class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: RunbookServer <assembly> \"<activity name>\" [Input=Value ...]");
                return 2;
            }

            Dictionary<string, string> inputs = new Dictionary<string, string>();
            for (int i = 2; i < args.Length; i++)
            {
                string[] input = args[i].Split(new char[] { '=' }, 2);
                if (input.Length < 2)
                {
                    Console.Error.WriteLine("error: an input is given as Name=Value: " + args[i]);
                    return 2;
                }
                inputs[input[0]] = input[1];
            }

            try
            {
                foreach (KeyValuePair<string, object> output in Host.Run(args[0], args[1], inputs))
                {
                    Console.WriteLine(output.Key + ": " + output.Value);
                }
                return 0;
            }
            catch (ActivityWarning warning)
            {
                Console.Error.WriteLine("warning: " + warning.Message);
                return 1;
            }
            catch (Exception error)
            {
                Console.Error.WriteLine("error: " + error.Message);
                return 1;
            }
        }
    }
}
