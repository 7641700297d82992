/*
 * Implements the resolve command, which moves one work item, given by its numeric id, to a new
 * state with a reason for the change. Execute optionally echoes the four request values, connects
 * with or without impersonation, and hands id, state and reason to WorkItems.UpdateState. It
 * returns 0 once that call comes back.
 */
using System;
using CommandLine;

namespace tftool
{
    class ResolveWorkItemArguments : ICommandArguments
    {
        [Argument(ArgumentType.Required, HelpText = "Server URL")]
        public string server;

        [Argument(ArgumentType.AtMostOnce, HelpText = "Describe requested resolution")]
        public bool describe;

        /// <summary>
        /// An int field, so the value given on the command line has to convert to a whole number.
        /// </summary>
        [Argument(ArgumentType.Required, HelpText = "Work Item Id")]
        public int id;

        [Argument(ArgumentType.Required, HelpText = "The State To Resolve To")]
        public string state;

        [Argument(ArgumentType.Required, HelpText = "The Reason For The State Change")]
        public string reason;

        [Argument(ArgumentType.AtMostOnce, HelpText = "Impersonate User")]
        public string user;

        [Argument(ArgumentType.AtMostOnce, HelpText = "Impersonate Password")]
        public string password;
    }

    class ResolveWorkItemCommand : ICommand
    {
        private static readonly CommandInfo commandInfo = new CommandInfo(
            "resolve",
            "Resolve Work Item",
            New,
            NewArguments
        );

        public static CommandInfo Info { get { return commandInfo; } }

        public static ResolveWorkItemCommand New()
        {
            return new ResolveWorkItemCommand();
        }

        public static ICommandArguments NewArguments()
        {
            return new ResolveWorkItemArguments();
        }

        private ResolveWorkItemCommand() { }

        public int Execute(ICommandArguments parsedArgs)
        {
            ResolveWorkItemArguments commandLineArgs = (ResolveWorkItemArguments)parsedArgs;
            if (commandLineArgs.describe)
            {
                // Describe output uses composite formatting with no space after the colon, for
                // example "Id:42".
                Console.WriteLine("Server:{0}", commandLineArgs.server);
                Console.WriteLine("Id:{0}", commandLineArgs.id);
                Console.WriteLine("State:{0}", commandLineArgs.state);
                Console.WriteLine("Reason:{0}", commandLineArgs.reason);
            }

            Server server;
            // Impersonation needs both values; one alone is ignored.
            if (commandLineArgs.password != null && commandLineArgs.user != null)
            {
                server = Server.Connect(commandLineArgs.server, commandLineArgs.user, commandLineArgs.password);
            }
            else
            {
                server = Server.Connect(commandLineArgs.server);
            }

            WorkItems workItems = server.GetWorkItems();
            // State and reason are passed exactly as given on the command line.
            workItems.UpdateState(commandLineArgs.id, commandLineArgs.state, commandLineArgs.reason);

            return 0;
        }
    }
}
