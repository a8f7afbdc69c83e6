using Asp.Versioning;
using Asp.Versioning.ApplicationModels;
using Microsoft.AspNetCore.Mvc.ApplicationModels;
using System.Reflection;
using Dratavo.IoT.ManagementServer.Controllers;
using ControllerType = Microsoft.AspNetCore.Mvc.ApplicationModels.ControllerModel;
using Assembly = System.Reflection.Assembly;

namespace Dratavo.IoT.ManagementServer.Utilities.Api
{
    /// <summary>
    /// Defining patterns for registering api controllers into versioning service.
    /// </summary>
    public static class ApiVersioningExtensions
    {
        /// <summary>
        /// Getting all controllers of current assembly
        /// </summary>
        private static Type[] GetAllControllers() => Assembly.GetAssembly(typeof(ServerStartup))?
            .GetTypes()
            .Where(t => typeof(BaseApiController).IsAssignableFrom(t))
            .ToArray() ?? Array.Empty<Type>();

        /// <summary>
        /// This class contains the specifications for validating API controllers in the application.
        /// It implements the IApiControllerSpecification interface to define the conditions that a controller must meet to be considered valid.
        /// </summary>
        private class BaseApiControllerSpecification : IApiControllerSpecification
        {
            // Getting type of BaseApiController
            private readonly Type type = typeof(BaseApiController).GetTypeInfo();

            /// <summary>
            /// Determines whether the specified controller satisfies the type specification.
            /// This method checks if the current type is assignable from the type of the given controller.
            /// </summary>
            public bool IsSatisfiedBy(ControllerType controller)
            {
                // Checking the satisfaction of the type of the API controller.
                return type.IsAssignableFrom(controller.ControllerType);
            }
        }
    }
}
