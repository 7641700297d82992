/*
 * Drives the build commands end to end through a Tool instance. Each test runs one command line,
 * then checks the exit code and the printed text. For commands that change data, it also reads the
 * stored build back through Saved. xUnit creates a new class instance for every test, so each test
 * gets its own Tool and its own edits. Expected text uses \n line ends and the fixed build URIs,
 * numbers and changeset labels of the data the tool serves.
 */
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace tftool.Tests
{
    public class BuildTests
    {
        private readonly Tool tool = new Tool();

        /// <summary>
        /// Finds the one saved build whose uri matches and returns one of its string properties.
        /// Single throws when no build or several builds match, so a wrong URI fails the test
        /// instead of yielding null.
        /// </summary>
        private string SavedBuild(string uri, string property)
        {
            return tool.Saved("builds").EnumerateArray().Single(b => b.GetProperty("uri").GetString() == uri).GetProperty(property).GetString();
        }

        [Fact]
        public void BuildInfo_ByUri_PrintsTheBuild()
        {
            string output = tool.Run("buildinfo", tool.Server, "/buildUri:vstfs:///Build/Build/1");

            Assert.Equal(0, tool.ExitCode);
            // The output has six lines, and the fourth is the build's label, here Release-1.0. The
            // last line is a comma-terminated list.
            Assert.Equal("\\\\drops\\Demo\\CI_20260112.1\n\\\\drops\\Demo\\CI_20260112.1\\logs\nDemo\nRelease-1.0\nC2\n1,2,", output);
        }

        [Fact]
        public void BuildInfo_ByNumber_PrintsTheBuildNumberForAMissingLabel()
        {
            string output = tool.Run("buildinfo", tool.Server, "/projectName:Demo", "/buildDefinition:CI", "/buildNumber:CI_20260210.1");

            // This uses the same six-line layout as the lookup by URI. This build has no label, so
            // the fourth line falls back to its build number, CI_20260210.1.
            Assert.Equal("\\\\drops\\Demo\\CI_20260210.1\n\\\\drops\\Demo\\CI_20260210.1\\logs\nDemo\nCI_20260210.1\nC5\n3,5,", output);
        }

        [Theory]
        [InlineData("CI_20260210.1")]
        [InlineData("Release-1.0", "/buildQuality:Released")]
        public void LatestBuildInfo_PrintsTheNewestMatchingBuild(string label, params string[] quality)
        {
            // In the first case quality is empty, so only status filters and the newest succeeded
            // build wins. Adding /buildQuality:Released narrows the match to the older build
            // labelled Release-1.0.
            string output = tool.Run(new[] { "latestbuildinfo", tool.Server, "/projectName:Demo", "/buildDefinition:CI", "/buildStatus:Succeeded" }.Concat(quality).ToArray());

            Assert.Equal(0, tool.ExitCode);
            // Index 3 is the label line of the six-line block that buildinfo also prints.
            Assert.Equal(label, output.Split('\n')[3]);
        }

        [Fact]
        public void SetQuality_SavesTheQuality()
        {
            string output = tool.Run("setquality", tool.Server, "/buildUri:vstfs:///Build/Build/2", "/quality:Released");

            Assert.Equal("Build Quality set to: Released\n", output);
            Assert.Equal("Released", SavedBuild("vstfs:///Build/Build/2", "quality"));
            // Once build 2 is marked Released, a latestbuildinfo query filtered by that quality
            // must return it. Its label line and source version are CI_20260210.1 and C5.
            tool.Run("latestbuildinfo", tool.Server, "/projectName:Demo", "/buildDefinition:CI", "/buildStatus:Succeeded", "/buildQuality:Released");
            Assert.Contains("CI_20260210.1\nC5\n", tool.Output);
        }

        [Theory]
        [InlineData(1, "Project name is required when searching by build number!", "buildinfo", "/buildDefinition:CI", "/buildNumber:CI_20260210.1")]
        [InlineData(1, "Build Definition is required when searching by build number!", "buildinfo", "/projectName:Demo", "/buildNumber:CI_20260210.1")]
        [InlineData(1, "Build URI or build number is required!", "buildinfo")]
        [InlineData(2, "Did not find any builds matching criteria!", "latestbuildinfo", "/projectName:Demo", "/buildDefinition:CI", "/buildStatus:Stopped")]
        [InlineData(1, "Error querying latest build!", "latestbuildinfo", "/projectName:Demo", "/buildDefinition:CI", "/buildStatus:nosuch")]
        [InlineData(1, "Error locating build!", "buildtestresults", "/buildUri:vstfs:///Build/Build/9")]
        public void BuildMistakes_EndWithTheirMessage(int exitCode, string message, string command, params string[] args)
        {
            // Exit code 2 marks a query that ran but matched nothing, and every other mistake
            // exits 1. StartsWith lets detail text follow the message.
            string output = tool.Run(new[] { command, tool.Server }.Concat(args).ToArray());

            Assert.Equal(exitCode, tool.ExitCode);
            Assert.StartsWith(message, output);
        }

        [Fact]
        public void BuildTestResults_PrintsTheTestReport()
        {
            string output = tool.Run("buildtestresults", tool.Server, "/buildUri:vstfs:///Build/Build/3");

            Assert.Equal(0, tool.ExitCode);
            // The report is XML with one element per line. The failure message shows that element
            // text escapes <, > and & as entities. The class attribute keeps its leading space as
            // stored.
            Assert.StartsWith("<test-report>\n<test-run name=\"Unit tests CI_20260220.1\">\n", output);
            Assert.Contains("<test-case name=\"LogsEachRequest\" class=\" Demo.Tests.LogTests\" result=\"Failed\" duration=\"1250\">\n"
                + "<message>Expected &lt;3&gt; lines &amp; got &lt;2&gt;</message>\n</test-case>\n</test-run>\n</test-report>\n", output);
        }

        [Fact]
        public void BuildTestResults_EscapesTheTitles()
        {
            // The replacement texts use JSON escapes, so the titles the tool reads contain quotes,
            // an ampersand and angle brackets. Parsing the output with XElement proves the tool
            // escaped them correctly inside attributes.
            tool.Edit("Unit tests CI_20260220.1", "Unit \\\"tests\\\" & <CI>");
            tool.Edit("\"LogsEachRequest\"", "\"Logs \\\"each\\\" & <request>\"");

            string output = tool.Run("buildtestresults", tool.Server, "/buildUri:vstfs:///Build/Build/3");

            XElement run = XElement.Parse(output).Element("test-run");
            Assert.Equal("Unit \"tests\" & <CI>", run.Attribute("name").Value);
            Assert.Equal("Logs \"each\" & <request>", run.Elements("test-case").Last().Attribute("name").Value);
        }

        [Theory]
        [InlineData("vstfs:///Build/Build/3", "Stopping build because of bad results!", "Stopped")]
        [InlineData("vstfs:///Build/Build/2", "Build should be stopped, but stopping flag is off!", "Succeeded")]
        public void SetTestResults_StopsATestingBuildWithBadResults(string uri, string message, string status)
        {
            // Both cases pass /stopBad and exit 0. Build 3 moves to Stopped, while build 2 only
            // gets the warning and stays Succeeded, which SavedBuild confirms.
            string output = tool.Run("setTestResults", tool.Server, "/buildUri:" + uri, "/stopBad", "Demo");

            Assert.Equal(0, tool.ExitCode);
            Assert.StartsWith(message, output);
            Assert.Equal(status, SavedBuild(uri, "status"));
        }
    }
}
