/*
 * Base for dockable content view models. It looks up an icon by a view name derived from the
 * concrete type, exposes Title through the interface, and raises change notification for
 * Description.
 */
using System.Windows.Media;

namespace GALDALOR.Sesam.Manager.Presentation.Core
{
    public abstract class ContentViewModel : ViewModelBase, IContentViewModel
    {
        private string _description;

        public abstract string Uid { get; }

        public virtual ImageSource Icon
        {
            get
            {
                var type = this.GetType();
                // The view name comes from the runtime type, so a type named OrdersViewModel looks
                // up OrdersView. Replace changes every occurrence of "ViewModel" in the name, not
                // just a trailing one.
                var viewName = type.Name.Replace("ViewModel", "View");
                return IconProvider.GetIcon(type.Assembly, viewName);
            }
        }

        string IContentViewModel.Title
        {
            get { return Title; }
            set { Title = value; }
        }

        public string Description
        {
            get { return _description; }
            set { SetValue(ref _description, value, () => Description); }
        }

        public override string ToString()
        {
            return Title;
        }
    }
}
