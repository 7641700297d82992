/*
 * Covers the command dispatch and argument parsing that every command shares. A missing or unknown
 * command makes the tool list all commands. A malformed line comes back with its error plus the
 * usage text. Both cases exit 1, and help (/?) does too.
 */
using Xunit;

namespace tftool.Tests
{
    public class ProgramTests
    {
        private readonly Tool tool = new Tool();

        [Theory]
        [InlineData(new string[0], "No command given.")]
        [InlineData(new[] { "x" }, "Command not recognized: 'x'.")]
        public void WithoutAKnownCommand_PrintsEveryCommand(string[] args, string message)
        {
            string output = tool.Run(args);

            Assert.Equal(1, tool.ExitCode);
            Assert.StartsWith(message, output);
            // Each command name must start a line and be followed by a space. A name that appears
            // only inside another command's description therefore does not count.
            foreach (string command in new[] { "comment", "create", "update", "report", "changelog", "changeset", "users", "resolve",
                "buildinfo", "latestbuildinfo", "buildtestresults", "setquality", "changes", "queryWorkItems", "setTestResults" })
            {
                Assert.Contains("\n" + command + " ", output);
            }
        }

        [Theory]
        [InlineData("Duplicate '1' value for the 'ids' argument", "report", "/server:s", "1", "1")]
        [InlineData("Missing required argument '/server:<string>'", "changelog", "$/Demo")]
        [InlineData("'abc' is not a valid value for the 'id' command line option", "resolve", "/server:s", "/id:abc", "/state:Resolved", "/reason:Fixed")]
        [InlineData("Duplicate 'server' argument", "report", "/server:s", "/server:t")]
        [InlineData("Unrecognized command line argument '/nosuch'", "report", "/server:s", "/nosuch")]
        [InlineData("Unrecognized command line argument 'extra'", "comment", "/server:s", "/id:1", "/comment:c", "extra")]
        public void AMistakenLine_IsReportedWithTheUsage(string error, params string[] args)
        {
            // The cases cover duplicate unnamed values, a missing required option, a non-integer
            // value, a repeated option, and unknown named and unnamed tokens. Every case must also
            // print the Options: usage block.
            string output = tool.Run(args);

            Assert.Equal(1, tool.ExitCode);
            Assert.Contains(error, output);
            Assert.Contains("Options:", output);
        }

        [Fact]
        public void Help_PrintsEachOptionWithItsText()
        {
            // The placeholder shows the option's type name, as in /id:<int32>. A flag such as
            // /describe has no placeholder, hence the trailing space.
            string output = tool.Run("resolve", "/?");

            Assert.Equal(1, tool.ExitCode);
            Assert.Contains("/id:<int32>", output);
            Assert.Contains("The State To Resolve To", output);
            Assert.Contains("/describe ", output);
        }

        [Fact]
        public void NoUnnamedValues_GiveAnEmptyArray()
        {
            // report with no ids is accepted and prints nothing, so the unnamed list arrives as an
            // empty array rather than causing an error.
            string output = tool.Run("report", tool.Server);

            Assert.Equal(0, tool.ExitCode);
            Assert.Equal("", output);
        }
    }
}
