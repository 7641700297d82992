// Stand-in for the TFS test management client (Microsoft.TeamFoundation.TestManagement.Client):
// the test runs of the collection file and their results.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.WorkItemTracking.Client;

namespace Microsoft.TeamFoundation.TestManagement.Client
{
    /// <summary>
    /// There are three outcomes here, while the real TestOutcome has many more, such as
    /// Inconclusive, Timeout and Aborted.
    /// </summary>
    public enum TestOutcome
    {
        Passed,
        Failed,
        Warning
    }

    public class TestManagementService
    {
        private readonly TfsTeamProjectCollection collection;

        internal TestManagementService(TfsTeamProjectCollection collection)
        {
            this.collection = collection;
        }

        /// <summary>
        /// A project that the collection lacks throws.
        /// </summary>
        public ITestManagementTeamProject GetTeamProject(string projectName)
        {
            Project project = new ProjectCollection(collection.Data.Projects)[projectName];
            return new TestProject(project.Name, collection.Data.TestRuns);
        }
    }

    public interface ITestManagementTeamProject
    {
        ITestRunFinder TestRuns { get; }
    }

    public interface ITestRunFinder
    {
        IEnumerable<ITestRun> ByBuild(Uri buildUri);
    }

    public interface ITestRun
    {
        string Title { get; }
        ITestCaseResultCollection QueryResults();
    }

    public interface ITestCaseResultCollection : IEnumerable<ITestCaseResult>
    {
        int Count { get; }
    }

    public interface ITestCaseResult
    {
        string TestCaseTitle { get; }
        object Implementation { get; }
        TestOutcome Outcome { get; }
        TimeSpan Duration { get; }
        string ErrorMessage { get; }
    }

    internal class TestProject : ITestManagementTeamProject, ITestRunFinder
    {
        private readonly string name;
        private readonly List<TestRun> runs;

        internal TestProject(string name, List<TestRun> runs)
        {
            this.name = name;
            this.runs = runs;
        }

        public ITestRunFinder TestRuns
        {
            get { return this; }
        }

        public IEnumerable<ITestRun> ByBuild(Uri buildUri)
        {
            return runs.Where(run => run.Project.Equals(name, StringComparison.OrdinalIgnoreCase) && run.BuildUri == buildUri).ToArray();
        }
    }

    /// <summary>
    /// A test run as the collection file holds it.
    /// </summary>
    internal class TestRun : ITestRun
    {
        public string Project { get; set; }
        public Uri BuildUri { get; set; }
        public string Title { get; set; }
        public List<TestCaseResult> Results { get; set; } = new List<TestCaseResult>();

        public ITestCaseResultCollection QueryResults()
        {
            return new TestCaseResultCollection(Results);
        }
    }

    internal class TestCaseResultCollection : List<ITestCaseResult>, ITestCaseResultCollection
    {
        internal TestCaseResultCollection(IEnumerable<ITestCaseResult> results) : base(results)
        {
        }
    }

    internal class TestCaseResult : ITestCaseResult
    {
        public string TestCaseTitle { get; set; }
        /// <summary>
        /// The implementation's text, as "file, assembly, class, method".
        /// </summary>
        public string Implementation { get; set; }
        public TestOutcome Outcome { get; set; }
        public TimeSpan Duration { get; set; }
        public string ErrorMessage { get; set; }

        object ITestCaseResult.Implementation
        {
            // The real Implementation is a test implementation object, while this stub returns the
            // text as a string.
            get { return Implementation; }
        }
    }
}
