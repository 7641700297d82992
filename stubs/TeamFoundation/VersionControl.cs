// Stand-in for the TFS version control client (Microsoft.TeamFoundation.VersionControl.Client):
// history, changesets and version specs, answered from the changesets and labels of the
// collection file.
using System;
using System.Collections;
using System.Linq;
using System.Text.Json.Serialization;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.WorkItemTracking.Client;

namespace Microsoft.TeamFoundation.VersionControl.Client
{
    /// <summary>
    /// Imitates the TFS version control client: each version spec turns into a comparison of a
    /// changeset against its point in history, and history, item and changeset queries filter the
    /// collection's changesets with it.
    /// </summary>
    public enum RecursionType
    {
        None,
        OneLevel,
        Full
    }

    /// <summary>
    /// The real ChangeType also has Rename, Branch, Merge, Undelete and other flags that this stub
    /// lacks.
    /// </summary>
    [Flags]
    public enum ChangeType
    {
        None = 0,
        Add = 1,
        Edit = 2,
        Encoding = 4,
        Delete = 8
    }

    public class VersionControlServer
    {
        private readonly TfsTeamProjectCollection collection;

        internal VersionControlServer(TfsTeamProjectCollection collection)
        {
            this.collection = collection;
        }

        /// <summary>
        /// The items below path as of version: with OneLevel, its direct children only.
        /// </summary>
        public ItemSet GetItems(string path, VersionSpec version, RecursionType recursion)
        {
            Func<Changeset, int> at = version.Resolve(collection.Data);
            string folder = path.TrimEnd('/') + "/";
            // Every path touched by a changeset up to version is listed here, deleted ones
            // included, unlike TFS, which by default leaves deleted items out.
            string[] items = collection.Data.Changesets.Where(c => at(c) <= 0)
                .SelectMany(c => c.Changes).Select(change => change.Item.ServerItem)
                .Where(item => item.StartsWith(folder, StringComparison.OrdinalIgnoreCase))
                .Select(item => recursion == RecursionType.Full ? item : folder + item.Substring(folder.Length).Split('/')[0])
                .Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
            return new ItemSet(items.Select(item => new Item { ServerItem = item }).ToArray());
        }

        public IEnumerable QueryHistory(string path, VersionSpec version, int deletionId, RecursionType recursion, string user, VersionSpec versionFrom, VersionSpec versionTo, int maxCount, bool includeChanges, bool slotMode)
        {
            return QueryHistory(path, version, deletionId, recursion, user, versionFrom, versionTo, maxCount, includeChanges, slotMode, false);
        }

