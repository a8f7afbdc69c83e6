using System;
using System.Collections.Generic;

namespace Dratavo.DependencyInjection
{
    /// <summary>
    ///     Represents a chain of transformations.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public sealed class TransformationSequence<T>
    {
        /// <summary>
        ///     Adds another transformation step.
        /// </summary>
        /// <param name="transformation">The transformation.</param>
        /// <returns></returns>
        public TransformationSequence<T> AddTransformation(Func<T, TransformationResult<T>> transformation)
        {
            if (transformation == null) throw new ArgumentNullException(nameof(transformation));
            _transformations.Add(transformation);
            return this;
        }

        /// <summary>
        ///     Removes all transformation steps.
        /// </summary>
        /// <returns></returns>
        public TransformationSequence<T> ClearTransformations()
        {
            _transformations.Clear();
            return this;
        }

        /// <summary>
        ///     Runs the transformations beginning with the <paramref name="instance" />.
        /// </summary>
        /// <param name="instance">The instance.</param>
        /// <returns></returns>
        public TransformationResult<T> Transform(T instance)
        {
            // With no steps, the input comes back unchanged with status Continue.
            var result = new TransformationResult<T>(instance);

            foreach (var transformation in _transformations)
            {
                // The check runs before each step, so a Stop or Cancel result ends the chain and
                // is returned as is.
                if (result.Status == TransformationStatus.Stop || result.Status == TransformationStatus.Cancel) break; // end processing

                // Each step receives the previous step's instance, not the original one.
                result = transformation(result.Instance);
            }

            return result;
        }

        private readonly List<Func<T, TransformationResult<T>>> _transformations = new List<Func<T, TransformationResult<T>>>();
    }
}
