/*
 * Reads and edits work items through the WorkItemStore taken from the team project collection
 * passed to the constructor. Items are fetched by id list or by stored query. They can be changed
 * field by field, by state and reason, or by a history comment, and new ones can be created. Every
 * write validates the item before saving. When validation fails, or a field assignment in
 * updateFields fails, the process ends with exit code 1.
 */
using System;
using System.Collections;
using System.Text;

using Microsoft.TeamFoundation.WorkItemTracking.Client;
using Microsoft.TeamFoundation.Client;

namespace tftool
{
	class WorkItems 
	{
		private readonly WorkItemStore workItemStore;

		internal WorkItems(TfsTeamProjectCollection server)
		{
			workItemStore = (WorkItemStore)server.GetService(typeof(WorkItemStore));
		}

		public WorkItemCollection GetWorkItems(string[] ids)
		{
			StringBuilder builder = new StringBuilder();

			builder.Append(
				"Select ID, Title, State, Description from WorkItems where [Work Item Type] = 'Issue' and ID in (");

			// Each id is parsed as an integer, so ids {"5", "12"} give "ID in (5, 12)", and a
			// non-numeric id throws FormatException before any query runs. Only items of type
			// Issue match.
			for (int i = 0; i < ids.Length; i++) 
			{
				builder.Append(int.Parse(ids[i]));
           
				if (i != ids.Length-1) 
				{
					builder.Append(", ");
				}
			}

			builder.Append(") order by ID");

			WorkItemCollection items = workItemStore.Query(builder.ToString());

			return items;
		}

		/// <summary>
		/// Runs the stored query of that name, from the first project that holds it, with that
		/// project as @project. A name that no project holds ends the process with code 1.
		/// </summary>
		public EnumeratedWorkItemCollection GetWorkItemsArrayByQuery(string queryName)
		{
			foreach (Project project in workItemStore.Projects)
			{
				foreach (StoredQuery query in project.StoredQueries)
				{
					if (query.Name == queryName)
					{
						Hashtable context = new Hashtable();
						context.Add("project", project.Name);
						return new EnumeratedWorkItemCollection(workItemStore.Query(query.QueryText, context));
					}
				}
			}

			Console.WriteLine("Unable to find query: {0}", queryName);
			Environment.Exit(1);
			return null;
		}

		public void updateFields(int id, string fields) 
		{
			Console.WriteLine ("Preparing to update fields.");
			WorkItem item = workItemStore.GetWorkItem (id);
			// Each line has the form "Field: value". The value may itself contain colons, and a
			// segment reading "append" adds the value to the field's current text instead of
			// replacing it.
			string[] fieldSplit = fields.Split(new char[]{'\n'});
			
			foreach (string s in fieldSplit) 
            {
				// A blank line, as after a final newline, names no field.
				if (s.Trim().Length == 0)
				{
					continue;
				}

				bool append = false;
				string displayName="";
				string value="";
				string[] lineSplit = s.Split(new char[]{':'});
            	
				// The first segment that is not "append" names the field, and later segments are
				// joined back with colons. For "Title: a:b" the parts are "Title", " a" and "b",
				// which give " a:b", trimmed below to "a:b". For "Description:append: more" the
				// value " more" is added untrimmed after the current description.
				foreach (string datum in lineSplit) 
                {
					if (datum.Trim().Equals("append", StringComparison.InvariantCultureIgnoreCase))
                    {
						append = true;								
					} 
                    else if (displayName.Equals("")) 
                    {
						displayName = datum.Trim();
					} 
                    else 
                    {
						value = value.Equals("") ? datum : value+":"+datum;
					}
				}

				if (append) 
                {
					value=item.Fields[displayName].Value.ToString()+value;
				} 
                else 
                {
					value = value.Trim();
				}

				try 
                {
					// Nothing is saved until every line is applied, so a failure on any line exits
					// before the earlier changes are written.
					item.Fields[displayName].Value=value;
					Console.WriteLine ("Preparing to update field with name: {0}", displayName);
				} 
                catch (Exception error) 
                {
					Console.WriteLine ("An exception was raised. "+error.Message);
					Console.WriteLine ("Unable to update WorkItem Id:{0}. Verify that your field names were correct.", id);
					Environment.Exit(1);
				}
			}

			if (item.IsValid()) 
            {
				item.Save ();
				Console.WriteLine ("The work item was successfully updated.");
			}
			else
			{
				Console.WriteLine ("Unable to save WorkItem Id:{0} because one or more fields were not valid", id);
				Environment.Exit(1);
			}
		}


		public void UpdateState(int id, string state, string reason)
		{
			WorkItem item = workItemStore.GetWorkItem(id);
			item.State = state;
			item.Reason = reason;

			if (item.IsValid())
			{
				item.Save();
				Console.WriteLine("Saved updated WorkItem Id:{0}", id);      
			}
			else
			{
				Console.WriteLine("Unable to save WorkItem Id:{0} either state:{1} or reason:{2} were not valid", id, state, reason);
				Environment.Exit(1);
			}        
		}

		public void AddComment(int id, string comment)
		{
			WorkItem item = workItemStore.GetWorkItem (id);
			// Setting History adds the text as a new history entry when the item is saved.
			item.History = comment;

			if (item.IsValid())
			{
				item.Save();
				Console.WriteLine("Saved updated WorkItem Id:{0}", id);      
			}
			else
			{
				Console.WriteLine("Unable to add comment to WorkItem Id:{0} ", id);
				Environment.Exit(1);
			}        
		}

		public void CreateWorkItem(string projectStr, string type, string title, string description, string assignTo)
		{
			Project project = workItemStore.Projects[projectStr];
			WorkItemType wit = project.WorkItemTypes[type];
			WorkItem workItem = new WorkItem(wit);

			workItem.Title = title;
			// A null or empty description or assignee leaves that field unset by this method.
			if (description != null && description.Length > 0)
			{
				workItem.Description = description;       
			}


			if (assignTo != null && assignTo.Length > 0)
			{
				workItem.Fields["Assigned To"].Value = assignTo;       
			}

			if (workItem.IsValid())
			{
				workItem.Save();
				Console.WriteLine("Created new WorkItem: " + workItem.Id);
			}
			else
			{
				Console.WriteLine("Unable Save new WorkItem");
				Environment.Exit(1);
			}

		}

	}
}
