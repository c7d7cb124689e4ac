/*
 * Change log for personal data: records changes against a linked id, reads unprocessed entries up
 * to a limit and marks them processed.
 */
namespace Jalvavik.Api.PersonalInfo
{
    internal interface IApiPersonalInfoChangesRepository
    {
        Task<bool> TraceAsync(ApiPersonalInfoChangeType change, ApiPersonalInfoLinkedType type, string linkedToId);
        Task<IEnumerable<PersonalInfoChangesEntity>> GetUnprocessedAsync(int limit);
        Task<bool> MarkAsProcessedAsync(string id);
    }
}
