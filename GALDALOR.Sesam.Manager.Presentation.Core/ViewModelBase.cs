/*
 * Base for view models: adds a change-notifying Title, a TypeName taken from the runtime type, and
 * overridable close hooks.
 */
#region Using Directives

using GALDALOR.Sesam.Manager.Common;

#endregion

namespace GALDALOR.Sesam.Manager.Presentation.Core
{
    /// <summary>
    /// Base class for view models
    /// </summary>
    public class ViewModelBase : Observable
    {
        private string _title;

        #region Public Members

        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        /// <value>The title.</value>
        public virtual string Title
        {
            get { return _title; }
            // SetValue comes from Observable; the lambda names the property to report.
            set { SetValue(ref _title, value, () => Title); }
        }

        public virtual string TypeName
        {
            get
            {
                // Uses the runtime type, so each subclass reports its own name.
                return GetType().Name;
            }
        }
        #endregion

        #region Protected Members

        /// <summary>
        /// Returns true by default; a subclass overrides it to refuse closing.
        /// </summary>
        public virtual bool CanClose()
        {
            return true;
        }

        public virtual void OnClosed()
        {
        }

        #endregion
    }
}
