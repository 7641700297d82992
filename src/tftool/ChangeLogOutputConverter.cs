/*
 * Builds one XML string from a change log, with one change-set element per changeset in the log's
 * order, holding its ID, committer, UTC date, comment and a web link based on the URL given at
 * construction.
 */
using System.Xml.Linq;
using Microsoft.TeamFoundation.VersionControl.Client;

namespace tftool
{
    /// <summary>
    /// Formats a change log as one XML document, with a link to each changeset's page on the
    /// server's web access.
    /// </summary>
    class ChangeLogOutputConverter
    {
        private readonly string serverUrl;

        public ChangeLogOutputConverter(string serverUrl)
        {
            this.serverUrl = serverUrl;
        }

        public string FormatLog(ChangeLog log)
        {
            XElement changeLog = new XElement("change-log");
            foreach (Changeset changeset in log)
            {
                // Trailing slashes are trimmed, so a base ending in "/" and ID 42 gives the base
                // followed by "/_versionControl/changeset/42".
                changeLog.Add(new XElement("change-set",
                    new XElement("change-id", changeset.ChangesetId),
                    new XElement("change-user", changeset.Committer),
                    new XElement("change-date", changeset.CreationDate.ToUniversalTime().ToString(Program.UTC_DATE_FORMAT)),
                    new XElement("change-comment", changeset.Comment),
                    new XElement("change-url", serverUrl.TrimEnd('/') + "/_versionControl/changeset/" + changeset.ChangesetId)));
            }

            // XElement escapes text content itself, so comments and names need no separate
            // escaping here.
            return changeLog.ToString();
        }
    }
}
