/*
 * Callbacks that show a progress bar, update its message and hide it.
 */
namespace GALDALOR.Sesam.Manager.Common
{
    public delegate void ShowProgressBar(string message);

    public delegate void UpdateProgressBar(string message);

    public delegate void HideProgressBar();
}
