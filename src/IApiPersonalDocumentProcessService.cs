/*
 * Public operations on document processes. They list processes of a type in a workspace page by
 * page, fetch the current process for an account, and review a whole process or a single document.
 * They also submit a document and reassign a process to a workspace. Results come wrapped in
 * IApiResponse types.
 */
using Jalvavik.Api.Core.Response;
using Jalvavik.Localization;

namespace Jalvavik.Api.PersonalInfo
{
    public interface IApiPersonalDocumentProcessService
    {
        Task<IApiPagedListResponse<DocumentProcessResponse>> ListDocumentProcessesAsync(ApiPersonalInfoDocumentProcessType processType, string workspaceId, int begin, int count);
        Task<IApiResponse<DocumentProcessResponse>> GetCurrentDocumentProcessAsync(ApiPersonalInfoDocumentProcessType processType, string accountId, string workspaceId);
        Task<IApiResponse<DocumentProcessResponse>> GetDocumentProcessAsync(string processId);
        Task<IApiResponse<DocumentProcessResponse>> ReviewDocumentProcessAsync(string processId, DocumentProcessReviewRequest request);
        Task<IApiResponse<DocumentProcessResponse>> SubmitDocumentAsync(ApiPersonalInfoDocumentProcessType processType, DocumentRequest request, string accountId, string workspaceId);
        Task<IApiResponse<DocumentProcessResponse>> ReviewDocumentAsync(string processId, DocumentReviewRequest request);

        Task<IApiResponseMessage> SetWorkspaceIdAsync(string processId, string workspaceId);
    }
}
