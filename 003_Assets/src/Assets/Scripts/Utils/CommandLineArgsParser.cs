/*
 * Reads the startup arguments into three properties, each flag taking the next argument as its
 * value; unknown arguments are skipped and a repeated flag keeps its last value.
 */
using System;
using System.Globalization;

namespace Assets.Scripts.Utils
{
    /// <summary>
    /// The player arguments the desktop app passes: -app-port N, -arlogfile "path", -routetest 0|1.
    /// </summary>
    public class CommandLineArgsParser
    {
        public CommandLineArgsParser()
            : this(Environment.GetCommandLineArgs())
        {
        }

        public CommandLineArgsParser(string[] args)
        {
            // Stops one short so args[i + 1] exists; a flag in last place leaves its property at
            // 0, null or false.
            for (int i = 0; i + 1 < args.Length; i++)
            {
                switch (args[i])
                {
                    case "-app-port":
                        // Throws on a value that is not a whole number.
                        AppPort = int.Parse(args[i + 1], CultureInfo.InvariantCulture);
                        break;
                    case "-arlogfile":
                        LogFilePath = args[i + 1];
                        break;
                    case "-routetest":
                        RouteTest = args[i + 1] == "1";
                        break;
                }
            }
        }

        public int AppPort { get; private set; }

        public string LogFilePath { get; private set; }

        public bool RouteTest { get; private set; }
    }
}
