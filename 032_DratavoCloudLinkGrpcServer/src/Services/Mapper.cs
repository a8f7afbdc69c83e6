using AutoMapper;
using Dratavo.CloudLink.Services.DirectoryServices;

namespace Dratavo.CloudLink.GrpcServer.Services
{
    /// <summary>
    /// The static mapper the directory converters call (AutoMapper's static API is gone since version 9):
    /// 189's directory model to the legacy contracts, with 157's profile.
    /// </summary>
    internal static class Mapper
    {
        private static readonly IMapper Instance = new MapperConfiguration(cfg => cfg.AddProfile<DirectoryServicesAutoMapperProfile>()).CreateMapper();

        public static TDestination Map<TSource, TDestination>(TSource source) => Instance.Map<TSource, TDestination>(source);
    }
}
