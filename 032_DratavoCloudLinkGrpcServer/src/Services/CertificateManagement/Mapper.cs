using AutoMapper;

namespace Dratavo.CloudLink.GrpcServer.Services.CertificateManagement
{
    using Contracts = Dratavo.CloudLink.Abstractions.LegacyContracts.CertificateManagement;
    using Model = Dratavo.CertificateManagement.Model;

    /// <summary>
    /// The static mapper the converters call (AutoMapper's static API is gone since version 9): the
    /// certificate-management contracts and their models, both ways.
    /// </summary>
    internal static class Mapper
    {
        private static readonly IMapper Instance = new MapperConfiguration(cfg =>
        {
            cfg.CreateMap<Model.AdcsScepConfiguration, Contracts.AdcsScepConfiguration>().ReverseMap();
            cfg.CreateMap<Contracts.EstConfiguration, Model.EstConfiguration>();
            cfg.CreateMap<Model.AdcsConfiguration, Contracts.AdcsConfiguration>().ReverseMap();
            cfg.CreateMap<Model.CertificateTemplate, Contracts.CertificateTemplate>().ReverseMap();
        }).CreateMapper();

        public static TDestination Map<TSource, TDestination>(TSource source) => Instance.Map<TSource, TDestination>(source);
    }
}
