/*
 * Records changes to processes and personal info as entries. The unprocessed entries can later be
 * read in a batch bounded by limit and marked one by one by id.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Jalvavik.Api.PersonalInfo.Abstract;
using Jalvavik.Api.PersonalInfo.Entity;

namespace Jalvavik.Api.PersonalInfo.Repository;

internal interface IApiPersonalInfoChangesRepository
{
    /// <summary>
    /// Stores both the old and the new status, so each entry describes one transition.
    /// </summary>
    Task TraceProcessChangeAsync(string processId, ApiPersonalInfoDocumentProcessStatus oldStatus, ApiPersonalInfoDocumentProcessStatus newStatus);
    Task TraceProcessDeletedAsync(string processId);
    Task TraceInfoChangeAsync(string infoId, ApiPersonalInfoChangeType changeType);
    Task<IEnumerable<PersonalInfoChangesEntity>> GetUnprocessedAsync(int limit);
    Task<bool> MarkAsProcessedAsync(string id);
}
