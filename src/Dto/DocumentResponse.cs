/*
 * One document inside a process response. DocumentNumber links it to its template entry in
 * DocumentProcessResponse.RequestedDocuments. Status feeds that process's Status and NextDoc,
 * where Skipped documents are left out.
 */
using Jalvavik.Api.Core.Abstract;
using Jalvavik.Api.PersonalInfo.Abstract;
namespace Jalvavik.Api.PersonalInfo.Dto;

public sealed class DocumentResponse : BaseApiResponseDto
{
    public required int DocumentNumber { get; set; }
    public required string DocumentTitle { get; set; }
    public required string DocumentDescription { get; set; }
    public required ApiPersonalInfoDocumentType DocumentType { get; set; }
    public required bool IsRequired { get; set; }
    public required ApiPersonalInfoDocumentStatus Status { get; set; }
    public required string StructureHash { get; set; }
    public required string Note { get; set; }
    public required DocumentContentResponse Content { get; set; }
}
