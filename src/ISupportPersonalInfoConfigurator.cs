/*
 * Application hooks the module calls. They say whether a workspace is required, supply
 * document-process templates, and add metadata to process responses. They also receive notice,
 * with the affected account, when a process or personal info changes.
 */
using Jalvavik.Api.Auth.Identity.Dto;
using Jalvavik.Core.Utils;

namespace Jalvavik.Api.PersonalInfo
{
    public interface ISupportPersonalInfoConfigurator : IServiceConfigurator
    {
        bool IsWorkspaceRequired { get; }
        ApiPersonalInfoDocumentProcessTemplate GetDocumentProcessTemplate(ApiPersonalInfoDocumentProcessType processType);
        Task<DocumentProcessResponse> AddDocumentProcessMetadataAsync(DocumentProcessResponse process);
        Task ProcessChangedAsync(ApiPersonalInfoChangeType change, DocumentProcessResponse process, ApiCompleteAccountResponse account);
        Task InfoChangedAsync(ApiPersonalInfoChangeType change, PersonalInfoResponse info, ApiCompleteAccountResponse account);

        IList<ApiPersonalInfoDocumentProcessTemplate> GetProcessTemplates();
    }
}
