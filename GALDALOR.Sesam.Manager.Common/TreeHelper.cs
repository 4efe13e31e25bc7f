using System;
using System.Collections.Generic;
using System.Linq;

namespace GALDALOR.Sesam.Manager.Common
{
    /// <summary>
    /// Provides helpful tree articulation functions.
    /// </summary>
    public static class TreeHelper
    {
        /// <summary>
        /// Enumerate a tree in depth first.
        /// 
        /// Visit parent elements first.
        /// </summary>
        /// <typeparam name="T">The type of the node in the tree.</typeparam>
        /// <param name="root">Root node of the tree.</param>
        /// <param name="childrenSelector">The children selector</param>
        /// <returns></returns>
        public static IEnumerable<T> AsDepthFirstEnumerable<T>(this T root, Func<T, IEnumerable<T>> childrenSelector)
        {
            // Children are pushed in reverse so the first child is popped first, giving the same
            // order as the recursive version. For A with children B and C, B and all its
            // descendants come before C.
            var stack = new Stack<T>();
            stack.Push(root);
            // The tree must be acyclic and childrenSelector must never return null. A cycle never
            // ends, and null throws.
            while (stack.Count > 0)
            {
                var current = stack.Pop();
                yield return current;

                foreach (var item in childrenSelector(current).Reverse())
                {
                    stack.Push(item);
                }
            }
        }

        /// <summary>
        /// Enumerate a tree in depth first.
        /// 
        /// Visit parent elements first.
        /// </summary>
        /// <remarks>
        /// This is an alternative implementation of the depth first enumerable.
        /// </remarks>
        /// <typeparam name="T">The type of the node in the tree.</typeparam>
        /// <param name="root">Root node of the tree.</param>
        /// <param name="childrenSelector">The children selector</param>
        /// <returns></returns>
        public static IEnumerable<T> AsDepthFirstEnumerableRecursive<T>(this T root, Func<T, IEnumerable<T>> childrenSelector)
        {
            // Evaluation is lazy, and each level adds a nested iterator, so the cost per item
            // grows with depth.
            yield return root;
            foreach (var node in childrenSelector(root))
            {
                foreach (var child in node.AsDepthFirstEnumerableRecursive(childrenSelector))
                {
                    yield return child;
                }
            }
        }

        /// <summary>
        /// Enumerate a tree in width first.
        /// </summary>
        /// <typeparam name="T">The type of the node in the tree.</typeparam>
        /// <param name="root">Root node of the tree.</param>
        /// <param name="childrenSelector">The children selector</param>
        /// <returns></returns>
        public static IEnumerable<T> AsBreathFirstEnumerable<T>(this T root, Func<T, IEnumerable<T>> childrenSelector)
        {
            // Visits level by level, with each level's children in selector order.
            var queue = new Queue<T>();
            queue.Enqueue(root);
            while (queue.Count > 0)
            {
                var current = queue.Dequeue();
                yield return current;

                foreach (var item in childrenSelector(current))
                {
                    queue.Enqueue(item);
                }
            }
        }
   }
}
