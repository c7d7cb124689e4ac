/*
 * File links for a document's content, with the allowed extensions and an optional size limit.
 */
namespace Jalvavik.Api.PersonalInfo.Dto;

public sealed class DocumentContentFilesResponse
{
    public required string FileUrl { get; set; }
    public required string SecondaryFileUrl { get; set; }
    public required string[] AllowedFileExtensions { get; set; }
    public required int? MaxSizeMb { get; set; }
}
