using System.Windows;
using GALDALOR.Sesam.Manager.Common;

namespace GALDALOR.Sesam.Manager.Presentation.Core
{
    public class MessageBoxService : IMessageBoxService
    {
        public DialogResult Show(string message, string title = null, MessageBoxButtons buttons = MessageBoxButtons.Ok,
                                 MessageBoxIcon icon = MessageBoxIcon.None, bool mainWindowAsOwner = false)
        {
            return UiThread.Invoke(() =>
            {
                var owner = mainWindowAsOwner ? UiThread.MainWindow : null;
                var result = owner != null
                    ? MessageBox.Show(owner, message, title ?? string.Empty, ToButton(buttons), ToImage(icon))
                    : MessageBox.Show(message, title ?? string.Empty, ToButton(buttons), ToImage(icon));
                return ToResult(result);
            });
        }

        private static MessageBoxButton ToButton(MessageBoxButtons buttons)
        {
            switch (buttons)
            {
                case MessageBoxButtons.Ok:
                    return MessageBoxButton.OK;
                case MessageBoxButtons.YesNo:
                    return MessageBoxButton.YesNo;
                case MessageBoxButtons.YesNoCancel:
                    return MessageBoxButton.YesNoCancel;
                default:
                    // WPF's message box has no Abort/Retry/Ignore buttons.
                    return MessageBoxButton.OKCancel;
            }
        }

        private static MessageBoxImage ToImage(MessageBoxIcon icon)
        {
            switch (icon)
            {
                case MessageBoxIcon.Hand:
                case MessageBoxIcon.Stop:
                case MessageBoxIcon.Error:
                    return MessageBoxImage.Error;
                case MessageBoxIcon.Question:
                    return MessageBoxImage.Question;
                case MessageBoxIcon.Exclamation:
                case MessageBoxIcon.Warning:
                    return MessageBoxImage.Warning;
                case MessageBoxIcon.Asterisk:
                case MessageBoxIcon.Information:
                    return MessageBoxImage.Information;
                default:
                    return MessageBoxImage.None;
            }
        }

        private static DialogResult ToResult(MessageBoxResult result)
        {
            switch (result)
            {
                case MessageBoxResult.OK:
                    return DialogResult.Ok;
                case MessageBoxResult.Cancel:
                    return DialogResult.Cancel;
                case MessageBoxResult.Yes:
                    return DialogResult.Yes;
                case MessageBoxResult.No:
                    return DialogResult.No;
                default:
                    return DialogResult.None;
            }
        }
    }
}
