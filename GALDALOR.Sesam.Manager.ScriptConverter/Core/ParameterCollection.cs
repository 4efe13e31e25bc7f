using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace GALDALOR.Sesam.Manager.ScriptConverter.Core
{
    #region Class ****

    /// <summary>
    /// Define the collections of parameter.
    /// </summary>
    public class ParameterCollection : ICollection<Parameter>
    {
        #region Fields

        /// <summary>
        /// The parameter components.
        /// </summary>
        private readonly ICollection<Parameter> _parameters;

        #endregion

        #region Contructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ParameterCollection"/> class.
        /// </summary>
        public ParameterCollection()
        {
            // Names are matched ignoring case by the indexer, Contains and Remove. Add does not
            // check for duplicates, so two entries can share a name.
            _parameters = new Collection<Parameter>();
        }

        #endregion

        #region Indexer

        /// <summary>
        /// Specify the item with specific index.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>Instance of <see cref="Parameter"/></returns>
        public Parameter this[string key]
        {
            // Throws InvalidOperationException when no name matches. With duplicate names, the
            // earliest added entry is returned.
            get { return _parameters.First(x => x.Name.Equals(key, StringComparison.InvariantCultureIgnoreCase)); }
        }

        #endregion

        #region ICollection members

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.Collections.Generic.IEnumerator`1" /> that can be used to iterate through the collection.
        /// </returns>
        public System.Collections.Generic.IEnumerator<Parameter> GetEnumerator()
        {
            return _parameters.GetEnumerator();
        }

        /// <summary>
        /// Returns an enumerator that iterates through a collection.
        /// </summary>
        /// <returns>
        /// An <see cref="T:System.Collections.IEnumerator" /> object that can be used to iterate through the collection.
        /// </returns>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Adds an item to the <see cref="T:System.Collections.Generic.ICollection`1" />.
        /// </summary>
        /// <param name="item">The object to add to the <see cref="T:System.Collections.Generic.ICollection`1" />.</param><exception cref="T:System.NotSupportedException">The <see cref="T:System.Collections.Generic.ICollection`1" /> is read-only.</exception>
        public void Add(Parameter item)
        {
            _parameters.Add(item);
        }

        /// <summary>
        /// Removes all items from the <see cref="T:System.Collections.Generic.ICollection`1" />.
        /// </summary>
        /// <exception cref="T:System.NotSupportedException">The <see cref="T:System.Collections.Generic.ICollection`1" /> is read-only. </exception>
        public void Clear()
        {
            _parameters.Clear();
        }

        /// <summary>
        /// Determines whether the <see cref="T:System.Collections.Generic.ICollection`1" /> contains a specific value.
        /// </summary>
        /// <param name="item">The object to locate in the <see cref="T:System.Collections.Generic.ICollection`1" />.</param>
        /// <returns>
        /// true if <paramref name="item" /> is found in the <see cref="T:System.Collections.Generic.ICollection`1" /> otherwise, false.
        /// </returns>
        public bool Contains(Parameter item)
        {
            // Only names are compared, so an entry "a" with value "1" counts as containing "A"
            // with value "2".
            return _parameters.Any(x => x.Name.Equals(item.Name, StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// Copies to.
        /// </summary>
        /// <param name="array">Then array.</param>
        /// <param name="arrayIndex">The array index.</param>
        public void CopyTo(Parameter[] array, int arrayIndex)
        {
            _parameters.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Removes the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns></returns>
        public bool Remove(Parameter item)
        {
            // The first entry with a matching name is removed, which need not be the instance
            // passed in.
            Parameter component = _parameters.FirstOrDefault(x => x.Name.Equals(item.Name, StringComparison.InvariantCultureIgnoreCase));

            return component != null && _parameters.Remove(component);
        }

        /// <summary>
        /// Gets the number of elements contained in the <see cref="T:System.Collections.Generic.ICollection`1" />.
        /// </summary>
        /// <value></value>
        /// <returns>
        /// The number of elements contained in the <see cref="T:System.Collections.Generic.ICollection`1" />.
        /// </returns>
        public int Count
        {
            get { return _parameters.Count; }
        }

        /// <summary>
        /// Gets a value indicating whether the <see cref="T:System.Collections.Generic.ICollection`1" /> is read-only.
        /// </summary>
        /// <value></value>
        /// <returns>true if the <see cref="T:System.Collections.Generic.ICollection`1" /> is read-only; otherwise, false.
        /// </returns>
        public bool IsReadOnly
        {
            // Passes through the wrapped Collection, which is not read-only.
            get { return _parameters.IsReadOnly; }
        }
        #endregion
    }

    #endregion
}
