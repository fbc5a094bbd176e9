/*
 * Command-line options, filled by the CommandLine library from the Option attributes on the
 * fields. RootDir starts as the saved checkout path, and fields the arguments don't set keep their
 * initial values.
 */
using System;
using System.Text;
using CommandLine;

namespace Box.Client
{
    class Options
    {
        [Option("p", "path", HelpText = "Root directory to upload/download.")]
        public string RootDir = User.Default.CheckoutPath;

        [Option(null, "token", HelpText = "Box.Net authentication token")]
        public string AuthToken = "";

        [Option(null, "block_gui", HelpText = "Disable GUI controls.")]
        public Boolean DisableGui;

        [Option("d", "sync", HelpText = "Sync folder.")]
        public Boolean Sync;

        /// <summary>
        /// Text the parser shows for the help option.
        /// </summary>
        [HelpOption(HelpText = "Display this help screen.")]
        public string GetUsage()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("GalroRen client application for Box.Net");
            sb.AppendLine("For internal usage only");
            return sb.ToString();
        }

        public static Options ParseArguments(String[] args)
        {
            Options settings = new Options();
            ICommandLineParser parser = new CommandLineParser();
            // The parser writes matched values directly into the fields of settings, which is then
            // returned.
            parser.ParseArguments(args, settings);

            return settings;
        }
    }
}
