/*
 * Records, for each activity Guid, the first workspace it was given and every workspace it moved
 * to later. TraceWorkspaceChange builds the records, and GetModifiedWorkspace and
 * GetOriginalWorkspace read one of them. The GetAll and GetActivity methods gather the records of
 * all other activities. CopyWorkspaceTraces merges another history into this one.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GALDALOR.Sesam.Manager.Model
{
    public class JobWorkspaceChangeHistory
    {
        /// <summary>
        /// The set uses the default case-sensitive comparer, so "A" and "a" are both stored; only
        /// the Get methods collapse case.
        /// </summary>
        private class ActivityWorkspaceChangeRecord
        {
            public string OriginalWorkspace { get; private set; }

            public ISet<string> ModifiedWorkspace { get; private set; }

            public ActivityWorkspaceChangeRecord(string originalWorkspace, string newWorkspace)
            {
                OriginalWorkspace = originalWorkspace;
                ModifiedWorkspace = new HashSet<string> { newWorkspace };
            }

            public void UpdateWorkspace(string newWorkspace)
            {
                ModifiedWorkspace.Add(newWorkspace);
            }

            public void AddWorkspaceTraces(IEnumerable<string> workspaces)
            {
                foreach (var workspace in workspaces)
                {
                    ModifiedWorkspace.Add(workspace);
                }
            }
        }

        private readonly IDictionary<Guid, ActivityWorkspaceChangeRecord> _workspaceRecords =
            new Dictionary<Guid, ActivityWorkspaceChangeRecord>();

        /// <summary>
        /// The first call for a uid fixes oldWorkspace as the original, and later calls ignore
        /// oldWorkspace. For example, (X,Y) then (Y,Z) gives original X and modified {Y,Z}.
        /// </summary>
        public void TraceWorkspaceChange(Guid uid, string oldWorkspace, string newWorkspace)
        {
            if (!_workspaceRecords.ContainsKey(uid))
            {
                _workspaceRecords.Add(uid, new ActivityWorkspaceChangeRecord(oldWorkspace, newWorkspace));
            }
            else
            {
                _workspaceRecords[uid].UpdateWorkspace(newWorkspace);
            }
        }

        public IEnumerable<string> GetModifiedWorkspace(Guid uid)
        {
            if (_workspaceRecords.ContainsKey(uid))
            {
                // Adds the original to the modified set without regard to case, so original X and
                // modified {Y,Z} yield Y, Z, X. An unknown uid gives an empty set, never null.
                return _workspaceRecords[uid].ModifiedWorkspace.Union(new[] { _workspaceRecords[uid].OriginalWorkspace }, StringComparer.OrdinalIgnoreCase);
            }
            else
            {
                return new HashSet<string>();
            }
        }

        public string GetOriginalWorkspace(Guid uid)
        {
            return _workspaceRecords.ContainsKey(uid) ? _workspaceRecords[uid].OriginalWorkspace : null;
        }

        public IEnumerable<string> GetAllModifiedActivityWorkspaces(Guid uid)
        {
            IEnumerable<string> workspaces = new HashSet<string>();
            // The result is a deferred Union chain over the live sets, so records changed before
            // enumeration show up in it.
            foreach (var record in _workspaceRecords.Where(x => x.Key != uid))
            {
                workspaces = workspaces.Union(record.Value.ModifiedWorkspace, StringComparer.OrdinalIgnoreCase).Union(new[] { record.Value.OriginalWorkspace }, StringComparer.OrdinalIgnoreCase);
            }
            return workspaces;
        }

        public IEnumerable<string> GetActivityOriginalFolders(Guid uid)
        {
            // Copying the keys first means removing uid leaves the dictionary untouched;
            // duplicates and null originals pass through.
            var ids = new List<Guid>(_workspaceRecords.Keys);
            ids.Remove(uid);
            return ids.Select(GetOriginalWorkspace);
        }

        public void CopyWorkspaceTraces(JobWorkspaceChangeHistory history)
        {
            foreach (var record in history._workspaceRecords)
            {
                if (!_workspaceRecords.ContainsKey(record.Key))
                {
                    // Adds the other history's record object itself, so both histories share it
                    // and later traces in either appear in both.
                    _workspaceRecords.Add(record);
                }
                else
                {
                    _workspaceRecords[record.Key].AddWorkspaceTraces(record.Value.ModifiedWorkspace);
                }
            }
        }
    }
}
