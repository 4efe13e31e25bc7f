using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace GALDALOR.Sesam.Manager.Presentation.Controls
{
    /// <summary>
    /// The item container of the job designer's activity tree (its children are ActivityTreeViewItems too).
    /// </summary>
    public class ActivityTreeViewItem : TreeViewItem
    {
        /// <summary>
        /// Nested levels are built through this override too, so every level of the tree uses
        /// ActivityTreeViewItem containers.
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new ActivityTreeViewItem();
        }

        /// <summary>
        /// An item that already is an ActivityTreeViewItem is shown as it is instead of being
        /// wrapped in a new container.
        /// </summary>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is ActivityTreeViewItem;
        }
    }

    /// <summary>
    /// The job designer's activity tree: its items are ActivityTreeViewItems.
    /// </summary>
    public class ActivityTreeView : TreeView
    {
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new ActivityTreeViewItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is ActivityTreeViewItem;
        }
    }

    public static class VisualExtensions
    {
        /// <summary>
        /// Copies the element, as drawn, to the clipboard as an image.
        /// </summary>
        public static void CopyToClipboard(this FrameworkElement element)
        {
            // Ceiling rounds fractional layout sizes up so the last partial pixel is kept, e.g.
            // 100.2 wide gives 101 pixels.
            var width = (int)Math.Ceiling(element.ActualWidth);
            var height = (int)Math.Ceiling(element.ActualHeight);
            // An element that is collapsed or not yet laid out has zero size and cannot be
            // rendered, so nothing is copied.
            if (width <= 0 || height <= 0)
            {
                return;
            }

            // 96 DPI maps one device-independent unit to one pixel.
            var bitmap = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(element);
            Clipboard.SetImage(bitmap);
        }
    }
}
