using System;
using System.Collections.Generic;
using System.Windows;
using GALDALOR.Sesam.Manager.Common;
using Control = System.Windows.Controls.Control;

namespace GALDALOR.Sesam.Manager.Presentation.Core
{
    /// <summary>
    /// Enumeration used as the result for dialogs
    /// </summary>
    public enum DialogResults
    {
        Ok = 0,
        Cancel
    }

    public abstract class DialogViewModel : ViewModelBase
    {
        #region Fields
        private IDictionary<string, DialogCommand> _dialogCommands;
        /// <summary>
        /// Defaults to Cancel, so a window closed any way other than through Submit reports Cancel.
        /// </summary>
        private DialogResults _dialogResult = DialogResults.Cancel;
        private SizeToContent _sizeToContent;
        #endregion

        protected DialogViewModel(bool includeCancelCommand = true)
        {
            // OK is always registered first, and Cancel only when includeCancelCommand is true.
            // Both exist before a subclass constructor body runs.
            this.InitializeDialogCommands(includeCancelCommand);
            WindowScale = 1.0;
            SizeToContent = SizeToContent.Manual;
            // NaN is WPF's "Auto" value for Width and Height.
            Width = Double.NaN;
            Height = Double.NaN;
            MinWidth = 0.0;
            MinHeight= 0.0;
        }

        /// <summary>
        /// Gets the list of dialog commands.
        /// </summary>
        public IDictionary<string, DialogCommand> DialogCommands
        {
            // Created lazily because the constructor adds commands through this property.
            get { return this._dialogCommands ?? (this._dialogCommands = new Dictionary<string, DialogCommand>()); }
        }

        protected DialogCommand SubmitCommand { get; private set; }

        /// <summary>
        /// Gets the result of the dialog. (Ok if accepted by the user, Cancel if rejected)
        /// </summary>
        public DialogResults DialogResult
        {
            get { return this._dialogResult; }
        }

        public IDialogWindow DialogWindow { get; protected internal set; }

        public double Height { get; protected set; }
        public double MinHeight { get; protected set; }
        public double MinWidth { get; protected set; }

        public SizeToContent SizeToContent
        {
            get { return _sizeToContent; }
            set { SetValue(ref _sizeToContent, value, () => SizeToContent); }
        }

        public double Width { get; protected set; }
        public double WindowScale { get; private set; }

        /// <summary>
        /// Determines whether this dialog has been accepted by the user
        /// </summary>
        public bool Accepted()
        {
            return this.DialogResult == DialogResults.Ok;
        }

        /// <summary>
        /// Determines whether this dialog instance can be closed
        /// </summary>
        public override bool CanClose()
        {
            return true;
        }

        /// <summary>
        /// Cancels this dialog instance
        /// </summary>
        public virtual void Cancel()
        {
            // Unlike Submit, Cancel closes without consulting CanClose.
            this._dialogResult = DialogResults.Cancel;
            this.Close();
        }

        /// <summary>
        /// Forces this instance to close, without checking whether it can be closed.
        /// </summary>
        public virtual void Close()
        {
            // With no window attached this does nothing, but the caller has already changed the
            // result.
            if (this.DialogWindow != null)
                this.DialogWindow.Close();
        }


        /// <summary>
        /// Submits this dialog (OK)
        /// </summary>
        public virtual void Submit()
        {
            // The result becomes Ok before the CanClose check. If an override refuses, the window
            // stays open with DialogResult already Ok.
            this._dialogResult = DialogResults.Ok;
            this.TryClose();
        }

        /// <summary>
        /// Attempts to close the window if it can close.
        /// </summary>
        public void TryClose()
        {
            if (CanClose())
                this.Close();
        }

        /// <summary>
        /// Adds a cancel command to <code>this.DialogCommands</code>
        /// </summary>
        protected void AddCancelCommand(Action execute, Func<bool> canExecute)
        {
            this.AddDialogCommand("Cancel", new DialogCommand("Cancel", execute, canExecute, false, true));
        }

        protected void AddDialogCommand(object commandName, Action execute, Func<bool> canExecute)
        {
            if (commandName == null)
                throw new ArgumentNullException(nameof(commandName));

            // The name's ToString is used as both the dictionary key and the command's display
            // name.
            this.AddDialogCommand(commandName.ToString(), new DialogCommand(commandName.ToString(),execute, canExecute, false, false));
        }

        protected void AddDialogCommand(object commandName, DialogCommand command)
        {
            // Duplicate names are ignored and the first registration wins, so the constructor's
            // "OK" and "Cancel" entries can't be replaced this way.
            if (!this.DialogCommands.ContainsKey(commandName.ToString()))
                this.DialogCommands.Add(commandName.ToString(), command);
        }

        /// <summary>
        /// Adds a proceed command to <code>this.DialogCommands</code>
        /// </summary>
        protected DialogCommand AddOkCommand(Action execute, Func<bool> canExecute)
        {
            var command = new DialogCommand("OK", execute, canExecute, true, false);
            this.AddDialogCommand("OK", command);

            return command;
        }

        protected bool CanCancel()
        {
            return true;
        }

        protected virtual bool CanSubmit()
        {
            return true;
        }

        /// <summary>
        /// Prepares the ProceedCommand and the CancelCommand for use.
        /// </summary>
        private void InitializeDialogCommands(bool includeCancelCommand)
        {
            // These delegates dispatch virtually, so overrides of Submit and CanSubmit are used.
            // Nothing is invoked here, so calling this from the base constructor is fine.
            this.SubmitCommand = this.AddOkCommand(this.Submit, this.CanSubmit);
            if (includeCancelCommand)
                this.AddCancelCommand(this.Cancel, this.CanCancel);
        }
    }
}
