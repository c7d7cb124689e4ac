/*
 * Stores and loads document process entities. They can be looked up by id or by account and
 * workspace, browsed page by page, and created, updated or deleted.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Jalvavik.Api.PersonalInfo.Abstract;
using Jalvavik.Api.PersonalInfo.Entity;

namespace Jalvavik.Api.PersonalInfo.Repository;

internal interface IApiPersonalDocumentProcessRepository 
{
    /// <summary>
    /// This member is internal, unlike the rest of the interface.
    /// </summary>
    internal Task<IList<PersonalDocumentProcessEntity>> GetAllAsync();
    /// <summary>
    /// Filters by type, a set of statuses, project, workspace and search text, and pages with a
    /// nullable index, a direction flag and a count.
    /// </summary>
    Task<IList<PersonalDocumentProcessEntity>> BrowseAsync(ApiPersonalInfoDocumentProcessType processType, ApiPersonalInfoDocumentProcessStatus[] processStatusList, string projectId, string workspaceId, long? index, bool isForward, int count, string search);
    Task<PersonalDocumentProcessEntity> GetByAccountIdAsync(ApiPersonalInfoDocumentProcessType processType, string accountId, string workspaceId);
    Task<IEnumerable<PersonalDocumentProcessEntity>> GetOwnProcessesByAccountIdAsync(string accountId, string workspaceId, ApiPersonalInfoDocumentProcessType[] processTypes);
    Task<PersonalDocumentProcessEntity> GetByIdAsync(string processId);
    /// <summary>
    /// Create, update and delete report their outcome as a bool, not as an exception.
    /// </summary>
    Task<bool> CreateAsync(PersonalDocumentProcessEntity entity);
    Task<bool> UpdateAsync(PersonalDocumentProcessEntity entity);
    Task<bool> DeleteByIdAsync(string processId);
}
