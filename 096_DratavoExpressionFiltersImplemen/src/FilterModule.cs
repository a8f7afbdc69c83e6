/*
 * Compiles a filter expression into a dynamic method that takes a T and returns bool, exposed
 * through Filter. The constructor lets FilterGenerator walk the expression and emit IL, closes the
 * method with a return, and caches the delegate. LoadObject, called during that walk, allocates GC
 * handles for constants, and Dispose later frees them; after Dispose, calls to Filter throw.
 */
using Dratavo.ExpressionFilters.Filter;
using System.Collections.Concurrent;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;

namespace Dratavo.ExpressionFilters.Implementation.Filter
{
    internal sealed class FilterModule<T> : ICompiledFilter<T>
        where T : class
    {
        private delegate bool ExecuteFilter(T target);

        private readonly ConcurrentBag<GCHandle> _gcHandles = new();
        /// <summary>
        /// Static, so it is shared by every FilterModule&lt;T&gt; with the same T. It is
        /// incremented atomically so that concurrent constructions get distinct method names.
        /// </summary>
        private static int _nextMethodId;

        private ExecuteFilter? _filter;

        internal FilterModule(Dratavo.ExpressionFilters.Filter.Filter filter, IReadOnlyDictionary<string, string>? symbolConverter = null)
        {
            var assemblyBuilder = AssemblyBuilder.DefineDynamicAssembly(
                new AssemblyName("DratavoDynamicExpressionAssembly"), AssemblyBuilderAccess.RunAndCollect);

            var msilModule = assemblyBuilder.DefineDynamicModule("DratavoDynamicExpressionModule");

            var methodNumber = Interlocked.Increment(ref _nextMethodId);
            var method = new DynamicMethod($"DratavoDynamicExpressionMethod{methodNumber}", typeof(bool), new[] { typeof(T) }, msilModule);
            var generator = method.GetILGenerator();

            var filterGenerator = new FilterGenerator<T>(this, generator, symbolConverter);

            _ = filter.Expression.Execute(filterGenerator);

            generator.Emit(OpCodes.Ret);

            _filter = (ExecuteFilter)method.CreateDelegate(typeof(ExecuteFilter));

            // Reads _filter on each call, so a call made after Dispose throws instead of running
            // the released method.
            Filter = target => (_filter ?? throw new InvalidOperationException("The generated filter has been unloaded.")).Invoke(target);
        }

        public Func<T, bool> Filter { get; }

        public void Dispose()
        {
            _filter = null;

            while (_gcHandles.TryTake(out var handle))
            {
                handle.Free();
            }
        }

        internal void LoadObject<TValue>(ILGenerator generator, TValue? inst)
        {
            if (inst == null)
            {
                generator.Emit(OpCodes.Ldnull);
                return;
            }

            // The handle keeps inst reachable until Dispose frees it. Its integer value is emitted
            // as a constant matching the process pointer width, followed by ldobj for TValue.
            var gcHandle = GCHandle.Alloc(inst);
            _gcHandles.Add(gcHandle);

            var instPointer = GCHandle.ToIntPtr(gcHandle);
            if (IntPtr.Size == 4)
            {
                generator.Emit(OpCodes.Ldc_I4, instPointer.ToInt32());
            }
            else
            {
                generator.Emit(OpCodes.Ldc_I8, instPointer.ToInt64());
            }

            generator.Emit(OpCodes.Ldobj, typeof(TValue));
        }
    }
}
