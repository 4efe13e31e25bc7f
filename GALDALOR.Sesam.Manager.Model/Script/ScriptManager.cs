/*
 * Splits a script into blocks and runs them through the scripting service registered for a job id,
 * one undo transaction per block. SplitScript strips comments, breaks the text at semicolons
 * outside string literals, and groups consecutive ordinary statements into Common blocks.
 * CreateJob, OpenJob and CloseJob statements become separate blocks, and executing one switches
 * the id that the remaining blocks run under. Two static per-id dictionaries are shared by all
 * callers: a running flag that Execute sets and clears around each block, and an input string set,
 * read and removed by id. On failure, the scripting service is reset and the failing block is
 * written to the script output cache with the error appended.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GALDALOR.BRIX.Rules.ExpressionParsing.JavaScript;
using GALDALOR.Commons.ComponentModel;
using GALDALOR.Commons.ObservableModel.Scripting;
using GALDALOR.Commons.ObservableModel.UndoRedo;
using System.Text.RegularExpressions;
using log4net;

namespace GALDALOR.Sesam.Manager.Model.Script
{
    public class ScriptManager
    {
        public enum ScriptType
        {
            Common, OpenOrCreateJob, CloseJob
        }

        private static readonly ILog Logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// A character class matching either quote character, so an argument may open with one kind
        /// of quote and close with the other.
        /// </summary>
        const string QuoationMarkRegString = "[\"']";

        /// <summary>
        /// Regex.IsMatch is unanchored, so the pattern matches a name anywhere in a statement,
        /// followed by parentheses holding zero or more quoted word arguments; for example,
        /// CreateJob() and CreateJob('job1') both match.
        /// </summary>
        private static readonly string CreateJobRegString = string.Format("CreateJob\\s*\\(\\s*({0}\\s*(\\w*)\\s*{0}\\s*)*\\s*\\)\\s*", QuoationMarkRegString);
        private static readonly string OpenJobRegString = string.Format("OpenJob\\s*\\(\\s*({0}\\s*(\\w*)\\s*{0}\\s*)*\\s*\\)\\s*", QuoationMarkRegString);
        private static readonly string CloseJobRegString = string.Format("CloseJob\\s*\\(\\s*({0}\\s*(\\w*)\\s*{0}\\s*)*\\s*\\)\\s*", QuoationMarkRegString);

        /// <summary>
        /// The first character is the statement separator in SplitStatements, and it is appended
        /// back after each statement that joins a Common block.
        /// </summary>
        public const string JsNewLineDelimiter = ";";
        public const string TxtNewLineDelimiter = "\r\n";

        /// <summary>
        /// Set true for an id only while one of its blocks executes, and set back to false in
        /// Execute's finally.
        /// </summary>
        private static readonly IDictionary<Guid, bool> IsRunning = new Dictionary<Guid, bool>();
        private static readonly IDictionary<Guid, string> InputDict = new Dictionary<Guid, string>();

        public static bool IsScriptServiceRunning(Guid id)
        {
            // An id with no entry counts as not running.
            return IsRunning.ContainsKey(id) && IsRunning[id];
        }

        public static void RemoveRunningLog(Guid id)
        {
            if (IsRunning.ContainsKey(id))
            {
                IsRunning.Remove(id);
            }
        }

        public static void SetScriptInput(Guid id, string input)
        {
            if (InputDict.ContainsKey(id))
            {
                InputDict[id] = input;
            }
            else
            {
                InputDict.Add(id, input);
            }
        }

        public static string GetScriptInput(Guid id)
        {
            if (InputDict.ContainsKey(id))
            {
                return InputDict[id];
            }
            else
            {
                // An id with no stored input reads as an empty string, never null.
                return string.Empty;
            }
        }

        public static void CloseScriptInput(Guid id)
        {
            if (!InputDict.ContainsKey(id))
            {
                return;
            }
            InputDict.Remove(id);
        }

        public static bool Execute(Guid id, string commandText, out string errorMessage, bool logCommands = true)
        {
            // The split list is handed on and consumed by Execute, which removes each block once
            // it has run.
            var scriptBlocks = SplitScript(commandText);
            return Execute(id, scriptBlocks, logCommands, out errorMessage);
        }

        public static bool ExecutePrePostScript(Guid id, string command, bool logCommands, out string errorMessage)
        {
            var scriptBlocks = SplitScript(command);
            // Pre/post scripts may contain only Common blocks, because a job block would switch
            // the id that later blocks run under.
            if (scriptBlocks.Any(x => x.Type != ScriptType.Common))
            {
                errorMessage = "Not supported commands in pre/post script: CreateJob, OpenJob, CloseJob, Run, Execute.";
                return false;
            }
            bool result;
            // The scope keeps the cache from recording output for this id until the whole block
            // list finishes.
            using (new SuppressScriptLoggingScope(id))
            {
                result = Execute(id, scriptBlocks, logCommands, out errorMessage);
            }

            return result;
        }

        /// <summary>
        /// The loop drains the shared list from the front, so a recursive call after a job block
        /// continues with whatever blocks remain. It returns true once the list is empty, and false
        /// on the first failure.
        /// </summary>
        public static bool Execute(Guid id, IList<ScriptBlock> scriptBlocks, bool logCommands, out string errorMessage)
        {
            errorMessage = string.Empty;

            // The scripting and undo services are resolved per id, while the job manager is not
            // bound to an id.
            var scriptService = ServiceContainer.Current.Resolve<IScriptingService>(id);
            var undoRedoService = ServiceContainer.Current.Resolve<IUndoRedoService>(id);
            var jobManager = ServiceContainer.Current.Resolve<IJobManager>();
            while (scriptBlocks.Any())
            {
                var block = scriptBlocks.First();
                var commitTransaction = false;
                try
                {
                    IsRunning[id] = true;
                    var undoDescription = new UndoDescription(block.Script, "Script Execution");
                    undoRedoService.BeginUndoTransaction(undoDescription);

                    switch (block.Type)
                    {
                        case ScriptType.Common:
                            scriptService.Execute(block.Script);
                            scriptBlocks.RemoveAt(0);
                            commitTransaction = true;
                            break;
                        case ScriptType.OpenOrCreateJob:
                            // Any result that is not a Job makes this call return false and skips
                            // the remaining blocks, with errorMessage left empty.
                            var script = scriptService.Execute(block.Script) as Job;
                            scriptBlocks.RemoveAt(0);
                            // This is set before the recursive call, so finally still ends this
                            // block's transaction after the nested run returns, even if that run
                            // failed; the outer transaction stays open meanwhile.
                            commitTransaction = true;
                            return script != null && Execute(script.Uid, scriptBlocks, logCommands, out errorMessage);
                        case ScriptType.CloseJob:
                            scriptService.Execute(block.Script);
                            scriptBlocks.RemoveAt(0);
                            commitTransaction = true;
                            // After a close, the remaining blocks run under the current job, or
                            // under JobManager.GlobalId when no job is current.
                            var id2 = jobManager.CurrentJob == null ? JobManager.GlobalId : jobManager.CurrentJob.Uid;
                            return Execute(id2, scriptBlocks, logCommands, out errorMessage);
                    }
                    commitTransaction = true;
                }
                catch (Exception ex)
                {
                    // An exception from scriptService.Execute comes before RemoveAt, so
                    // commitTransaction is still false and finally cancels this block's
                    // transaction.
                    scriptService.Reset();
                    //Get the follows message such as line number from details exception
                    errorMessage = GetDetailExceptionMsg(ex);
                    //Append result JS to script output window whether or not the JS reaches the end mark

                    IScriptOutputCache cache = ServiceContainer.Current.Resolve<IScriptOutputCache>();
                    // Appending the script keeps the failed block visible in the output, with the
                    // error as a trailing JavaScript line comment.
                    cache.AppendScriptOutput(id, block.Script + "// " + errorMessage);

                    return false;
                }
                finally
                {
                    if (commitTransaction)
                    {
                        // With logCommands false, the transaction is ended inside a suppression
                        // scope, so it adds no output for the id.
                        if (logCommands)
                        {
                            undoRedoService.EndUndoTransaction();
                        }
                        else
                        {
                            using (new SuppressScriptLoggingScope(id))
                            {
                                undoRedoService.EndUndoTransaction();
                            }
                        }
                    }
                    else
                    {
                        using (new SuppressScriptLoggingScope(id))
                        {
                            undoRedoService.CancelUndoTransaction();
                        }
                    }
                    IsRunning[id] = false;
                }

            }
            return true;
        }

        public static IEnumerable<string> FilterJobProperties(IEnumerable<string> scripts)
        {
            // Builds prefixes such as this.X, one for each name in CopiedPropertyName.
            var reservedProperties = ImportExportService.CopiedPropertyName.Select(x => string.Format("this.{0}", x)).ToList();
            var regex = new Regex(@"this\.\w+\s*=.*;");
            // A statement is dropped only when it looks like a this.<name> = ...; assignment and
            // does not start with one of the reserved prefixes; every other statement passes
            // through.
            return scripts.Where(x => !regex.IsMatch(x) || reservedProperties.Any(x.StartsWith));
        }

        private static string RemoveComments(string script)
        {
            const string blockCommentPattern = @"/\*(.*?)\*/";
            const string lineCommentPattern = @"//(.*?)(\r?\n|$)";
            // String literals are alternatives in the same regex, and the scan moves left to
            // right, so a literal that begins first is matched whole and returned unchanged. For
            // example, in x = 'a//b'; // note, the literal is kept and only the trailing comment
            // is removed.
            const string stringPattern = @"""((\\[^\n]|[^""\n])*)""|'((\\[^\n]|[^'\n])*)'";
            const string verbatimStringPattern = @"@(""[^""]*"")+";
            // Singleline lets '.' match newlines, so a block comment can span several lines.
            const RegexOptions options = RegexOptions.Singleline;
            string pattern = blockCommentPattern + "|" + lineCommentPattern + "|" + stringPattern + "|" + verbatimStringPattern;
            var validCommentRegex = new Regex(pattern, options);
            return validCommentRegex.Replace(script,
                                             me =>
                                             {
                                                 // Only comment matches are dropped. A line comment's
                                                 // match includes its line break, so the lines on
                                                 // either side join; statements are later split on
                                                 // semicolons rather than newlines.
                                                 if (me.Value.StartsWith("/*") || me.Value.StartsWith("//"))
                                                 {
                                                     return string.Empty;
                                                 }
                                                 // Keep the literal strings   
                                                 return me.Value;
                                             });
        }

        private static string GetDetailExceptionMsg(Exception ex)
        {
            string errorMessage;
            if (ex.InnerException != null)
            {
                Exception innerException;
                // Walks past TargetInvocationException wrappers and takes the message of the first
                // inner exception that is not one.
                for (innerException = ex.InnerException; innerException is System.Reflection.TargetInvocationException && ex.InnerException != null; innerException = innerException.InnerException)
                {
                }
                errorMessage = innerException.Message;
            }
            else
            {
                // An exception with no inner exception reports its own message.
                errorMessage = ex.Message;
            }

            return errorMessage;
        }

        /// <summary>
        /// For example, a=1; OpenJob('j'); b=2; CloseJob() gives Common "a=1;\r\n", OpenOrCreateJob
        /// "OpenJob('j')", Common "b=2;\r\n" and CloseJob "CloseJob()". Job statements are stored
        /// trimmed and without their semicolon.
        /// </summary>
        public static IList<ScriptBlock> SplitScript(string command)
        {
            var scriptBlocks = new List<ScriptBlock>();
            var script = RemoveComments(command).Trim();
            var splittedLines = SplitStatements(script);
            var currentCommonScripts = string.Empty;
            foreach (var part in splittedLines)
            {
                var line = part.Trim();
                if (Regex.IsMatch(line, OpenJobRegString) || Regex.IsMatch(line, CreateJobRegString))
                {
                    // The pending Common text is flushed first, so blocks stay in source order.
                    FlushCommonScriptBlock(ref currentCommonScripts, scriptBlocks);
                    scriptBlocks.Add(new ScriptBlock(ScriptType.OpenOrCreateJob, line));
                }
                else if (Regex.IsMatch(line, CloseJobRegString))
                {
                    FlushCommonScriptBlock(ref currentCommonScripts, scriptBlocks);
                    scriptBlocks.Add(new ScriptBlock(ScriptType.CloseJob, line));
                }
                else
                {
                    // Consecutive ordinary statements build up into one Common block, each given
                    // its semicolon back and a CRLF.
                    currentCommonScripts = currentCommonScripts + line + JsNewLineDelimiter + TxtNewLineDelimiter;
                }
            }
            FlushCommonScriptBlock(ref currentCommonScripts, scriptBlocks);
            return scriptBlocks;
        }

        private static void FlushCommonScriptBlock(ref string script, ICollection<ScriptBlock> scriptBlocks)
        {
            // Whitespace-only text produces no block, but the buffer is always reset.
            if (!string.IsNullOrWhiteSpace(script))
            {
                scriptBlocks.Add(new ScriptBlock(ScriptType.Common, script));
            }
            script = string.Empty;

        }

        /// <summary>
        /// Splits at semicolons outside quotes. For example, x='a;b'; y=1 gives "x='a;b'" and "
        /// y=1", and empty parts such as the gap in ";;" are dropped.
        /// </summary>
        private static string[] SplitStatements(string script)
        {
            var parts = new List<string>();
            var start = 0;
            var quote = '\0';
            for (var i = 0; i < script.Length; i++)
            {
                var c = script[i];
                if (c == '\n')
                {
                    // A newline closes any open quote, so a string literal never spans lines here.
                    quote = '\0';
                }
                else if (quote != '\0')
                {
                    if (c == '\\')
                    {
                        // Inside a quote, a backslash skips the next character, so an escaped
                        // quote does not end the string.
                        i++;
                    }
                    else if (c == quote)
                    {
                        quote = '\0';
                    }
                }
                else if (c == '"' || c == '\'')
                {
                    quote = c;
                }
                else if (c == JsNewLineDelimiter[0])
                {
                    parts.Add(script.Substring(start, i - start));
                    start = i + 1;
                }
            }
            // The text after the last semicolon, if any, becomes the final part.
            parts.Add(script.Substring(start));
            return parts.Where(p => p.Length > 0).ToArray();
        }
    }
}
