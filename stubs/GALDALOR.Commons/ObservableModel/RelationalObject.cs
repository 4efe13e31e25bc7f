// Stands in for the maker's GALDALOR.Commons.ObservableModel.RelationalObject / RelationalList<T> (parent links in the object tree).
using System.Collections.ObjectModel;

namespace GALDALOR.Commons.ObservableModel
{
    public abstract class RelationalObject : ObservableObject
    {
        internal object RelationalOwner { get; set; }

        /// <summary>The nearest ancestor of type T (the owning lists are skipped).</summary>
        public T GetRelationalParent<T>() where T : class
        {
            object current = RelationalOwner;
            while (current != null)
            {
                var owner = current as RelationalObject;
                if (owner != null)
                {
                    var result = owner as T;
                    if (result != null)
                    {
                        return result;
                    }
                    current = owner.RelationalOwner;
                }
                else
                {
                    var list = current as IRelationalList;
                    current = list == null ? null : list.RelationalParent;
                }
            }
            return null;
        }

        internal override bool IsTreeInitializing
        {
            get
            {
                var parent = GetRelationalParent<RelationalObject>();
                return IsInitializing || (parent != null && parent.IsTreeInitializing);
            }
        }

        protected virtual void NotifyModelDirty(RelationalObject sourceObject)
        {
            var parent = GetRelationalParent<RelationalObject>();
            if (parent != null)
            {
                parent.NotifyModelDirty(sourceObject);
            }
        }

        internal override void OnModelDirty()
        {
            NotifyModelDirty(this);
        }

        internal override void OnValueStored(object value)
        {
            var list = value as IRelationalList;
            if (list != null)
            {
                list.RelationalParent = this;
            }
            var child = value as RelationalObject;
            if (child != null)
            {
                child.RelationalOwner = this;
            }
        }
    }

    internal interface IRelationalList
    {
        RelationalObject RelationalParent { get; set; }
        void RestoreItem(object item);
    }

    public class RelationalList<T> : ObservableCollection<T>, IRelationalList
    {
        public RelationalObject RelationalParent { get; internal set; }

        RelationalObject IRelationalList.RelationalParent
        {
            get { return RelationalParent; }
            set { RelationalParent = value; }
        }

        /// <summary>Adds an item read from a file: links it without raising change events.</summary>
        void IRelationalList.RestoreItem(object item)
        {
            Items.Add((T)item);
            var child = item as RelationalObject;
            if (child != null)
            {
                child.RelationalOwner = this;
            }
        }

        protected override void InsertItem(int index, T item)
        {
            var child = item as RelationalObject;
            var previousOwner = child == null ? null : child.RelationalOwner;
            if (child != null)
            {
                child.RelationalOwner = this;
            }
            try
            {
                base.InsertItem(index, item);
            }
            catch
            {
                if (child != null && !Contains(item))
                {
                    child.RelationalOwner = previousOwner;
                }
                throw;
            }
            UndoRedo.UndoRedoService.RecordListChange(this, index, item, true);
        }

        protected override void RemoveItem(int index)
        {
            var item = this[index];
            base.RemoveItem(index);
            var child = item as RelationalObject;
            if (child != null && child.RelationalOwner == this)
            {
                child.RelationalOwner = null;
            }
            UndoRedo.UndoRedoService.RecordListChange(this, index, item, false);
        }
    }
}
