/*
 * Container of identified items, looked up by name or Oid, whose Add returns the container so
 * calls can chain.
 */
using System;
using System.Collections.Generic;

namespace Allegro.TaskExecution
{
    public interface ICompositeItem<I> : IIdentity where I : IIdentity
    {
        I this[string name] { get; }

        I this[Guid oid] { get; }

        IList<I> Items { get; }

        ICompositeItem<I> Add(I item);

        void Remove(I item);

        void Remove(string name);
    }
}
