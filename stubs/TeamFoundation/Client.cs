// Stand-in for the TFS client library's connection (Microsoft.TeamFoundation.Client): no TFS
// server or client package can be had here. Its "server" is one JSON collection file, named by
// its absolute path or a file:// URL, that every service of this stand-in reads and saves.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.TeamFoundation.Build.Client;
using Microsoft.TeamFoundation.TestManagement.Client;
using Microsoft.TeamFoundation.VersionControl.Client;
using Microsoft.TeamFoundation.WorkItemTracking.Client;

namespace Microsoft.TeamFoundation.Client
{
    public class TfsTeamProjectCollection
    {
        private static readonly JsonSerializerOptions options = new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
            WriteIndented = true,
            Converters = { new JsonStringEnumConverter() }
        };

        private readonly string path;

        public TfsTeamProjectCollection(Uri uri)
        {
            path = uri.LocalPath;
        }

        /// <summary>
        /// The credentials are taken as given: the stand-in has no sign-in.
        /// </summary>
        public TfsTeamProjectCollection(Uri uri, ICredentials credentials) : this(uri)
        {
        }

        internal CollectionData Data { get; private set; }

        /// <summary>
        /// Loads the collection file; a missing or unreadable file throws with its reason.
        /// </summary>
        public void Authenticate()
        {
            Data = JsonSerializer.Deserialize<CollectionData>(File.ReadAllText(path), options);
            foreach (Project project in Data.Projects)
            {
                project.Link(this);
            }
            foreach (Changeset changeset in Data.Changesets)
            {
                changeset.Collection = this;
            }
            foreach (BuildDetail build in Data.Builds)
            {
                build.Collection = this;
            }
        }

        public object GetService(Type serviceType)
        {
            if (serviceType == typeof(VersionControlServer))
            {
                return new VersionControlServer(this);
            }
            if (serviceType == typeof(WorkItemStore))
            {
                return new WorkItemStore(this);
            }
            if (serviceType == typeof(IBuildServer))
            {
                return new BuildServer(this);
            }
            if (serviceType == typeof(TestManagementService))
            {
                return new TestManagementService(this);
            }
            throw new NotSupportedException("The stand-in has no service " + serviceType.Name);
        }

        internal void Save()
        {
            File.WriteAllText(path, JsonSerializer.Serialize(Data, options));
        }
    }

    /// <summary>
    /// The whole collection file.
    /// </summary>
    internal class CollectionData
    {
        public List<Project> Projects { get; set; } = new List<Project>();
        public List<WorkItemData> WorkItems { get; set; } = new List<WorkItemData>();
        public List<Changeset> Changesets { get; set; } = new List<Changeset>();
        public List<Label> Labels { get; set; } = new List<Label>();
        public List<BuildDetail> Builds { get; set; } = new List<BuildDetail>();
        public List<TestRun> TestRuns { get; set; } = new List<TestRun>();

        /// <summary>
        /// The changeset of that id; one that the collection lacks throws.
        /// </summary>
        internal Changeset FindChangeset(int changesetId)
        {
            Changeset changeset = Changesets.Find(c => c.ChangesetId == changesetId);
            if (changeset == null)
            {
                throw new ChangesetNotFoundException("VC2: The changeset " + changesetId + " does not exist.");
            }
            return changeset;
        }
    }
}
