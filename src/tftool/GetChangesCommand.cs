/*
 * Implements the changes command. Execute takes the filled GetChangesArguments, echoes the request
 * to standard output or standard error, connects to the server, asks VersionControl for the change
 * log of a path up to a target version and prints it either as one comment per line or as XML
 * through ChangeLogOutputConverter. The static CommandInfo ties the word "changes" to the
 * factories New and NewArguments, which give a fresh command and an arguments object carrying the
 * field defaults.
 */
using System;
using CommandLine;
using Microsoft.TeamFoundation.VersionControl.Client;

namespace tftool
{
    enum GetChangesFormat { StringOrEmpty, XmlWeb }
    class GetChangesFormatParser
    {
        /// <summary>
        /// Matches exactly and case-sensitively: "xmlweb" gives XmlWeb, while "XmlWeb", an empty
        /// string or null fall to the default case and throw.
        /// </summary>
        public GetChangesFormat ParseFormat(string formatting)
        {
            switch (formatting)
            {
                case "stringOrEmpty":
                    return GetChangesFormat.StringOrEmpty;
                case "xmlweb":
                    return GetChangesFormat.XmlWeb;
                default:
                    throw new Exception("Unhandled changes format");
            }

        }
    }

    class GetChangesArguments : ICommandArguments
    {

        [Argument(ArgumentType.Required, HelpText="Server URL")]
        public string server;

        [Argument(ArgumentType.AtMostOnce, HelpText="Describe requested changelog")]
        public bool describe;

        [Argument(ArgumentType.AtMostOnce, HelpText="Where we're getting the changelog to")]
        public string outputFile;

        /// <summary>
        /// Marked as the default argument, so it takes the unnamed value given after the switches.
        /// </summary>
        [DefaultArgument(ArgumentType.Required, HelpText="Path on server")]
        public string path;

        /// <summary>
        /// GetChangeLog builds a Uri from this value and stops the log at the changeset marked with
        /// its path, so the command needs it as an absolute URI.
        /// </summary>
        [Argument(ArgumentType.AtMostOnce, HelpText="Build URI")]
        public string buildUri;

        /// <summary>
        /// The default has to match one of the case labels in ParseFormat exactly.
        /// </summary>
        [Argument(ArgumentType.AtMostOnce, HelpText="Formatting of output")]
        public string formatting = "stringOrEmpty";

        [Argument(ArgumentType.AtMostOnce, HelpText = "Impersonate User")]
        public string user;

        [Argument(ArgumentType.AtMostOnce, HelpText = "Impersonate Password")]
        public string password;

        [Argument(ArgumentType.AtMostOnce, HelpText="Target version")]
        public string version = "T";
    }

    class GetChangesCommand : ICommand
    {
        private static readonly CommandInfo commandInfo = new CommandInfo(
            "changes",
            "Get Changes",
            New,
            NewArguments
        );

        public static CommandInfo Info { get { return commandInfo; } }

        public static GetChangesCommand New() {
            return new GetChangesCommand();
        }

        public static ICommandArguments NewArguments() {
            return new GetChangesArguments();
        }

        private GetChangesCommand() {}

        public int Execute(ICommandArguments parsedArgs) {
            // Works only with the object built by NewArguments; any other type throws
            // InvalidCastException.
            GetChangesArguments commandLineArgs = (GetChangesArguments) parsedArgs;

            if(commandLineArgs.describe) {
                Console.Write("Version: ");
                Console.WriteLine(commandLineArgs.version);
                Console.Write("Server:  ");
                Console.WriteLine(commandLineArgs.server);
                Console.Write("Path:    ");
                Console.WriteLine(commandLineArgs.path);
                Console.Write("Start:   ");
                Console.WriteLine(commandLineArgs.buildUri);
                Console.WriteLine();
            }
            else
            {
                // Without describe the connection details still go out, minus the version, on
                // standard error, so that standard output holds the change log alone.
                Console.Error.WriteLine("Server:  " + commandLineArgs.server);
                Console.Error.WriteLine("Path:    " + commandLineArgs.path);
                Console.Error.WriteLine("Start:   " + commandLineArgs.buildUri);
            }

            
            Server server;
            // Credentials are used only when both are given; one without the other falls back to a
            // plain connection.
            if (commandLineArgs.password != null && commandLineArgs.user != null)
            {
                server = Server.Connect(commandLineArgs.server, commandLineArgs.user, commandLineArgs.password);
            }
            else
            {
                server = Server.Connect(commandLineArgs.server);
            }

            // Parsed after connecting, so an unknown format string fails only once the connection
            // has been made.
            GetChangesFormat format = new GetChangesFormatParser().ParseFormat(commandLineArgs.formatting);

            VersionControl versionControl = server.GetVersionControl();
            VersionSpec version = VersionSpec.ParseSingleSpec(commandLineArgs.version, null);
            // The history is queried and wrapped here; its cutoff filter runs as the output below
            // enumerates it.
            ChangeLog log = versionControl.GetChangeLog(commandLineArgs.path, version, commandLineArgs.buildUri);
            switch (format)
            {
                case GetChangesFormat.StringOrEmpty:
                    // A changeset without a comment prints an empty line. An empty log prints
                    // nothing.
                    foreach (Changeset changeSet in log) {
                        Console.WriteLine(changeSet.Comment);
                    }
                    break;
                case GetChangesFormat.XmlWeb:
                    // The converter gets the server URL along with the log.
                    ChangeLogOutputConverter converter = new ChangeLogOutputConverter(commandLineArgs.server);
                    string output = converter.FormatLog(log);
                    Console.WriteLine(output);
                    break;
            }
            return 0;
        }
    }
}
