/*
 * Suppresses script output logging for one id for the lifetime of a using block: the constructor
 * increments the cache's suppression counter and Dispose decrements it.
 */
using System;
using GALDALOR.Commons.ComponentModel;

namespace GALDALOR.Sesam.Manager.Model
{
    public class SuppressScriptLoggingScope : IDisposable
    {
        private readonly IScriptOutputCache _scriptOutputCache;
        private readonly Guid _id;

        public SuppressScriptLoggingScope(Guid id)
        {
            _scriptOutputCache = ServiceContainer.Current.TryResolve<IScriptOutputCache>();
            _id = id;
            _scriptOutputCache.SupressScriptLogging(_id);
        }

        public void Dispose()
        {
            _scriptOutputCache.ResumeScriptLogging(_id);
        }
    }
}
