/*
 * Lets the user edit the pre- or post-execute JavaScript of a leaf activity and save it to disk.
 * The script's path is stored on the activity itself, in PreExecuteScript or PostExecuteScript
 * depending on the script type. An empty path means the activity's generated default script is
 * shown. Editing Content sets IsDirty, which enables SaveCommand and puts a star in Title. Saving
 * a default script asks for a file name and then stores that path back on the activity. Closing
 * returns whether the view may close, offering to save unsaved changes first, while CloseCommand
 * only raises RequestClose.
 */
using System;
using System.IO;
using System.Windows.Input;
using GALDALOR.Sesam.Manager.Common;
using GALDALOR.Sesam.Manager.Model.Activities;
using GALDALOR.Sesam.Manager.Presentation.Core;

namespace GALDALOR.Sesam.Manager.Presentation.Controls
{
    public class ScriptEditorViewModel : ViewModelBase
    {
        private readonly LeafActivity _activity;
        private readonly ScriptType _scriptType;
        private readonly IMessageBoxService _messageBoxService;
        private readonly ISaveFileDialogService _saveFileDialogService;

        private string _content;
        private bool _isDirty;

        public ScriptEditorViewModel(LeafActivity activity, ScriptType scriptType, IMessageBoxService messageBoxService,
            ISaveFileDialogService saveFileDialogService)
        {
            _activity = activity;
            _scriptType = scriptType;
            _messageBoxService = messageBoxService;
            _saveFileDialogService = saveFileDialogService;
            // Reads the file when a path is set and the file exists, and otherwise generates the
            // default for the script type. A path to a missing file still shows the default, but
            // IsDefault stays false, so a later save writes to that path without a dialog. The
            // field is assigned directly, so the editor opens with IsDirty false.
            _content = !IsDefault && File.Exists(ScriptFilePath)
                ? File.ReadAllText(ScriptFilePath)
                : _scriptType == ScriptType.PreExecute ? _activity.GenerateDefaultPreExecuteScript() : _activity.GenerateDefaultPostExecuteScript();
            CloseCommand = new DelegateCommand(OnClose);
            ResetCommand = new DelegateCommand(OnReset);
            SaveCommand = new DelegateCommand(OnSave, () => IsDirty);
        }

        public ICommand CloseCommand { get; private set; }
        public ICommand ResetCommand { get; private set; }
        public ICommand SaveCommand { get; private set; }

        public event EventHandler RequestClose;

        public string Content
        {
            get { return _content; }
            set
            {
                // Assigning the same text again does not mark the editor dirty.
                if (_content == value)
                {
                    return;
                }
                _content = value;
                IsDirty = true;
                RaisePropertyChanged( ()=>Content );
            }
        }

        public override string Title
        {
            // Example: dirty, no script path, activity "Load", pre-execute script gives "*default
            // - Load's PreExecuteScript".
            get { return string.Format("{0}{1} - {2}'s {3}", IsDirty ? "*" : string.Empty,
                string.IsNullOrWhiteSpace(ScriptFilePath) ? "default" : ScriptFilePath,
                _activity.Name, _scriptType == ScriptType.PreExecute? "PreExecuteScript" : "PostExecuteScript"); }
        }

        public bool IsDirty
        {
            get { return _isDirty; }
            set
            {
                if (_isDirty == value)
                {
                    return;
                }
                _isDirty = value;
                RaisePropertyChanged( ()=> IsDirty );
                // Title embeds the dirty star, so it is re-announced whenever IsDirty changes.
                RaisePropertyChanged( ()=> Title );
            }
        }

        public bool IsDefault
        {
            // Re-read from the activity on each call, so it becomes false once a Save As stores a
            // path.
            get { return string.IsNullOrWhiteSpace( ScriptFilePath );}
        }

        public string ScriptFilePath
        {
            get
            {
                string scriptFile = _scriptType == ScriptType.PreExecute ? _activity.PreExecuteScript : _activity.PostExecuteScript;
                return scriptFile;
            }
        }

