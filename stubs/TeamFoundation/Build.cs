// Stand-in for the TFS build client (Microsoft.TeamFoundation.Build.Client): the builds of the
// collection file, queried, and saved back when their quality is set or they are stopped.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using Microsoft.TeamFoundation.Client;

namespace Microsoft.TeamFoundation.Build.Client
{
    /// <summary>
    /// Only two orders exist here, whereas the real BuildQueryOrder also has StartTimeAscending and
    /// FinishTimeDescending.
    /// </summary>
    public enum BuildQueryOrder
    {
        StartTimeDescending,
        FinishTimeAscending
    }

    /// <summary>
    /// A query's status is any of its flags; All, the default, takes every build.
    /// </summary>
    [Flags]
    public enum BuildStatus
    {
        None = 0,
        InProgress = 1,
        Succeeded = 2,
        PartiallySucceeded = 4,
        Failed = 8,
        Stopped = 16,
        /// <summary>
        /// All covers only these five flags here; the real enum also has NotStarted and includes it
        /// in All.
        /// </summary>
        All = InProgress | Succeeded | PartiallySucceeded | Failed | Stopped
    }

    public interface IBuildServer
    {
        IBuildDetail GetAllBuildDetails(Uri buildUri);
        IBuildDetailSpec CreateBuildDetailSpec(string teamProject, string definitionName);
        IBuildQueryResult QueryBuilds(IBuildDetailSpec buildDetailSpec);
    }

    public interface IBuildDetailSpec
    {
        BuildQueryOrder QueryOrder { get; set; }
        DateTime MinFinishTime { get; set; }
        int MaxBuildsPerDefinition { get; set; }
        BuildStatus Status { get; set; }
        string Quality { get; set; }
        string BuildNumber { get; set; }
    }

    public interface IBuildQueryResult
    {
        IBuildDetail[] Builds { get; }
    }

    public interface IBuildDetail
    {
        string DropLocation { get; }
        string LogLocation { get; }
        string TeamProject { get; }
        string LabelName { get; }
        string BuildNumber { get; }
        string SourceGetVersion { get; }
        string Quality { get; set; }
        IInformationNodeCollection Information { get; }
        void Save();
        void Stop();
    }

    /// <summary>
    /// A build's information nodes, of which GetNodesByType picks those of one type.
    /// </summary>
    public interface IInformationNodeCollection : IEnumerable<IBuildInformationNode>
    {
        IInformationNodeCollection GetNodesByType(string type);
    }

    public interface IBuildInformationNode
    {
        Dictionary<string, string> Fields { get; }
    }

    internal class BuildServer : IBuildServer
    {
        private readonly TfsTeamProjectCollection collection;

        internal BuildServer(TfsTeamProjectCollection collection)
        {
            this.collection = collection;
        }

        public IBuildDetail GetAllBuildDetails(Uri buildUri)
        {
            BuildDetail build = collection.Data.Builds.Find(b => b.Uri == buildUri);
            if (build == null)
            {
                throw new ArgumentException("The build " + buildUri + " does not exist.");
            }
            return build;
        }

        public IBuildDetailSpec CreateBuildDetailSpec(string teamProject, string definitionName)
        {
            return new BuildDetailSpec(teamProject, definitionName);
        }

