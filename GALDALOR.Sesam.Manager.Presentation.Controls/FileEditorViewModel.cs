/*
 * Edits a text file in memory, tracks unsaved changes and asks to save them before closing. One
 * constructor starts from default content with no path, so the first save goes through a Save-as
 * dialog and reports the chosen path through a callback. The other constructor loads an existing
 * file. Content changes set IsDirty, which drives the title and the save command. A successful
 * write clears IsDirty, and that is how SaveChanges and CanClose tell whether a save worked. The
 * find commands only toggle IsFindingText.
 */
using System;
using System.IO;
using System.Windows.Input;
using GALDALOR.BRIX.Explorer;
using GALDALOR.Commons.ComponentModel;
using GALDALOR.Sesam.Manager.Common;
using GALDALOR.Sesam.Manager.Presentation.Core;


namespace GALDALOR.Sesam.Manager.Presentation.Controls {
    public class FileEditorViewModel: ViewModelBase {
        private readonly string _fileTag;
        private readonly string _defaultContent;
        private readonly string _filter;
        private readonly string _suggestedSaveDir;
        private readonly string _suggestedSaveName;
        private readonly Action<string> _saveDefaultCallback;
        private readonly ISaveFileDialogService _saveFileDialogService;
        private readonly IMessageBoxService _messageBoxService;
        private readonly IModalDialogs _modalDialogs;
        private string _filePath = string.Empty;
        private ICommand _resetCommand;
        private ICommand _saveCommand;
        private ICommand _startFindCommand;
        private ICommand _stopFindCommand;
        private bool _isDirty;
        private string _content;
        private bool _isFindingText;
        private string _foundContent;
        /// <summary>
        /// Starts an unsaved document. FilePath stays empty, and the default content is written
        /// straight to the field so IsDirty stays false. Services are resolved from the global
        /// container.
        /// </summary>
        public FileEditorViewModel(string fileTag, string defaultContent, string filter, string suggestedSaveDir, string suggestedSaveName, Action<string> saveDefaultCallback) {
            _fileTag = fileTag;
            _defaultContent = defaultContent;
            _filter = filter;
            _suggestedSaveDir = suggestedSaveDir;
            _suggestedSaveName = suggestedSaveName;
            _saveDefaultCallback = saveDefaultCallback;

            _saveFileDialogService = ServiceContainer.Current.Resolve<ISaveFileDialogService>();
            _messageBoxService = ServiceContainer.Current.Resolve<IMessageBoxService>();
            _modalDialogs = ServiceContainer.Current.Resolve<IModalDialogs>();
            _content = _defaultContent;
        }

        /// <summary>
        /// Throws for a blank path or a missing file. The file text is stored without marking it
        /// dirty, and the save dialog settings stay empty because FilePath is set, so saves write
        /// straight to the file.
        /// </summary>
        public FileEditorViewModel(string fileTag, string defaultContent, string filePath) {
            if (string.IsNullOrWhiteSpace(filePath))
                throw new ArgumentException("filePath");
            if (!File.Exists(filePath))
                throw new InvalidOperationException(string.Format("File '{0}' is not found.", filePath));

            _fileTag = fileTag;
            _defaultContent = defaultContent;
            _filePath = filePath;
            _filter = string.Empty;
            _suggestedSaveDir = string.Empty;
            _suggestedSaveName = string.Empty;
            _saveDefaultCallback = null;

            _saveFileDialogService = ServiceContainer.Current.Resolve<ISaveFileDialogService>();
            _messageBoxService = ServiceContainer.Current.Resolve<IMessageBoxService>();
            _content = File.ReadAllText(FilePath);
        }

        public override string Title {
            // A dirty document without a path and tag Script gives "*default - Script"; a clean
            // one at C:\a.js gives "C:\a.js - Script".
            get { return string.Format("{0}{1} - {2}", IsDirty ? "*" : string.Empty, string.IsNullOrWhiteSpace(FilePath) ? "default" : FilePath, _fileTag); }
        }

        public string FilePath {
            get { return _filePath; }
            set {
                if (SetValue(ref _filePath, value, () => FilePath))
                    RaisePropertyChanged(() => Title);
            }
        }

        public string Content {
            get { return _content; }
            set {
                // Only a real change marks the document dirty, so assigning the same text keeps it
                // clean, and Reset marks it dirty only if the default differs.
                if (SetValue(ref _content, value, () => Content))
                    IsDirty = true;
            }
        }

        public bool IsDirty {
            get { return _isDirty; }
            set {
                if (SetValue(ref _isDirty, value, () => IsDirty))
                    RaisePropertyChanged(() => Title);
            }
        }

