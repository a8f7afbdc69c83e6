/*
 * Configures AutoMapper to convert between stored FileStoreEntry records and FileMetadata, filling
 * Extension from the entry's Name.
 */
using AutoMapper;
using Dratavo.Connect.Common.Definitions.FileStoreModels;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.FileStoreService.DataAccess.Models;

namespace Dratavo.Connect.FileStoreService;

public class FileStoreMappingProfile : Profile
{
    /// <summary>
    /// Extension is derived from Name through PathExtensions. Other members map by matching names,
    /// and ReverseMap adds the FileMetadata-to-FileStoreEntry direction.
    /// </summary>
    public FileStoreMappingProfile()
    {
        // Main mapping
        CreateMap<FileStoreEntry, FileMetadata>()

            .ForMember(
                dest => dest.Extension, opt
                    => opt.MapFrom(src => PathExtensions.GetExtensionWithoutDot(src.Name)))

            .ReverseMap();
    }
}