        /// <summary>
        /// The builds of the spec's project and definition that match each criterion it sets,
        /// sorted by its order, at most MaxBuildsPerDefinition of them.
        /// </summary>
        public IBuildQueryResult QueryBuilds(IBuildDetailSpec buildDetailSpec)
        {
            BuildDetailSpec spec = (BuildDetailSpec)buildDetailSpec;
            IEnumerable<BuildDetail> builds = collection.Data.Builds.Where(b =>
                b.TeamProject.Equals(spec.TeamProject, StringComparison.OrdinalIgnoreCase)
                && b.BuildDefinition.Equals(spec.DefinitionName, StringComparison.OrdinalIgnoreCase)
                && (b.Status & spec.Status) != 0
                && (spec.Quality == null || spec.Quality.Equals(b.Quality, StringComparison.OrdinalIgnoreCase))
                && (spec.BuildNumber == null || spec.BuildNumber.Equals(b.BuildNumber, StringComparison.OrdinalIgnoreCase))
                && b.FinishTime.ToUniversalTime() >= spec.MinFinishTime.ToUniversalTime());
            builds = spec.QueryOrder == BuildQueryOrder.StartTimeDescending
                ? builds.OrderByDescending(b => b.StartTime)
                : builds.OrderBy(b => b.FinishTime);
            return new BuildQueryResult { Builds = builds.Take(spec.MaxBuildsPerDefinition).ToArray() };
        }
    }

    internal class BuildDetailSpec : IBuildDetailSpec
    {
        internal BuildDetailSpec(string teamProject, string definitionName)
        {
            TeamProject = teamProject;
            DefinitionName = definitionName;
        }

        public string TeamProject { get; private set; }
        public string DefinitionName { get; private set; }
        public BuildQueryOrder QueryOrder { get; set; }
        public DateTime MinFinishTime { get; set; }
        public int MaxBuildsPerDefinition { get; set; } = int.MaxValue;
        public BuildStatus Status { get; set; } = BuildStatus.All;
        public string Quality { get; set; }
        public string BuildNumber { get; set; }
    }

    internal class BuildQueryResult : IBuildQueryResult
    {
        public IBuildDetail[] Builds { get; set; }
    }

    /// <summary>
    /// A build as the collection file holds it.
    /// </summary>
    internal class BuildDetail : IBuildDetail
    {
        internal TfsTeamProjectCollection Collection;

        public Uri Uri { get; set; }
        public string TeamProject { get; set; }
        public string BuildDefinition { get; set; }
        public string BuildNumber { get; set; }
        public BuildStatus Status { get; set; }
        public string Quality { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime FinishTime { get; set; }
        public string DropLocation { get; set; }
        public string LogLocation { get; set; }
        public string LabelName { get; set; }
        public string SourceGetVersion { get; set; }
        public int[] AssociatedChangesets { get; set; } = new int[0];

        /// <summary>
        /// An "AssociatedChangeset" node for each associated changeset, its id in the
        /// "ChangesetId" field.
        /// </summary>
        [JsonIgnore]
        public IInformationNodeCollection Information
        {
            get
            {
                // Only changeset nodes are produced here, whereas the information of a real build
                // also holds build steps and other node types.
                return new InformationNodeCollection(AssociatedChangesets.Select(id => new InformationNode("AssociatedChangeset",
                    new Dictionary<string, string> { { "ChangesetId", id.ToString() } })));
            }
        }

        public void Save()
        {
            // Writes the whole collection file rather than only this build's changes, as the real
            // Save does.
            Collection.Save();
        }

        public void Stop()
        {
            // Only the stored status changes, whatever it was before; the real Stop asks the
            // server to stop a running build.
            Status = BuildStatus.Stopped;
            Collection.Save();
        }
    }

    internal class InformationNodeCollection : IInformationNodeCollection
    {
        private readonly List<InformationNode> nodes;

        internal InformationNodeCollection(IEnumerable<InformationNode> nodes)
        {
            this.nodes = nodes.ToList();
        }

        public IInformationNodeCollection GetNodesByType(string type)
        {
            return new InformationNodeCollection(nodes.Where(node => node.Type == type));
        }

        public IEnumerator<IBuildInformationNode> GetEnumerator()
        {
            return ((IEnumerable<IBuildInformationNode>)nodes).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    internal class InformationNode : IBuildInformationNode
    {
        internal InformationNode(string type, Dictionary<string, string> fields)
        {
            Type = type;
            Fields = fields;
        }

        public string Type { get; private set; }
        public Dictionary<string, string> Fields { get; private set; }
    }
}
