/*
 * Runs the work item commands and checks both the printed text and the saved workItems array that
 * Tool.Saved reads back. Success messages end with the item's id, and a created item takes the
 * next free id. The field values shown come from the two stored Active issues. Every failing
 * command must leave the saved array exactly as it was.
 */
using System.Linq;
using System.Text.Json;
using Xunit;

namespace tftool.Tests
{
    public class WorkItemTests
    {
        private readonly Tool tool = new Tool();

        private JsonElement SavedWorkItem(int id)
        {
            // Single fails the test when no item, or more than one, has the id.
            return tool.Saved("workItems").EnumerateArray().Single(w => w.GetProperty("id").GetInt32() == id);
        }

        [Fact]
        public void Comment_AddsToTheHistory()
        {
            string output = tool.Run("comment", tool.Server, "/id:1", "/comment:Seen again");

            Assert.Equal("Saved updated WorkItem Id:1\n", output);
            // The new comment is expected at index 0 of the history array.
            Assert.Equal("Seen again", SavedWorkItem(1).GetProperty("history")[0].GetString());
        }

        [Fact]
        public void Create_SavesANewWorkItem()
        {
            string output = tool.Run("create", tool.Server, "/project:Demo", "/type:Bug", "/title:Totals wrong", "/description:Off by one", "/assignTo:Carol Chen");

            // With four stored items the new one gets id 5. It starts Active, and field names such
            // as Assigned To keep their space.
            Assert.Equal("Created new WorkItem: 5\n", output);
            JsonElement fields = SavedWorkItem(5).GetProperty("fields");
            Assert.Equal("Active", fields.GetProperty("State").GetString());
            Assert.Equal("Off by one", fields.GetProperty("Description").GetString());
            Assert.Equal("Carol Chen", fields.GetProperty("Assigned To").GetString());
        }

        [Fact]
        public void Update_SetsAndAppendsFields()
        {
            // Each line of /fields is Name:value, with surrounding spaces trimmed, so " new title
            // " becomes "new title". A value that starts with append: is added after the existing
            // text, so a description ending "file." becomes "file. More.".
            tool.Run("update", tool.Server, "/id:1", "/fields:Title: new title \nDescription:append: More.");

            Assert.Equal(0, tool.ExitCode);
            string report = tool.Run("report", tool.Server, "1");
            Assert.Contains("Title:new title\n", report);
            Assert.Contains("Description:The program crashes when started without a config file. More.\n", report);
        }

        [Fact]
        public void Report_PrintsABlockPerIssue()
        {
            // The ids are given as 2 then 1, yet the blocks print in ascending order. Each block
            // ends with a row of equals signs.
            string output = tool.Run("report", tool.Server, "2", "1");

            Assert.Equal("ID:1\nType:Issue\nTitle:Crash on start\nState:Active\nDescription:The program crashes when started without a config file.\n=============\n"
                + "ID:2\nType:Issue\nTitle:Add logging\nState:Active\nDescription:Log each request.\n=============\n", output);
        }

        [Fact]
        public void Resolve_SetsStateAndReason()
        {
            string output = tool.Run("resolve", tool.Server, "/id:1", "/state:Resolved", "/reason:Fixed");

            Assert.Equal("Saved updated WorkItem Id:1\n", output);
            JsonElement fields = SavedWorkItem(1).GetProperty("fields");
            Assert.Equal("Resolved", fields.GetProperty("State").GetString());
            Assert.Equal("Fixed", fields.GetProperty("Reason").GetString());
        }

        [Fact]
        public void QueryWorkItems_PrintsTheFirstItemsFields()
        {
            string output = tool.Run("queryWorkItems", tool.Server, "/query:Active Issues");

            // Both stored issues are Active, yet only one item, Add logging, is printed, as one
            // "Name: value" line per field.
            Assert.Equal("Title: Add logging\nState: Active\nReason: New\nDescription: Log each request.\nAssigned To: Alice Adams\n", output);
        }

        [Fact]
        public void QueryWorkItems_PrintsNothingWhenNoItemMatches()
        {
            tool.Edit("\"State\": \"Active\"", "\"State\": \"Closed\"");

            // Once no item is Active the query prints nothing and still exits 0.
            string output = tool.Run("queryWorkItems", tool.Server, "/query:Active Issues");

            Assert.Equal(0, tool.ExitCode);
            Assert.Equal("", output);
        }

        [Theory]
        [InlineData("Unable to update WorkItem Id:1. Verify that your field names were correct.", "update", "/id:1", "/fields:Nosuch:x")]
        [InlineData("Unable to save WorkItem Id:1 either state:Done or reason:Fixed were not valid", "resolve", "/id:1", "/state:Done", "/reason:Fixed")]
        [InlineData("Error creating work item: The project Nope does not exist.", "create", "/project:Nope", "/type:Bug", "/title:x")]
        [InlineData("Unable to find query: Nosuch", "queryWorkItems", "/query:Nosuch")]
        public void WorkItemMistakes_SaveNothing(string message, string command, params string[] args)
        {
            // The array's text is captured before the run and compared after it, so any partial
            // save fails the test. The error names the item, the state and reason, the project or
            // the query that was wrong.
            string before = tool.Saved("workItems").ToString();

            string output = tool.Run(new[] { command, tool.Server }.Concat(args).ToArray());

            Assert.Equal(1, tool.ExitCode);
            Assert.Contains(message, output);
            Assert.Equal(before, tool.Saved("workItems").ToString());
        }
    }
}
