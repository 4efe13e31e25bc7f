/*
 * Defines an activity that runs the Installjac application in the background, passing the command
 * input file as an `/INPUT` argument, and declares the FEM file patterns it reads and writes.
 * After a run it decides success from the last line of a log that sits in the workspace and is
 * named after the command input file. Database status and input mode are kept but hidden from the
 * property grid.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using log4net;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace GALDALOR.Sesam.Manager.Model.Activities
{
    public class InstalljacActivity : SesamActivity
    {
        private const string SuccessfulText = "*** INSTALLJAC ENDED - OK ***";
        private static readonly ILog Logger;

        static InstalljacActivity()
        {
            Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

            DatabaseStatusProperty.OverrideMetadata<InstalljacActivity>();
            InputModeProperty.OverrideMetadata<InstalljacActivity>();
        }

        [Browsable(false)]
        public override string ApplicationName
        {
            get { return SesamApplication.Installjac.ToString(); }
        }
        
        public override string CmdInputFileFilter
        {
            get
            {
                return "INP Files |*.inp";
            }
        }

        [Browsable(false)]
        public DatabaseStatus DatabaseStatus
        {
            get { return base.DatabaseStatus; }
            set { base.DatabaseStatus = value; }
        }

        [Browsable(false)]
        public InputMode InputMode
        {
            get { return base.InputMode; }
            set { base.InputMode = value; }
        }

        [Browsable(false)]
        protected override IEnumerable<string> InputFilePatterns
        {
            get
            {
                return new List<string> {"*T#.FEM"};
            }
        }

        [Browsable(false)]
        protected override IEnumerable<string> OutputFilePatterns
        {
            get
            {
                return new List<string> { "*L#.FEM", "*.vtf" };
            }
        }
        
        /// <summary>
        /// For example, CmdInputFile `C:\jobs\model.inp` gives ifName `model` and the log path
        /// `&lt;Workspace&gt;\model.log`. When no input file is set or that log does not exist, the
        /// check passes without reading anything.
        /// </summary>
        protected override void CheckExecutionLog()
        {
            var ifName = Path.GetFileNameWithoutExtension(CmdInputFile);
            if (string.IsNullOrWhiteSpace(ifName))
            {
                return;
            }

            var ofPath = Path.Combine(Workspace, ifName + ".log");
            if (!File.Exists(ofPath))
            {
                return;
            }

            // The log is read lazily and only its final line matters. An empty log makes
            // `Enumerable.Last` throw `InvalidOperationException` before the comparison is
            // reached.
            var contents = File.ReadLines(ofPath);
            var lastLine = contents.Last();

            // Surrounding whitespace is trimmed and case is ignored. Any other final line,
            // including an error message that happens to be last, fails the activity.
            if (string.Compare(lastLine.Trim(), SuccessfulText, StringComparison.OrdinalIgnoreCase) != 0)
            {
                throw new Exception("Error information found in '" + ifName + "'");
            }
        }

        protected override void PrepareCmdInputFile()
        {
            // The file is copied only when both a file is set and a local copy is wanted.
            // Otherwise the file is used where it is.
            if (!string.IsNullOrWhiteSpace(CmdInputFile) && UseLocalCmdInputFile)
            {
                CopyCmdInputFileToWorkspace();
            }
        }

        protected override bool IsRunAsBackground()
        {
            return true;
        }

        /// <summary>
        /// With an input file this yields, for example, `/INPUT="C:\ws\model.inp"`, quoted so that
        /// paths with spaces stay one argument. Without an input file no arguments are passed.
        /// </summary>
        protected override string GetCommandLineArgs(bool usePredefined = false)
        {
            if (!string.IsNullOrWhiteSpace(CmdInputFile))
            {
                return string.Format("/INPUT=\"{0}\"", GetRuntimeCmdInputFile());
            }

            return string.Empty;
        }
    }
}