        /// <summary>
        /// Does not check IsDirty. Prompting about unsaved changes is done only in Closing.
        /// </summary>
        public void OnClose()
        {
            if (RequestClose != null)
            {
                RequestClose( this, EventArgs.Empty );
            }
        }

        /// <summary>
        /// Returns whether closing may go ahead. After Yes the result of SaveChanges decides, so a
        /// cancelled Save As dialog or a failed write keeps the editor open.
        /// </summary>
        public bool Closing()
        {
            if ( !IsDirty )
            {
                return true;
            }
            DialogResult dr = _messageBoxService.Show("The content has been changed. Do you want to save the changes?", "Save changes", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
            switch ( dr )
            {
                case DialogResult.Yes:
                    return SaveChanges();
                case DialogResult.No:
                    return true;
                case DialogResult.Cancel:
                    return false;
                // Any other result blocks closing, the same as Cancel.
                default:
                    return false;
            }
        }

        /// <summary>
        /// Goes through the Content setter, so a default that differs from the current text marks
        /// the editor dirty. The reset reaches disk only after a save. Script types not listed
        /// leave the content as it is.
        /// </summary>
        private void OnReset()
        {
            switch ( _scriptType )
            {
                case ScriptType.PreExecute:
                    Content = _activity.GenerateDefaultPreExecuteScript();
                    break;
                case ScriptType.PostExecute:
                    Content = _activity.GenerateDefaultPostExecuteScript();
                    break;
            }
        }

        private void OnSave()
        {
            // Repeats the command's can-execute check in case OnSave is called directly.
            if ( !IsDirty )
            {
                return;
            }
            // The result is not used here, because a write failure has already been shown by
            // SaveFile.
            SaveChanges();
        }

        private bool SaveChanges()
        {
            if ( IsDefault )
            {
                _saveFileDialogService.Title = "Save as";
                // Example: activity "Load" with a post-execute script suggests "Load_post".
                _saveFileDialogService.FileName = GetSuggestedScriptName();
                _saveFileDialogService.InitialDirectory = _activity.Workspace;
                _saveFileDialogService.Filter = "Javascript Files|*.js";
                bool? dialogResult = _saveFileDialogService.ShowDialog();
                if ( dialogResult == true )
                {
                    // The activity's path changes only after a successful write, so a failed write
                    // leaves the script on its default.
                    if ( !SaveFile( _saveFileDialogService.FileName, _content ) )
                    {
                        return false;
                    }
                    if ( _scriptType == ScriptType.PreExecute )
                    {
                        _activity.PreExecuteScript = _saveFileDialogService.FileName;
                    }
                    else
                    {
                        _activity.PostExecuteScript = _saveFileDialogService.FileName;
                    }
                    // From now on IsDefault is false, and later saves go straight to the chosen
                    // file.
                    IsDirty = false;
                    return true;
                }
                return false;
            }
            // A script that already has a path is overwritten in place, without a dialog.
            if ( !SaveFile( ScriptFilePath, _content ) )
            {
                return false;
            }
            IsDirty = false;
            return true;
        }

        private string GetSuggestedScriptName()
        {
            return string.Format("{0}_{1}", _activity.Name, _scriptType == ScriptType.PreExecute ? "pre" : "post");
        }

        private bool SaveFile( string fileName, string content )
        {
            try
            {
                // The read-only attribute is cleared first so that WriteAllText can replace the
                // file. The attribute is not set back afterwards.
                var fi = new FileInfo( fileName );
                if ( fi.Exists )
                {
                    if ( fi.IsReadOnly )
                    {
                        fi.IsReadOnly = false;
                    }
                }
                File.WriteAllText( fileName, content );
                return true;
            }
            catch ( Exception e )
            {
                // Any exception is shown to the user with the path and message and turned into
                // false, so callers only ever see a bool.
                string errors = string.Format( "Error occurs when saving the changes to '{0}'. \r\n\r\nDetails:\r\n{1}", fileName, e.Message );
                _messageBoxService.Show( errors, "Save changes", MessageBoxButtons.OK, MessageBoxIcon.Error );
                return false;
            }
        }
    }
}
