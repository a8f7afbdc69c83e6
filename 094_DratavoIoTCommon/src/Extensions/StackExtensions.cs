namespace Dratavo.IoT.Common.Extensions
{
    /// <summary>
    /// Extension methods for <see cref="Stack{T}"/>.
    /// </summary>
    public static class StackExtensions
    {
        /// <summary>
        /// Pops several items from the stack in a sync operation.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="stack"></param>
        /// <param name="take"></param>
        /// <returns></returns>
        public static T[] PopMany<T>(this Stack<T> stack, int take)
        {
            if (stack == null || stack.Count == 0 || take <= 0)
            {
                return Array.Empty<T>();
            }

            // handle when stack has less then take
            var c = Math.Min(take, stack.Count);

            // perform sync operations to pop items in queue
            return Enumerable.Range(0, c)
                .Select(_ => stack.Pop()).ToArray();
        }
    }
}
