using System;
using System.Linq.Expressions;
using System.Reflection;

namespace Dratavo.CloudLink.Abstractions.Transport
{
    /// <summary>
    /// Represents a remote action.
    /// </summary>
    public static class RemoteAction
    {
        /// <summary>
        /// Gets the remote action name from the input parameter instance, request and response.
        /// </summary>
        /// <typeparam name="TInstance">The type of instance that wraps a concrete service.</typeparam>
        /// <typeparam name="TRequest">The type of the action request.</typeparam>
        /// <typeparam name="TResponse">The type of the action response.</typeparam>
        /// <param name="expression">The instance that is executing the request.</param>
        /// <returns>The full type name of the instance followed by the method name.</returns>
        public static string GetName<TInstance, TRequest, TResponse>(
            Expression<Func<TInstance, Func<TRequest, TResponse>>> expression)
        {
            // A null expression fails here instead of as a null reference inside the cast chain.
            if (expression == null)
            {
                throw new ArgumentNullException(nameof(expression));
            }

            // The name is the full type name of TInstance, a dot, then the method name, for
            // example "Ns.Service.Run" for Run on Ns.Service.
            return $"{typeof(TInstance).FullName}.{GetMethodName(expression)}";
        }

        private static string GetMethodName<TInstance, TRequest, TResponse>(
            Expression<Func<TInstance, Func<TRequest, TResponse>>> expression)
        {
            // Works only for a lambda shaped like x => x.Method, which becomes a delegate
            // conversion over a CreateDelegate call whose target is the MethodInfo constant; any
            // other shape throws InvalidCastException.
            return ((MethodInfo)((ConstantExpression)((MethodCallExpression)((UnaryExpression)expression.Body).Operand).Object).Value).Name;
        }
    }
}
