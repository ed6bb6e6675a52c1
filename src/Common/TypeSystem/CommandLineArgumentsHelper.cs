using System;
using System.Collections.Generic;
using Keysight.CommunicationsFabric.Protocol;

namespace Keysight.BenchVue.Common.TypeSystem
{
    /// <summary>
    /// The command line an app is launched with: built by the launcher (CreateArgs), parsed by the
    /// app. Switches are "-Name"; a value follows its switch.
    /// </summary>
    public class CommandLineArgumentsHelper
    {
        public string InstrumentAddress { get; set; }
        public bool DemoMode { get; set; }
        public bool BenchPopIn { get; set; }
        public int Language { get; set; }
        public bool RegisterMode { get; set; }

        public CommandLineArgumentsHelper()
        {
        }

        /// <summary>From an app's default arguments sent as a map of the same names.</summary>
        public CommandLineArgumentsHelper(ArgMap args)
        {
            InstrumentAddress = args.GetString("InstrumentAddress", null);
            DemoMode = args.GetBool("DemoMode", false);
            BenchPopIn = args.GetBool("BenchPopIn", false);
            Language = args.GetInt("Language", 0);
            RegisterMode = args.GetBool("RegisterMode", false);
        }

        /// <summary>Parses the app's own command line.</summary>
        public CommandLineArgumentsHelper(string[] args)
        {
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i].TrimStart('-', '/').ToLowerInvariant())
                {
                    case "instrumentaddress": InstrumentAddress = args[++i]; break;
                    case "language": Language = int.Parse(args[++i]); break;
                    case "demomode": DemoMode = true; break;
                    case "benchpopin": BenchPopIn = true; break;
                    case "registermode": RegisterMode = true; break;
                }
            }
        }

        public string CreateArgs()
        {
            var parts = new List<string>();
            if (!string.IsNullOrEmpty(InstrumentAddress))
                parts.Add("-InstrumentAddress \"" + InstrumentAddress + "\"");
            if (DemoMode)
                parts.Add("-DemoMode");
            if (BenchPopIn)
                parts.Add("-BenchPopIn");
            parts.Add("-Language " + Language);
            if (RegisterMode)
                parts.Add("-RegisterMode");
            return string.Join(" ", parts);
        }
    }
}
