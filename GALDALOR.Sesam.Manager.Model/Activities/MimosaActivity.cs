/*
 * Runs the Mimosa application, choosing its input mode from whether a command input file is set:
 * with one it runs in the background in batch line mode, without one it runs interactively in pick
 * mode. The user cannot change the input mode, because SetPropertyStatus disables it both when the
 * activity is built and whenever the command file changes. Input files are collected from the
 * command file plus workspace files matching the SI and Mimosa patterns, checked against the
 * execution start time. Preparation copies the command file and a default `MIMOSA.INP` into the
 * workspace, and errors are read back from `MIMOSA.LIS`.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using GALDALOR.Commons.ObservableModel;
using GALDALOR.Sesam.Manager.Task;
using GALDALOR.Sesam.Manager.Task.Util;
using log4net;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace GALDALOR.Sesam.Manager.Model.Activities
{
    public class MimosaActivity : SesamActivity
    {
        private static readonly ILog Logger;

        static MimosaActivity()
        {
            Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

            DatabaseStatusProperty.OverrideMetadata<MimosaActivity>();
        }

        /// <summary>
        /// Static field initializers run before the static constructor body, whatever their
        /// position in the text. These patterns are added only in GetInputSesamFiles and are not
        /// part of InputFilePatterns.
        /// </summary>
        private static readonly string[] _extraInputFilePatterns = new[] { "*.mac", "*.moo", "*.mos", "*.ves" };

        private const string MimosaInpFile = "MIMOSA.INP";

        public MimosaActivity()
        {
            SetPropertyStatus();
        }

        [Browsable(false)]
        public override string ApplicationName
        {
            get { return SesamApplication.Mimosa.ToString(); }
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
        protected override IEnumerable<string> InputFilePatterns
        {
            get { return new List<string> { "*G#.SI?" }; }
        }

        [Browsable(false)]
        protected override IEnumerable<string> OutputFilePatterns
        {
            get { return new List<string>(); }
        }
                
        /// <summary>
        /// The command file, if it exists, comes first, followed by the workspace matches sorted by
        /// file name. An exception is logged and the files gathered before it are still returned.
        /// </summary>
        public override IEnumerable<string> GetInputSesamFiles()
        {
            var inputFiles = new List<string>();
            try
            {
                // File manager might not be running at this point, so we need to specify the search patterns explicitly.
                if (File.Exists(CmdInputFile))
                {
                    inputFiles.Add(CmdInputFile);
                }
                var patterns = new List<string>(InputFilePatterns);
                patterns.AddRange(_extraInputFilePatterns);
                if (Directory.Exists(Workspace))
                {
                    // EnumerateOldFiles filters the matches against GetStartExecutionTime and
                    // searches only the top directory, not subfolders.
                    var results =
                        FileManagerHelper.EnumerateOldFiles(Workspace, patterns, SearchOption.TopDirectoryOnly,
                                                            GetStartExecutionTime()).OrderBy(f => f.Name).Select(
                            f => f.FullName);
                    inputFiles.AddRange(results);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error occurs when building input files.", ex);
            }
            return inputFiles;
        }

        protected override void OnCmdInputFileChanged()
        {
            base.OnCmdInputFileChanged();

            SetPropertyStatus();
        }
        
        [Browsable(false)]
        public override string DefaultCmdInputFile
        {
            get { return MimosaInpFile; }
        }

        /// <summary>
        /// Without a command file nothing is copied, not even the default INP file. With one,
        /// CopyDefaultInpFileToWorkspace runs whether or not a local copy of the command file was
        /// made.
        /// </summary>
        protected override void PrepareCmdInputFile()
        {
            if (string.IsNullOrWhiteSpace(CmdInputFile))
            {
                return;
            }
            if (UseLocalCmdInputFile)
            {
                CopyCmdInputFileToWorkspace();
            }
            CopyDefaultInpFileToWorkspace();
        }

        protected override void CheckExecutionLog()
        {
            LogFileHelper.ReportErrors(Path.Combine(Workspace, "MIMOSA.LIS"));
        }

        protected override bool IsRunAsBackground()
        {
            return InputMode == InputMode.Background;
        }

        protected override string GetCommandLineArgs(bool usePredefined = false)
        {
            // Interactive gives `/INTER=PICK `; any other mode gives `/INTER=LINE /BATCH=ON `.
            // SetPropertyStatus ties the mode to CmdInputFile, so a set command file always leads
            // to the batch form.
            return string.Format("/INTER={0} ", InputMode == InputMode.Interactive ? "PICK" : "LINE /BATCH=ON");
        }

        /// <summary>
        /// Sealed because the constructor calls it, so subclasses cannot change what runs during
        /// construction. For example, CmdInputFile `run.inp` gives Background, and an empty or
        /// whitespace value gives Interactive.
        /// </summary>
        protected sealed override void SetPropertyStatus()
        {
            var flag = !string.IsNullOrWhiteSpace(CmdInputFile);

            IsInputModeEnabled = false;
            InputMode = flag ? InputMode.Background : InputMode.Interactive;

            // MimosaActivity always use *.SI? files as input, not database files,
            // so do not set IsDatabaseStatusEnabled to false.            
        }

        /// <summary>
        /// Mimosa only accepts SESAM input files, not database DDP_RUN.
        /// Therefore ignore InputMode when exporting to command prompt
        /// and beam.
        /// </summary>
        public override void CollectCommentProperties()
        {
            base.CollectCommentProperties();
            // SetPropertyStatus sets IsInputModeEnabled to false, so InputModeProperty is
            // collected as commented for export.
            CollectCommentedProperties(!IsInputModeEnabled, InputModeProperty);
        }
    }
}
