/*
 * Response for one document's content: type, field responses and file details grouped under
 * ContentFiles. The obsolete top-level file properties read through ContentFiles and give null
 * when ContentFiles is null.
 */
using System.Text.Json.Serialization;
using Jalvavik.Api.Core.Abstract;
using Jalvavik.Api.PersonalInfo.Abstract;

namespace Jalvavik.Api.PersonalInfo.Dto;

public sealed class DocumentContentResponse : BaseApiResponseDto
{
    public required ApiPersonalInfoDocumentContentType ContentType { get; set; }
    public required IList<DocumentContentFieldsResponse> ContentFields { get; set; }
    public required DocumentContentFilesResponse ContentFiles { get; set; }

    [Obsolete("Use ContentFiles.FileUrl instead")]
    public string? FileUrl => ContentFiles?.FileUrl;

    [Obsolete("Use ContentFiles.SecondaryFileUrl instead")]
    public string? SecondaryFileUrl => ContentFiles?.SecondaryFileUrl;

    [Obsolete("Use ContentFiles.AllowedFileExtensions instead")]
    public string[]? AllowedFileExtensions => ContentFiles?.AllowedFileExtensions;

    [Obsolete("Use ContentFiles.MaxSizeMb instead")]
    public int? MaxSizeMb => ContentFiles?.MaxSizeMb;
}
