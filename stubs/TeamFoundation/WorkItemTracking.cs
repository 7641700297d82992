// Stand-in for the TFS work item client (Microsoft.TeamFoundation.WorkItemTracking.Client): the
// projects, work item types, stored queries and work items of the collection file, with a small
// WIQL evaluator for the queries that the program sends.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;
using Microsoft.TeamFoundation.Client;

namespace Microsoft.TeamFoundation.WorkItemTracking.Client
{
    public class WorkItemStore
    {
        private readonly TfsTeamProjectCollection collection;

        internal WorkItemStore(TfsTeamProjectCollection collection)
        {
            this.collection = collection;
        }

        public ProjectCollection Projects
        {
            get { return new ProjectCollection(collection.Data.Projects); }
        }

        public WorkItem GetWorkItem(int id)
        {
            WorkItemData data = collection.Data.WorkItems.Find(w => w.Id == id);
            if (data == null)
            {
                throw new ArgumentException("The work item " + id + " does not exist.");
            }
            return new WorkItem(data, collection);
        }

        public WorkItemCollection Query(string wiql)
        {
            return Query(wiql, new Hashtable());
        }

        /// <summary>
        /// Runs "select fields from WorkItems [where conditions] [order by field [asc|desc]]",
        /// the conditions joined by "and", each "[field] = 'text'", "[field] = @name" with name's
        /// value from context, or "[field] in (values)".
        /// </summary>
        public WorkItemCollection Query(string wiql, IDictionary context)
        {
            // Only this small subset of WIQL is read; the real store also takes "or", operators
            // such as "<>", "<" and "contains", and much more.
            const RegexOptions ignoreCase = RegexOptions.IgnoreCase | RegexOptions.Singleline;
            Match query = Regex.Match(wiql, @"^\s*select\s+(?<fields>.+?)\s+from\s+(?<from>\w+)(?:\s+where\s+(?<where>.+?))?(?:\s+order\s+by\s+(?<order>.+?))?\s*$", ignoreCase);
            if (!query.Success)
            {
                throw new ArgumentException("Not a query: " + wiql);
            }

            string from = query.Groups["from"].Value;
            if (!from.Equals("WorkItems", StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("A query selects from WorkItems, not from " + from + ".");
            }
            IEnumerable<WorkItem> items = collection.Data.WorkItems.Select(data => new WorkItem(data, collection));

            if (query.Groups["where"].Success)
            {
                foreach (string condition in Regex.Split(query.Groups["where"].Value, @"\s+and\s+", ignoreCase))
                {
                    Match match = Regex.Match(condition, @"^\s*\[?(?<field>[^\]=]+?)\]?\s*(?:=\s*(?:'(?<text>[^']*)'|@(?<name>\w+))|in\s*\((?<values>[^)]*)\))\s*$", ignoreCase);
                    if (!match.Success)
                    {
                        throw new ArgumentException("Not a condition: " + condition);
                    }
                    string field = match.Groups["field"].Value;
                    string[] values = match.Groups["values"].Success
                        ? match.Groups["values"].Value.Split(',').Select(value => value.Trim().Trim('\'')).ToArray()
                        : new string[] { match.Groups["text"].Success ? match.Groups["text"].Value : (string)context[match.Groups["name"].Value] };
                    items = items.Where(item => values.Contains(Convert.ToString(item.QueryValue(field)), StringComparer.OrdinalIgnoreCase));
                }
            }

            if (query.Groups["order"].Success)
            {
                Match order = Regex.Match(query.Groups["order"].Value, @"^\[?(?<field>[^\]]+?)\]?(?:\s+(?<direction>asc|desc))?$", ignoreCase);
                Func<WorkItem, object> key = item => item.QueryValue(order.Groups["field"].Value);
                items = order.Groups["direction"].Value.Equals("desc", StringComparison.OrdinalIgnoreCase) ? items.OrderByDescending(key) : items.OrderBy(key);
            }

            List<WorkItem> result = items.ToList();
            string[] selected = query.Groups["fields"].Value.Split(',');
            // Every selected field must be one that the items have.
            result.ForEach(item => Array.ForEach(selected, field => item.QueryValue(field)));
            return new WorkItemCollection(result);
        }
    }

    public class WorkItemCollection : IEnumerable<WorkItem>
    {
        private readonly List<WorkItem> items;

        internal WorkItemCollection(List<WorkItem> items)
        {
            this.items = items;
        }

