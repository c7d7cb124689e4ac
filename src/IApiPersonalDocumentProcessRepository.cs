/*
 * Internal data access for document-process entities: a paged listing by type and workspace,
 * lookup by account or by id, and create and update calls that report success as a boolean.
 */
using Jalvavik.Localization;

namespace Jalvavik.Api.PersonalInfo
{
    internal interface IApiPersonalDocumentProcessRepository
    {
        Task<(int, IEnumerable<PersonalDocumentProcessEntity>)> ListAsync(ApiPersonalInfoDocumentProcessType processType, string workspaceId, int begin, int count);
        Task<PersonalDocumentProcessEntity?> GetByAccountIdAsync(ApiPersonalInfoDocumentProcessType processType, string accountId, string workspaceId);
        Task<PersonalDocumentProcessEntity?> GetByIdAsync(string processId);
        Task<bool> CreateAsync(PersonalDocumentProcessEntity entity);
        Task<bool> UpdateAsync(PersonalDocumentProcessEntity entity);
    }
}
