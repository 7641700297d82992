/*
 * Wraps the version control service of a project collection to answer two history questions about
 * a server path: which changesets come before the one marked for a given build, and who committed
 * in a date range. The constructor fetches the VersionControlServer and lists the root's first
 * level, and both queries call QueryHistory with full recursion, no user filter and a count limit
 * of int.MaxValue. GetChangeLog returns a deferred sequence, while GetUsers reads its history at
 * once into a map sorted by committer name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.VersionControl.Client;

namespace tftool
{
    partial class VersionControl
    {
        private readonly VersionControlServer versionControlServer;
        /// <summary>
        /// Root-level items listed at construction; filled only when that listing succeeds.
        /// </summary>
        private readonly IEnumerable projects;

        private const string ROOT_PATH = "$/";

        internal VersionControl(TfsTeamProjectCollection server)
        {
            // connect to the version control server
            this.versionControlServer =
                (VersionControlServer)server.GetService(typeof(VersionControlServer));

            // List the root projects and folders
            try
            {
                // OneLevel lists "$/" and its direct children at the latest version; if this fails
                // the process ends with code 1, while a failure in GetService above is not caught
                // here.
                this.projects = this.versionControlServer.GetItems(ROOT_PATH, VersionSpec.Latest, RecursionType.OneLevel).Items;
            } catch (Exception e)
            {
                Console.WriteLine("Error connecting to Source Control!");
                Console.WriteLine(e.Message);
                Environment.Exit(1);
            }
        }

        public ChangeLog GetChangeLog(string path, VersionSpec version, string buildUri)
        {
            // Throws for a null or relative buildUri, since the Uri constructor needs an absolute
            // URI.
            Uri uri = new Uri(buildUri);

            // TakeWhile stops at the first changeset whose comment starts with "***NO_CI*** "
            // plus the build URI's path. That changeset and every later one are
            // dropped. For a URI whose path is /Build/Build/42, the marker is "***NO_CI***
            // /Build/Build/42".
            IEnumerable<Changeset> changesets =
                this.versionControlServer.QueryHistory(path,
                                                       version,
                                                       0,
                                                       RecursionType.Full,
                                                       null,
                                                       null,
                                                       null,
                                                       int.MaxValue,
                                                       true,
                                                       false,
                                                       false).OfType<Changeset>().TakeWhile(
                                                           c => (c.Comment == null) ||
                                                           ! c.Comment.StartsWith("***NO_CI*** " + uri.AbsolutePath)
                                                           );

            // The TakeWhile filter is deferred: it runs each time the returned ChangeLog is
            // enumerated, not here.
            return new ChangeLog(changesets);
        }

        public IDictionary<string, DateTime> GetUsers(string path, VersionSpec version, DateTime versionFrom, DateTime versionTo)
        {

            // The two DateVersionSpec values bound the history by date, from versionFrom to
            // versionTo.
            IEnumerable<Changeset> changesets =
                this.versionControlServer.QueryHistory(path,
                                                       version,
                                                       0,
                                                       RecursionType.Full,
                                                       null,
                                                       new DateVersionSpec(versionFrom),
                                                       new DateVersionSpec(versionTo),
                                                       int.MaxValue,
                                                       true,
                                                       false,
                                                       false).OfType<Changeset>();

            // Keyed by display name with the default string comparer, so the result is ordered by
            // name and each name appears once.
            SortedDictionary<string, DateTime> users = new SortedDictionary<string, DateTime>();
            foreach (var changeset in changesets)
            {
                // Later changesets overwrite earlier ones: if a name is seen at 10:00 and then at
                // 09:00, 09:00 is kept, so the date is that of the last changeset enumerated for
                // the name.
                users[changeset.CommitterDisplayName] = changeset.CreationDate;
            }

            return users;
        }

        public void Dispose() {}

    }
}
