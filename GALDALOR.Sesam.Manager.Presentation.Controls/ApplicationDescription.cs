/*
 * Plain data holder for one application entry: display and internal names, normal and expanded
 * image paths and descriptions, plus a flag for separator entries.
 */
namespace GALDALOR.Sesam.Manager.Presentation.Controls
{
    public class ApplicationDescription
    {
        public bool IsSeperator { get; set; }

        public string Name { get; set; }

        public string DisplayName { get; set; }

        public string ImageSource { get; set; }

        public string ExpandImageSource { get; set; }

        public string ShortDescription { get; set; }

        public string ExpandDescription { get; set; }
    }
}
