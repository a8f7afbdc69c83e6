/*
 * Generic and convenience wrappers over IDependencyInjectionContainer and the
 * DependencyServiceProvider delegate. Each registration helper turns its type arguments into Type
 * objects and forwards to one of the interface's six methods. It returns the container it gets
 * back, so calls can be chained. GetService is the typed read side: it calls the provider delegate
 * with typeof(TService) and casts the result. The supplier overloads stack on each other, ending
 * in the interface's factory-based AddSingleton.
 */
namespace Dratavo.NetStandard.Abstractions
{
    using System;

    public static class DependencyInjectionContainerExtensions                                         
    {                                                                                                  
        /// <summary>
        /// Single-type form: TImplementation is passed as the only type, with no separate
        /// abstraction type.
        /// </summary>
        public static IDependencyInjectionContainer AddTransient<TImplementation>(this IDependencyInjectionContainer container)
        {                                                                                              
            if (container == null) throw new ArgumentNullException(nameof(container));
            return container.AddTransient(typeof(TImplementation)                      );    
        }                                                                                              
                                                                                                       
        /// <summary>
        /// The where clause makes the compiler reject a TImplementation that is not assignable to
        /// TAbstraction. The Type-based interface signature cannot express this check.
        /// </summary>
        public static IDependencyInjectionContainer AddTransient<TAbstraction, TImplementation>(this IDependencyInjectionContainer container)
          where TImplementation : TAbstraction                                                         
        {                                                                                              
            if (container == null) throw new ArgumentNullException(nameof(container));
            return container.AddTransient(typeof(TAbstraction),    typeof(TImplementation));
        }                                                                                              
                                                                                                       
        /// <summary>
        /// Same single-type form as AddTransient&lt;TImplementation&gt;, forwarded to the singleton
        /// method instead.
        /// </summary>
        public static IDependencyInjectionContainer AddSingleton<TImplementation>(this IDependencyInjectionContainer container)
        {                                                                                              
            if (container == null) throw new ArgumentNullException(nameof(container));
            return container.AddSingleton(typeof(TImplementation)                          );
        }                                                                                              
                                                                                                       
        /// <summary>
        /// Singleton counterpart of the constrained two-type transient overload.
        /// </summary>
        public static IDependencyInjectionContainer AddSingleton<TAbstraction, TImplementation>(this IDependencyInjectionContainer container)
          where TImplementation : TAbstraction                                                         
        {                                                                                              
            if (container == null) throw new ArgumentNullException(nameof(container));
            return container.AddSingleton(typeof(TAbstraction),    typeof(TImplementation));
        }                                                                                              
                                                                                                       
        /// <summary>
        /// Builds a provider-based factory. When the container invokes it with its provider,
        /// TImplementation is resolved through GetService and handed to supplier, and supplier's
        /// result becomes the TAbstraction instance. Example: with supplier x =&gt; new Wrapper(x),
        /// TImplementation is resolved first and the new Wrapper is returned. A null container is
        /// rejected by the overload called next.
        /// </summary>
        public static IDependencyInjectionContainer AddSingleton<TAbstraction, TImplementation>(this IDependencyInjectionContainer container, Func<TImplementation, TAbstraction> supplier)
        {                                                                                              
            // Call chain: this overload, then the single-type-argument supplier overload below,
            // then the interface's AddSingleton(Type, Func) method.
            return container.AddSingleton<TAbstraction>(sp => supplier(sp.GetService<TImplementation>()));                                                    
        }                                                                                              
                                                                                                       
        /// <summary>
        /// Adapts the typed supplier to the interface's Func&lt;DependencyServiceProvider,
        /// object&gt;. A value-type TAbstraction result is boxed on the way out.
        /// </summary>
        public static IDependencyInjectionContainer AddSingleton<TAbstraction>(this IDependencyInjectionContainer container, Func<DependencyServiceProvider, TAbstraction> supplier)
        {                                                                                              
            if (container == null) throw new ArgumentNullException(nameof(container));
            if (supplier == null) throw new ArgumentNullException(nameof(supplier));
            return container.AddSingleton(typeof(TAbstraction),    sp => supplier(sp)    );
        }                                                                                              
                                                                                                       
        public static IDependencyInjectionContainer AddSingleton<TAbstraction>(this IDependencyInjectionContainer container, object instance)
        {                                                                                              
            if (instance == null) throw new ArgumentNullException(nameof(instance));
            // The cast to TAbstraction throws InvalidCastException when instance is not a
            // TAbstraction, so a mismatched instance fails here. The cast back to object hands the
            // instance to the interface's AddSingleton(Type, object).
            return container.AddSingleton(typeof(TAbstraction), (object)(TAbstraction)instance);                                  
        }                                                                                              
                                                                                                       
        /// <summary>
        /// Registers instance under instance.GetType(), its runtime type. For example, a
        /// List&lt;int&gt; passed through an object or IEnumerable&lt;int&gt; variable is
        /// registered under List&lt;int&gt;.
        /// </summary>
        public static IDependencyInjectionContainer AddInstance(this IDependencyInjectionContainer container, object instance)
        {                                                                                              
            if (instance == null) throw new ArgumentNullException(nameof(instance));
            return container.AddSingleton(instance.GetType(), instance);                                   
        }                                                                                              
                                                                                                       
        /// <summary>
        /// Resolves by calling the delegate with typeof(TService) and casting the result. An object
        /// of another type throws InvalidCastException. A null result throws NullReferenceException
        /// when TService is a non-nullable value type.
        /// </summary>
        public static TService GetService<TService>(this DependencyServiceProvider serviceProvider)    
        {                                                                                              
            if (serviceProvider == null) throw new ArgumentNullException(nameof(serviceProvider));
            return (TService)serviceProvider(typeof(TService));                                      
        }                                                                                              
    }                                                                                                  
}
