/*
 * Registers AutoMapper mappings between stored file entries and file metadata, in both directions
 * through ReverseMap.
 */
using AutoMapper;
using Dratavo.IoT.Common.Definitions.FileStoreModels;
using Dratavo.IoT.Common.Extensions;
using Dratavo.IoT.FileStoreService.DataAccess.Models;

namespace Dratavo.IoT.FileStoreService;

/// <summary>
/// Mapping profile for the various types.
/// </summary>
public class FileStoreMappingProfile : Profile
{
    public FileStoreMappingProfile()
    {
        // Extension is derived from the entry's Name rather than copied from a same-named member.
        CreateMap<FileStoreEntry, FileMetadata>()
            .ForMember(dest => dest.Extension, opt =>
                opt.MapFrom(src => src.Name.GetExtensionWithoutDot())).ReverseMap();
    }
}
