/*
 * Records change events for personal info records and document processes in the
 * PersonalInfoChanges table and serves them back as a work queue. Each public trace method builds
 * a row through TraceAsync and throws ApiFailedException when the insert affects no row, so a
 * normal return means the event was written. GetUnprocessedAsync hands out the oldest pending
 * rows, and MarkAsProcessedAsync deletes a row by id, so a consumer reads a batch and then marks
 * each entry it has handled.
 */
using System.Data;
using Dapper.Transaction;
using Microsoft.Extensions.DependencyInjection;
using Jalvavik.Api.Core.Exceptions;
using Jalvavik.Api.Data;
using Jalvavik.Api.PersonalInfo.Abstract;
using Jalvavik.Api.PersonalInfo.Entity;

namespace Jalvavik.Api.PersonalInfo.Repository
{
    internal class ApiPersonalInfoChangesRepository : IApiPersonalInfoChangesRepository
    {
        private readonly IUnitOfWork<IDbTransaction> _unitOfWork;

        public ApiPersonalInfoChangesRepository([FromKeyedServices(ApiPersonalInfoConsts.UnitOfWorkName)] IUnitOfWork<IDbTransaction> unitOfWork)
        {
            _unitOfWork = unitOfWork;
        }

        /// <summary>
        /// Records an Info-linked change of the given type for infoId.
        /// </summary>
        public async Task TraceInfoChangeAsync(string infoId, ApiPersonalInfoChangeType changeType)
        {
            if (!await TraceAsync(changeType, ApiPersonalInfoLinkedType.Info, infoId))
            {
                throw new ApiFailedException("Failed to trace info change");
            }
        }

        public async Task TraceProcessChangeAsync(string processId, ApiPersonalInfoDocumentProcessStatus oldStatus, ApiPersonalInfoDocumentProcessStatus newStatus)
        {
            // Only a real status transition is recorded. Equal statuses write nothing and raise no
            // exception, and the change type is derived from the new status through
            // FromProcessStatus.
            if (oldStatus != newStatus)
            {
                if (!await TraceAsync(ApiPersonalInfoChangeType.FromProcessStatus(newStatus), ApiPersonalInfoLinkedType.Process, processId))
                {
                    throw new ApiFailedException("Failed to trace process change");
                }
            }
        }

        public async Task TraceProcessDeletedAsync(string processId)
        {
            if (!await TraceAsync(ApiPersonalInfoChangeType.ProcessDeleted, ApiPersonalInfoLinkedType.Process, processId))
            {
                throw new ApiFailedException("Failed to trace process deletion");
            }
        }

        private async Task<bool> TraceAsync(ApiPersonalInfoChangeType change, ApiPersonalInfoLinkedType type, string linkedToId)
        {
            // Each event gets a fresh GUID id and a UTC timestamp, and the change and link types
            // are stored through their Value.
            var entity = new PersonalInfoChangesEntity
            {
                Id = Guid.NewGuid().ToString(),
                ChangeType = change.Value,
                LinkedType = type.Value,
                LinkedToId = linkedToId,
                CreatedAt = DateTime.UtcNow
            };

            var query = @"
            INSERT INTO PersonalInfoChanges (Id, LinkedToId, LinkedType, ChangeType, CreatedAt)
            VALUES (@Id, @LinkedToId, @LinkedType, @ChangeType, @CreatedAt)";

            return await _unitOfWork.WriteAsync(async (transaction) =>
            {
                return await transaction.ExecuteAsync(query, entity) > 0;
            }, false);
        }

        public async Task<IEnumerable<PersonalInfoChangesEntity>> GetUnprocessedAsync(int limit)
        {
            return await _unitOfWork.ReadAsync(async (transaction) =>
            {
                // The oldest rows come first, so events are consumed in the order they were
                // traced; limit caps the batch size.
                var queryData = @"
                SELECT * FROM PersonalInfoChanges
                WHERE Processed = @Processed
                ORDER BY CreatedAt ASC
                LIMIT @Limit";

                var queryParameters = new Dictionary<string, object?>()
                {
                    { "Processed", false },
                    { "Limit", limit }
                };

                return await transaction.QueryAsync<PersonalInfoChangesEntity>(queryData, queryParameters);
            });
        }


        /// <summary>
        /// Marking an event as processed deletes its row, so GetUnprocessedAsync never returns it
        /// again; the method returns false when the id no longer exists.
        /// </summary>
        public async Task<bool> MarkAsProcessedAsync(string id)
        {
            return await _unitOfWork.WriteAsync(async (transaction) =>
            {
                return await transaction.ExecuteAsync("DELETE FROM PersonalInfoChanges WHERE Id = @Id", new { Id = id }) > 0;
            }, false);
        }
    }
}
