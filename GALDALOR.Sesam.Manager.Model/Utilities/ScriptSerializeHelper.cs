/*
 * Keeps, per Guid, a set of ObservableProperty values in one static dictionary shared by all
 * callers, and offers a disposable scope that calls a Job's collect method on creation and its
 * close method on disposal.
 */
using System;
using System.Collections.Generic;
using GALDALOR.Commons.ObservableModel;

namespace GALDALOR.Sesam.Manager.Model.Utilities
{
    internal static class ScriptSerializeHelper
    {
        private static readonly IDictionary<Guid, ISet<ObservableProperty>> CommentPropertiesDic =
            new Dictionary<Guid, ISet<ObservableProperty>>();

        public static void CollectCommentProperties(Guid id, params ObservableProperty[] commentProperties)
        {
            if (null == commentProperties)
            {
                return;
            }
            // Repeated calls for one id merge into the same set, and duplicates collapse.
            var set = CommentPropertiesDic.ContainsKey(id) ? CommentPropertiesDic[id] : new HashSet<ObservableProperty>();
            set.UnionWith(commentProperties);
            CommentPropertiesDic[id] = set;
        }

        public static void ClearCommentPropeties(Guid id)
        {
            if (CommentPropertiesDic.ContainsKey(id))
            {
                // Clear empties the set but keeps the key, unlike CloseCommentProprties, which
                // removes the entry.
                CommentPropertiesDic[id].Clear();
            }
        }

        public static ISet<ObservableProperty> GetCommentProperties(Guid id)
        {
            if (CommentPropertiesDic.ContainsKey(id))
            {
                // The stored set itself is returned, so later changes to it show up; an unknown id
                // yields a fresh empty set that is not stored.
                return CommentPropertiesDic[id];
            }

            return new HashSet<ObservableProperty>();
        }


        public static void CloseCommentProprties(Guid id)
        {
            if (CommentPropertiesDic.ContainsKey(id))
            {
                CommentPropertiesDic.Remove(id);
            }
        }
    }

    public class CustomScriptSerializeScope : IDisposable
    {
        private readonly Job _job;

        public CustomScriptSerializeScope(Job job)
        {
            _job = job;
            job.CollectCommentProperties();
        }

        public void Dispose()
        {
            _job.CloseCommentProperties();
        }
    }
}
