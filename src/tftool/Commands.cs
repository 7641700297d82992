/*
 * Defines the tool's subcommands as pairs of classes: an arguments class whose attributed public
 * fields hold the parsed options, and a command class that publishes a static CommandInfo with its
 * name, description and two factory delegates. A caller uses NewArguments to get an empty
 * arguments object, fills it from the command line, creates the command through New and passes the
 * filled object to Execute. Each Execute connects with Server.Connect, with or without
 * credentials, takes one service wrapper (work items, build, test management or version control)
 * from the server, runs one operation and prints the result to the console. The return value is
 * the exit code. The changelog and changeset commands write the same XML element layout, escaping
 * text with their own private helpers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using CommandLine;

namespace tftool
{
	/// <summary>
	/// Options of the comment command; each public field carrying an Argument attribute becomes an
	/// option named after the field.
	/// </summary>
	internal class AddWorkItemCommentArguments : ICommandArguments
	{
		[Argument(ArgumentType.Required, HelpText="Server URL")]
		public string server;

		[Argument(ArgumentType.AtMostOnce, HelpText="Describe requested resolution")]
		public bool describe;

		[Argument(ArgumentType.Required, HelpText="Work Item Id")]
		public int id;

		[Argument(ArgumentType.Required, HelpText="The Comment To Add")]
		public string comment;

		/// <summary>
		/// The user and password are used only when both are given; either one alone is ignored and
		/// the plain connection is made.
		/// </summary>
		[Argument(ArgumentType.AtMostOnce, HelpText="Impersonate User")]
		public string user;

		[Argument(ArgumentType.AtMostOnce, HelpText="Impersonate Password")]
		public string password;

	}

	/// <summary>
	/// The constructor is private, so instances come only from New, reached through the factory
	/// delegate stored in Info.
	/// </summary>
	internal class AddWorkItemCommentCommand : ICommand
	{
		/// <summary>
		/// Built once, when the type's static fields are initialised; it ties the command name
		/// "comment" to the two factories below.
		/// </summary>
		private static readonly CommandInfo commandInfo = new CommandInfo("comment", "Add Comment To Work Item", new CommandFactory(New), new CommandArgumentsFactory(NewArguments));

		public static CommandInfo Info
		{ get { return commandInfo; } }

		public static AddWorkItemCommentCommand New()
		{
			return new AddWorkItemCommentCommand();
		}

		public static ICommandArguments NewArguments()
		{
			return new AddWorkItemCommentArguments();
		}

		private AddWorkItemCommentCommand()
		{
		}

		/// <summary>
		/// parsedArgs must be the object made by this class's NewArguments; any other
		/// ICommandArguments fails the cast with InvalidCastException. The describe echo runs
		/// before connecting, so it is printed even when the connection fails.
		/// </summary>
		public int Execute(ICommandArguments parsedArgs)
		{
			AddWorkItemCommentArguments arguments = (AddWorkItemCommentArguments)parsedArgs;
			if (arguments.describe)
			{
				Console.WriteLine("Server:{0}", arguments.server);
				Console.WriteLine("Id:{0}", arguments.id);
				Console.WriteLine("Comment:{0}", arguments.comment);
			}
			Server server;
			// Both values must be non-null for the credentialed Connect; a user given without a
			// password falls through to Connect(server).
			if (arguments.password != null && arguments.user != null) {
				server = Server.Connect(arguments.server, arguments.user, arguments.password);
			} else {
				server = Server.Connect(arguments.server);
			}
			WorkItems workItems = server.GetWorkItems ();
			// There is no try/catch here, so a failure in Connect or AddComment propagates to the
			// caller instead of becoming an exit code.
			workItems.AddComment(arguments.id, arguments.comment);

			return 0;
		}
	}

	/// <summary>
	/// Options of the create command; description and assignTo stay null when they are not given
	/// and are passed on as null.
	/// </summary>
	internal class CreateWorkItemArguments : ICommandArguments
	{
		[Argument(ArgumentType.Required, HelpText="Server URL")]
		public string server;

		[Argument(ArgumentType.AtMostOnce, HelpText="Describe requested creattion")]
		public bool describe;

		[Argument(ArgumentType.Required, HelpText="The Project To Create With")]
		public string project;

		/// <summary>
		/// The type string reaches CreateWorkItem unchanged; nothing here checks it against the
		/// help text's two values.
		/// </summary>
		[Argument(ArgumentType.Required, HelpText="Either Bug Or Task")]
		public string type;

		[Argument(ArgumentType.Required, HelpText="WorkItem Title")]
		public string title;

		[Argument(ArgumentType.AtMostOnce, HelpText="WorkItem Description")]
		public string description;

		[Argument(ArgumentType.AtMostOnce, HelpText="WorkItem Assignee")]
		public string assignTo;

		[Argument(ArgumentType.AtMostOnce, HelpText="Impersonate User")]
		public string user;

		[Argument(ArgumentType.AtMostOnce, HelpText="Impersonate Password")]
		public string password;

	}

	internal class CreateWorkItemCommand : ICommand
	{
		private static readonly CommandInfo commandInfo = new CommandInfo("create", "Create New Work Item", new CommandFactory(New), new CommandArgumentsFactory(NewArguments));

		public static CommandInfo Info
		{ get { return commandInfo; } }

		public static CreateWorkItemCommand New()
		{
			return new CreateWorkItemCommand();
		}

		public static ICommandArguments NewArguments()
		{
			return new CreateWorkItemArguments();
		}

		private CreateWorkItemCommand()
		{
		}

		public int Execute(ICommandArguments parsedArgs)
		{
			CreateWorkItemArguments arguments = (CreateWorkItemArguments)parsedArgs;
			// With the {0} format, a null description or assignee prints as an empty value after
			// the colon.
			if (arguments.describe)
			{
				Console.WriteLine("Server:{0}", arguments.server);
				Console.WriteLine("Project:{0}", arguments.project);
				Console.WriteLine("Type:{0}", arguments.type);
				Console.WriteLine("Title:{0}", arguments.title);
				Console.WriteLine("Description:{0}", arguments.description);
				Console.WriteLine("Assign To:{0}", arguments.assignTo);
			}
			Server server = null;
			if (arguments.password != null && arguments.user != null) {
				server = Server.Connect(arguments.server, arguments.user, arguments.password);
			} else {
				server = Server.Connect(arguments.server);
			}
			WorkItems workItems = server.GetWorkItems ();
			// Of the work item commands, only create catches exceptions: any failure from
			// CreateWorkItem prints its message and gives exit code 1, while a failure while
			// connecting still propagates.
			try {
				workItems.CreateWorkItem (arguments.project, arguments.type, arguments.title, arguments.description, arguments.assignTo);
			}
			catch( Exception ex ) {
				Console.WriteLine ("Error creating work item: " + ex.Message);
				return 1;
			}

			return 0;
		}
	}

	/// <summary>
	/// Options of the update command; fields is one string handed to updateFields as it stands, so
	/// its format is whatever that method parses.
	/// </summary>
	internal class EditWorkItemFieldsArguments : ICommandArguments
	{
		[Argument(ArgumentType.Required, HelpText="Server URL")]
		public string server;
		
		[Argument(ArgumentType.Required, HelpText="Work Item Id")]
		public int id;
		
		[Argument(ArgumentType.Required, HelpText="The Content to Add to Fields")]
		public string fields;

		[Argument(ArgumentType.AtMostOnce, HelpText="Impersonate User")]
		public string user;

		[Argument(ArgumentType.AtMostOnce, HelpText="Impersonate Password")]
		public string password;
		
	}
	
	internal class EditWorkItemFieldsCommand : ICommand
	{
		private static readonly CommandInfo commandInfo = new CommandInfo("update", "Update Work Item", new CommandFactory(New), new CommandArgumentsFactory(NewArguments));
		
		public static CommandInfo Info
		{ get { return commandInfo; } }
		
		public static EditWorkItemFieldsCommand New()
		{
			return new EditWorkItemFieldsCommand();
		}
		
		public static ICommandArguments NewArguments()
		{
			return new EditWorkItemFieldsArguments();
		}
		
		private EditWorkItemFieldsCommand()
		{
		}
		
		/// <summary>
		/// Unlike the other work item commands, this one has no describe option; it connects,
		/// updates and always returns 0 when nothing throws.
		/// </summary>
		public int Execute(ICommandArguments parsedArgs)
		{
			EditWorkItemFieldsArguments arguments = (EditWorkItemFieldsArguments)parsedArgs;
			
			Server server;
			if (arguments.password != null && arguments.user != null)
			{
				server = Server.Connect(arguments.server, arguments.user, arguments.password);
			}
			else
			{
				server = Server.Connect(arguments.server);
			}
			WorkItems workItems = server.GetWorkItems();
			
			workItems.updateFields(arguments.id, arguments.fields);
			
			return 0;
		}
	}

	/// <summary>
	/// Options of the report command; the ids come from the default argument and stay strings,
	/// because GetWorkItems takes them in that form.
	/// </summary>
	internal class GenerateWorkItemReportArguments : ICommandArguments
	{
		[Argument(ArgumentType.Required, HelpText="Server URL")]
		public string server;

		[Argument(ArgumentType.AtMostOnce, HelpText="Describe requested report")]
		public bool describe;

		[DefaultArgument(ArgumentType.MultipleUnique, HelpText="Work Item Ids")]
		public string[] ids;

		[Argument(ArgumentType.AtMostOnce, HelpText="Impersonate User")]
		public string user;

		[Argument(ArgumentType.AtMostOnce, HelpText="Impersonate Password")]
		public string password;

	}

	internal class GenerateWorkItemReportCommand : ICommand
	{
		private static readonly CommandInfo commandInfo = new CommandInfo("report", "Create Bug Report", new CommandFactory(New), new CommandArgumentsFactory(NewArguments));

		public static CommandInfo Info
		{ get { return commandInfo; } }

		public static GenerateWorkItemReportCommand New()
		{
			return new GenerateWorkItemReportCommand();
		}

		public static ICommandArguments NewArguments()
		{
			return new GenerateWorkItemReportArguments();
		}

		private GenerateWorkItemReportCommand()
		{
		}

		public int Execute(ICommandArguments parsedArgs)
		{
			GenerateWorkItemReportArguments arguments = (GenerateWorkItemReportArguments)parsedArgs;
			if (arguments.describe)
			{
				Console.Write("Server:");
				Console.WriteLine(arguments.server);
				Console.WriteLine();
				// Each id prints as an "Id:" line followed by a blank line, in the order the ids
				// were given.
				foreach (string id in arguments.ids)
				{
					Console.Write("Id:");
					Console.WriteLine(id);
					Console.WriteLine();
				}
			}
			Server server;
			if (arguments.password != null && arguments.user != null) {
				server = Server.Connect(arguments.server, arguments.user, arguments.password);
			} else {
				server = Server.Connect(arguments.server);
			}

			WorkItems workItems = server.GetWorkItems();

			// Every returned work item prints as five "Name:value" lines followed by a separator
			// line; the order is the collection's.
			Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItemCollection workItemCollection = workItems.GetWorkItems(arguments.ids);

			foreach (Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItem workItem in workItemCollection)
			{
				Console.WriteLine("ID:{0}", workItem.Id);
				Console.WriteLine("Type:{0}", workItem.Type.Name);
				Console.WriteLine("Title:{0}", workItem.Title);
				Console.WriteLine("State:{0}", workItem.State);
				Console.WriteLine("Description:{0}", workItem.Description);
				Console.WriteLine("=============");
			}

			return 0;
		}
	}

	/// <summary>
	/// Options of the buildinfo command: a build is chosen either by buildUri alone or by
	/// projectName, buildDefinition and buildNumber together.
	/// </summary>
	internal class GetBuildInfoArguments : ICommandArguments
	{
		[Argument(ArgumentType.Required, HelpText="Server URL")]
		public string server;

		[Argument(ArgumentType.AtMostOnce, HelpText="User")]
		public string user;
		
		[Argument(ArgumentType.AtMostOnce, HelpText="Password")]
		public string password;
		
		[Argument(ArgumentType.AtMostOnce, HelpText="Build URI")]
		public string buildUri;

		[Argument(ArgumentType.AtMostOnce, HelpText="Project Name")]
		public string projectName;

		[Argument(ArgumentType.AtMostOnce, HelpText="Build Definition")]
		public string buildDefinition;

		[Argument(ArgumentType.AtMostOnce, HelpText="Build Number")]
		public string buildNumber;
	}

	internal class GetBuildInfoCommand : ICommand
	{
		private static readonly CommandInfo commandInfo = new CommandInfo("buildinfo", "Get build information", new CommandFactory(New), new CommandArgumentsFactory(NewArguments));
		
		public static CommandInfo Info
		{ get { return commandInfo; } }
		
		public static GetBuildInfoCommand New()
		{
			return new GetBuildInfoCommand();
		}
		
		public static ICommandArguments NewArguments()
		{
			return new GetBuildInfoArguments();
		}
		
		private GetBuildInfoCommand()
		{
		}
		
		public int Execute(ICommandArguments parsedArgs)
		{
			GetBuildInfoArguments arguments = (GetBuildInfoArguments)parsedArgs;
			
			Server server = null;
			// This command uses credentials whenever the user is non-empty, even if the password
			// is null; the other commands need both values non-null.
			if (!string.IsNullOrEmpty(arguments.user)) {
				server = Server.Connect(arguments.server, arguments.user, arguments.password);
			} else {
				server = Server.Connect(arguments.server);
			}

			Build build = server.GetBuild();
			Microsoft.TeamFoundation.Build.Client.IBuildDetail buildInfo = null;

			// The URI takes precedence, and a value that is empty or only spaces counts as absent.
			// Example: buildUri "  " with buildNumber "42" goes to the build number branch.
			if (arguments.buildUri != null && arguments.buildUri.Trim().Length > 0) {
				buildInfo = build.GetBuildInfo(new Uri(arguments.buildUri));
			} else if (arguments.buildNumber != null && arguments.buildNumber.Trim().Length > 0) {
				// Environment.Exit ends the process with code 1 and does not return, so code below
				// runs only after one of the two lookups has run.
				if (arguments.projectName == null || arguments.projectName.Trim().Length == 0) {
					Console.WriteLine("Project name is required when searching by build number!");
					Environment.Exit(1);
				}

				if (arguments.buildDefinition == null || arguments.buildDefinition.Trim().Length == 0) {
					Console.WriteLine("Build Definition is required when searching by build number!");
					Environment.Exit(1);
				}

				// The project and definition are trimmed before the lookup; the build number is
				// passed as given.
				buildInfo = build.GetBuildByNumber(arguments.projectName.Trim(), arguments.buildDefinition.Trim(), arguments.buildNumber);
			} else {
				Console.WriteLine("Build URI or build number is required!");
				Environment.Exit(1);
			}

			// Output is one value per line: drop location, log location, team project, label,
			// source version, then the changeset ids.
			Console.WriteLine(buildInfo.DropLocation);
			Console.WriteLine(buildInfo.LogLocation);
			Console.WriteLine(buildInfo.TeamProject);

			string label = buildInfo.LabelName;
			// A label that is null, empty or only spaces is replaced by the build number, so that
			// line always holds one of the two.
			if (label == null || label.Trim().Length == 0) {
				label = buildInfo.BuildNumber;
			}
			Console.WriteLine(label);
			Console.WriteLine(buildInfo.SourceGetVersion);

			// Each associated changeset id is followed by a comma and no newline, so ids 101 and
			// 102 print as "101,102,", and nothing prints when there are none.
			Microsoft.TeamFoundation.Build.Client.IInformationNodeCollection changesets = buildInfo.Information.GetNodesByType("AssociatedChangeset");
			foreach (Microsoft.TeamFoundation.Build.Client.IBuildInformationNode changeset in changesets) {
				Console.Write(changeset.Fields["ChangesetId"]);
				Console.Write(",");
			}

			return 0;
		}
	}

	/// <summary>
	/// Options of the buildtestresults command; the build can only be named by its URI.
	/// </summary>
	internal class GetBuildTestResultsArguments : ICommandArguments
	{
		[Argument(ArgumentType.Required, HelpText="Server URL")]
		public string server;

		[Argument(ArgumentType.Required, HelpText="Build URI")]
		public string buildUri;

		[Argument(ArgumentType.AtMostOnce, HelpText="Impersonate User")]
		public string user;

		[Argument(ArgumentType.AtMostOnce, HelpText="Impersonate Password")]
		public string password;
	}

	internal class GetBuildTestResultsCommand : ICommand
	{
		private static readonly CommandInfo commandInfo = new CommandInfo("buildtestresults", "Get build test results", new CommandFactory(New), new CommandArgumentsFactory(NewArguments));
		
		public static CommandInfo Info
		{ get { return commandInfo; } }
		
		public static GetBuildTestResultsCommand New()
		{
			return new GetBuildTestResultsCommand();
		}
		
		public static ICommandArguments NewArguments()
		{
			return new GetBuildTestResultsArguments();
		}
		
		private GetBuildTestResultsCommand()
		{
		}
		
		public int Execute(ICommandArguments parsedArgs)
		{
			GetBuildTestResultsArguments arguments = (GetBuildTestResultsArguments)parsedArgs;
			
			Server server;
			if (arguments.password != null && arguments.user != null) {
				server = Server.Connect(arguments.server, arguments.user, arguments.password);
			} else {
				server = Server.Connect(arguments.server);
			}

			TestManagement test = server.GetTestManagement();
			Build build = server.GetBuild();

			// The Uri constructor throws UriFormatException on a malformed value, before any build
			// lookup.
			Uri buildUri = new Uri(arguments.buildUri);
			Microsoft.TeamFoundation.Build.Client.IBuildDetail buildInfo = build.GetBuildInfo(buildUri);
			// The test results query needs the team project, which comes from the build detail, so
			// the build must be fetched first.
			TestReport testReport = test.GetTestResultsForBuild(buildUri, buildInfo.TeamProject);
			testReport.PrintXml();

			return 0;
		}
	}

    /// <summary>
    /// Options of the changelog command; from and to accept either a date or a version spec string,
    /// and all three range options have defaults.
    /// </summary>
    internal class GetChangeLogArguments : ICommandArguments
    {
		/// <summary>
		/// Fixed early UTC instant used as the default start; it is stored as a formatted string so
		/// the default goes through the same parsing as a typed value.
		/// </summary>
		private static readonly DateTime TIME0 = new DateTime(1753, 1, 1, 0, 0, 0, DateTimeKind.Utc);
		private static readonly string TIME0_STRING = TIME0.ToString(Program.UTC_DATE_FORMAT);

		/// <summary>
		/// Read once, when the type's static fields are initialised, so every default "to" in one
		/// run holds that same moment.
		/// </summary>
		private static readonly DateTime NOW = DateTime.UtcNow;
		private static readonly string NOW_STRING = NOW.ToString(Program.UTC_DATE_FORMAT);

        [Argument(ArgumentType.Required, HelpText="Server URL")]
        public string server;

        [Argument(ArgumentType.AtMostOnce, HelpText="Describe requested changelog")]
        public bool describe;

        [DefaultArgument(ArgumentType.Required, HelpText="Path on server")]
        public string path;

        [Argument(ArgumentType.AtMostOnce, HelpText="Impersonate User")]
        public string user;
    
		[Argument(ArgumentType.AtMostOnce, HelpText="Impersonate Password")]
		public string password;

        [Argument(ArgumentType.AtMostOnce, HelpText="Start date of log")]
		public string from = TIME0_STRING;

		[Argument(ArgumentType.AtMostOnce, HelpText="End date of log")]
        public string to = NOW_STRING;

		/// <summary>
		/// Default version spec string, parsed in Execute by VersionSpec.ParseSingleSpec.
		/// </summary>
		[Argument(ArgumentType.AtMostOnce, HelpText="Target version")]
		public string version = "T";
    }
    
    internal class GetChangeLogCommand : ICommand
    {
        private static readonly CommandInfo commandInfo = new CommandInfo("changelog", "Get changelog", new CommandFactory(New), new CommandArgumentsFactory(NewArguments));

        public static CommandInfo Info
        { get { return commandInfo; } }
        
        public static GetChangeLogCommand New()
        {
            return new GetChangeLogCommand();
        }
        
        public static ICommandArguments NewArguments()
        {
            return new GetChangeLogArguments();
        }

        private GetChangeLogCommand()
        {
        }
        
        public int Execute(ICommandArguments parsedArgs)
        {
            GetChangeLogArguments arguments = (GetChangeLogArguments)parsedArgs;

			// The root element is written before connecting, so a connection failure leaves an
			// opening tag with no closing tag.
			Console.WriteLine("<change-log>");

            if (arguments.describe)
            {
                Console.Write("<from>");
                Console.Write(arguments.from);
                Console.WriteLine("</from>");
                Console.Write("<to>");
                Console.Write(arguments.to);
                Console.WriteLine("</to>");
                Console.Write("<version>");
                Console.Write(arguments.version);
                Console.WriteLine("</version>");

				Console.Write("<server>");
				Console.Write(arguments.server);
				Console.WriteLine("</server>");
				Console.Write("<path>");
				Console.Write(arguments.path);
				Console.WriteLine("</path>");
				Console.Write("<user>");
				Console.Write(arguments.user);
				Console.WriteLine("</user>");
				// A given password prints as eight asterisks; a null one writes nothing, leaving
				// an empty element.
				Console.Write("<password>");
				Console.Write(arguments.password != null ? "********" : null);
				Console.WriteLine("</password>");
            }
			
			Server server = null;
			if (arguments.password != null && arguments.user != null) {
				server = Server.Connect(arguments.server, arguments.user, arguments.password);
			} else {
				server = Server.Connect(arguments.server);
			}

			VersionControl version_control = server.GetVersionControl();
				
			string path = arguments.path;
			Microsoft.TeamFoundation.VersionControl.Client.VersionSpec versionSpec = Microsoft.TeamFoundation.VersionControl.Client.VersionSpec.ParseSingleSpec(arguments.version, null);

			Microsoft.TeamFoundation.VersionControl.Client.VersionSpec versionFrom;
			// A value that parses as a date becomes a DateVersionSpec; any exception from
			// ParseDate switches to ParseSingleSpec, and if that also fails its exception escapes
			// Execute.
			try
			{
				DateTime versionFromDate = Program.ParseDate(arguments.from);
				versionFrom = new Microsoft.TeamFoundation.VersionControl.Client.DateVersionSpec(versionFromDate);
			}
			catch
			{
				versionFrom = Microsoft.TeamFoundation.VersionControl.Client.VersionSpec.ParseSingleSpec(arguments.from, null);
			}

			Microsoft.TeamFoundation.VersionControl.Client.VersionSpec versionTo;
			try
			{
				DateTime versionToDate = Program.ParseDate(arguments.to);
				versionTo = new Microsoft.TeamFoundation.VersionControl.Client.DateVersionSpec(versionToDate);
			}
			catch
			{
				versionTo = Microsoft.TeamFoundation.VersionControl.Client.VersionSpec.ParseSingleSpec(arguments.to, null);
			}
				
			// The path, target version and the from/to range are all handed to GetChangeLog, which
			// decides which changesets fall in the range.
			IEnumerable<Microsoft.TeamFoundation.VersionControl.Client.Changeset> results = version_control.GetChangeLog(path, versionSpec, versionFrom, versionTo);

			Console.WriteLine("<change-sets>");
			foreach (Microsoft.TeamFoundation.VersionControl.Client.Changeset changeset in results)
			{
				int vId = changeset.ChangesetId;
				string vComment = EscapeXML(changeset.Comment);
				string vCommitter = EscapeXML(changeset.Committer);
				// The creation date is converted to UTC so that the UTC format prints the same
				// instant whatever the machine's time zone.
				DateTime vDate = changeset.CreationDate.ToUniversalTime();
				string vDateStr = EscapeXML(vDate.ToString(Program.UTC_DATE_FORMAT));

				Console.WriteLine("<change-set>");
					Console.Write("<change-id>");
					Console.Write(vId);
					Console.WriteLine("</change-id>");

					Console.Write("<change-comment>");
					Console.Write(vComment);
					Console.WriteLine("</change-comment>");

					Console.Write("<change-user>");
					Console.Write(vCommitter);
					Console.WriteLine("</change-user>");

					Console.Write("<change-date>");
					Console.Write(vDateStr);
					Console.WriteLine("</change-date>");

					// Each change gives its type, as reduced by ToString below, and the item's
					// server path, both escaped.
					foreach (Microsoft.TeamFoundation.VersionControl.Client.Change change in changeset.Changes)
					{
						string vChangeTypeStr = EscapeXML(ToString(change.ChangeType));
						string vChangeItem = EscapeXML(change.Item.ServerItem);

						Console.WriteLine("<change>");
							Console.Write("<change-type>");
							Console.Write(vChangeTypeStr);
							Console.WriteLine("</change-type>");

							Console.Write("<change-item>");
							Console.Write(vChangeItem);
							Console.WriteLine("</change-item>");
						Console.WriteLine("</change>");
					}

					// Linked work items are listed by id only.
					foreach (Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItem workItem in changeset.WorkItems)
					{
						int workId = workItem.Id;

						Console.Write("<work-item>");
						Console.Write(workId);
						Console.WriteLine("</work-item>");
					}
				Console.WriteLine("</change-set>");
			}
			Console.WriteLine("</change-sets>");

			Console.WriteLine("</change-log>");

			return 0;
		}

		/// <summary>
		/// The Encoding flag is dropped first; if only Edit is left the result is "edit", otherwise
		/// Edit is dropped too and the remaining enum name is lowercased. Examples: Edit|Encoding
		/// gives "edit", Rename|Edit gives "rename".
		/// </summary>
		private static string ToString(Microsoft.TeamFoundation.VersionControl.Client.ChangeType changeType)
		{
			changeType &= ~Microsoft.TeamFoundation.VersionControl.Client.ChangeType.Encoding;
			if (changeType == Microsoft.TeamFoundation.VersionControl.Client.ChangeType.Edit)
			{
				return "edit";
			}

			changeType &= ~Microsoft.TeamFoundation.VersionControl.Client.ChangeType.Edit;
			return changeType.ToString().ToLower();
		}

		/// <summary>
		/// A null input yields an empty string. The four markup characters become named entities;
		/// the other characters go through the three tests in the default branch.
		/// </summary>
		private static string EscapeXML(string content)
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			if (content != null)
			{
				foreach (char c in content)
				{
					switch (c)
					{
					case (char)0x3C: // <
						sb.Append("&lt;");
						break;
					case (char)0x3E: // >
						sb.Append("&gt;");
						break;
					case (char)0x26: // &
						sb.Append("&amp;");
						break;
					case (char)0x22: // "
						sb.Append("&quot;");
						break;
					default:
						// Printable ASCII other than the apostrophe is copied as it is, so "ab c"
						// comes back unchanged.
						if (c >= (char)0x20 && c < (char)0x7f && c != (char)0x27 /* ' */)
						{
							sb.Append(c);
						}
						else if ((c == (char)0x9 || c == (char)0xA || c == (char)0xD || (c >= (char)0x20 && c <= (char)0xD7FF) || (c >= (char)0xE000 && c <= (char)0xFFFD)) && (c < (char)0x7F || c > (char)0x84) && (c < (char)0x86 || c > (char)0x9F) && (c < (char)0xFDD0 || c > (char)0xFDEF))
						{
							// This branch takes the XML character ranges minus 0x7F–0x84,
							// 0x86–0x9F and 0xFDD0–0xFDEF, and writes a hex reference: a tab gives
							// "&#x9;", an apostrophe "&#x27;", 0xE9 "&#xe9;" and 0x85 "&#x85;".
							sb.Append("&");
							sb.Append("#");
							sb.Append("x");
							// The cast to short keeps 16 bits, and base-16 output of a negative
							// short is its two's-complement form, so 0xE000 still prints as
							// "e000".
							sb.Append(Convert.ToString((short)c, 16));
							sb.Append(";");
						}
						else if (c >= (char)0x20)
						{
							// Surrogate pairs pass as they are; other control characters, which
							// XML cannot carry, are left out.
							sb.Append(c);
						}
						// Characters that reach the last branch are those at 0x20 or above that
						// failed both tests above: surrogates, 0x7F–0x84, 0x86–0x9F,
						// 0xFDD0–0xFDEF, 0xFFFE and 0xFFFF. Below 0x20, only tab, LF and CR
						// survive, and they survive as references.
						break;
					}
				}
			}

			return sb.ToString();
		}
    }

	/// <summary>
	/// Options of the changeset command; changesetIdList holds ids separated by commas.
	/// </summary>
	internal class GetChangesetArguments : ICommandArguments
	{
		[Argument(ArgumentType.Required, HelpText = "Comma separated list of Changeset IDs")]
		public string changesetIdList;

		[Argument(ArgumentType.Required, HelpText = "Server URL")]
		public string server;

		[Argument(ArgumentType.AtMostOnce, HelpText = "Impersonate User")]
		public string user;

		[Argument(ArgumentType.AtMostOnce, HelpText = "Impersonate Password")]
		public string password;
	}

	internal class GetChangesetCommand : ICommand
	{
		private static readonly CommandInfo commandInfo = new CommandInfo("changeset", "Get changeset", new CommandFactory(New), new CommandArgumentsFactory(NewArguments));

		public static CommandInfo Info
		{ get { return commandInfo; } }
		
		public static GetChangesetCommand New()
		{
            return new GetChangesetCommand();
        }
        
        public static ICommandArguments NewArguments()
        {
            return new GetChangesetArguments();
        }

        private GetChangesetCommand()
        {
        }
        
        public int Execute(ICommandArguments parsedArgs)
        {
            GetChangesetArguments arguments = (GetChangesetArguments)parsedArgs;
			
			Server server;
			if (arguments.password != null && arguments.user != null) {
				server = Server.Connect(arguments.server, arguments.user, arguments.password);
			} else {
				server = Server.Connect(arguments.server);
			}
				
			// Here the root element is written after connecting, but the layout inside it matches
			// the changelog command's output.
			Console.WriteLine("<change-log>");

			VersionControl version_control = server.GetVersionControl();
			// Keys are trimmed ids, so each id is fetched and printed at most once per run.
			Hashtable printedIds = new Hashtable ();

			Console.WriteLine("<change-sets>");
			// Pieces that are empty or only spaces are skipped. Example: "12, 12,,34" yields the
			// pieces "12", " 12", "" and "34"; only "12" and "34" are printed, because " 12" trims
			// to a key already seen.
			foreach (string changesetId in arguments.changesetIdList.Split(',')) {
				if (changesetId.Trim().Length > 0 && !printedIds.ContainsKey(changesetId.Trim())) {
					printedIds.Add (changesetId.Trim(), changesetId.Trim());

					// The lookup uses the piece as split, spaces included, while the duplicate
					// check above uses the trimmed form.
					Microsoft.TeamFoundation.VersionControl.Client.Changeset changeset = version_control.GetChangeset(changesetId);

					string vComment = EscapeXML(changeset.Comment);
					string vCommitter = EscapeXML(changeset.Committer);
					DateTime vDate = changeset.CreationDate.ToUniversalTime();
					string vDateStr = EscapeXML(vDate.ToString(Program.UTC_DATE_FORMAT));

					Console.WriteLine("<change-set>");
						Console.Write("<change-id>");
						// The id printed is the piece from the list, not the changeset's own
						// ChangesetId property.
						Console.Write(changesetId);
						Console.WriteLine("</change-id>");

						Console.Write("<change-comment>");
						Console.Write(vComment);
						Console.WriteLine("</change-comment>");

						Console.Write("<change-user>");
						Console.Write(vCommitter);
						Console.WriteLine("</change-user>");

						Console.Write("<change-date>");
						Console.Write(vDateStr);
						Console.WriteLine("</change-date>");

						foreach (Microsoft.TeamFoundation.VersionControl.Client.Change change in changeset.Changes)
						{
							string vChangeTypeStr = EscapeXML(ToString(change.ChangeType));
							string vChangeItem = EscapeXML(change.Item.ServerItem);

							Console.WriteLine("<change>");
								Console.Write("<change-type>");
								Console.Write(vChangeTypeStr);
								Console.WriteLine("</change-type>");

								Console.Write("<change-item>");
								Console.Write(vChangeItem);
								Console.WriteLine("</change-item>");
							Console.WriteLine("</change>");
						}

						foreach (Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItem workItem in changeset.WorkItems)
						{
							int workId = workItem.Id;

							Console.Write("<work-item>");
							Console.Write(workId);
							Console.WriteLine("</work-item>");
						}
					Console.WriteLine("</change-set>");
				}
			}
			Console.WriteLine("</change-sets>");

			Console.WriteLine("</change-log>");

			return 0;
        }

		/// <summary>
		/// Same reduction as GetChangeLogCommand's ToString; the two commands produce the same
		/// change-type text only while both copies stay alike.
		/// </summary>
		private static string ToString(Microsoft.TeamFoundation.VersionControl.Client.ChangeType changeType)
		{
			changeType &= ~Microsoft.TeamFoundation.VersionControl.Client.ChangeType.Encoding;
			if (changeType == Microsoft.TeamFoundation.VersionControl.Client.ChangeType.Edit)
			{
				return "edit";
			}

			changeType &= ~Microsoft.TeamFoundation.VersionControl.Client.ChangeType.Edit;
			return changeType.ToString().ToLower();
		}

		/// <summary>
		/// Same escaping rules as GetChangeLogCommand's EscapeXML, so both commands escape text
		/// alike only while the two copies match.
		/// </summary>
		private static string EscapeXML(string content)
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			if (content != null)
			{
				foreach (char c in content)
				{
					switch (c)
					{
					case (char)0x3C: // <
						sb.Append("&lt;");
						break;
					case (char)0x3E: // >
						sb.Append("&gt;");
						break;
					case (char)0x26: // &
						sb.Append("&amp;");
						break;
					case (char)0x22: // "
						sb.Append("&quot;");
						break;
					default:
						if (c >= (char)0x20 && c < (char)0x7f && c != (char)0x27 /* ' */)
						{
							sb.Append(c);
						}
						else if ((c == (char)0x9 || c == (char)0xA || c == (char)0xD || (c >= (char)0x20 && c <= (char)0xD7FF) || (c >= (char)0xE000 && c <= (char)0xFFFD)) && (c < (char)0x7F || c > (char)0x84) && (c < (char)0x86 || c > (char)0x9F) && (c < (char)0xFDD0 || c > (char)0xFDEF))
						{
							sb.Append("&");
							sb.Append("#");
							sb.Append("x");
							// Base-16 output has lowercase digits and no leading zeros, so a
							// carriage return becomes "&#xd;".
							sb.Append(Convert.ToString((short)c, 16));
							sb.Append(";");
						}
						else if (c >= (char)0x20)
						{
							// Surrogate pairs pass as they are; other control characters, which
							// XML cannot carry, are left out.
							sb.Append(c);
						}
						break;
					}
				}
			}

			return sb.ToString();
		}
	}

	/// <summary>
	/// Options of the latestbuildinfo command; only buildQuality is optional, and it reaches
	/// GetLatestBuild as null when it is omitted.
	/// </summary>
	internal class GetLatestBuildInfoArguments : ICommandArguments
	{
		[Argument(ArgumentType.Required, HelpText="Server URL")]
		public string server;

		[Argument(ArgumentType.AtMostOnce, HelpText="User")]
		public string user;
		
		[Argument(ArgumentType.AtMostOnce, HelpText="Password")]
		public string password;
		
		[Argument(ArgumentType.Required, HelpText="Project Name")]
		public string projectName;

		[Argument(ArgumentType.Required, HelpText="Build Definition")]
		public string buildDefinition;

		[Argument(ArgumentType.Required, HelpText="Build Status")]
		public string buildStatus;

		[Argument(ArgumentType.AtMostOnce, HelpText="Build Quality")]
		public string buildQuality;
	}

	internal class GetLatestBuildInfoCommand : ICommand
	{
		private static readonly CommandInfo commandInfo = new CommandInfo("latestbuildinfo", "Get latest build information", new CommandFactory(New), new CommandArgumentsFactory(NewArguments));
		
		public static CommandInfo Info
		{ get { return commandInfo; } }
		
		public static GetLatestBuildInfoCommand New()
		{
			return new GetLatestBuildInfoCommand();
		}
		
		public static ICommandArguments NewArguments()
		{
			return new GetLatestBuildInfoArguments();
		}
		
		private GetLatestBuildInfoCommand()
		{
		}
		
		public int Execute(ICommandArguments parsedArgs)
		{
			GetLatestBuildInfoArguments arguments = (GetLatestBuildInfoArguments)parsedArgs;
			
			Server server = null;
			// Same credential rule as buildinfo: a non-empty user is enough, and a null password
			// is passed along.
			if (!string.IsNullOrEmpty(arguments.user)) {
				server = Server.Connect(arguments.server, arguments.user, arguments.password);
			} else {
				server = Server.Connect(arguments.server);
			}

			Build build = server.GetBuild();
			// The status and quality strings are passed as given; how they are matched against
			// builds is up to GetLatestBuild.
			Microsoft.TeamFoundation.Build.Client.IBuildDetail buildInfo = build.GetLatestBuild(arguments.projectName, arguments.buildDefinition, arguments.buildStatus, arguments.buildQuality);

			// The output layout is identical to buildinfo's, including the label fallback and the
			// trailing comma after each changeset id.
			Console.WriteLine(buildInfo.DropLocation);
			Console.WriteLine(buildInfo.LogLocation);
			Console.WriteLine(buildInfo.TeamProject);

			string label = buildInfo.LabelName;
			if (label == null || label.Trim().Length == 0) {
				label = buildInfo.BuildNumber;
			}
			Console.WriteLine(label);
			Console.WriteLine(buildInfo.SourceGetVersion);

			Microsoft.TeamFoundation.Build.Client.IInformationNodeCollection changesets = buildInfo.Information.GetNodesByType("AssociatedChangeset");
			foreach (Microsoft.TeamFoundation.Build.Client.IBuildInformationNode changeset in changesets) {
				Console.Write(changeset.Fields["ChangesetId"]);
				Console.Write(",");
			}

			return 0;
		}
	}

}
