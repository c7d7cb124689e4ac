/*
 * Document process as returned to clients, with its status and next document derived from its
 * documents and template. Documents and Template are excluded from JSON. Clients see only
 * RequestedDocuments, filtered through the template's selectors, and the translated
 * DocumentSummary. Template must be set before any of these derived properties is read.
 */
using System.Text.Json.Serialization;
using Jalvavik.Api.Core.Abstract;
using Jalvavik.Localization;

namespace Jalvavik.Api.PersonalInfo;

public sealed class DocumentProcessResponse : BaseApiResponseDto
{
    public required string Id { get; set; }
    public required string AccountId { get; set; }
    public required string WorkspaceId { get; set; }
    public required string ProcessTitle { get; set; }
    public required string ProcessDescription { get; set; }
    public required ApiPersonalInfoDocumentProcessType ProcessType { get; set; }

    /// <summary>
    /// Status stored with the process entity. It is used only in the case handled by the Status
    /// getter.
    /// </summary>
    private ApiPersonalInfoDocumentProcessStatus? _status;

    internal void SetStatus(ApiPersonalInfoDocumentProcessStatus status)
    {
        _status = status;
    }

    public ApiPersonalInfoDocumentProcessStatus Status
    {
        get
        {
            var nextDoc = NextDoc;
            // A stored final status is kept only while nothing is left to submit. For example, a
            // final stored status with one Revoked document reports PendingSubmit.
            if (_status != null && _status.IsFinalStatus() && nextDoc == null)
                return _status;

            return nextDoc == null ?
                ApiPersonalInfoDocumentProcessStatus.InReview :
                ApiPersonalInfoDocumentProcessStatus.PendingSubmit;
        }
    }

    /// <summary>
    /// Lowest-numbered requested document that is PendingSubmit or Revoked. Null when all requested
    /// documents are past that stage.
    /// </summary>
    public DocumentResponse? NextDoc => RequestedDocuments
        .Where(d => d.Status == ApiPersonalInfoDocumentStatus.PendingSubmit ||
                    d.Status == ApiPersonalInfoDocumentStatus.Revoked)
        .OrderBy(d => d.DocumentNumber).FirstOrDefault();

    [JsonIgnore]
    public IList<DocumentResponse> Documents { get; set; } = default!;
    public IList<DocumentResponse> RequestedDocuments => Template.RequestedDocuments(this)
        .Select(td => Documents.First(d => d.DocumentNumber == td.DocumentNumber)).ToList();
    public string[] DocumentSummary => Template.RequestedDocuments(this)
        .Select(d => d.DocumentTitleKey.Translate()).ToArray();

    public required DateTimeOffset LastModified { get; set; }
    public required string BlockedNote { get; set; }
    public required object Metadata { get; set; }

    [JsonIgnore]
    public ApiPersonalInfoDocumentProcessTemplate Template { get; set; } = default!;
}
