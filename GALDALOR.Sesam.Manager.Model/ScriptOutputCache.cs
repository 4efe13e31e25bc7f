/*
 * Keeps a script output text for each id and mirrors logged commands into a .js file in the
 * workspace of the matching opened job. Suppression is a counter for each id: appends are recorded
 * only while it is zero, so SuppressScriptLoggingScope instances can nest. Every append or remove
 * publishes ScriptOutputChangedMessage, even while suppressed. An entry is created lazily on first
 * use, and its creation writes a header comment line into the job's file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using GALDALOR.Sesam.Manager.Common;

namespace GALDALOR.Sesam.Manager.Model
{
    public class ScriptOutputCache : IScriptOutputCache
    {
        private class ScriptOutputItem 
        {
            /// <summary>
            /// Zero means logging is active; each suppress adds one and each resume subtracts one.
            /// </summary>
            public int SupressLoggingCount { get; set; }
            public string SciptOutput { get; set; }

            public ScriptOutputItem()
            {
                SciptOutput = string.Empty;
            }
        }

        private readonly IEventAggregator _eventAggregator;
        private readonly IJobManager _jobManager;
        private readonly IDictionary<Guid, ScriptOutputItem> _outputDict = new Dictionary<Guid, ScriptOutputItem>();
        /// <summary>
        /// Built once per cache instance, so every header written by this instance carries the same
        /// version, user and time.
        /// </summary>
        private readonly string _appendComment = string.Format("// Sesam Manager V{0} appended {1} by {2}.", VersionHelper.GetSesamStyleVersionNumber(), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), UserHelper.GetCurrentUserName());

        public ScriptOutputCache(IEventAggregator eventAggregator, IJobManager jobManager)
        {
            _eventAggregator = eventAggregator;
            _jobManager = jobManager;
        }

        public void AppendScriptOutput(Guid id, string script)
        {
            EnsureScriptOutputItemExists(id);
            // Only CR and LF are trimmed from both ends, so other whitespace stays; pieces are
            // joined with exactly one CRLF.
            script = script.Trim("\r\n".ToCharArray());
            if (_outputDict[id].SupressLoggingCount == 0)
            {
                WriteToJobScriptLogger(id, script);
                var origScript = _outputDict[id].SciptOutput.Trim("\r\n".ToCharArray());
                // Empty or whitespace-only existing output gets no leading line break.
                origScript = string.IsNullOrWhiteSpace(origScript) ? string.Empty : origScript + "\r\n";
                _outputDict[id].SciptOutput = origScript + script;
            }
            _eventAggregator.Publish(new ScriptOutputChangedMessage(id));
        }

        public void RemoveScriptOutput(Guid id, string script)
        {
            EnsureScriptOutputItemExists(id);
            script = script.Trim("\r\n".ToCharArray());
            // The undo note goes to the job file even while suppressed; only the in-memory text
            // honours the counter.
            WriteToJobScriptLogger(id, string.Concat("Undo the action {", Environment.NewLine, script, Environment.NewLine, "}"));
            if (_outputDict[id].SupressLoggingCount == 0)
            {
                var originalScript = _outputDict[id].SciptOutput;
                // Everything from the last occurrence to the end is cut. For example, removing
                // "b;" from "a;\r\nb;\r\nc;" finds index 4 and leaves "a;\r\n".
                var index = originalScript.LastIndexOf(script, StringComparison.Ordinal);
                if (index != -1)
                {
                    _outputDict[id].SciptOutput = originalScript.Remove(index);
                }
            }
            _eventAggregator.Publish(new ScriptOutputChangedMessage(id));
        }

        /// <summary>
        /// Unlike append and remove, clearing publishes no change message and creates no entry.
        /// </summary>
        public void ClearScriptOutput(Guid id)
        {
            if (!_outputDict.ContainsKey(id))
            {
                return;
            }
            _outputDict[id].SciptOutput = string.Empty;
        }

        public void CloseScriptOutput(Guid id)
        {
            if (!_outputDict.ContainsKey(id))
            {
                return;
            }
            _outputDict.Remove(id);
        }

        public string GetScriptOutput(Guid id)
        {
            if (!_outputDict.ContainsKey(id))
            {
                return string.Empty;
            }
            return _outputDict[id].SciptOutput;
        }

        public void SupressScriptLogging(Guid id)
        {
            EnsureScriptOutputItemExists(id);
            _outputDict[id].SupressLoggingCount += 1;
        }

        public void ResumeScriptLogging(Guid id)
        {
            EnsureScriptOutputItemExists(id);
            _outputDict[id].SupressLoggingCount -= 1;
        }

        private void EnsureScriptOutputItemExists(Guid id)
        {
            if (!_outputDict.ContainsKey(id))
            {
                _outputDict.Add(id, new ScriptOutputItem());
                WriteToJobScriptLogger(id, _appendComment);
            }
        }

        private void WriteToJobScriptLogger(Guid id, string command)
        {
            // Ids that are not opened jobs, such as the global id, get no file output.
            var job = _jobManager.OpenedJobs.FirstOrDefault(x => x.Uid == id);
            if (job == null)
            {
                return;
            }

            try
            {
                // Opens <workspace>\<job name>.js in append mode; any write exception is
                // swallowed.
                using (var output = new StreamWriter(Path.Combine(job.Workspace, job.Name + ".js"), true))
                {
                    output.WriteLine(command);
                }
            }
            catch (Exception)
            {
                //Log a file for recording this causuality in case it bother the user
                //But now, don't need to log it as it's common that the jsp file may be used by others
            }

        }
    }
}
