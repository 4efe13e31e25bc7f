/*
 * Extends the version manager's Application with a free-text Description.
 */
using GALDALOR.ApplicationVersionManager.Core;

namespace GALDALOR.Sesam.Manager.Model
{
    public class CustomApplication : Application
    {
        public string Description { get; set; }
    }
}
