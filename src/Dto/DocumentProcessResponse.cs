/*
 * Response for one document process; it joins the process Template with the per-document responses
 * in Documents. Status, NextDoc, RequestedDocuments and DocumentSummary are computed again on each
 * read from Template and Documents. Both start as default! and are left out of JSON, so they must
 * be assigned before any of these members is read or the object is serialized. The two summary
 * classes at the end carry only title, description, type and, for the own variant, status.
 */
using System.Text.Json.Serialization;
using Jalvavik.Api.Core.Abstract;
using Jalvavik.Api.PersonalInfo.Abstract;
using Jalvavik.Localization;

namespace Jalvavik.Api.PersonalInfo.Dto;

public sealed class DocumentProcessResponse : BaseApiResponseDto
{
    /// <summary>
    /// Set through SetStatus; Status uses it only when it is a final status and no document is
    /// still awaiting submission.
    /// </summary>
    private ApiPersonalInfoDocumentProcessStatus _status;
    public required string Id { get; set; }
    public required string ProjectId { get; set; }
    public required string ProjectName { get; set; }
    public required string AccountId { get; set; }
    public required string WorkspaceId { get; set; }
    public required string ProcessTitle { get; set; }
    public required string ProcessDescription { get; set; }
    public required ApiPersonalInfoDocumentProcessType ProcessType { get; set; }
    public required string Version { get; set; }

    internal void SetStatus(ApiPersonalInfoDocumentProcessStatus status) => _status = status;

    /// <summary>
    /// Skipped documents are ignored. A pending or rejected document always yields PendingSubmit,
    /// even over a stored final status. Next comes a stored final status, then Approved when all
    /// remaining documents are approved. With no remaining documents, All is true and the result is
    /// Approved. For example, [Approved, Skipped, InReview] with no final stored status gives
    /// InReview.
    /// </summary>
    public ApiPersonalInfoDocumentProcessStatus Status
    {
        get
        {
            var requiredDocumentStatuses = RequestedDocuments
                .Where(d => d.Status != ApiPersonalInfoDocumentStatus.Skipped)
                .Select(d => d.Status)
                .ToList();

            if (requiredDocumentStatuses.Any(s => s == ApiPersonalInfoDocumentStatus.PendingSubmit || s == ApiPersonalInfoDocumentStatus.Rejected))
            {
                return ApiPersonalInfoDocumentProcessStatus.PendingSubmit;
            }

            if (_status is not null && _status.IsFinalStatus()) return _status;

            if (requiredDocumentStatuses.All(s => s == ApiPersonalInfoDocumentStatus.Approved))
            {
                return ApiPersonalInfoDocumentProcessStatus.Approved;
            }

            return ApiPersonalInfoDocumentProcessStatus.InReview;
        }
    }

    /// <summary>
    /// The lowest-numbered requested document that is pending or rejected, or null when none is.
    /// </summary>
    public DocumentResponse? NextDoc => RequestedDocuments
        .Where(d => d.Status == ApiPersonalInfoDocumentStatus.PendingSubmit || d.Status == ApiPersonalInfoDocumentStatus.Rejected)
        .OrderBy(d => d.DocumentNumber)
        .FirstOrDefault();

    [JsonIgnore]
    public IList<DocumentResponse> Documents { get; set; } = default!;

    /// <summary>
    /// Follows template order. First throws if a requested template document has no
    /// DocumentResponse with the same DocumentNumber.
    /// </summary>
    public IList<DocumentResponse> RequestedDocuments =>
        this.Template.RequestedDocuments(this).Select(td => Documents.First(d => d.DocumentNumber == td.DocumentNumber)).ToList();

    /// <summary>
    /// Translated title keys of the requested documents, in template order.
    /// </summary>
    public string[] DocumentSummary =>
        this.Template.RequestedDocuments(this).Select(d => d.DocumentTitleKey.Translate()).ToArray();

    public required DateTimeOffset LastModified { get; set; }
    public required string BlockedNote { get; set; }
    public required object? Metadata { get; set; }

    [JsonIgnore] public ApiPersonalInfoDocumentProcessTemplate Template { get; set; } = default!;
}

public class DocumentProcessSummaryResponse : BaseApiResponseDto
{
    public required string ProcessTitle { get; set; }
    public required string ProcessDescription { get; set; }
    public required ApiPersonalInfoDocumentProcessType ProcessType { get; set; }
}

public sealed class DocumentProcessOwnSummaryResponse : DocumentProcessSummaryResponse
{
    public required ApiPersonalInfoDocumentProcessStatus ProcessStatus { get; set; }
    public required string ProcessStatusDescription { get; set; }
}
