using System;
using System.Collections;
using System.Collections.Generic;

using Microsoft.TeamFoundation.VersionControl.Client;
using Microsoft.TeamFoundation.Client;

namespace tftool
{
	class VersionControl 
	{
		private readonly VersionControlServer versionControl;

		internal VersionControl(TfsTeamProjectCollection server)
		{
			// The VersionControlServer service is resolved once per instance and reused by every
			// query.
			versionControl = (VersionControlServer)(server.GetService(typeof(VersionControlServer)));
		}

		public IEnumerable<Changeset> GetChangeLog(string path, VersionSpec version, VersionSpec from, VersionSpec to)
		{
			// The history query is recursive and unbounded (int.MaxValue), and it includes
			// changes. Large paths can therefore return a very large result.
			IEnumerable results = versionControl.QueryHistory(
				path, 
				version,
				0, 
				RecursionType.Full, 
				null, 
				from, 
				to, 
				int.MaxValue, 
				true, 
				false);

			return new ChangeLog(results);
		}

		/// <summary>
		/// Maps each committer to the creation date of the last changeset seen for them. The later
		/// entry overwrites the earlier one, so the result depends on the order the history comes
		/// back in.
		/// </summary>
		public IDictionary<string, DateTime> GetUsers(string path, VersionSpec version, DateTime from, DateTime to)
		{
			DateVersionSpec fromspec = new DateVersionSpec(from);
			DateVersionSpec tospec = new DateVersionSpec(to);

			// Changes are not included here because only the committer and date are read.
			IEnumerable results = versionControl.QueryHistory(
				path, 
				version,
				0, 
				RecursionType.Full, 
				null, 
				fromspec,
				tospec,
				int.MaxValue, 
				false, 
				false);

			IDictionary<string, DateTime> results1 = new Dictionary<string, DateTime>();

			ChangeLog log = new ChangeLog(results);
			foreach (Changeset set in log) 
			{
				DateTime date = set.CreationDate;
				string user = set.Committer; 

				results1[user] = date;
			}

			return results1;
		}

		public Changeset GetChangeset(string changesetId) {
			Changeset changeset=null;

			try {
				// A non-numeric id also ends up here through int.Parse, and it ends the process
				// with exit code 1.
				changeset = versionControl.GetChangeset (int.Parse (changesetId), true, false);
			} catch (Exception ex) {
				Console.WriteLine ("Error retrieving changeset " + changesetId + " from TFS!");
				Console.WriteLine (ex.Message);
				Environment.Exit (1);
			}

			return changeset;
		}		
	}
}
