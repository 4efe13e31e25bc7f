/*
 * Answers that IMessageBoxService.Show returns; None is the zero value.
 */
namespace GALDALOR.Sesam.Manager.Common
{
    public enum DialogResult
    {
        None,
        Ok,
        Cancel,
        Abort,
        Retry,
        Ignore,
        Yes,
        No
    }
}
