/*
 * A user control that edits the StringCollection bound to Items through a modal list dialog. On
 * Edit, each string is parsed into a GlobalSuperelementScopeItem, and the items go to a
 * CollectionEditorDialog owned by the main window. On OK, the dialog's list is turned back into
 * strings and assigned as a new collection, so bindings on ItemsProperty see a new value; cancel
 * leaves the original untouched.
 */
namespace GALDALOR.Sesam.Manager.Presentation.Controls
{
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using GALDALOR.Commons.ObservableModel;
    using GALDALOR.Sesam.Manager.Model.Misc;

    public partial class CollectionEditor : UserControl
    {
        /// <summary>
        /// Null by default; the Edit handler enumerates it directly, so a collection must be
        /// assigned before the button is used.
        /// </summary>
        public static readonly DependencyProperty ItemsProperty = DependencyProperty.Register("Items", typeof(StringCollection), typeof(CollectionEditor), new UIPropertyMetadata(null));

        public StringCollection Items
        {
            get { return (StringCollection)GetValue(ItemsProperty); }
            set { SetValue(ItemsProperty, value); }
        }

        public CollectionEditor()
        {
            InitializeComponent();
        }

        private void OnEditClicked(object sender, RoutedEventArgs e)
        {
            var items = ConvertStringCollectionToItems();

            var dlg = new CollectionEditorDialog(items)
            {
                Owner = Application.Current.MainWindow
            };

            var dlgResult = dlg.ShowDialog();
            // HasValue and Value together accept only an explicit OK.
            if (dlgResult.HasValue && dlgResult.Value)
            { 
                var newStringCollection = ConvertItemsToStringCollection(dlg.Items);
                this.Items = newStringCollection;
            }
        }

        private IEnumerable<GlobalSuperelementScopeItem> ConvertStringCollectionToItems()
        {
            var items = new List<GlobalSuperelementScopeItem>();

            foreach (string itemString in this.Items)
            {
                // Each entry is read as number;index, split at the first semicolon into at most
                // two parts: "3;7" gives Number 3 and Index 7. An entry without a non-empty part
                // on both sides, or with non-numeric text, throws.
                var parts = itemString.Split(";".ToCharArray(), 2,
                    System.StringSplitOptions.RemoveEmptyEntries);
                int number = int.Parse(parts[0]);
                int index = int.Parse(parts[1]);

                items.Add(new GlobalSuperelementScopeItem()
                {
                    Number = number,
                    Index = index
                });
            }
            return items;
        }

        private StringCollection ConvertItemsToStringCollection(IEnumerable<GlobalSuperelementScopeItem> items)
        {
            StringCollection newStringCollection = new StringCollection();
            foreach (var item in items)
            {
                // Each item is stored as its ToString text; the next Edit parses these strings as
                // number;index, so the two formats must agree.
                newStringCollection.Add(item.ToString());
            }
            return newStringCollection;
        }
    }
}