        public IEnumerator<WorkItem> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class ProjectCollection : IEnumerable<Project>
    {
        private readonly List<Project> projects;

        internal ProjectCollection(List<Project> projects)
        {
            this.projects = projects;
        }

        public Project this[string name]
        {
            get
            {
                Project project = projects.Find(p => p.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
                if (project == null)
                {
                    throw new ArgumentException("The project " + name + " does not exist.");
                }
                return project;
            }
        }

        public IEnumerator<Project> GetEnumerator()
        {
            return projects.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class Project
    {
        internal TfsTeamProjectCollection Collection;

        [JsonInclude]
        public string Name { get; private set; }

        [JsonInclude, JsonPropertyName("workItemTypes")]
        internal List<WorkItemType> Types { get; set; } = new List<WorkItemType>();

        [JsonInclude]
        public List<StoredQuery> StoredQueries { get; private set; } = new List<StoredQuery>();

        [JsonIgnore]
        public WorkItemTypeCollection WorkItemTypes
        {
            get { return new WorkItemTypeCollection(Types); }
        }

        internal void Link(TfsTeamProjectCollection collection)
        {
            Collection = collection;
            Types.ForEach(type => type.Project = this);
        }
    }

    public class StoredQuery
    {
        [JsonInclude]
        public string Name { get; private set; }
        [JsonInclude]
        public string QueryText { get; private set; }
    }

    public class WorkItemTypeCollection
    {
        private readonly List<WorkItemType> types;

        internal WorkItemTypeCollection(List<WorkItemType> types)
        {
            this.types = types;
        }

        public WorkItemType this[string name]
        {
            get
            {
                WorkItemType type = types.Find(t => t.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
                if (type == null)
                {
                    throw new ArgumentException("The work item type " + name + " does not exist.");
                }
                return type;
            }
        }
    }

    public class WorkItemType
    {
        internal Project Project;

        [JsonInclude]
        public string Name { get; private set; }
        [JsonInclude]
        internal List<string> Fields { get; set; } = new List<string>();
        [JsonInclude]
        internal List<string> States { get; set; } = new List<string>();
    }

    /// <summary>
    /// A work item as the collection file holds it.
    /// </summary>
    internal class WorkItemData
    {
        public int Id { get; set; }
        public string Project { get; set; }
        public string Type { get; set; }
        public Dictionary<string, string> Fields { get; set; } = new Dictionary<string, string>();
        public List<string> History { get; set; } = new List<string>();
    }

    public class WorkItem
    {
        private readonly WorkItemData data;
        private readonly TfsTeamProjectCollection collection;

        internal WorkItem(WorkItemData data, TfsTeamProjectCollection collection)
        {
            this.data = data;
            this.collection = collection;
        }

        /// <summary>
        /// A new item of the type, in the type's first state.
        /// </summary>
        public WorkItem(WorkItemType type)
            : this(new WorkItemData { Project = type.Project.Name, Type = type.Name, Fields = { { "State", type.States[0] } } }, type.Project.Collection)
        {
        }

        /// <summary>
        /// 0 until the first Save.
        /// </summary>
        public int Id { get { return data.Id; } }

        public WorkItemType Type
        {
            get { return new ProjectCollection(collection.Data.Projects)[data.Project].WorkItemTypes[data.Type]; }
        }

        public FieldCollection Fields
        {
            get { return new FieldCollection(Type, data.Fields); }
        }

        public string Title
        {
            get { return (string)Fields["Title"].Value; }
            set { Fields["Title"].Value = value; }
        }

        public string State
        {
            get { return (string)Fields["State"].Value; }
            set { Fields["State"].Value = value; }
        }

        public string Reason
        {
            get { return (string)Fields["Reason"].Value; }
            set { Fields["Reason"].Value = value; }
        }

        public string Description
        {
            get { return (string)Fields["Description"].Value; }
            set { Fields["Description"].Value = value; }
        }

        /// <summary>
        /// A comment that Save adds to the item's history.
        /// </summary>
        public string History { get; set; }

        /// <summary>
        /// Valid with a title and a state of its type.
        /// </summary>
        public bool IsValid()
        {
            return !string.IsNullOrWhiteSpace(Title) && Type.States.Contains(State);
        }

        public void Save()
        {
            // No validation happens here, whereas the real Save throws when the item is invalid;
            // the id is the largest stored id plus one, so the first item gets 1.
            if (data.Id == 0)
            {
                data.Id = collection.Data.WorkItems.Select(w => w.Id).DefaultIfEmpty().Max() + 1;
                collection.Data.WorkItems.Add(data);
            }
            if (!string.IsNullOrEmpty(History))
            {
                data.History.Add(History);
                History = null;
            }
            // Writes the whole collection file, not only this item.
            collection.Save();
        }

        /// <summary>
        /// A field's value for a query, with "ID", "Team Project" and "Work Item Type" besides the
        /// type's fields.
        /// </summary>
        internal object QueryValue(string field)
        {
            field = field.Trim().Trim('[', ']');
            if (field.Equals("ID", StringComparison.OrdinalIgnoreCase))
            {
                return data.Id;
            }
            if (field.Equals("Team Project", StringComparison.OrdinalIgnoreCase))
            {
                return data.Project;
            }
            if (field.Equals("Work Item Type", StringComparison.OrdinalIgnoreCase))
            {
                return data.Type;
            }
            return Fields[field].Value;
        }
    }

    /// <summary>
    /// The fields of a work item's type, with the item's values.
    /// </summary>
    public class FieldCollection : IEnumerable<Field>
    {
        private readonly WorkItemType type;
        private readonly Dictionary<string, string> values;

        internal FieldCollection(WorkItemType type, Dictionary<string, string> values)
        {
            this.type = type;
            this.values = values;
        }

        public Field this[string name]
        {
            get
            {
                string field = type.Fields.Find(f => f.Equals(name, StringComparison.OrdinalIgnoreCase));
                if (field == null)
                {
                    throw new ArgumentException("The field " + name + " does not exist in the type " + type.Name + ".");
                }
                return new Field(field, values);
            }
        }

        public IEnumerator<Field> GetEnumerator()
        {
            return type.Fields.Select(name => new Field(name, values)).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class Field
    {
        private readonly Dictionary<string, string> values;

        internal Field(string name, Dictionary<string, string> values)
        {
            Name = name;
            this.values = values;
        }

        public string Name { get; private set; }

        public object Value
        {
            get
            {
                string value;
                values.TryGetValue(Name, out value);
                return value;
            }
            // Every value is stored and returned as a string, so numbers and dates read back as
            // text and sort as text in Query, whereas the real client keeps typed values.
            set { values[Name] = Convert.ToString(value); }
        }
    }
}
