/*
 * Implements the setquality command: it finds a build by URI and stores a new quality text on it.
 * Execute connects, loads the build detail through Build.GetBuildInfo, assigns the quality and
 * saves, reporting the new quality on success. A failed save prints the error and returns 1.
 */
using System;
using CommandLine;
using Microsoft.TeamFoundation.Build.Client;

namespace tftool
{
    class SetBuildQualityArguments : ICommandArguments
    {
        [Argument(ArgumentType.Required, HelpText = "Server URL")]
        public string server;

        [Argument(ArgumentType.Required, HelpText = "Build URI")]
        public string buildUri;

        [Argument(ArgumentType.Required, HelpText = "Quality")]
        public string quality;

        [Argument(ArgumentType.AtMostOnce, HelpText = "Impersonate User")]
        public string user;

        [Argument(ArgumentType.AtMostOnce, HelpText = "Impersonate Password")]
        public string password;
    }

    class SetBuildQualityCommand : ICommand
    {
        private static readonly CommandInfo commandInfo = new CommandInfo(
            "setquality",
            "Set the quality of a build",
            New,
            NewArguments
        );

        public static CommandInfo Info { get { return commandInfo; } }

        public static SetBuildQualityCommand New()
        {
            return new SetBuildQualityCommand();
        }

        public static ICommandArguments NewArguments()
        {
            return new SetBuildQualityArguments();
        }

        private SetBuildQualityCommand() { }

        public int Execute(ICommandArguments parsedArgs)
        {
            SetBuildQualityArguments commandLineArgs = (SetBuildQualityArguments)parsedArgs;

            Server server;
            if (commandLineArgs.password != null && commandLineArgs.user != null)
            {
                server = Server.Connect(commandLineArgs.server, commandLineArgs.user, commandLineArgs.password);
            }
            else
            {
                server = Server.Connect(commandLineArgs.server);
            }

            Build build = server.GetBuild();
            // new Uri needs an absolute URI and throws outside any try here; a lookup failure
            // inside GetBuildInfo ends the process with code 1.
            IBuildDetail buildInfo = build.GetBuildInfo(new Uri(commandLineArgs.buildUri));
            // Changes only the local detail object; the server gets the new value through Save
            // below.
            buildInfo.Quality = commandLineArgs.quality;
            try
            {
                buildInfo.Save();
            } catch (Exception e)
            {
                Console.WriteLine("Error setting build quality: " + e.Message);
                // Returns 1 instead of ending the process, unlike the lookups in Build.
                return 1;
            }

            Console.WriteLine("Build Quality set to: " + commandLineArgs.quality);

            return 0;
        }
    }
}
