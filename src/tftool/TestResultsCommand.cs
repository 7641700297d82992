/*
 * Connects to the server with or without impersonation, runs one stored work item query whose name
 * is fixed in the code and prints how many items it returned. The project, build URI and StopBad
 * values appear only in the describe echo, and Execute returns 0 whatever the count.
 */
using System;
using CommandLine;
using Microsoft.TeamFoundation.VersionControl.Client;

namespace tftool
{
    class TestResultsArguments : ICommandArguments
    {
        [Argument(ArgumentType.Required, HelpText = "Server URL")]
        public string server;

        [Argument(ArgumentType.AtMostOnce, HelpText = "Describe requested changelog")]
        public bool describe;

        [Argument(ArgumentType.Required, HelpText = "Project Name")]
        public string project;

        [Argument(ArgumentType.Required, HelpText = "Build Uri")]
        public string buildUri;

        [Argument(ArgumentType.AtMostOnce, HelpText = "Stop bad results")]
        public bool StopBad;

        [Argument(ArgumentType.AtMostOnce, HelpText = "Impersonate User")]
        public string user;

        [Argument(ArgumentType.AtMostOnce, HelpText = "Impersonate Password")]
        public string password;
    }

    class TestResultsCommand : ICommand
    {
        private static readonly CommandInfo commandInfo = new CommandInfo(
            "setTestResults",
            "Sets the test result based on test results",
            New,
            NewArguments
        );

        public static CommandInfo Info { get { return commandInfo; } }

        public static TestResultsCommand New()
        {
            return new TestResultsCommand();
        }

        public static ICommandArguments NewArguments()
        {
            return new TestResultsArguments();
        }

        private TestResultsCommand() { }

        public int Execute(ICommandArguments parsedArgs)
        {
            // Needs the object from NewArguments; any other type throws InvalidCastException.
            TestResultsArguments commandLineArgs = (TestResultsArguments)parsedArgs;

            if (commandLineArgs.describe)
            {
                Console.WriteLine("Server: " + commandLineArgs.server);
                Console.WriteLine("Build Uri: " + commandLineArgs.buildUri);
                Console.WriteLine("Project: " + commandLineArgs.project);
                Console.WriteLine("StopBad: " + commandLineArgs.StopBad);

            }

            Server server;
            // Impersonation is used only when both user and password are set.
            if (commandLineArgs.password != null && commandLineArgs.user != null)
            {
                server = Server.Connect(commandLineArgs.server, commandLineArgs.user, commandLineArgs.password);
            }
            else
            {
                server = Server.Connect(commandLineArgs.server);
            }

            WorkItems workItems = server.GetWorkItems();
            // The query name is fixed here, not taken from the arguments.
            EnumeratedWorkItemCollection items = workItems.GetWorkItemsArrayByQuery("Test Bugs for POE");
            // Prints, for example, "Found 3 WorkItems.", and the same wording for a count of 0 or
            // 1.
            Console.WriteLine("Found " + items.Count.ToString() + " WorkItems.");


            return 0;
        }
    }
}
