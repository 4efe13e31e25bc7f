/*
 * Builds one application container for the whole "Model" test collection and supplies scripted
 * replacements for the message boxes, file and folder dialogs, overwrite prompt, progress bar,
 * application exit and document views the model calls into. The constructor creates a random temp
 * root and points the configuration folder and the applications settings file into it. It then
 * runs the bootstrapper and saves options whose root workspace lies under that root, so everything
 * the tests write stays under Root. Dispose closes each open job and then deletes Root. Tests
 * steer the answers through the Test* services' settable properties and read back what was shown
 * or recorded. TestViewManager and TestJobViewManager keep the open job documents and publish the
 * document messages the model listens for.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GALDALOR.ApplicationVersionManager.Core;
using GALDALOR.Commons.ComponentModel;
using GALDALOR.Commons.ObservableModel;
using GALDALOR.Sesam.Manager.Common;
using GALDALOR.Sesam.Manager.Model;
using GALDALOR.Sesam.Manager.Model.Activities;
using GALDALOR.Sesam.Manager.Presentation.Core;
using Xunit;

namespace GALDALOR.Sesam.Manager.Tests.Model
{
    /// <summary>
    /// Ties the "Model" collection name to ModelFixture, so xUnit creates the fixture once before
    /// the collection's first test and disposes it after the last.
    /// </summary>
    [CollectionDefinition("Model")]
    public class ModelCollection : ICollectionFixture<ModelFixture>
    {
    }

    /// <summary>
    /// The program's container, built once: the model's CoreBootstrapper plus the non-WPF services that
    /// PresentationBootstrapper/WinBootstrapper register; the WPF prompts and views are answered by the Test* classes below.
    /// </summary>
    public class ModelFixture : IDisposable
    {
        /// <summary>
        /// Order matters: the environment variable and the settings file are in place before the
        /// bootstrapper runs, so the services it builds read them. The options can only be saved
        /// once the container exists.
        /// </summary>
        public ModelFixture()
        {
            // A random file name makes the root unique for each run, so leftover folders from
            // earlier runs do not collide with it.
            Root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "SesamModelTests" + Path.GetRandomFileName())).FullName;
            // %APPDATA% (options and recent-job file, recent files) goes to the temp folder.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateDirectory(Path.Combine(Root, "AppData")).FullName);
            // The installed Sesam programs: each SesamProgram stand-in copy (<Name>.exe) found in the test output.
            var programs = ApplicationNames.SupportedSesamApplications
                .Select(x => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, x + ".exe")).Where(File.Exists)
                .Select(x => string.Format("<Application Name='{0}' VersionNumber='1.0-01' Platform='64' ExeFilePath='{1}' IsDefault='true' Category='Sesam' ProductType='V' />", Path.GetFileNameWithoutExtension(x), x));
            // The settings file path is set before the file is written, and both happen before the
            // bootstrapper runs. Each program found becomes one Application element marked as
            // default; supported names with no executable in the output folder are simply absent.
            AppVersionServiceLocator.SettingsFile = Path.Combine(Root, "Applications.xml");
            File.WriteAllText(AppVersionServiceLocator.SettingsFile, "<Applications>" + string.Concat(programs) + "</Applications>");
            // Running the bootstrapper fills the container that ServiceContainer.Current returns
            // on the next line.
            new TestBootstrapper().Run();
            Container = ServiceContainer.Current;

            var options = (Options)Resolve<IOptionsService>().Retrieve().Clone();
            // Every job the tests create goes under this folder, and the Workspace property reads
            // it back from the saved options.
            options.RootWorkspace = Directory.CreateDirectory(Path.Combine(Root, "Workspace")).FullName;
            Resolve<IOptionsService>().Save(options);
        }

        public string Root { get; private set; }

        public IContainerAdapter Container { get; private set; }

        public string Workspace
        {
            // Read from the options service on each call, so it reflects whatever options were
            // last saved.
            get { return Resolve<IOptionsService>().Retrieve().RootWorkspace; }
        }

        public IJobManager JobManager
        {
            get { return Resolve<IJobManager>(); }
        }

        public TestMessageBoxService MessageBox
        {
            // The cast holds because TestBootstrapper registers the Test* types for these
            // interfaces as singletons before the base registration. Every caller therefore shares
            // the instance whose answers a test sets.
            get { return (TestMessageBoxService)Resolve<IMessageBoxService>(); }
        }

        public TestOverwriteFileDialogService OverwriteDialog
        {
            get { return (TestOverwriteFileDialogService)Resolve<IOverwriteFileDialogService>(); }
        }

        public T Resolve<T>()
        {
            return Container.Resolve<T>();
        }

        /// <summary>A new job named uniquely under the root workspace, through JobManager.CreateJob(name).</summary>
        public Job CreateJob(string prefix = "Job")
        {
            // The first eight lowercase hex digits of a new Guid keep names unique across the
            // tests that share the workspace: prefix "Run" gives "Run" followed by eight hex
            // digits.
            return JobManager.CreateJob(prefix + Guid.NewGuid().ToString("N").Substring(0, 8));
        }

        /// <summary>Adds a new activity at the end of the composite, as the activity tool box does (one undo scope).</summary>
        public T AddActivity<T>(CompositeActivity parent, string name) where T : Activity
        {
            // Creation, insertion and enabling the workspace happen inside one undo scope, which
            // is completed before the using block disposes it.
            using (var undo = parent.BeginUndoScope(null, "Add activity"))
            {
                // The object factory is taken from the parent's services, not from the root
                // container.
                var activity = parent.GetService<IObjectFactory>().CreateObject<T>(name);
                parent.AddChild(activity, true);
                // Enabling the workspace after AddChild gives the activity its own folder under
                // the job, which tests then write into, such as solve.inp in Solve1.
                activity.IsWorkspaceEnabled = true;
                undo.Complete();
                return activity;
            }
        }

        public void Dispose()
        {
            // CloseJob changes OpenedJobs, so a ToList copy is enumerated instead. Afterwards Root
            // is deleted, and an IOException, such as one from a file still in use, is ignored so
            // disposal does not fail the test run.
            foreach (var job in JobManager.OpenedJobs.ToList())
            {
                JobManager.CloseJob(job.Uid);
            }
            try
            {
                Directory.Delete(Root, true);
            }
            catch (IOException)
            {
            }
        }

        private class TestBootstrapper : CoreBootstrapper
        {
            /// <summary>
            /// The test registrations come before base.ConfigureServices, so RegisterTypeIfMissing
            /// keeps them if the base registers the same interfaces. PreferencesService is added
            /// afterwards only if the base left IPreferencesService out.
            /// </summary>
            protected override void ConfigureServices()
            {
                Container.RegisterTypeIfMissing<IEventAggregator, EventAggregator>(ServiceLifetimeOption.Singleton);
                Container.RegisterTypeIfMissing<IApplicationService, TestApplicationService>(ServiceLifetimeOption.Singleton);
                Container.RegisterTypeIfMissing<IViewManager, TestViewManager>(ServiceLifetimeOption.Singleton);
                Container.RegisterTypeIfMissing<IJobViewManager, TestJobViewManager>(ServiceLifetimeOption.Singleton);
                Container.RegisterTypeIfMissing<IRecentFilesDataContext, XmlRecentFilesDataContext>(ServiceLifetimeOption.Singleton);
                Container.RegisterTypeIfMissing<IRecentFileManager, RecentFileManager>(ServiceLifetimeOption.Singleton);
                Container.RegisterTypeIfMissing<IMessageBoxService, TestMessageBoxService>(ServiceLifetimeOption.Singleton);
                Container.RegisterTypeIfMissing<IOpenFileDialogService, TestFileDialogService>(ServiceLifetimeOption.Singleton);
                Container.RegisterTypeIfMissing<ISaveFileDialogService, TestFileDialogService>(ServiceLifetimeOption.Singleton);
                Container.RegisterTypeIfMissing<IFolderDialogService, TestFolderDialogService>(ServiceLifetimeOption.Singleton);
                Container.RegisterTypeIfMissing<IOverwriteFileDialogService, TestOverwriteFileDialogService>(ServiceLifetimeOption.Singleton);
                Container.RegisterTypeIfMissing<IProgressBarService, TestProgressBarService>(ServiceLifetimeOption.Singleton);
                base.ConfigureServices();
                Container.RegisterTypeIfMissing<IPreferencesService, PreferencesService>(ServiceLifetimeOption.Singleton);
            }
        }
    }

    /// <summary>Answers the message boxes: Answer (or AnswerFor) in place of the user; Shown keeps the messages.</summary>
    public class TestMessageBoxService : IMessageBoxService
    {
        public TestMessageBoxService()
        {
            // Every message box is answered Ok until a test changes Answer or sets AnswerFor.
            Answer = DialogResult.Ok;
            Shown = new List<string>();
        }

        public DialogResult Answer { get; set; }

        public Func<string, DialogResult> AnswerFor { get; set; }

        public List<string> Shown { get; private set; }

        public DialogResult Show(string message, string title = null, MessageBoxButtons buttons = MessageBoxButtons.Ok,
                                 MessageBoxIcon icon = MessageBoxIcon.None, bool mainWindowAsOwner = false)
        {
            Shown.Add(message);
            // AnswerFor, when set, decides the answer for each message text and takes precedence
            // over Answer.
            return AnswerFor != null ? AnswerFor(message) : Answer;
        }
    }

    public class TestOverwriteFileDialogService : IOverwriteFileDialogService
    {
        public TestOverwriteFileDialogService()
        {
            // The overwrite prompt defaults to Yes; a test sets No to keep the existing file, as
            // the attachment test does. Count records how many times the prompt was shown.
            Answer = KeepDialogResult.Yes;
        }

        public KeepDialogResult Answer { get; set; }

        public int Count { get; set; }

        public KeepDialogResult ShowDialog(string title, string sourceFile, string targetFile)
        {
            Count++;
            return Answer;
        }
    }

    /// <summary>Open and save file dialogs: the file name a test sets is the user's choice; Answer is the button.</summary>
    public class TestFileDialogService : IOpenFileDialogService, ISaveFileDialogService
    {
        public TestFileDialogService()
        {
            // True means the dialog was confirmed. FileName and FileNames hold whatever the test
            // placed there, and DefaultExtension and Filter are accepted and ignored.
            Answer = true;
        }

        public bool? Answer { get; set; }

        public string DefaultExtension { set { } }

        public string FileName { get; set; }

        public string[] FileNames { get; set; }

        public string Filter { set { } }

        public string InitialDirectory { get; set; }

        public string Title { get; set; }

        public bool Multiselect { get; set; }

        public bool? ShowDialog()
        {
            return Answer;
        }
    }

    public class TestFolderDialogService : IFolderDialogService
    {
        public string Description { get; set; }

        public string SelectedPath { get; set; }

        public bool ShowNewFolderButton { get; set; }

        public bool? ShowDialog()
        {
            // The dialog counts as confirmed exactly when a test has set SelectedPath, so leaving
            // it null acts as a cancelled dialog.
            return SelectedPath != null;
        }
    }

    public class TestProgressBarService : IProgressBarService
    {
        public double Progress { get; private set; }

        /// <summary>
        /// Show and Dismiss do nothing; only the last reported progress is kept for tests to read.
        /// </summary>
        public void Show(string message, Action cancelAction, bool isIndeterminate, bool autoDismissUponComplete)
        {
        }

        public void Dismiss()
        {
        }

        public void UpdateProgress(double progress)
        {
            Progress = progress;
        }
    }

    /// <summary>The WPF application's exit: records the exit code instead of shutting down.</summary>
    public class TestApplicationService : ApplicationServiceBase
    {
        public TestApplicationService(IEventAggregator eventAggregator) : base(eventAggregator)
        {
        }

        public int? ExitCode { get; private set; }

        protected override void ExitCore(int exitCode)
        {
            // Records the code instead of ending the process. ExitCode stays null until an exit is
            // requested.
            ExitCode = exitCode;
        }
    }
}

namespace GALDALOR.Sesam.Manager.Tests.Model
{
    /// <summary>The docking window manager (Actipro/WPF in the program): keeps the documents and publishes the
    /// document messages the way ViewManager does.</summary>
    public class TestViewManager : IViewManager
    {
        private readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// Holds everything opened, including job hosts passed in by TestJobViewManager.
        /// </summary>
        private readonly List<object> _documents = new List<object>();
        private IDocumentViewModel _activeDocument;

        public TestViewManager(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
        }

        public event EventHandler<ContentEventArgs> ActiveContentChanged;
        public event EventHandler<DocumentEventArgs> ActiveDocumentChanged;
        public event EventHandler<DocumentClosingEventArgs> DocumentClosing;
        public event EventHandler<DocumentEventArgs> DocumentClosed;
        public event EventHandler<DocumentEventArgs> DocumentOpened;

        public bool IsFullScreen { get; set; }

        public IContentViewModel ActiveContent { get; set; }

        public IDocumentViewModel ActiveDocument
        {
            get { return _activeDocument; }
            // Setting the same document again does nothing. Otherwise the .NET event fires first
            // and the aggregator message follows, so listeners on either channel are told.
            set
            {
                if (_activeDocument == value) return;
                _activeDocument = value;
                if (ActiveDocumentChanged != null) ActiveDocumentChanged(this, new DocumentEventArgs { Document = value });
                _eventAggregator.Publish(new ActiveDocumentChangedMessage(value));
            }
        }

        /// <summary>
        /// Event handlers get the first chance to cancel, and the aggregator message is published
        /// only if none did. A cancellation on either channel makes CanCloseDocument return false.
        /// </summary>
        public bool CanCloseDocument(IDocumentViewModel document)
        {
            var args = new DocumentClosingEventArgs { Document = document };
            if (DocumentClosing != null) DocumentClosing(this, args);
            var msg = new DocumentClosingMessage(document);
            if (!args.Cancel) _eventAggregator.Publish(msg);
            return !args.Cancel && !msg.Cancel;
        }

        public void CloseDocument(IDocumentViewModel document)
        {
            // Nothing happens if closing was vetoed or the document was not open. After removal,
            // if the closed document was active, the last remaining one becomes active, or null
            // when none is left.
            if (!CanCloseDocument(document) || !_documents.Remove(document)) return;
            if (DocumentClosed != null) DocumentClosed(this, new DocumentEventArgs { Document = document });
            _eventAggregator.Publish(new DocumentClosedMessage(document));
            if (ActiveDocument == document) ActiveDocument = GetDocuments().LastOrDefault();
        }

        public IEnumerable<IDocumentViewModel> GetDocuments()
        {
            return _documents.ToList().Select(System.Runtime.CompilerServices.Unsafe.As<IDocumentViewModel>);
        }

        public IEnumerable<IToolViewModel> GetTools()
        {
            return Enumerable.Empty<IToolViewModel>();
        }

        /// <summary>
        /// The opened event and message go out before the document is made active, so listeners see
        /// DocumentOpened before ActiveDocumentChanged.
        /// </summary>
        public void OpenDocument(IDocumentViewModel document)
        {
            _documents.Add(document);
            if (DocumentOpened != null) DocumentOpened(this, new DocumentEventArgs { Document = document });
            _eventAggregator.Publish(new DocumentOpenedMessage(document));
            ActiveDocument = document;
        }

        public void RestoreLayout(Stream s)
        {
        }

        public void SaveLayout(Stream s)
        {
        }

        public T ShowTool<T>() where T : IToolViewModel
        {
            return default(T);
        }

        public IEnumerable<IContentViewModel> GetDefaultViews()
        {
            return Enumerable.Empty<IContentViewModel>();
        }

        public void RegisterDefaultView(string uid, Type viewModelType)
        {
        }

        public void ActivateView(string name)
        {
        }

        public bool ContainsDocument(string uid)
        {
            // Only job hosts match, by their job's ViewUid. ActivateDocument uses the same test
            // and throws if no such document is open, so callers check ContainsDocument first, as
            // TestJobViewManager does.
            return _documents.OfType<IJobHost>().Any(x => x.Job.ViewUid == uid);
        }

        public void ActivateDocument(string uid)
        {
            ActiveDocument = GetDocuments().First(x => x is IJobHost && ((IJobHost)x).Job.ViewUid == uid);
        }
    }

    /// <summary>JobViewManager with a plain job document in place of the WPF JobDesignerViewModel.</summary>
    public class TestJobViewManager : IJobViewManager
    {
        private readonly IViewManager _viewManager;

        public TestJobViewManager(IViewManager viewManager)
        {
            _viewManager = viewManager;
        }

        /// <summary>
        /// Reactivates the document already open for the job's ViewUid rather than opening a second
        /// one.
        /// </summary>
        public void OpenJob(Job job)
        {
            if (_viewManager.ContainsDocument(job.ViewUid))
            {
                _viewManager.ActivateDocument(job.ViewUid);
            }
            else
            {
                _viewManager.OpenDocument(TestJobDocument.Create(job));
            }
        }

        /// <summary>
        /// Looks the document up by the job's Uid, not its ViewUid, and does nothing when the job
        /// has no open document.
        /// </summary>
        public void CloseJob(Guid uid)
        {
            var document = _viewManager.GetDocuments().FirstOrDefault(x => x is IJobHost && ((IJobHost)x).Job.Uid == uid);
            if (document != null)
            {
                _viewManager.CloseDocument(document);
            }
        }
    }

    /// <summary>The job's document (the WPF JobDesignerViewModel in the program). Mono cannot load a class that implements
    /// IDocumentViewModel (its Icon is a WPF ImageSource), so the job host goes into the document messages as it is:
    /// their readers take it `as IJobHost`, and nothing here calls a document member on it.</summary>
    public class TestJobDocument : IJobHost
    {
        /// <summary>
        /// The constructor is private, so documents are made only through Create.
        /// </summary>
        private TestJobDocument(Job job)
        {
            Job = job;
        }

        public Job Job { get; private set; }

        public Activity SelectedActivity { get; set; }

        public static IDocumentViewModel Create(Job job)
        {
            return System.Runtime.CompilerServices.Unsafe.As<IDocumentViewModel>(new TestJobDocument(job));
        }
    }
}
