/*
 * Script output text per Guid that can be appended, removed, closed, read and cleared, with
 * logging suspended and resumed.
 */
using System;

namespace GALDALOR.Sesam.Manager.Model
{
    public interface IScriptOutputCache
    {
        void AppendScriptOutput(Guid id, string script);

        void RemoveScriptOutput(Guid id, string script);

        void CloseScriptOutput(Guid id);

        string GetScriptOutput(Guid id);

        void ClearScriptOutput(Guid id);

        void SupressScriptLogging(Guid id);

        void ResumeScriptLogging(Guid id);
    }
}
