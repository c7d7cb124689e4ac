/*
 * Reads and writes rows of the PersonalDocumentProcess table through a keyed unit of work, with
 * lookups running inside ReadAsync and inserts and updates inside WriteAsync. Reads can be limited
 * to one workspace, but only when the workspace id passes IsValidUUID; any other value drops the
 * workspace condition. For PostgreSQL, writes add a jsonb cast to the Documents parameter, chosen
 * from the keyed driver options.
 */
using Dapper.Transaction;
using Microsoft.Extensions.DependencyInjection;
using Jalvavik.Api.Core.Types;
using Jalvavik.Api.Data;
using Jalvavik.Api.Data.Dependency;
using Jalvavik.Api.Data.Provider;
using Jalvavik.Core.Extensions;
using System.Data;

namespace Jalvavik.Api.PersonalInfo
{
    internal class ApiPersonalDocumentProcessRepository : IApiPersonalDocumentProcessRepository
    {
        private readonly IUnitOfWork<IDbTransaction> _unitOfWork;
        /// <summary>
        /// Used only to choose the SQL dialect detail, the jsonb cast, for the Documents column.
        /// </summary>
        private readonly ApiUnitOfWorkDbDriverOptions _dbDriverOptions;

        public ApiPersonalDocumentProcessRepository(
            [FromKeyedServices(ApiPersonalInfoConsts.UnitOfWorkName)]
            IUnitOfWork<System.Data.IDbTransaction> unitOfWork,

            [FromKeyedServices(ApiPersonalInfoConsts.DbDriverOptions)]
            ApiUnitOfWorkDbDriverOptions dbDriverOptions
        )
        {
            _unitOfWork = unitOfWork;
            _dbDriverOptions = dbDriverOptions;
        }

        /// <summary>
        /// Returns one page of processes of a type, newest first, along with the number of all
        /// matching rows. For example, begin 20 and count 10 return the 21st to 30th newest rows,
        /// while total counts every match.
        /// </summary>
        public async Task<(int total, IEnumerable<PersonalDocumentProcessEntity> items)> ListAsync(ApiPersonalInfoDocumentProcessType processType, string workspaceId, int begin, int count)
        {
            return await this._unitOfWork.ReadAsync(async transaction =>
            {
                var query = "SELECT * FROM PersonalDocumentProcess WHERE ProcessType = @ProcessType";
                var countQuery = "SELECT Count(*) FROM PersonalDocumentProcess WHERE ProcessType = @ProcessType";

                // The count query shares this dictionary; it does not reference Limit or Offset.
                var parameters = new Dictionary<string, object>
                {
                    { "ProcessType", processType.ToString() },
                    { "Limit", count },
                    { "Offset", begin }
                };

                // Both queries get the same workspace condition, so the total stays in step with
                // the filter used for the page.
                if (workspaceId.IsValidUUID())
                {
                    query += " AND WorkspaceId = @WorkspaceId";
                    countQuery += " AND WorkspaceId = @WorkspaceId";
                    parameters.Add("WorkspaceId", workspaceId);
                }

                // Paging is appended only to the item query, so the count covers every matching
                // row and not just this page.
                query += " ORDER BY CreatedAt DESC LIMIT @Limit OFFSET @Offset";

                var results = await transaction.QueryAsync<PersonalDocumentProcessEntity>(
                    query,
                    parameters);

                // This runs in the same ReadAsync callback as the page query, after it.
                var totalCount = await transaction.ExecuteScalarAsync<int>(
                    countQuery,
                    parameters);

                return (totalCount, results);
            });
        }

        /// <summary>
        /// Returns the newest process of the given type for an account, or null when none matches.
        /// </summary>
        public async Task<PersonalDocumentProcessEntity?> GetByAccountIdAsync(ApiPersonalInfoDocumentProcessType processType, string accountId, string workspaceId)
        {
            return await this._unitOfWork.ReadAsync(async transaction =>
            {
                var query = "SELECT * FROM PersonalDocumentProcess WHERE AccountId = @AccountId AND ProcessType = @ProcessType";

                var parameters = new Dictionary<string, object>
                {
                    {"ProcessType", processType.ToString() },
                    { "AccountId", accountId }
                };

                if (workspaceId.IsValidUUID())
                {
                    query += " AND WorkspaceId = @WorkspaceId";
                    parameters.Add("WorkspaceId", workspaceId);
                }

                query += " ORDER BY CreatedAt DESC";

                // Together with ORDER BY CreatedAt DESC, this takes the most recent row when an
                // account has several.
                return await transaction.QueryFirstOrDefaultAsync<PersonalDocumentProcessEntity>(
                    query,
                    parameters);
            });
        }

        public async Task<bool> CreateAsync(PersonalDocumentProcessEntity entity)
        {
            // Only this fixed suffix is interpolated into the SQL; every value is still sent as a
            // Dapper parameter named after an entity property.
            var jsonCast = _dbDriverOptions.DriverType == UnitOfWorkDriverType.Npgsql ? "::jsonb" : "";

            var query = @$"
            INSERT INTO PersonalDocumentProcess
            (Id, AccountId, WorkspaceId, Status, ProcessType, Documents, BlockedNote, CreatedAt, UpdatedAt)
            VALUES (@Id, @AccountId, @WorkspaceId, @Status, @ProcessType, @Documents{jsonCast}, @BlockedNote, @CreatedAt, @UpdatedAt)";

            return await _unitOfWork.WriteAsync(async transaction =>
            {
                var res = await transaction.ExecuteAsync(query, entity);

                // True when the insert affected at least one row.
                return res > 0;
            }, false);
        }

        /// <summary>
        /// Overwrites every column except CreatedAt, matched by Id; returns false when no row has
        /// that Id.
        /// </summary>
        public async Task<bool> UpdateAsync(PersonalDocumentProcessEntity entity)
        {
            var jsonCast = _dbDriverOptions.DriverType == UnitOfWorkDriverType.Npgsql ? "::jsonb" : "";

            var query = @$"
            UPDATE PersonalDocumentProcess
            SET AccountId = @AccountId,
                WorkspaceId = @WorkspaceId,
                Status = @Status,
                ProcessType = @ProcessType,
                Documents = @Documents{jsonCast},
                BlockedNote = @BlockedNote,
                UpdatedAt = @UpdatedAt
            WHERE Id = @Id";

            return await _unitOfWork.WriteAsync(async transaction =>
            {
                var res = await transaction.ExecuteAsync(query, entity);

                return res > 0;
            }, false);
        }

        /// <summary>
        /// Returns null when no process has the id.
        /// </summary>
        public async Task<PersonalDocumentProcessEntity?> GetByIdAsync(string processId)
        {
            return await this._unitOfWork.ReadAsync(async transaction =>
            {
                var query = "SELECT * FROM PersonalDocumentProcess WHERE Id = @Id";

                var parameters = new Dictionary<string, object>
                {
                    { "Id", processId }
                };

                return await transaction.QueryFirstOrDefaultAsync<PersonalDocumentProcessEntity>(
                    query,
                    parameters);
            });
        }
    }
}
