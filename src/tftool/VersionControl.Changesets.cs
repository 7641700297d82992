/*
 * Reads version control history through the class's versionControlServer field, either as a
 * changelog for a path over a version range or as one changeset by number.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Microsoft.TeamFoundation.VersionControl.Client;
using Microsoft.TeamFoundation.Client;

namespace tftool
{
	partial class VersionControl 
	{
		public IEnumerable<Changeset> GetChangeLog(string path, VersionSpec version, VersionSpec from, VersionSpec to)
		{
			// Full recursion and int.MaxValue as the count ask for every changeset under the path
			// within the range.
			IEnumerable results = versionControlServer.QueryHistory(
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

		public Changeset GetChangeset(string changesetId) {
			Changeset changeset=null;

			try {
				// A non-numeric id throws FormatException here, and the catch reports it and exits
				// with code 1.
				changeset = versionControlServer.GetChangeset (int.Parse (changesetId), true, false);
			} catch (Exception ex) {
				Console.WriteLine ("Error retrieving changeset " + changesetId + " from TFS!");
				Console.WriteLine (ex.Message);
				Environment.Exit (1);
			}

			return changeset;
		}		
	}
}
