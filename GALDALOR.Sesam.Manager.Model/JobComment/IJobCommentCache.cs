using System;

namespace GALDALOR.Sesam.Manager.Model.JobComment
{
    /// <summary>
    /// A cache for job comment.
    /// </summary>
    public interface IJobCommentCache
    {
        /// <summary>
        /// Comments are keyed by job Guid. HasCachedComment tests for one before GetCommentCache
        /// reads it.
        /// </summary>
        void UpdateCommentCache(Guid jobid, string comment);
        void RemoveCommentCache(Guid jobid);
        bool HasCachedComment(Guid jobid);
        string GetCommentCache(Guid jobid);
    }
}
