using System;
using EvriNia.Container;

namespace EvriNia
{
    /// <summary>
    /// The command line of this start of the program.
    /// </summary>
    public class CommandLineParserService : StartupTask
    {
        public CommandLineParser Parser { get; } = new CommandLineParser();

        public void Start()
        {
            Parser.ParseArgs(Environment.GetCommandLineArgs());
        }
    }
}
