/*
 * Implements the queryWorkItems command: it connects to the server, runs a stored work item query
 * chosen by name through WorkItems.GetWorkItemsArrayByQuery and writes the fields of the result to
 * standard output. The describe switch echoes the query name first, and Execute returns 0 whenever
 * it finishes.
 */
using System;
using CommandLine;
using Microsoft.TeamFoundation.VersionControl.Client;

namespace tftool
{
    class GetWorkItemsByQueryArguments : ICommandArguments
    {
        [Argument(ArgumentType.Required, HelpText = "Server URL")]
        public string server;

        [Argument(ArgumentType.AtMostOnce, HelpText = "Describe requested changelog")]
        public bool describe;

        /// <summary>
        /// Required, and passed to the query lookup unchanged as the stored query's name.
        /// </summary>
        [Argument(ArgumentType.Required, HelpText = "Query Name")]
        public string query;

        [Argument(ArgumentType.AtMostOnce, HelpText = "Impersonate User")]
        public string user;

        [Argument(ArgumentType.AtMostOnce, HelpText = "Impersonate Password")]
        public string password;
    }

    class GetWorkItemsByQueryCommand : ICommand
    {
        private static readonly CommandInfo commandInfo = new CommandInfo(
            "queryWorkItems",
            "Get an XML list of the current WorkItem of a managed query",
            New,
            NewArguments
        );

        public static CommandInfo Info { get { return commandInfo; } }

        public static GetWorkItemsByQueryCommand New()
        {
            return new GetWorkItemsByQueryCommand();
        }

        public static ICommandArguments NewArguments()
        {
            return new GetWorkItemsByQueryArguments();
        }

        private GetWorkItemsByQueryCommand() { }

        public int Execute(ICommandArguments parsedArgs)
        {
            // Needs the object from NewArguments; any other type throws InvalidCastException.
            GetWorkItemsByQueryArguments commandLineArgs = (GetWorkItemsByQueryArguments)parsedArgs;

            if (commandLineArgs.describe)
            {
                Console.Write("Query: ");
                Console.WriteLine(commandLineArgs.query);
                Console.WriteLine();
            }

            Server server;
            // Both user and password must be set for the impersonating connection; otherwise the
            // plain one is used.
            if (commandLineArgs.password != null && commandLineArgs.user != null)
            {
                server = Server.Connect(commandLineArgs.server, commandLineArgs.user, commandLineArgs.password);
            }
            else
            {
                server = Server.Connect(commandLineArgs.server);
            }

            WorkItems workItems = server.GetWorkItems();
            EnumeratedWorkItemCollection items = workItems.GetWorkItemsArrayByQuery(commandLineArgs.query);

            // Only the fields of the first item returned are printed, one "Name: Value" line each.
            // Later items are ignored, and a query that returns none prints nothing.
            if (items.Count > 0)
            {
                // Each field is written as its Name, a colon and a space, then its Value, for
                // example "State: Active".
                foreach (EnumeratedWorkItemField item in items[0].EnumeratedFields)
                {
                    Console.Write(item.Name);
                    Console.Write(": ");
                    Console.WriteLine(item.Value);
                }
            }


            // Also returned when the query finds nothing.
            return 0;
        }
    }
}