        /// <summary>
        /// The changesets of user (any user when null) that touch path, or below it with Full
        /// recursion, at or before version and between versionFrom and versionTo inclusive, newest
        /// first.
        /// </summary>
        public IEnumerable QueryHistory(string path, VersionSpec version, int deletionId, RecursionType recursion, string user, VersionSpec versionFrom, VersionSpec versionTo, int maxCount, bool includeChanges, bool slotMode, bool includeDownloadInfo)
        {
            Func<Changeset, int> at = version.Resolve(collection.Data);
            Func<Changeset, int> from = versionFrom == null ? null : versionFrom.Resolve(collection.Data);
            Func<Changeset, int> to = versionTo == null ? null : versionTo.Resolve(collection.Data);
            string below = path.TrimEnd('/') + "/";

            // deletionId, slotMode and includeDownloadInfo are ignored in this stub, while the
            // real client uses them to shape the query.
            return collection.Data.Changesets
                .Where(c => c.Changes.Any(change => change.Item.ServerItem.Equals(path, StringComparison.OrdinalIgnoreCase)
                    || recursion == RecursionType.Full && change.Item.ServerItem.StartsWith(below, StringComparison.OrdinalIgnoreCase)))
                .Where(c => at(c) <= 0 && (from == null || from(c) >= 0) && (to == null || to(c) <= 0))
                .Where(c => user == null || user.Equals(c.Committer, StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(c => c.ChangesetId)
                .Take(maxCount)
                .Select(c => includeChanges ? c : c.WithoutChanges())
                .ToArray();
        }

        public Changeset GetChangeset(int changesetId, bool includeChanges, bool includeDownloadInfo)
        {
            Changeset changeset = collection.Data.FindChangeset(changesetId);
            return includeChanges ? changeset : changeset.WithoutChanges();
        }
    }

    /// <summary>
    /// A point in the history: the latest version, a changeset, a date or a label.
    /// </summary>
    public class VersionSpec
    {
        private readonly Func<CollectionData, Func<Changeset, int>> resolve;

        internal VersionSpec(Func<CollectionData, Func<Changeset, int>> resolve)
        {
            this.resolve = resolve;
        }

        public static readonly VersionSpec Latest = new VersionSpec(data =>
        {
            int latest = data.Changesets.Max(c => c.ChangesetId);
            return c => c.ChangesetId.CompareTo(latest);
        });

        /// <summary>
        /// "T", "C&lt;n&gt;" or "&lt;n&gt;", "D&lt;date&gt;" and "L&lt;label&gt;".
        /// </summary>
        public static VersionSpec ParseSingleSpec(string versionSpec, string user)
        {
            // The user argument is ignored in this stub, and W workspace specs fall through to
            // InvalidVersionSpecException, unlike the real client, which parses them with user as
            // the workspace owner.
            string rest = versionSpec.Length > 1 ? versionSpec.Substring(1) : "";
            char kind = versionSpec.Length > 0 ? char.ToUpperInvariant(versionSpec[0]) : ' ';
            int id;
            DateTime date;
            if (versionSpec.Equals("T", StringComparison.OrdinalIgnoreCase))
            {
                return Latest;
            }
            if (int.TryParse(versionSpec, out id) || kind == 'C' && int.TryParse(rest, out id))
            {
                return new VersionSpec(data =>
                {
                    data.FindChangeset(id);
                    return c => c.ChangesetId.CompareTo(id);
                });
            }
            if (kind == 'D' && DateTime.TryParse(rest, out date))
            {
                return new DateVersionSpec(date);
            }
            if (kind == 'L' && rest.Length > 0)
            {
                return new VersionSpec(data =>
                {
                    Label label = data.Labels.FirstOrDefault(l => l.Name.Equals(rest, StringComparison.OrdinalIgnoreCase));
                    if (label == null)
                    {
                        throw new LabelNotFoundException("VC1: The label " + rest + " does not exist.");
                    }
                    return c => c.ChangesetId.CompareTo(label.ChangesetId);
                });
            }
            throw new InvalidVersionSpecException("VC3: " + versionSpec + " is not a valid version spec.");
        }

        /// <summary>
        /// A comparison of a changeset against this point: below zero before it, zero at it.
        /// </summary>
        internal Func<Changeset, int> Resolve(CollectionData data)
        {
            return resolve(data);
        }
    }

    public class DateVersionSpec : VersionSpec
    {
        public DateVersionSpec(DateTime date)
            : base(data => c => c.CreationDate.ToUniversalTime().CompareTo(date.ToUniversalTime()))
        {
        }
    }

    public class Changeset
    {
        internal TfsTeamProjectCollection Collection;

        [JsonInclude]
        public int ChangesetId { get; private set; }
        [JsonInclude]
        public string Comment { get; private set; }
        [JsonInclude]
        public string Committer { get; private set; }
        [JsonInclude]
        public string CommitterDisplayName { get; private set; }
        [JsonInclude]
        public DateTime CreationDate { get; private set; }
        [JsonInclude]
        public Change[] Changes { get; private set; } = new Change[0];

        [JsonInclude]
        internal int[] WorkItemIds { get; set; } = new int[0];

        /// <summary>
        /// The work items of the collection that this changeset is linked to.
        /// </summary>
        [JsonIgnore]
        public WorkItem[] WorkItems
        {
            get
            {
                WorkItemStore store = new WorkItemStore(Collection);
                return WorkItemIds.Select(id => store.GetWorkItem(id)).ToArray();
            }
        }

        internal Changeset WithoutChanges()
        {
            Changeset copy = (Changeset)MemberwiseClone();
            copy.Changes = new Change[0];
            return copy;
        }
    }

    public class Change
    {
        [JsonInclude]
        public ChangeType ChangeType { get; private set; }
        [JsonInclude]
        public Item Item { get; private set; }
    }

    public class Item
    {
        [JsonInclude]
        public string ServerItem { get; internal set; }
    }

    public class ItemSet
    {
        internal ItemSet(Item[] items)
        {
            Items = items;
        }

        public Item[] Items { get; private set; }
    }

    /// <summary>
    /// A named changeset of the collection file.
    /// </summary>
    internal class Label
    {
        public string Name { get; set; }
        public int ChangesetId { get; set; }
    }

    public class LabelNotFoundException : Exception
    {
        internal LabelNotFoundException(string message) : base(message)
        {
        }
    }

    public class ChangesetNotFoundException : Exception
    {
        internal ChangesetNotFoundException(string message) : base(message)
        {
        }
    }

    public class InvalidVersionSpecException : Exception
    {
        internal InvalidVersionSpecException(string message) : base(message)
        {
        }
    }
}
