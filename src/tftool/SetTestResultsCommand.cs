/*
 * Implements the setTestResults command, which judges a build by its test runs and can stop it.
 * Execute collects the runs recorded for the build URI in the named test project and decides
 * whether they pass; only when stopBad is set does it act on that, stopping the build if the
 * results failed and the build's quality is listed in stopFilters. Execute returns 0 whether or
 * not anything was stopped.
 */
using System;
using System.Collections.Generic;
using CommandLine;
using Microsoft.TeamFoundation.Build.Client;
using Microsoft.TeamFoundation.TestManagement.Client;
using Microsoft.TeamFoundation.WorkItemTracking.Client;

namespace tftool
{
    class SetTestResultsArguments : ICommandArguments
    {
        [Argument(ArgumentType.Required, HelpText = "Server URL")]
        public string server;

        [Argument(ArgumentType.AtMostOnce, HelpText = "Describe requested changelog")]
        public bool describe;

        /// <summary>
        /// Default argument, so the unnamed value after the switches names the test project.
        /// </summary>
        [DefaultArgument(ArgumentType.Required, HelpText = "Project Name")]
        public string project;

        [Argument(ArgumentType.Required, HelpText = "Build Uri")]
        public string buildUri;

        [Argument(ArgumentType.AtMostOnce, HelpText = "Stop bad results")]
        public bool stopBad;

        [Argument(ArgumentType.AtMostOnce, HelpText = "Impersonate User")]
        public string user;

        [Argument(ArgumentType.AtMostOnce, HelpText = "Impersonate Password")]
        public string password;
    }

    class SetTestResultsCommand : ICommand
    {
        private static readonly CommandInfo commandInfo = new CommandInfo(
            "setTestResults",
            "Sets the test result based on test results",
            New,
            NewArguments
        );

        public static CommandInfo Info { get { return commandInfo; } }

        public static SetTestResultsCommand New()
        {
            return new SetTestResultsCommand();
        }

        public static ICommandArguments NewArguments()
        {
            return new SetTestResultsArguments();
        }

        private SetTestResultsCommand() { }

        public int Execute(ICommandArguments parsedArgs)
        {
            SetTestResultsArguments commandLineArgs = (SetTestResultsArguments)parsedArgs;

            if (commandLineArgs.describe)
            {
                Console.WriteLine("Server: " + commandLineArgs.server);
                Console.WriteLine("Build Uri: " + commandLineArgs.buildUri);
                Console.WriteLine("Project: " + commandLineArgs.project);
                Console.WriteLine("StopBad: " + commandLineArgs.stopBad);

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

            TestManagement testManagement = server.GetTestManagement();
            ITestManagementTeamProject testProject = testManagement.GetTestProject(commandLineArgs.project);

            // Runs are found by the build URI given on the command line, the same URI later used
            // to look the build up.
            IEnumerable<ITestRun> testRuns = testProject.TestRuns.ByBuild(new Uri(commandLineArgs.buildUri));

            // Stays true when the build has no test runs at all, so a build with none counts as
            // passing.
            bool resultsPass = true;
            foreach(ITestRun run in testRuns)
            {
                ITestCaseResultCollection results = run.QueryResults();
                // A run with zero results counts as a failure and ends the scan at once.
                if(results.Count == 0)
                {
                    resultsPass = false;
                    break;
                }

                foreach (ITestCaseResult result in results)
                {
                    // Only Passed and Warning count as good; for example, a run with three Passed
                    // results and one Failed fails as a whole.
                    if (result.Outcome != TestOutcome.Passed && result.Outcome != TestOutcome.Warning)
                    {
                        resultsPass = false;
                        // This break leaves only the inner loop; the check below then leaves the
                        // outer one.
                        break;
                    }
                }

                if (resultsPass == false)
                {
                    break;
                }
            }

            Build build = server.GetBuild();
            // Fetched even when stopBad is off; a lookup failure ends the process with code 1
            // inside GetBuildInfo.
            IBuildDetail buildDetail = build.GetBuildInfo(new Uri(commandLineArgs.buildUri));

            if (commandLineArgs.stopBad)
            {
                bool shouldStopBuild = false;

                /**
                 * Check if the build should be stopped because of test failures
                 * */
                if (resultsPass == false)
                {
                    string buildQuality = buildDetail.Quality;

                    // Exact, case-sensitive match: a build of quality "Testing" can be stopped,
                    // one of "testing" or with no quality cannot.
                    string[] stopFilters = { "Testing" };
                    for (int i = 0; i < stopFilters.Length; i++)
                    {
                        if (stopFilters[i].Equals(buildQuality))
                        {
                            shouldStopBuild = true;
                        }
                    }
                }

                if (shouldStopBuild == true)
                {
                    Console.WriteLine("Stopping build because of bad results!");
                    buildDetail.Stop();
                    Console.WriteLine("Sucessfully stopped build " + commandLineArgs.buildUri);
                }
                else
                {
                    Console.WriteLine("Build should be stopped, but stopping flag is off!");
                }
            }

            // Returns 0 in every path, including a stopped build, so the outcome shows only in the
            // console text.
            return 0;
        }
    }
}
