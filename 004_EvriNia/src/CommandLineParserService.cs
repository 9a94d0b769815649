using System;
using System.Runtime.InteropServices;
using EvriNia.Container;

namespace EvriNia
{
    /// <summary>
    /// The command line of this start of the program. For --systeminfo the program writes to the console
    /// it was started from.
    /// </summary>
    public class CommandLineParserService : StartupTask
    {
        private const int ATTACH_PARENT_PROCESS = -1;

        [DllImport("kernel32.dll")]
        private static extern bool AttachConsole(int processId);

        public CommandLineParser Parser { get; } = new CommandLineParser();

        public void Start()
        {
            Parser.ParseArgs(Environment.GetCommandLineArgs());
            if (Parser.IsSystemInfo)
                AttachConsole(ATTACH_PARENT_PROCESS);
        }
    }
}
