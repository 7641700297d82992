/*
 * Wraps the Team Foundation build service of a project collection to look up one build by URI, the
 * latest build of a definition, a build by number, or the builds finished since a date. The
 * constructor must run first, since it fetches the IBuildServer every query uses. The queries
 * build an IBuildDetailSpec for a project and definition, run it through QueryBuilds and return
 * one or all results. Failures never reach the caller as exceptions: each method prints a message
 * and ends the process with exit code 1, and the latest and by-number lookups end it with code 2
 * when nothing matches.
 */
using System;
using Microsoft.TeamFoundation.Build.Client;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.VersionControl.Client;

namespace tftool
{
    class Build
    {
        /// <summary>
        /// Set once by the constructor and shared by every query method.
        /// </summary>
        private readonly IBuildServer buildServer;

        internal Build(TfsTeamProjectCollection server)
        {
            // Get the Build Server
            try
            {
                // A service of another type makes the cast throw, which the catch turns into an
                // error message and exit code 1.
                this.buildServer = (IBuildServer)server.GetService(typeof(IBuildServer));
            }
            catch (Exception e)
            {
                Console.WriteLine("Error connecting to Build Service!");
                Console.WriteLine(e.Message);
                Environment.Exit(1);
            }
        }

        public IBuildDetail GetBuildInfo(Uri buildUri)
        {
            IBuildDetail buildDetail = null;
            try
            {
                // Looks the build up by its URI; any failure ends the process here rather than
                // returning to the caller.
                buildDetail = buildServer.GetAllBuildDetails(buildUri);

            } catch (Exception e)
            {
                Console.WriteLine("Error locating build!");
                Console.WriteLine(e.Message);
                Environment.Exit(1);
            }

            return buildDetail;
        }

        public IBuildDetail[] GetBuildsSince(string projectName, string buildDefinitionName, DateTime startDate)
        {
            IBuildDetail[] builds = null;
            try
            {

                IBuildDetailSpec spec = buildServer.CreateBuildDetailSpec(projectName, buildDefinitionName);

                spec.QueryOrder = BuildQueryOrder.StartTimeDescending;
                // Limits the query to builds of this definition finishing at or after startDate.
                spec.MinFinishTime = startDate;
                spec.QueryOrder = BuildQueryOrder.FinishTimeAscending;

                // Returns the whole array, which may be empty; unlike the latest and by-number
                // lookups, no match does not end the process.
                builds = buildServer.QueryBuilds(spec).Builds;
            }
            catch (Exception e)
            {
                Console.WriteLine("Error querying latest builds!");
                Console.WriteLine(e.Message);
                Environment.Exit(1);
            }

            return builds;
        }

        public IBuildDetail GetLatestBuild(string projectName, string buildDefinitionName, string buildStatus, string buildQuality)
        {
            IBuildDetail[] builds = null;
            try
            {

                IBuildDetailSpec spec = buildServer.CreateBuildDetailSpec(projectName, buildDefinitionName);

                // We only want the most recent
                spec.QueryOrder = BuildQueryOrder.StartTimeDescending;
                // With newest-first start order, keeping one build per definition leaves just the
                // most recent one.
                spec.MaxBuildsPerDefinition = 1;

                if (!String.IsNullOrEmpty(buildStatus))
                {
                    // This overload of Enum.Parse is case-sensitive: "Succeeded" parses but
                    // "succeeded" throws, and the catch below then ends the process with code 1.
                    object status = Enum.Parse(typeof(BuildStatus), buildStatus);
                    if (status == null)
                    {
                        throw new Exception("Invalid status: " + buildStatus);
                    }
                    spec.Status = (BuildStatus)status;
                }

                if (!String.IsNullOrEmpty(buildQuality))
                {
                    // Passed through unchanged; only builds whose assigned quality matches this
                    // text are returned.
                    spec.Quality = buildQuality;
                }

                builds = buildServer.QueryBuilds(spec).Builds;

                // Code 2 tells a caller "nothing matched" apart from code 1 for errors; since
                // Environment.Exit does not return, builds[0] below is only read when at least one
                // build came back.
                if (builds.Length == 0)
                {
                    Console.WriteLine("Did not find any builds matching criteria!");
                    Environment.Exit(2);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Error querying latest build!");
                Console.WriteLine(e.Message);
                Environment.Exit(1);
            }

            return builds[0];
        }

        public IBuildDetail GetBuildByNumber(string projectName, string buildDefinitionName, string buildNumber)
        {

            IBuildDetail[] builds = null;
            try
            {

                IBuildDetailSpec spec = buildServer.CreateBuildDetailSpec(projectName, buildDefinitionName);

                // We only want the most recent
                spec.QueryOrder = BuildQueryOrder.StartTimeDescending;
                spec.MaxBuildsPerDefinition = 1;
                // Combined with the one-build limit, this returns at most the newest build
                // carrying this number.
                spec.BuildNumber = buildNumber;
                builds = buildServer.QueryBuilds(spec).Builds;

                if (builds.Length == 0)
                {
                    Console.WriteLine("Did not find build with number " + buildNumber);
                    Environment.Exit(2);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Error searching for build " + buildNumber);
                Console.WriteLine(e.Message);
                Environment.Exit(1);
            }

            return builds[0];
        }
    }
}
