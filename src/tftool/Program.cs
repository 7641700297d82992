/*
 * Runs a command-line tool. The first argument picks an entry from a fixed command table. The
 * remaining arguments are parsed into that command's argument object, and the value Execute
 * returns becomes the process exit code. Label, changeset and version-spec lookup failures are
 * printed without their error-code prefix. Any other exception prints its message and exits with
 * 1. A missing or unknown command prints an aligned command list to standard error.
 */
using System;
using System.IO;
using Microsoft.TeamFoundation.VersionControl.Client;

namespace tftool
{
	class Program
	{
		public const string UTC_DATE_FORMAT = "yyyy-MM-dd HH:mm:ss K";

		/// <summary>
		/// Table order is both the matching order and the listing order, and the first entry whose
		/// IsCommand accepts the name wins.
		/// </summary>
		static CommandInfo[] commands = new CommandInfo[] {
			AddWorkItemCommentCommand.Info,
			CreateWorkItemCommand.Info,
			EditWorkItemFieldsCommand.Info,
			GenerateWorkItemReportCommand.Info,
			GetChangeLogCommand.Info,
			GetChangesetCommand.Info,
			GetUsersCommand.Info,
			ResolveWorkItemCommand.Info,
			GetBuildInfoCommand.Info,
			GetLatestBuildInfoCommand.Info,
			GetBuildTestResultsCommand.Info,
			SetBuildQualityCommand.Info,
			GetChangesCommand.Info,
			GetWorkItemsByQueryCommand.Info,
			SetTestResultsCommand.Info
		};

		private static void Main(string[] args)
		{
			try
			{
				if (args.Length == 0)
				{
					Console.Error.WriteLine("No command given.");
					WriteCommandList(Console.Error);
					Environment.Exit(1);
				}

				string command = args[0];
				// Drops the command name, so a lone command produces an empty array that still
				// goes through the parser.
				string[] commandArgs = new string[args.Length - 1];
				Array.Copy(args, 1, commandArgs, 0, commandArgs.Length);

				foreach (CommandInfo commandInfo in commands)
				{
					if (commandInfo.IsCommand(command))
					{
						ICommandArguments arguments = commandInfo.ArgumentsFactory();
						if (CommandLine.Parser.ParseArgumentsWithUsage(commandArgs, arguments))
						{
							ICommand com = commandInfo.CommandFactory();
							int result;
							try
							{
								result = com.Execute(arguments);
							}
							catch (LabelNotFoundException e)
							{
								string errorMessage = StripErrorCode(e.Message);

								Console.Error.WriteLine(errorMessage);
								result = 1;
							}
							catch (ChangesetNotFoundException e)
							{
								string errorMessage = StripErrorCode(e.Message);

								Console.Error.WriteLine(errorMessage);
								result = 1;
							}
							catch (InvalidVersionSpecException e)
							{
								string errorMessage = StripErrorCode(e.Message);

								Console.Error.WriteLine(errorMessage);
								result = 1;
							}

							// Exit ends the process here, so no later table entry is tried and the
							// "not recognized" message is never reached.
							Environment.Exit(result);
						}
						else
						{
							// Usage will be printed by Parser.
							Environment.Exit(1);
						}
					}
				}

				Console.Error.WriteLine("Command not recognized: '" + command + "'.");
				WriteCommandList(Console.Error);
				Environment.Exit(1);
			}
			catch (Exception e)
			{
				// Also catches failures from the parser and factories; every such case exits with
				// 1.
				Console.Error.WriteLine(e.Message);
				Environment.Exit(1);
			}
		}

		private static void WriteCommandList(TextWriter output)
		{
			int maxLength = 0;
			foreach (CommandInfo commandInfo in commands)
			{
				maxLength = Math.Max(maxLength, commandInfo.Name.Length);
			}

			foreach (CommandInfo commandInfo in commands)
			{
				output.Write(commandInfo.Name);
				// Pads each name to the longest, so descriptions line up: names of 8 and 12
				// characters get 4 and 0 spaces, then two more.
				output.Write(new string(' ', maxLength - commandInfo.Name.Length));
				output.Write("  ");
				output.WriteLine(commandInfo.Description);
			}
		}

		public static DateTime ParseDate(string dateTime)
		{
			return DateTime.Parse(dateTime);
		}

		public static Boolean TryParseDate(string dateTime, out DateTime result)
		{
			return DateTime.TryParse(dateTime, out result);
		}

		public static string StripErrorCode(string message)
		{
			// Keeps the text after the first ": ", so "CODE: text" becomes "text"; messages
			// without that separator pass through unchanged.
			int pos = message.IndexOf(": ");
			if (pos != -1)
			{
				message = message.Substring(pos + 2);
			}

			return message;
		}
	}
}
