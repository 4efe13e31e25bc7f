/*
 * In-memory map from a job Guid to its comment text. Updating adds a new entry or overwrites an
 * existing one, and removing an unknown id does nothing.
 */
using System;
using System.Collections.Generic;

namespace GALDALOR.Sesam.Manager.Model.JobComment
{
    public class JobCommentCache : IJobCommentCache
    {
        private readonly IDictionary<Guid, string> _dictionary = new Dictionary<Guid, string>();

        public void UpdateCommentCache(Guid jobid, string comment)
        {
            if (_dictionary.ContainsKey(jobid))
            {
                _dictionary[jobid] = comment;
            }
            else
            {
                _dictionary.Add(jobid,comment);
            }
        }

        public void RemoveCommentCache(Guid jobid)
        {
            if (_dictionary.ContainsKey(jobid))
            {
                _dictionary.Remove(jobid);
            }
        }

        public bool HasCachedComment(Guid jobid)
        {
            return _dictionary.ContainsKey(jobid);
        }

        /// <summary>
        /// Returns string.Empty for unknown ids, so use HasCachedComment to tell a missing entry
        /// from a stored empty comment.
        /// </summary>
        public string GetCommentCache(Guid jobid)
        {
            if (_dictionary.ContainsKey(jobid))
            {
                return _dictionary[jobid];
            }

            return string.Empty;
        }
    }
}
