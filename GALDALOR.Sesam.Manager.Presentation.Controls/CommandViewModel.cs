/*
 * Backs a command-line pane whose input text and output are kept per job. Id holds the current
 * job's Uid, or JobManager.GlobalId when no job is current. On a job change, the pending input is
 * stored under the old Id in ScriptManager. Then the output for the new Id is loaded from the
 * output cache, and its input from ScriptManager. Execute stores the text as script input, runs it
 * through ScriptManager and then clears it. Output is reloaded from the cache whenever a
 * ScriptOutputChangedMessage for the current Id arrives.
 */
using System;
using System.Windows.Input;
using GALDALOR.Commons.ComponentModel;
using GALDALOR.Sesam.Manager.Common;
using GALDALOR.Sesam.Manager.Model;
using GALDALOR.Sesam.Manager.Model.Script;
using GALDALOR.Sesam.Manager.Presentation.Core;

namespace GALDALOR.Sesam.Manager.Presentation.Controls
{
    public sealed class CommandViewModel : ToolViewModel
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly IScriptOutputCache _scriptOutputCache;

        private ICommand _executeCommand;
        private ICommand _clearCommand;
        private string _commandText = string.Empty;
        private string _output = string.Empty;
        /// <summary>
        /// Starts at the global id, the same value HandleCurrentJobChanged assigns when no job is
        /// current.
        /// </summary>
        private Guid _id = JobManager.GlobalId;

        public CommandViewModel(IEventAggregator eventAggregator, IScriptOutputCache scriptOutputCache)
        {
            _eventAggregator = eventAggregator;
            _scriptOutputCache = scriptOutputCache;

            if (_eventAggregator != null)
            {
                _eventAggregator.Subscribe<CurrentJobChangedMessage>(HandleCurrentJobChanged);
                _eventAggregator.Subscribe<ScriptOutputChangedMessage>(HandleScriptOutputChanged);
            }

            Title = "Command Line";
        }

        public override string Uid
        {
            get { return "command"; }
        }

        public Guid Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public ICommand ExecuteCommand => _executeCommand ?? (_executeCommand = new DelegateCommand(Execute, CanExecute));
        public ICommand ClearCommand => _clearCommand ?? (_clearCommand = new DelegateCommand(Clear, CanClear));

        public string Output
        {
            get { return _output; }
            set { SetValue(ref _output, value, () => Output); }
        }

        public string CommandText
        {
            get { return _commandText; }
            set { SetValue(ref _commandText, value, () => CommandText); }
        }

        private void Execute()
        {
            // Looks up the file manager registered under this Id; when one exists, its
            // KeepDialogResult is set before the script runs.
            var fileManager = ServiceContainer.Current.Resolve<IFileManager>(Id);
            if (fileManager != null)
            {
                fileManager.KeepDialogResult = KeepDialogResult.UntilActionCancelled;
            }

            // Id is read once, so setting the input, executing and clearing all target the same id
            // even if Id is reassigned meanwhile.
            Guid id = Id;
            SetScriptInput(id);
            string errorMessage;
            ScriptManager.Execute(id, CommandText, out errorMessage, true);
            ClearScriptInput(id);
        }

        private bool CanExecute()
        {
            // Blank or whitespace-only text cannot run, and no new command can start while the
            // script service for this Id is running.
            return !string.IsNullOrWhiteSpace(CommandText) &&
                   !ScriptManager.IsScriptServiceRunning(Id);
        }

        private void SetScriptInput(Guid id)
        {
            ScriptManager.SetScriptInput(id, CommandText);
        }
        private void ClearScriptInput(Guid id)
        {
            // Clears both the text box and the stored input, so switching jobs and back does not
            // bring the executed command back.
            CommandText = string.Empty;
            ScriptManager.SetScriptInput(id, string.Empty);
        }
        private bool CanClear()
        {
            // Enabled only when there is output text to clear.
            return Output.Length > 0;
        }

        private void Clear()
        {
            Output = string.Empty;
            // The cache is cleared too; otherwise the next job switch back to this Id would reload
            // the old output.
            _scriptOutputCache.ClearScriptOutput(Id);
        }
        private void HandleCurrentJobChanged(CurrentJobChangedMessage message)
        {
            // Saves the unexecuted text under the old Id first. This must run before Id is
            // reassigned on the next line, or the text would be stored under the new job.
            ScriptManager.SetScriptInput(Id, CommandText);
            Id = message.NewJob == null ? JobManager.GlobalId : message.NewJob.Uid;
            Output = _scriptOutputCache.GetScriptOutput(Id);
            CommandText = ScriptManager.GetScriptInput(Id);
        }
        private void HandleScriptOutputChanged(ScriptOutputChangedMessage message)
        {
            // Output for other ids is ignored here. It stays in the cache and is loaded when that
            // job becomes current.
            if (message.Id != Id)
            {
                return;
            }

            Output = _scriptOutputCache.GetScriptOutput(Id);
        }
    }
}