        public string FoundContent {
            get { return _foundContent; }
            set { SetValue(ref _foundContent, value, () => FoundContent); }
        }

        public bool IsFindingText {
            get { return _isFindingText; }
            set {
                SetValue(ref _isFindingText, value, () => IsFindingText);
            }
        }

        /// <summary>
        /// Each command is created on first access and cached for later bindings.
        /// </summary>
        public ICommand ResetCommand => _resetCommand ?? (_resetCommand = new DelegateCommand(Reset, CanReset));
        public ICommand SaveCommand => _saveCommand ?? (_saveCommand = new DelegateCommand(Save, CanSave));
        public ICommand StartFindCommand => _startFindCommand ?? (_startFindCommand = new DelegateCommand(StartFindText, CanFindText));
        public ICommand StopFindCommand => _stopFindCommand ?? (_stopFindCommand = new DelegateCommand(StopFindText));

        /// <summary>
        /// Yes closes only if the save succeeded, No closes and drops the changes, and Cancel keeps
        /// the document open. A clean document closes without asking.
        /// </summary>
        public override bool CanClose() {
            if (IsDirty) {
                var ret = _messageBoxService.Show("The content has been changed. Do you want to save the changes?", "Save changes", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question, false);
                if (ret == DialogResult.Yes) {
                    // Saves content, if user clicks 'Yes'
                    bool isSaved = SaveChanges();
                    return isSaved;
                }
                // Keeps document open only, if user clicks 'Cancel'
                return ret != DialogResult.Cancel;
            }
            return true;
        }

        public override void OnClosed() {
        }

        #region Commands

        private bool CanReset() {
            // Reset is offered whenever default content exists, even if it is empty.
            return _defaultContent != null;
        }

        private void Reset() {
            Content = _defaultContent;
        }

        private void Save() {
            SaveChanges();
        }

        /// <summary>
        /// Returns whether the content reached disk, judged by SaveFile clearing IsDirty.
        /// </summary>
        private bool SaveChanges() {
            // if filePath is not set
            if (string.IsNullOrWhiteSpace(FilePath)) {
                // initialize save file dialog
                _saveFileDialogService.Title = "Save as";
                _saveFileDialogService.FileName = _suggestedSaveName;
                _saveFileDialogService.InitialDirectory = _suggestedSaveDir;
                _saveFileDialogService.Filter = _filter;
                // show save file dialog
                var ret = _saveFileDialogService.ShowDialog();
                // save file and update default settings, if OK button is clicked
                if (ret != null && ret.Value) {
                    SaveFile(_saveFileDialogService.FileName, Content);
                    // A failed write leaves IsDirty true. Returning here keeps FilePath empty and
                    // skips the callback, so the next save shows the dialog again.
                    if (IsDirty) {
                        return false;
                    }
                    FilePath = _saveFileDialogService.FileName;
                    // The callback receives the chosen path only after a successful write.
                    _saveDefaultCallback(FilePath);
                    return !IsDirty;
                }
                // returns false, if cancel button is clicked.
                return false;
            }

            // save file without prompting save dialog, if file path is set
            SaveFile(FilePath, Content);
            return !IsDirty;
        }

        private bool CanSave() {
            return IsDirty;
        }

        /// <summary>
        ///     Save content to a file.
        /// </summary>
        /// <param name="fileName">File name of saved file</param>
        /// <param name="content">The text content to be saved</param>
        private void SaveFile(string fileName, string content) {
            // Any exception from clearing read-only or writing is shown in a message box instead
            // of being thrown. IsDirty stays set, so callers see the failure.
            try {
                // if this file exists and is read-only, then turn off read-only property. 
                var fileInfo = new FileInfo(fileName);
                if (fileInfo.Exists && fileInfo.IsReadOnly) {
                    // The read-only flag is cleared so WriteAllText can overwrite the file, and it
                    // is not restored afterwards.
                    fileInfo.IsReadOnly = false;
                }
                File.WriteAllText(fileName, content);
                IsDirty = false;
            }
            catch (Exception e) {
                var errorMsg = string.Format("Error occurs when saving the changes to '{0}'. \r\n\r\nDetails:\r\n{1}", fileName, e.Message);
                _messageBoxService.Show(errorMsg, "Save changes", MessageBoxButtons.OK, MessageBoxIcon.Error, false);
            }
        }

        private void StartFindText() {
            IsFindingText = true;
        }

        private bool CanFindText() {
            // Find is offered only when there is text to search.
            return !string.IsNullOrEmpty(Content);
        }

        private void StopFindText() {
            IsFindingText = false;
        }

        #endregion

    }
}
