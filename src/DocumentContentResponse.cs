/*
 * Content of one document: either data fields or the URLs of uploaded files, plus the allowed file
 * extensions and size limit.
 */
using Jalvavik.Api.Core.Abstract;

namespace Jalvavik.Api.PersonalInfo;

public sealed class DocumentContentResponse : BaseApiResponseDto
{
    public required ApiPersonalInfoDocumentContentType ContentType { get; set; }
    /// <summary>
    /// Null for documents whose template defined no fields.
    /// </summary>
    public required IList<DocumentContentFieldsResponse> ContentFields { get; set; }
    public required string FileUrl { get; set; }
    public required string SecondaryFileUrl { get; set; }
    public required string[] AllowedFileExtensions { get; set; }
    public required int? MaxSizeMb { get; set; }
}
