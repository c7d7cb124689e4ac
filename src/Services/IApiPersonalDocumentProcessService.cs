/*
 * Offers document process operations wrapped in API response types. Calls that take a
 * PersonalInfoCallerIdentity act on the caller's own process of a given type, while calls that
 * take a processId act on any process by its id. Those include blocking, reviewing, setting the
 * workspace, clearing and deleting.
 */
using System.Threading;
using System.Threading.Tasks;
using Jalvavik.Api.Core.Response;
using Jalvavik.Api.PersonalInfo.Dto;
using Jalvavik.Api.PersonalInfo.Abstract;

namespace Jalvavik.Api.PersonalInfo.Services;

public interface IApiPersonalDocumentProcessService
{
    /// <summary>
    /// Pages through processes filtered by type, statuses and search text, using a nullable index
    /// with indexLinkedTo, a page size and a cancellation token.
    /// </summary>
    Task<IApiBrowsedListResponse<DocumentProcessResponse>> BrowseDocumentProcessesAsync(PersonalInfoCallerIdentity caller, ApiPersonalInfoDocumentProcessType processType, ApiPersonalInfoDocumentProcessStatus[] processStatusList, string search, long? index, string indexLinkedTo, int pageSize, CancellationToken cancellationToken);
    Task<IApiListResponse<DocumentProcessOwnSummaryResponse>> ListDocumentProcessOwnSummariesAsync(PersonalInfoCallerIdentity caller);
    Task<IApiResponse<DocumentProcessResponse>> GetCurrentDocumentProcessAsync(PersonalInfoCallerIdentity caller, ApiPersonalInfoDocumentProcessType processType);
    Task<IApiResponse<DocumentProcessResponse>> GetDocumentProcessAsync(string processId);
    Task<IApiResponse<DocumentProcessResponse>> BlockDocumentProcessAsync(string processId, DocumentProcessBlockRequest request);
    Task<IApiResponse<DocumentProcessResponse>> SubmitDocumentAsync(PersonalInfoCallerIdentity caller, ApiPersonalInfoDocumentProcessType processType, DocumentRequest request);
    /// <summary>
    /// Picks the document to skip by its number within the caller's process of the given type.
    /// </summary>
    Task<IApiResponse<DocumentProcessResponse>> SkipDocumentAsync(PersonalInfoCallerIdentity caller, ApiPersonalInfoDocumentProcessType processType, int documentNumber);
    Task<IApiResponse<DocumentProcessResponse>> ReviewDocumentAsync(string processId, DocumentReviewRequest request);
    Task<IApiResponseMessage> SetWorkspaceIdAsync(string processId, string workspaceId);
    /// <summary>
    /// Deleting returns only a message, while ClearDocumentProcessAsync returns the process that
    /// results.
    /// </summary>
    Task<IApiResponseMessage> DeleteDocumentProcessAsync(string processId);
    Task<IApiResponse<DocumentProcessResponse>> ClearDocumentProcessAsync(string processId);
}
