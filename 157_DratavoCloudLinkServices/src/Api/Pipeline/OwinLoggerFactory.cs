/*
 * Supplies OWIN with loggers that write exceptions to a program trace obtained from the Web API
 * dependency resolver.
 */
using System;
using System.Web.Http.Dependencies;
using Microsoft.Owin.Logging;
using Dratavo.Diagnostics;

namespace Dratavo.CloudLink.Services.Api.Pipeline
{
    public sealed class OwinLoggerFactory : ILoggerFactory
    {
        private readonly IDependencyResolver _dependencyResolver;

        public OwinLoggerFactory(IDependencyResolver dependencyResolver)
        {
            _dependencyResolver = dependencyResolver ?? throw new ArgumentNullException(nameof(dependencyResolver));
        }

        public ILogger Create(string name)
        {
            // The logger name is ignored, and each call resolves IProgramTrace from a new resolver
            // scope.
            return new OwinExceptionLogger((IProgramTrace) _dependencyResolver.BeginScope().GetService(typeof(IProgramTrace)));
        }
    }
}
