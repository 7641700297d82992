/*
 * Checks the version-control commands against the served history of $/Demo. changelog and
 * changeset write XML with one element per line, users lists committers, and changes prints the
 * comments made since a build's check-in, as text or as linked XML. Tests parse the output as XML
 * or pull ids with a regex, so order, escaping and date format are compared exactly. Tool.Edit
 * rewrites the stored data before a run to reach cases such as control characters or a missing
 * comment.
 */
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Xunit;

namespace tftool.Tests
{
    public class VersionControlTests
    {
        private readonly Tool tool = new Tool();

        private static string[] ChangeIds(string output)
        {
            // The lazy match captures each change-id's text in the order the command wrote it, so
            // callers compare whole sequences.
            return Regex.Matches(output, "<change-id>(.*?)</change-id>").Select(m => m.Groups[1].Value).ToArray();
        }

        [Fact]
        public void Changelog_GivesEveryChangesetOfThePathNewestFirst()
        {
            string output = tool.Run("changelog", tool.Server, "$/Demo");

            Assert.Equal(0, tool.ExitCode);
            // Ids must come newest first. Comments escape quotes as &quot;, dates print with a
            // trailing Z, and linked work items appear by id.
            Assert.Equal(new[] { "7", "6", "5", "3", "2", "1" }, ChangeIds(output));
            Assert.Equal("add", XDocument.Parse(output).Descendants("change-type").First().Value);
            Assert.Contains("<change-comment>Notes on &lt;b&gt; &amp; &quot;quotes&quot;</change-comment>", output);
            Assert.Contains("<change>\n<change-type>delete</change-type>\n<change-item>$/Demo/README.txt</change-item>", output);
            Assert.Contains("<change-date>2026-01-12 14:30:00 Z</change-date>", output);
            Assert.Contains("<work-item>1</work-item>", output);
        }

        [Theory]
        [InlineData("/from:C2", "/to:C3", new[] { "3", "2" })]
        [InlineData("/from:2026-02-03", "/version:T", new[] { "7", "6", "5" })]
        public void Changelog_KeepsTheChangesetsBetweenFromAndTo(string from, string other, string[] ids)
        {
            // from and to bound the range inclusively, so C2 to C3 gives 3 and 2. A date can also
            // serve as from, with /version:T ending the range, which leaves 7, 6 and 5.
            string output = tool.Run("changelog", tool.Server, "$/Demo", from, other);

            Assert.Equal(ids, ChangeIds(output));
        }

        [Theory]
        [InlineData("changelog", "$/Demo")]
        [InlineData("changeset", "/changesetIdList:1")]
        public void ChangeLogXml_KeepsCharactersOutsideTheBasicPlaneAndLeavesOutControlCharacters(string command, string which)
        {
            // The new comment holds a U+0001 control character and a surrogate pair, both written
            // as JSON escapes. Both commands must drop the control character and keep the pair as
            // one U+1F600 character, so the output still parses as XML.
            tool.Edit("Initial import", "Initial \\u0001import \\ud83d\\ude00");

            string output = tool.Run(command, tool.Server, which);

            Assert.Equal("Initial import \U0001F600", XDocument.Parse(output).Descendants("change-comment").Last().Value);
        }

        [Fact]
        public void Changeset_GivesEachListedChangesetOnce()
        {
            // The list 1,3,1 repeats an id; each changeset is printed once, in first-seen order.
            string output = tool.Run("changeset", tool.Server, "/changesetIdList:1,3,1");

            Assert.Equal(0, tool.ExitCode);
            Assert.Equal(new[] { "1", "3" }, ChangeIds(output));
            Assert.Contains("<change-type>edit</change-type>\n<change-item>$/Demo/src/app.cs</change-item>", output);
        }

        [Fact]
        public void Users_GivesALinePerCommitter()
        {
            string output = tool.Run("users", tool.Server, "$/Demo");

            Assert.Equal(0, tool.ExitCode);
            // Each committer gets one line, with the name and date joined by " | ".
            Assert.Equal("Alice Adams | 2026-01-05 09:00:00 Z\nBob Brown | 2026-01-12 14:30:00 Z\n", output);
        }

        [Theory]
        [InlineData("The label nosuch does not exist.", "changelog", "$/Demo", "/version:Lnosuch")]
        [InlineData("The changeset 99 does not exist.", "changelog", "$/Demo", "/to:C99")]
        [InlineData("X1 is not a valid version spec.", "users", "$/Demo", "/version:X1")]
        [InlineData("Error retrieving changeset 999 from TFS!", "changeset", "/changesetIdList:999")]
        [InlineData("Unhandled changes format", "changes", "$/Demo", "/buildUri:vstfs:///Build/Build/2", "/formatting:XmlWeb")]
        public void VersionControlMistakes_EndWithTheirMessage(string message, string command, params string[] args)
        {
            // An L prefix names a label and C a changeset, and an unknown prefix such as X is
            // rejected. XmlWeb is refused here while xmlweb is accepted below, so format names
            // match case-sensitively.
            string output = tool.Run(new[] { command, tool.Server }.Concat(args).ToArray());

            Assert.Equal(1, tool.ExitCode);
            Assert.Contains(message, output);
        }

        [Fact]
        public void AMissingCollection_CannotBeConnected()
        {
            // Appending .missing to the collection address names a collection that does not exist,
            // so connecting fails before the command runs.
            string output = tool.Run("users", "/server:" + tool.Collection + ".missing", "$/Demo");

            Assert.Equal(1, tool.ExitCode);
            Assert.Contains("Error Connecting to TFS Server: ", output);
        }

        [Fact]
        public void Changes_GivesTheCommentsSinceTheBuildsCheckIn()
        {
            string output = tool.Run("changes", tool.Server, "/buildUri:vstfs:///Build/Build/2", "$/Demo");

            Assert.Equal(0, tool.ExitCode);
            Assert.Equal("Notes on <b> & \"quotes\"\nAdd logging\n", tool.StandardOutput);
            // Run's result ends with the Start: line for the build, while StandardOutput holds
            // only the comments, so the two are checked apart.
            Assert.EndsWith("Start:   vstfs:///Build/Build/2\n", output);
        }

        [Fact]
        public void Changes_GoOnPastAChangesetWithoutAComment()
        {
            // Clears the comment of the Add logging changeset. Its line is then printed empty, and
            // listing does not stop at it.
            tool.Edit("\"comment\": \"Add logging\"", "\"comment\": null");

            tool.Run("changes", tool.Server, "/buildUri:vstfs:///Build/Build/2", "$/Demo");

            Assert.Equal("Notes on <b> & \"quotes\"\n\n", tool.StandardOutput);
        }

        [Fact]
        public void ChangesAsXmlWeb_LinksEachChangeset()
        {
            string output = tool.Run("changes", tool.Server, "/buildUri:vstfs:///Build/Build/2", "$/Demo", "/formatting:xmlweb");

            // xmlweb lists changesets 7 and 6, newest first. Each carries a change-url built from
            // the collection address plus /_versionControl/changeset/ and the id.
            XElement log = XElement.Parse(tool.StandardOutput);
            Assert.Equal(new[] { "7", "6" }, log.Elements("change-set").Select(c => c.Element("change-id").Value).ToArray());
            XElement newest = log.Element("change-set");
            Assert.Equal("Notes on <b> & \"quotes\"", newest.Element("change-comment").Value);
            Assert.Equal("2026-02-20 09:30:00 Z", newest.Element("change-date").Value);
            Assert.Equal(tool.Collection + "/_versionControl/changeset/7", newest.Element("change-url").Value);
        }
    }
}
