using System;
using System.Collections.Generic;
using System.Linq;

namespace Dratavo.Connect.Common.Extensions
{
    /// <summary>
    /// Provides extension methods for the Stack class.
    /// </summary>
    public static class StackExtensions
    {
        /// <summary>
        /// Removes and returns up to the specified number of items from the top of the stack.
        /// </summary>
        /// <typeparam name="T">The type of items in the stack.</typeparam>
        /// <param name="stack">The stack from which items will be removed.</param>
        /// <param name="take">The maximum number of items to remove from the stack.</param>
        /// <returns>
        /// An array containing up to the specified number of items removed from the stack, in the order they were popped (most
        /// recently added items first). If the stack is empty or <paramref name="take"/> is less than or equal to zero, an empty
        /// array is returned.
        /// </returns>
        public static T[] PopMany<T>(this Stack<T> stack, int take)
        {
            if (stack == null || stack.Count == 0 || take <= 0)
            {
                return Array.Empty<T>();
            }

            // The count is clamped before popping, so Pop is never called on an empty stack.
            var toTake = Math.Min(take, stack.Count);
            // Select is lazy; ToArray forces exactly toTake pops. Items come out top first, so the
            // most recently pushed item is at index 0.
            return Enumerable.Range(0, toTake).Select(_ => stack.Pop()).ToArray();
        }
    }
}
