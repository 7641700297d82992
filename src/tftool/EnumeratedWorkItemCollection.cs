/*
 * Reads every work item of a query result once, at construction, into lists that keep each item's
 * fields as name and value pairs, so callers use a count and an index instead of the
 * WorkItemCollection. EnumeratedWorkItemCollection wraps each WorkItem in an EnumeratedWorkItem,
 * which wraps each Field in an EnumeratedWorkItemField.
 */
using System.Collections.Generic;
using Microsoft.TeamFoundation.WorkItemTracking.Client;

namespace tftool
{
    /// <summary>
    /// The work items of a query, by index, each with its fields copied out as name and value.
    /// </summary>
    class EnumeratedWorkItemCollection
    {
        private readonly List<EnumeratedWorkItem> items = new List<EnumeratedWorkItem>();

        public EnumeratedWorkItemCollection(WorkItemCollection workItems)
        {
            // Items keep the enumeration order of workItems, so index 0 is the first work item
            // enumerated.
            foreach (WorkItem workItem in workItems)
            {
                items.Add(new EnumeratedWorkItem(workItem));
            }
        }

        public int Count { get { return items.Count; } }

        /// <summary>
        /// An index below zero or at Count or above throws, as List indexing does.
        /// </summary>
        public EnumeratedWorkItem this[int index] { get { return items[index]; } }
    }

    class EnumeratedWorkItem
    {
        private readonly List<EnumeratedWorkItemField> fields = new List<EnumeratedWorkItemField>();

        public EnumeratedWorkItem(WorkItem workItem)
        {
            // Fields are added in the order workItem.Fields enumerates them.
            foreach (Field field in workItem.Fields)
            {
                fields.Add(new EnumeratedWorkItemField(field.Name, field.Value));
            }
        }

        /// <summary>
        /// In the order of the work item type's fields.
        /// </summary>
        public IEnumerable<EnumeratedWorkItemField> EnumeratedFields { get { return fields; } }
    }

    /// <summary>
    /// Name and value are set only by the constructor and cannot change afterward.
    /// </summary>
    class EnumeratedWorkItemField
    {
        private readonly string name;
        private readonly object value;

        public EnumeratedWorkItemField(string name, object value)
        {
            this.name = name;
            this.value = value;
        }

        public string Name { get { return name; } }

        public object Value { get { return value; } }
    }
}
