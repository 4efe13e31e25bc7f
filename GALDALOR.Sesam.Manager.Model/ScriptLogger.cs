using System;
using System.IO;
using GALDALOR.Commons.ObservableModel.Scripting;

namespace GALDALOR.Sesam.Manager.Model
{
    /// <summary>
    /// The logger that persists all interactive commands entered in Command Window.
    /// </summary>
    public class ScriptLogger : IScriptLogger
    {
        private readonly IScriptOutputCache _scriptOutputCache;

        /// <summary>
        /// Create an instance of ScriptLogger.
        /// </summary>
        /// <param name="scriptOutputCache">The <see cref="IScriptOutputCache"/> instance.</param>
        public ScriptLogger(IScriptOutputCache scriptOutputCache)
        {
            _scriptOutputCache = scriptOutputCache;
        }

        /// <summary>
        /// The event raised when a text has been appended or deleted from IScriptLogger.
        /// </summary>
        public event ScriptLoggerEventHandler ScriptChanged;
        /// <summary>
        /// The Id of JobManager associated to this JobManager.
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Append command to IScriptLogger.
        /// </summary>
        /// <param name="command">Command to be appended.</param>
        public void Append(string command)
        {
            // Trailing CR, LF and semicolons are stripped, then exactly one ";\r\n" is added. For
            // example, "open;;\r\n" becomes "open;\r\n". A null command throws.
            command = command.TrimEnd(new[] {'\r', '\n', ';'}) + ";\r\n";
            _scriptOutputCache.AppendScriptOutput(Id, command);
        }

        /// <summary>
        /// Remove command from IScriptLogger.
        /// </summary>
        /// <param name="command">Command to be removed.</param>
        public void Remove(string command)
        {
            // Normalised exactly as in Append so the text matches the stored entry.
            command = command.TrimEnd(new[] {'\r', '\n', ';'}) + ";\r\n";
            _scriptOutputCache.RemoveScriptOutput(Id, command);
        }

        /// <summary>
        /// Persist IScriptLogger to persistent storage.
        /// </summary>
        /// <param name="stream">An object of System.IO.Stream where object data to be written.</param>
        public void Save(Stream stream)
        {
        }

        private void OnScriptChanged(ScriptLoggerAction action, string command)
        {
            // A local copy keeps a handler removed between the null check and the call from
            // causing a NullReferenceException.
            var handler = ScriptChanged;
            if (handler != null)
            {
                handler(this, new ScriptLoggerEventArgs(action, command));
            }
        }
    }
}
