/*
 * Pairs a possibly replaced value with a status telling the transformation chain whether to
 * continue.
 */
namespace Dratavo.DependencyInjection
{
    /// <summary>
    ///     Represents the result of a transformation step.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public sealed class TransformationResult<T>
    {
        /// <summary>
        /// Defaults to Continue, so the next step runs.
        /// </summary>
        public TransformationResult(T instance)
            : this(instance, TransformationStatus.Continue)
        {
        }

        public TransformationResult(T instance, TransformationStatus status)
        {
            Instance = instance;
            Status = status;
        }

        public T Instance { get; }
        public TransformationStatus Status { get; }
    }
}
