/*
 * One document of a process as returned to clients, with translated title, type, review status,
 * note and content.
 */
using Jalvavik.Api.Core.Abstract;

namespace Jalvavik.Api.PersonalInfo;

public sealed class DocumentResponse : BaseApiResponseDto
{
    public required int DocumentNumber { get; set; }
    public required string DocumentTitle { get; set; }
    public required string DocumentDescription { get; set; }
    public required ApiPersonalInfoDocumentType DocumentType { get; set; }
    public required ApiPersonalInfoDocumentStatus Status { get; set; }
    public required string Note { get; set; }
    public required DocumentContentResponse Content { get; set; }
}
