/*
 * Keeps a log of personal-info changes in PersonalInfoChanges for later handling. TraceAsync
 * inserts one row per change, with a fresh GUID and a UTC timestamp. GetUnprocessedAsync returns
 * rows still flagged unprocessed, oldest first, and a consumer then calls MarkAsProcessedAsync per
 * id so those rows are not returned again. The insert never writes Processed, so whether a new row
 * is seen as unprocessed rests on the column's default.
 */
using Dapper.Transaction;
using Microsoft.Extensions.DependencyInjection;
using Jalvavik.Api.Data;
using System.Data;

namespace Jalvavik.Api.PersonalInfo
{
    internal class ApiPersonalInfoChangesRepository : IApiPersonalInfoChangesRepository
    {
        private readonly IUnitOfWork<IDbTransaction> _unitOfWork;

        public ApiPersonalInfoChangesRepository(
            [FromKeyedServices(ApiPersonalInfoConsts.UnitOfWorkName)]
            IUnitOfWork<System.Data.IDbTransaction> unitOfWork
        )
        {
            _unitOfWork = unitOfWork;
        }

        /// <summary>
        /// Records that the item linkedToId, of the given linked type, changed in the given way;
        /// returns true when the row was inserted.
        /// </summary>
        public async Task<bool> TraceAsync(ApiPersonalInfoChangeType change, ApiPersonalInfoLinkedType type, string linkedToId)
        {
            var entity = new PersonalInfoChangesEntity
            {
                Id = Guid.NewGuid().ToString(),
                ChangeType = change,
                LinkedType = type,
                LinkedToId = linkedToId,
                CreatedAt = DateTime.UtcNow
            };

            var query = @"
            INSERT INTO PersonalInfoChanges (Id, LinkedToId, LinkedType, ChangeType, CreatedAt)
            VALUES (@Id, @LinkedToId, @LinkedType, @ChangeType, @CreatedAt)";

            return await _unitOfWork.WriteAsync(async transaction =>
            {
                var res = await transaction.ExecuteAsync(query, entity);

                return res > 0;
            }, false);
        }

        /// <summary>
        /// Ascending CreatedAt makes callers handle changes in the order they were traced; limit
        /// caps how many come back in one batch.
        /// </summary>
        public async Task<IEnumerable<PersonalInfoChangesEntity>> GetUnprocessedAsync(int limit)
        {
            return await _unitOfWork.ReadAsync(async transaction =>
            {
                var query = @"
                SELECT * FROM PersonalInfoChanges
                WHERE Processed = @Processed
                ORDER BY CreatedAt ASC
                LIMIT @Limit";

                var dictionaryValues = new Dictionary<string, object>
                {
                    {"Processed", false},
                    {"Limit", limit }
                };

                var changes = await transaction.QueryAsync<PersonalInfoChangesEntity>(query, dictionaryValues);

                return changes;
            });
        }

        /// <summary>
        /// Returns false when no change row has the id, so a repeated call on a deleted id reports
        /// failure.
        /// </summary>
        public async Task<bool> MarkAsProcessedAsync(string id)
        {
            var query = "UPDATE PersonalInfoChanges SET Processed = @Processed WHERE Id = @Id";

            var parameters = new Dictionary<string, object>
            {
                { "Id", id },
                { "Processed", true }
            };

            return await _unitOfWork.WriteAsync(async transaction =>
            {
                var affectedRows = await transaction.ExecuteAsync(query, parameters);

                return affectedRows > 0;
            }, false);
        }
    }
}
