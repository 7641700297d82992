/*
 * Implements the users command, which lists each committer of the changesets under a server path
 * within a date range. Execute parses the from and to texts with Program.ParseDate, asks
 * VersionControl.GetUsers for a map from display name to a changeset date, and prints one "name |
 * date" line per entry, sorted by name, with the date in UTC and Program.UTC_DATE_FORMAT. The
 * argument defaults span a fixed early date up to the moment the arguments class was initialized.
 */
using System;
using System.Collections.Generic;
using Microsoft.TeamFoundation.VersionControl.Client;
using CommandLine;

namespace tftool
{
    class GetUsersArguments : ICommandArguments
    {
        /// <summary>
        /// Default lower bound, formatted with Program.UTC_DATE_FORMAT so that it goes through the
        /// same Program.ParseDate call as a date given on the command line.
        /// </summary>
        private static readonly DateTime TIME0 = new DateTime(1753, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        private static readonly String TIME0_STRING = TIME0.ToString(Program.UTC_DATE_FORMAT);

        /// <summary>
        /// Read once, when the type's static fields are initialized, so the default end is that
        /// moment and not the moment each Execute call starts.
        /// </summary>
        private static readonly DateTime NOW = DateTime.UtcNow;
        private static readonly String NOW_STRING = NOW.ToString(Program.UTC_DATE_FORMAT);

        [Argument(ArgumentType.Required, HelpText="Server URL")]
        public string server;

        [Argument(ArgumentType.AtMostOnce, HelpText="Describe requested changelog")]
        public bool describe;

        [DefaultArgument(ArgumentType.Required, HelpText="Path on server")]
        public string path;

        [Argument(ArgumentType.AtMostOnce, HelpText = "Impersonate User")]
        public string user;

        [Argument(ArgumentType.AtMostOnce, HelpText = "Impersonate Password")]
        public string password;

        [Argument(ArgumentType.AtMostOnce, HelpText="Start date of log")]
        public string from = TIME0_STRING;

        [Argument(ArgumentType.AtMostOnce, HelpText="End date of log")]
        public string to = NOW_STRING;

        [Argument(ArgumentType.AtMostOnce, HelpText="Target version")]
        public string version = "T";
    }

    class GetUsersCommand : ICommand
    {
        private static readonly CommandInfo commandInfo = new CommandInfo(
            "users",
            "Get user list",
            New,
            NewArguments
        );

        public static CommandInfo Info { get { return commandInfo; }}

        public static GetUsersCommand New() {
            return new GetUsersCommand();
        }

        public static ICommandArguments NewArguments() {
            return new GetUsersArguments();
        }

        private GetUsersCommand() {}

        public int Execute(ICommandArguments parsedArgs) {
            GetUsersArguments commandLineArgs = (GetUsersArguments)parsedArgs;
                if(commandLineArgs.describe) {
                Console.Write("From:    ");
                Console.WriteLine(commandLineArgs.from);
                Console.Write("To:      ");
                Console.WriteLine(commandLineArgs.to);
                Console.Write("Version: ");
                Console.WriteLine(commandLineArgs.version);
                Console.Write("Server:  ");
                Console.WriteLine(commandLineArgs.server);
                Console.Write("Path:    ");
                Console.WriteLine(commandLineArgs.path);
                Console.WriteLine();
            }

            Server server;
            if (commandLineArgs.password != null && commandLineArgs.user != null)
            {
                server = Server.Connect(commandLineArgs.server, commandLineArgs.user, commandLineArgs.password);
            }
            else
            {
                server = Server.Connect(commandLineArgs.server);
            }

            VersionControl versionControl = server.GetVersionControl();
            string path = commandLineArgs.path;
            VersionSpec version = VersionSpec.ParseSingleSpec(commandLineArgs.version, null);
            DateTime startTime = Program.ParseDate(commandLineArgs.from);
            DateTime endTime = Program.ParseDate(commandLineArgs.to);

            // Values are creation dates of the changesets found; GetUsers decides which one is
            // kept per name.
            IDictionary<string, DateTime> userList = versionControl.GetUsers(path, version, startTime, endTime);

            foreach (KeyValuePair<string, DateTime> line in userList) {
                // A date whose Kind is Local or Unspecified is converted from the machine's time
                // zone; one already in UTC is left as is.
                DateTime date = line.Value.ToUniversalTime();
                Console.Write(line.Key);
                Console.Write(" | ");
                Console.WriteLine(date.ToString(Program.UTC_DATE_FORMAT));
            }

            return 0;
        }
    }
}
