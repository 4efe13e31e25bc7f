using System;

namespace GALDALOR.Sesam.Manager.Presentation.Core
{
    /// <summary>
    /// A command of a dialog's button row (DialogViewModel.DialogCommands): its caption and whether it is the default or the cancel button.
    /// </summary>
    public class DialogCommand : DelegateCommand
    {
        /// <summary>
        /// Name is the button caption. IsDefault and IsCancel are fixed here and never change.
        /// </summary>
        public DialogCommand(string name, Action execute, Func<bool> canExecute, bool isDefault, bool isCancel)
            : base(execute, canExecute)
        {
            Name = name;
            IsDefault = isDefault;
            IsCancel = isCancel;
        }

        public string Name { get; private set; }

        public bool IsDefault { get; private set; }

        public bool IsCancel { get; private set; }
    }
}
