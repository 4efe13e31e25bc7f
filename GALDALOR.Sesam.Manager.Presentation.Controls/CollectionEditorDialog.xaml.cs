/*
 * A modal window that edits a list of GlobalSuperelementScopeItem objects through commands bound
 * from XAML. The constructor copies the incoming items into an ObservableCollection and creates
 * the commands before InitializeComponent. The add, remove and move handlers change that
 * collection in place and set SelectedItem so the selection follows the affected entry; their Can
 * predicates gate the buttons. OK and Cancel set DialogResult and close the window.
 */
namespace GALDALOR.Sesam.Manager.Presentation.Controls
{
    using System;
    using System.Collections.ObjectModel;
    using System.Windows;
    using System.Windows.Input;
    using GALDALOR.Commons.ComponentModel;
    using GALDALOR.Sesam.Manager.Common;
    using GALDALOR.Sesam.Manager.Model.Misc;
    using GALDALOR.Sesam.Manager.Presentation.Core;

    public partial class CollectionEditorDialog : Window
    {
        #region Private Fields

        /// <summary>
        /// A new collection, so adding, removing or reordering does not change the caller's
        /// sequence; the item objects themselves are shared.
        /// </summary>
        private readonly ObservableCollection<GlobalSuperelementScopeItem> _items;

        #endregion

        public CollectionEditorDialog(System.Collections.Generic.IEnumerable<GlobalSuperelementScopeItem> items)
        {
            _items = new ObservableCollection<GlobalSuperelementScopeItem>(items);
            // Created before InitializeComponent so XAML bindings find them set; the properties
            // raise no change notification, so later reassignment would go unseen.
            AddCommand = new DelegateCommand(Add, CanAdd);
            RemoveCommand = new DelegateCommand(Remove, CanRemove);
            RemoveAllCommand = new DelegateCommand(RemoveAll, CanRemoveAll);
            MoveUpCommand = new DelegateCommand(MoveUp, CanMoveUp);
            MoveDownCommand = new DelegateCommand(MoveDown, CanMoveDown);
            OKCommand = new DelegateCommand(OnOK);
            CancelCommand = new DelegateCommand(OnCancel);
            InitializeComponent();
        }

        #region Public Dependency Properties

        /// <summary>
        /// Typed as object so it takes whatever the list's selection supplies; handlers set it to
        /// keep the moved, added or neighbouring item selected.
        /// </summary>
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register("SelectedItem", typeof(object), typeof(CollectionEditorDialog), new UIPropertyMetadata(null));
     
        #endregion

        #region Public Properties

        public ObservableCollection<GlobalSuperelementScopeItem> Items
        {
            get { return this._items; }
        }

        public object SelectedItem
        {
            get { return (object)GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        #endregion

        #region Commands
        public ICommand AddCommand { get; private set; }
        public ICommand RemoveCommand { get; private set; }
        public ICommand RemoveAllCommand { get; private set; }


        public ICommand MoveUpCommand { get; private set; }
        public ICommand MoveDownCommand { get; private set; }

        public ICommand OKCommand { get; private set; }
        public ICommand CancelCommand { get; private set; }

        #endregion

        #region Command Handlers
        /// <summary>
        /// Removes the item and reinserts it one slot earlier, e.g. from index 2 to 1; CanMoveUp
        /// keeps this from running on the first item.
        /// </summary>
        private void MoveUp(object item)
        {
            var item0 = item as GlobalSuperelementScopeItem;
            if (item0 == null)
            {
                return;
            }

            int index = Items.IndexOf(item0);
            Items.RemoveAt(index);
            Items.Insert(--index, item0);

            SelectedItem = item0;
        }

        /// <summary>
        /// True only when the item sits after position 0; an item not in the list gives IndexOf -1
        /// and so false.
        /// </summary>
        private bool CanMoveUp(object item)
        {
            var item0 = item as GlobalSuperelementScopeItem;
            if (item == null)
            {
                return false;
            }
            else
            {
                return Items.IndexOf(item0) > 0;
            }
        }

        /// <summary>
        /// Mirror of MoveUp: an item at index 1 of 3 is removed and reinserted at 2; CanMoveDown
        /// keeps this from running on the last item.
        /// </summary>
        private void MoveDown(object item)
        {
            var item0 = item as GlobalSuperelementScopeItem;
            if (item0 == null)
            {
                return;
            }

            int index = Items.IndexOf(item0);
            Items.RemoveAt(index);
            Items.Insert(++index, item0);

            SelectedItem = item0;

        }
        /// <summary>
        /// With 3 items, indexes 0 and 1 give true and index 2 gives false.
        /// </summary>
        private bool CanMoveDown(object item)
        {
            var item0 = item as GlobalSuperelementScopeItem;
            if (item == null)
            {
                return false;
            }
            else
            {
                return Items.IndexOf(item0) < Items.Count - 1;
            }
        }

        /// <summary>
        /// New entries start as Number 1, Index 1 and become the selection.
        /// </summary>
        private void Add()
        {
            var newItem = new GlobalSuperelementScopeItem()
            {
                Number = 1,
                Index = 1
            };
            Items.Add(newItem);

            SelectedItem = newItem;
        }

        private bool CanAdd()
        {
            // Adding is disabled once the list holds 1000 entries.
            return Items.Count < 1000;
        }

        /// <summary>
        /// After removal the selection moves to the previous entry: removing index 3 selects the
        /// item now at 2, and removing index 0 clears the selection even if items remain.
        /// </summary>
        private void Remove(object item)
        {
            var item0 = item as GlobalSuperelementScopeItem;
            if (item0 == null)
            {
                return;
            }

            int index = Items.IndexOf(item0);
            Items.RemoveAt(index);

            if (--index >= 0)
            {
                SelectedItem = Items[index];
            }
            else
            {
                SelectedItem = null;
            }
        }

        private bool CanRemove(object item)
        {
            var item0 = item as GlobalSuperelementScopeItem;
            return (item0 != null);
        }

        private void RemoveAll()
        {
            // SelectedItem is not changed here.
            Items.Clear();
        }

        private bool CanRemoveAll()
        {
            return Items.Count > 0;
        }

        private void OnCancel()
        {
            // A false result makes the caller's ShowDialog yield false, so CollectionEditor keeps
            // its original strings.
            this.DialogResult = false;
            Close();
        }

        private void OnOK()
        {
            // True is the only result CollectionEditor writes back to Items.
            this.DialogResult = true;
            Close();
        }
        #endregion
    }
}
