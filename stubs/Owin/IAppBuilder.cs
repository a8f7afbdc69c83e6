// Stands in for Owin.IAppBuilder of the Owin package: the builder an OWIN application adds its middleware to.
namespace Owin
{
    using System;
    using System.Collections.Generic;

    public interface IAppBuilder
    {
        IDictionary<string, object> Properties { get; }

        IAppBuilder Use(object middleware, params object[] args);

        object Build(Type returnType);
    }
}
