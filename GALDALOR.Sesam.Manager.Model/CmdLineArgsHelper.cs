/*
 * Turns command-line arguments into a job that is opened or created through the job manager, and
 * optionally imports a .js command file into it. RunCmdLineArgs parses the first argument as
 * either a /com= file or a job path. A second /com= argument is read only when the first argument
 * is a job. It then calls CreateOrOpenJob and, only if that returns true, ImportJs. The three
 * services are resolved once from ServiceContainer.Current, so that container must be filled
 * before the class is first used, and failures are reported by message box plus a false return.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using GALDALOR.Commons.ComponentModel;
using GALDALOR.Sesam.Manager.Common;
using GALDALOR.Sesam.Manager.Model.Utilities;

namespace GALDALOR.Sesam.Manager.Model
{
    public static class CmdLineArgsHelper
    {
        /// <summary>
        /// Matches "/com=", optional whitespace and a path ending in ".js", capturing the path;
        /// both uses pass IgnoreCase and trimmed input, so " /COM= D:\in\run.js " captures
        /// "D:\in\run.js".
        /// </summary>
        private const string ComArgRegStr = @"^/com=\s*(.*\.js)$";
        private static readonly IJobManager _jobManager;
        private static readonly IMessageBoxService _messageBoxService;
        private static readonly IImportExportService _importExportService;

        /// <summary>
        /// Runs before RunCmdLineArgs' body is entered, so an exception thrown while resolving here
        /// surfaces as a TypeInitializationException that the method's catch block does not handle.
        /// </summary>
        static CmdLineArgsHelper()
        {
            _jobManager = ServiceContainer.Current.Resolve<IJobManager>();
            _messageBoxService = ServiceContainer.Current.Resolve<IMessageBoxService>();
            _importExportService = ServiceContainer.Current.Resolve<IImportExportService>();
        }

        /// <summary>
        /// Returns (jobArg, jsFile), either possibly null: ["/com=a.js"] gives (null, "a.js"),
        /// ["MyJob", "/com=a.js"] gives ("MyJob", "a.js") and ["MyJob", "x"] gives ("MyJob", null);
        /// at most two arguments are read, and a /com= first argument ends parsing.
        /// </summary>
        private static Tuple<string, string> ParseCmdLineArgs(params string[] cmdLineArgs)
        {
            string jobArg = null;
            string jsFile = null;

            if (cmdLineArgs != null && cmdLineArgs.Any())
            {
                string firstArgument = cmdLineArgs[0].Trim();
                if (IsCommandInputFile(firstArgument))
                {
                    jsFile = GetCommandInputFile(firstArgument);
                }
                else
                {
                    jobArg = firstArgument;
                    if (cmdLineArgs.Count() > 1 && IsCommandInputFile(cmdLineArgs[1].Trim()))
                        jsFile = GetCommandInputFile(cmdLineArgs[1].Trim());
                }
            }
            return new Tuple<string, string>(jobArg, jsFile);
        }

        /// <summary>
        /// Returns false when neither a job nor a script was given, when the job name is invalid,
        /// when the script file is missing, or when any exception is caught and shown.
        /// </summary>
        public static bool RunCmdLineArgs(params string[] cmdLineAgrs)
        {
            try
            {
                var results = ParseCmdLineArgs(cmdLineAgrs);
                string jobArg = results.Item1;
                string jsFile = results.Item2;

                if (String.IsNullOrWhiteSpace(jobArg) && String.IsNullOrWhiteSpace(jsFile))
                    return false;

                // With a script, the user decides whether an existing job is opened, and answering
                // No leaves job null while the script is still imported. Without a script the
                // check always passes, because the workflow path always ends in ".xml", so an
                // existing job is always opened.
                Func<string, bool> canOpenExistingJob;
                if (!string.IsNullOrWhiteSpace(jsFile))
                {
                    canOpenExistingJob = workflowFile =>
                                        {
                                            var result =
                                                _messageBoxService.Show(
                                                    String.Format(
                                                        "Job '{0}' already exists, do you want to open it?\r\n\r\nClick Yes, this job will be opened.\r\nClick No, continue parsing com argument.",
                                                        workflowFile), "Sesam Manager", MessageBoxButtons.YesNo,
                                                    MessageBoxIcon.Question);
                                            return result == DialogResult.Yes;
                                        };
                }
                else
                {
                    canOpenExistingJob = workflowFile => !string.IsNullOrWhiteSpace(workflowFile);
                }

                Job job;
                // The && short-circuit runs ImportJs only when CreateOrOpenJob returned true; job
                // can still be null there when no job argument was given or the user declined.
                return CreateOrOpenJob(jobArg, canOpenExistingJob, out job) &&
                       ImportJs(jsFile, job);
            }
            catch (Exception e)
            {
                _messageBoxService.Show(String.Format("Run command line arguments failed.\r\nDetails: \r\n{0}", e.Message),
                    "Sesam Manager", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }

        /// <summary>
        /// Returns false only when the job name fails validation. job stays null when jobArg is
        /// blank, or when the job exists but canOpenExistingJob is null or returns false.
        /// </summary>
        private static bool CreateOrOpenJob(string jobArg, Func<string, bool> canOpenExistingJob, out Job job)
        {
            job = null;
            if (!string.IsNullOrWhiteSpace(jobArg))
            {
                jobArg = ResolveJobArguements(jobArg);
                var result = JobManager.GetJobNameAndWorkspace(jobArg);
                string jobName = result.Item1;
                string workspace = result.Item2;

                // If GetJobNameAndWorkspace returned ("A", "D:\Jobs\A"), the workflow file is
                // "D:\Jobs\A\A.xml".
                string workFlowFile = Path.Combine(workspace, String.Format("{0}.xml", jobName));

                var errors = new List<string>();
                if(!ActivityHelper.IsValidName(jobName, errors))
                {
                    _messageBoxService.Show(String.Format("Run command line arguments failed.\r\nDetails: \r\n{0}",
                                                          string.Join(Environment.NewLine, errors)),
                                            "Sesam Manager", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;

                }

                // Existence is checked against the workspace's parent directory; a new job is
                // created only when no job of that name is found there.
                if (_jobManager.IsJobNameExists(jobName, Guid.Empty, Directory.GetParent(workspace).FullName))
                {
                    if (canOpenExistingJob != null)
                    {
                        if (canOpenExistingJob(workFlowFile))
                        {
                            job = _jobManager.OpenJob(workFlowFile);
                        }
                    }
                }
                else
                {
                    job = _jobManager.CreateJob(workFlowFile);
                }
            }
            return true;
        }

        /// <summary>
        /// A rooted argument is treated as a job folder and mapped to the .xml named after that
        /// folder, so "D:\Jobs\Pump" becomes "D:\Jobs\Pump\Pump.xml"; relative arguments pass
        /// through unchanged.
        /// </summary>
        private static string ResolveJobArguements(string jobArg)
        {
            if (Path.IsPathRooted(jobArg))
            {
                var directoryInfo = new DirectoryInfo(jobArg);
                jobArg = Path.Combine(directoryInfo.FullName, directoryInfo.Name + ".xml");
            }
            return jobArg;
        }

        /// <summary>
        /// A blank jsFile counts as success with nothing imported; job is passed on as is, even
        /// when null.
        /// </summary>
        private static bool ImportJs(string jsFile, Job job)
        {
            if (!string.IsNullOrWhiteSpace(jsFile))
            {
                if (File.Exists(jsFile))
                {
                    _importExportService.ImportJs(jsFile, job);
                }
                else
                {
                    _messageBoxService.Show(
                        String.Format(
                            "Run command line arguments failed.\r\nDetails: \r\nSpecified CmdInputFile '{0}' doesn't exist!",
                            jsFile), "Sesam Manager", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns the captured path, or an empty string on no match; ParseCmdLineArgs calls this
        /// only after IsCommandInputFile matched, so the empty case is not reached from there.
        /// </summary>
        private static string GetCommandInputFile(string arg)
        {
            var regex = new Regex(ComArgRegStr, RegexOptions.IgnoreCase);
            var match = regex.Match(arg);
            if (!match.Success)
                return string.Empty;

            return match.Groups[1].Value;
        }

        private static bool IsCommandInputFile(string arg)
        {
            return Regex.IsMatch(arg, ComArgRegStr, RegexOptions.IgnoreCase);
        }
    }
}
