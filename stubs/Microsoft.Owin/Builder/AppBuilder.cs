// Stands in for Microsoft.Owin.Builder.AppBuilder of the Microsoft.Owin package: chains OwinMiddleware types and
// instances into one OWIN application function; a request no middleware answers gets 404.
namespace Microsoft.Owin.Builder
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using global::Owin;

    public class AppBuilder : IAppBuilder
    {
        private readonly List<Func<OwinMiddleware, OwinMiddleware>> _middleware = new List<Func<OwinMiddleware, OwinMiddleware>>();

        public IDictionary<string, object> Properties { get; } = new Dictionary<string, object>(StringComparer.Ordinal);

        /// <summary>
        /// Takes an <see cref="OwinMiddleware"/> type, built with the next middleware and <paramref name="args"/>, or a
        /// <c>Func&lt;OwinMiddleware, OwinMiddleware&gt;</c>.
        /// </summary>
        public IAppBuilder Use(object middleware, params object[] args)
        {
            var type = middleware as Type;
            if (type != null && typeof(OwinMiddleware).IsAssignableFrom(type))
            {
                _middleware.Add(next => (OwinMiddleware)Activator.CreateInstance(type, new object[] { next }.Concat(args ?? new object[0]).ToArray()));
            }
            else if (middleware is Func<OwinMiddleware, OwinMiddleware> factory)
            {
                _middleware.Add(factory);
            }
            else
            {
                throw new NotSupportedException("Unsupported middleware: " + middleware);
            }

            return this;
        }

        /// <summary>
        /// Builds the application as <c>Func&lt;IDictionary&lt;string, object&gt;, Task&gt;</c>.
        /// </summary>
        public object Build(Type returnType)
        {
            OwinMiddleware app = new NotFound();
            for (int i = _middleware.Count - 1; i >= 0; i--)
            {
                app = _middleware[i](app);
            }

            Func<IDictionary<string, object>, Task> appFunc = environment => app.Invoke(new OwinContext(environment));
            return appFunc;
        }

        private sealed class NotFound : OwinMiddleware
        {
            public NotFound()
                : base(null)
            {
            }

            public override Task Invoke(IOwinContext context)
            {
                context.Response.StatusCode = 404;
                return Task.FromResult(0);
            }
        }
    }
}
