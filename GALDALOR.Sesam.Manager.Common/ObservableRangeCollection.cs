using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Collections;

namespace GALDALOR.Sesam.Manager.Common
{
    /// <summary>
    /// 带有集合改变通知的 范围集合
    /// </summary>
    /// <typeparam name="T"> 类型 </typeparam>
    public class ObservableRangeCollection<T> : ObservableCollection<T>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref= "ObservableRangeCollection{T}"/> class.
        /// </summary>
        public ObservableRangeCollection()
            : base()
        { 
        }

        /// <summary>
        /// Initializes a new instance of the <see cref= "ObservableRangeCollection{T}"/> class.
        /// </summary>
        /// <param name="collection"> 集合 </param>
        public ObservableRangeCollection(IEnumerable<T> collection)
            : base(collection) 
        {     
        }

        /// <summary>
        /// 加一堆
        /// </summary>
        /// <param name="collection">想要加进来的 集合</param>
        public void AddRange(IEnumerable<T> collection)
        {
            if (collection == null)
            {
                throw new ArgumentNullException("collection");
            }

            // Adding through Items bypasses InsertItem, so no per-item CollectionChanged is
            // raised; one Reset follows the loop instead. An empty input still raises it.
            foreach (var item in collection)
            {
                this.Items.Add(item);
            }

            // Count and Item[] are raised here because going through Items skips the base class's
            // own property notifications.
            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }       

        /// <summary>
        /// 移除一堆
        /// </summary>
        /// <param name="collection"> 想要移除的 集合 </param>
        public void RemoveRange(IEnumerable<T> collection)
        {
            if (collection == null)
            {
                throw new ArgumentNullException("collection");
            }

            foreach (var item in collection)
            {
                // Each call removes only the first equal element. Items that are not present are
                // ignored, and Count and Item[] are raised even when nothing was removed.
                this.Items.Remove(item);
            }

            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>
        /// replace
        /// </summary>
        /// <param name="item"> 想要替换掉的元素 </param>
        public void Replace(T item)
        {
            // Clears the whole collection, which is left holding only this item.
            ReplaceRange(new T[] { item });
        }

        /// <summary>
        /// 替换成一组 new
        /// </summary>
        /// <param name="collection"> 替换的集合 </param>
        public void ReplaceRange(IEnumerable<T> collection)
        {
            if (collection == null)
            {
                throw new ArgumentNullException("collection");
            }

            // Only a Reset is raised for this method; no Count or Item[] property change follows.
            this.Items.Clear();

            foreach (var item in collection)
            {
                this.Items.Add(item);
            }

            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
