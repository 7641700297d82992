/*
 * Opens an authenticated connection to a Team Foundation Server project collection and passes that
 * one connection to each service wrapper. Callers first get a Server from Connect, then ask it for
 * version control, work item, build or test management wrappers, each constructed with the same
 * collection. Connection and lookup failures print a message and end the process with exit code 1
 * instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.Build.Client;
using Microsoft.TeamFoundation.VersionControl.Client;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using Microsoft.TeamFoundation.TestManagement.Client;

namespace tftool
{
	class Server
	{
		static public Server Connect(string url)
		{
			return new Server(url, null, null);
		}

		static public Server Connect(string url, string user, string password)
		{
			return new Server(url, user, password);
		}

		Server(string url, string user, string password)
		{
			try
			{
				// Connect to the server.
				if (user != null && password != null)
				{
					if (user.Contains("\\"))
					{
						server = new TfsTeamProjectCollection(new Uri(url),new NetworkCredential(user.Split('\\')[1],password,user.Split('\\')[0]));
					}
					else
					{
						server = new TfsTeamProjectCollection(new Uri(url), new NetworkCredential(user, password));
					}
				}
				else
				{
					// Unless both user and password are given, the collection is opened without
					// explicit credentials.
					server = new TfsTeamProjectCollection(new Uri(url));
				}
				// Authenticating here, inside the try, makes bad credentials fail at connect time
				// rather than on first service use.
				server.Authenticate();
			}
			catch (Exception e)
			{
				Console.WriteLine("Error Connecting to TFS Server: " + e.Message);
				Environment.Exit(1);
			}
		}

		public VersionControl GetVersionControl()
		{
			return new VersionControl(server);
		}

		public WorkItems GetWorkItems()
		{
			return new WorkItems(server);
		}

		public Build GetBuild()
		{
			return new Build(server);
		}

		public TestManagement GetTestManagement()
		{
			return new TestManagement(server);
		}

		readonly TfsTeamProjectCollection server;
	}

	class TestManagement
	{
		internal TestManagement(TfsTeamProjectCollection server)
		{
			try
			{
				// get our test management server
				this.server = (TestManagementService)server.GetService(typeof(TestManagementService));
			}
			catch (Exception e)
			{
				Console.WriteLine("Error connecting to Test Service!");
				Console.WriteLine(e.Message);
				// The process exits, so a TestManagement is never left without its service.
				Environment.Exit(1);
			}
		}

		public ITestManagementTeamProject GetTestProject(string teamProjectName)
		{
			return server.GetTeamProject(teamProjectName);
		}

		/// <summary>
		/// Environment.Exit does not return, so a caller only ever receives a report built from the
		/// build's test runs, never the initial null.
		/// </summary>
		public TestReport GetTestResultsForBuild(Uri buildUri, string teamProjectName)
		{
			TestReport testResultReport = null;
			try
			{
				IEnumerable<ITestRun> testRuns = server.GetTeamProject(teamProjectName).TestRuns.ByBuild(buildUri);
				testResultReport = new TestReport(testRuns);
			}
			catch (Exception e)
			{
				Console.WriteLine("Error locating test runs for build " + buildUri.ToString() + "!");
				Console.WriteLine(e.Message);
				Environment.Exit(1);
			}
			return testResultReport;
		}

		readonly TestManagementService server;
	}
}
