/*
 * Declares a message box that does not depend on a particular UI: callers pick buttons and an icon
 * from these enums and get back a DialogResult.
 */
namespace GALDALOR.Sesam.Manager.Common
{
    public interface IMessageBoxService
    {
        /// <summary>
        /// Only the message is required; the defaults ask for a single Ok button and no icon, and
        /// mainWindowAsOwner chooses the owning window.
        /// </summary>
        DialogResult Show(string message, string title = null, MessageBoxButtons buttons = MessageBoxButtons.Ok,
                          MessageBoxIcon icon = MessageBoxIcon.None, bool mainWindowAsOwner = false);
    }

    public enum MessageBoxButtons
    {
        /// <remarks/>
        Ok,

        /// <remarks/>
        OkCancel,

        /// <remarks/>
        AbortRetryIgnore,

        /// <remarks/>
        YesNoCancel,

        /// <remarks/>
        YesNo,

        /// <remarks/>
        RetryCancel,

        /// <summary>
        /// OK and OKCancel have the same values as Ok and OkCancel, so either spelling compares
        /// equal.
        /// </summary>
        OK = Ok,
        OKCancel = OkCancel
    }
    
    /// <remarks/>
    public enum MessageBoxIcon
    {
        /// <remarks/>
        None,

        /// <remarks/>
        Hand,

        /// <remarks/>
        Question,

        /// <remarks/>
        Exclamation,

        /// <remarks/>
        Asterisk,

        /// <remarks/>
        Stop,

        /// <remarks/>
        Error,

        /// <remarks/>
        Warning,

        /// <remarks/>
        Information
    }
}
