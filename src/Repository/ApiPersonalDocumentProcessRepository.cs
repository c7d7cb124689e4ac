/*
 * Reads and writes rows of the PersonalDocumentProcess table through Dapper, running each query
 * inside a read or write callback of a keyed unit of work that supplies the transaction. Queries
 * are built as SQL strings with named parameters. The injected driver options choose between
 * PostgreSQL syntax (jsonb casts, tsvector search, ILIKE) and the MATCH ... AGAINST and LIKE
 * syntax used for any other driver. BrowseAsync combines optional workspace, status and text
 * filters with cursor paging on SearchIndex, while the other lookups filter by account, id or
 * process type. Writes return true when at least one row was affected.
 */
using System.Data;
using Dapper.Transaction;
using Microsoft.Extensions.DependencyInjection;
using Jalvavik.Core.Extensions;
using Jalvavik.Api.Data;
using Jalvavik.Api.Data.Dependency;
using Jalvavik.Api.Data.Extensions;
using Jalvavik.Api.Data.Provider;
using Jalvavik.Api.PersonalInfo.Abstract;
using Jalvavik.Api.PersonalInfo.Entity;

namespace Jalvavik.Api.PersonalInfo.Repository
{
    internal class ApiPersonalDocumentProcessRepository : IApiPersonalDocumentProcessRepository
    {
        /// <summary>
        /// Supplies the transaction for every query; ApiPersonalInfoChangesRepository resolves it
        /// under the same key.
        /// </summary>
        private readonly IUnitOfWork<IDbTransaction> _unitOfWork;
        /// <summary>
        /// Only DriverType is read, to choose between the PostgreSQL and non-PostgreSQL SQL
        /// dialects.
        /// </summary>
        private readonly ApiUnitOfWorkDbDriverOptions _dbDriverOptions;

        public ApiPersonalDocumentProcessRepository([FromKeyedServices(ApiPersonalInfoConsts.UnitOfWorkName)] IUnitOfWork<IDbTransaction> unitOfWork, [FromKeyedServices(ApiPersonalInfoConsts.DbDriverOptions)] ApiUnitOfWorkDbDriverOptions dbDriverOptions)
        {
            _unitOfWork = unitOfWork;
            _dbDriverOptions = dbDriverOptions;
        }

        /// <summary>
        /// Returns every row with no filter, order or limit, turned into a list inside the read
        /// callback.
        /// </summary>
        public async Task<IList<PersonalDocumentProcessEntity>> GetAllAsync()
        {
            return await _unitOfWork.ReadAsync(async (transaction) =>
            {
                var queryData = "SELECT * FROM PersonalDocumentProcess";

                return (await transaction.QueryAsync<PersonalDocumentProcessEntity>(queryData)).ToList();
            });
        }
        /// <summary>
        /// Builds one filtered page for a project and process type. index is a cursor on
        /// SearchIndex, count becomes the LIMIT and isForward picks the direction. For example,
        /// index 50, isForward true and count 20 return up to 20 rows from SearchIndex 50 downward;
        /// with isForward false they are the rows above 50 in ascending SearchIndex order.
        /// </summary>
        public async Task<IList<PersonalDocumentProcessEntity>> BrowseAsync(ApiPersonalInfoDocumentProcessType processType, ApiPersonalInfoDocumentProcessStatus[] processStatusList, string projectId, string workspaceId, long? index, bool isForward, int count, string search)
        {
            return await _unitOfWork.ReadAsync(async (transaction) =>
            {
                var queryData = "SELECT * FROM PersonalDocumentProcess WHERE ProcessType = @ProcessType AND ProjectId = @ProjectId";
                // The process type is bound as its ToString() text, while the statuses below are
                // bound through their Value.
                var queryParameters = new Dictionary<string, object?>() { { "ProcessType", processType.ToString() }, { "ProjectId", projectId } };


                // The workspace filter is added only when workspaceId passes IsValidUUID;
                // otherwise all workspaces of the project are included.
                if (workspaceId.IsValidUUID())
                {
                    queryData += " AND WorkspaceId = @WorkspaceId";
                    queryParameters.Add("WorkspaceId", workspaceId);
                }

                // An empty status array adds no status filter, so every status matches.
                if (processStatusList.Any())
                {
                    // BuildInClause returns the placeholder list for the IN clause together with
                    // the parameter dictionary to use from here on, which replaces
                    // queryParameters.
                    string? sqlInClause = null;

                    (sqlInClause, queryParameters) = queryParameters.BuildInClause(processStatusList.Select(x => x.Value).ToArray(), "processStatusList");

                    queryData += " AND Status IN(" + sqlInClause + ")";
                }

                if (search.IsValidStr())
                {
                    // The text is lower-cased and trimmed before branching, so every search mode
                    // below works on lower-case input.
                    var searchText = search.ToLower().Trim();

                    // Three search modes follow: text containing whitespace, a single word longer
                    // than two characters, and a word of one or two characters.
                    if (searchText.HasWhiteSpace())
                    {
                        var words = searchText.Split(' ');

                        // Exactly two words become a prefix match that requires both words. For
                        // "ann lee", PostgreSQL gets "ann:* & lee:*" and the other driver gets
                        // "+ann* +lee*".
                        if (words.Length == 2)
                        {
                            if (_dbDriverOptions.DriverType == UnitOfWorkDriverType.PostgreSql)
                            {
                                queryData += " AND to_tsvector('simple', SearchText) @@ to_tsquery('simple', @SearchQuery)";
                                queryParameters.Add("SearchQuery", words[0] + ":* & " + words[1] + ":*");
                            }
                            else
                            {
                                queryData += " AND MATCH(SearchText) AGAINST(@SearchQuery IN BOOLEAN MODE)";
                                queryParameters.Add("SearchQuery", $"+{words[0]}* +{words[1]}*");
                            }
                        }
                        else
                        {


                            // Any other word count is searched as an exact phrase:
                            // phraseto_tsquery on PostgreSQL, or the whole text wrapped in double
                            // quotes in boolean mode.
                            if (_dbDriverOptions.DriverType == UnitOfWorkDriverType.PostgreSql)
                            {
                                queryData += " AND to_tsvector('simple', SearchText) @@ phraseto_tsquery('simple', @SearchQuery)";
                                queryParameters.Add("SearchQuery", searchText);
                            }
                            else
                            {
                                queryData += " AND MATCH(SearchText) AGAINST(@SearchQuery IN BOOLEAN MODE)";
                                queryParameters.Add("SearchQuery", "\"" + searchText + "\"");
                            }
                        }
                    }
                    else if (searchText.Length > 2)
                    {
                        // A single word of three or more characters is a prefix search, so "smith"
                        // becomes "smith:*" on PostgreSQL and "+smith*" otherwise.
                        if (_dbDriverOptions.DriverType == UnitOfWorkDriverType.PostgreSql)
                        {
                            queryData += " AND to_tsvector('simple', SearchText) @@ to_tsquery('simple', @SearchQuery)";
                            queryParameters.Add("SearchQuery", searchText + ":*"); //Postgresql search syntax
                        }
                        else
                        {
                            queryData += " AND MATCH(SearchText) AGAINST(@SearchQuery IN BOOLEAN MODE)";
                            queryParameters.Add("SearchQuery", "+" + searchText + "*");
                        }
                    }
                    else
                    {
                        // Input of one or two characters skips full-text search and uses a
                        // substring match, with ILIKE on PostgreSQL; "jo" becomes "%jo%".
                        if (_dbDriverOptions.DriverType == UnitOfWorkDriverType.PostgreSql)
                        {
                            queryData += " AND SearchText ILIKE @SearchQuery";
                        }
                        else
                        {
                            queryData += " AND SearchText LIKE @SearchQuery";
                        }

                        queryParameters.Add("SearchQuery", "%" + searchText + "%");
                    }
                }

                // With a cursor, forward paging takes SearchIndex at or below it in descending
                // order, and reverse paging takes values strictly above it in ascending order, so
                // the cursor row belongs only to the forward page.
                if (index.HasValue)
                {
                    if (isForward)
                    {
                        queryData += " AND SearchIndex <= @Index ORDER BY SearchIndex DESC"; // Forward
                    }
                    else
                    {
                        queryData += " AND SearchIndex > @Index ORDER BY SearchIndex"; // Reverse
                    }

                    queryParameters.Add("Index", index);
                }
                else
                {
                    // Without a cursor, the first page starts at the highest SearchIndex.
                    queryData += " ORDER BY SearchIndex DESC";
                }

                // LIMIT is appended last so it follows the ORDER BY on every path, with count
                // bound as the row limit.
                queryData += " LIMIT @Limit";
                queryParameters.Add("Limit", count);

                return (await transaction.QueryAsync<PersonalDocumentProcessEntity>(queryData, queryParameters)).ToList();
            });
        }

        /// <summary>
        /// Returns the newest process by CreatedAt of the given type for the account, or null when
        /// none exists; the workspace filter uses the same UUID rule as BrowseAsync.
        /// </summary>
        public async Task<PersonalDocumentProcessEntity?> GetByAccountIdAsync(ApiPersonalInfoDocumentProcessType processType, string accountId, string workspaceId)
        {
            return await _unitOfWork.ReadAsync(async (transaction) =>
            {
                var queryData = "SELECT * FROM PersonalDocumentProcess WHERE AccountId = @AccountId AND ProcessType = @ProcessType";
                var queryParameters = new Dictionary<string, object?>() { { "ProcessType", processType.ToString() }, { "AccountId", accountId } };

                if (workspaceId.IsValidUUID())
                {
                    queryData += " AND WorkspaceId = @WorkspaceId";
                    queryParameters.Add("WorkspaceId", workspaceId);
                }

                queryData += " ORDER BY CreatedAt DESC";

                return await transaction.QueryFirstOrDefaultAsync<PersonalDocumentProcessEntity>(queryData, queryParameters);
            });
        }

        /// <summary>
        /// Returns all of an account's processes, newest first, and an empty processTypes array
        /// means no type filter. Here the types are bound through Value inside an IN clause, while
        /// the other queries bind ProcessType with ToString().
        /// </summary>
        public async Task<IEnumerable<PersonalDocumentProcessEntity>> GetOwnProcessesByAccountIdAsync(string accountId, string workspaceId, ApiPersonalInfoDocumentProcessType[] processTypes)
        {
            return await _unitOfWork.ReadAsync(async (transaction) =>
            {
                var queryParameters = new Dictionary<string, object?>() { { "AccountId", accountId } };

                var queryData = "SELECT * FROM PersonalDocumentProcess WHERE AccountId = @AccountId";

                if (processTypes.Any())
                {
                    string? sqlInClause = null;

                    (sqlInClause, queryParameters) = queryParameters.BuildInClause(processTypes.Select(x => x.Value).ToArray(), "processTypes");

                    queryData += " AND ProcessType IN(" + sqlInClause + ")";
                }

                if (workspaceId.IsValidUUID())
                {
                    queryData += " AND WorkspaceId = @WorkspaceId";
                    queryParameters.Add("WorkspaceId", workspaceId);
                }

                queryData += " ORDER BY CreatedAt DESC";



                // The Dapper result is returned as the enumerable itself, with no conversion to a
                // list.
                return await transaction.QueryAsync<PersonalDocumentProcessEntity>(queryData, queryParameters);
            });
        }

        public async Task<bool> CreateAsync(PersonalDocumentProcessEntity entity)
        {

            // On PostgreSQL the Documents parameter is cast to jsonb in the SQL; other drivers
            // take the value as sent.
            var innerJsonType = _dbDriverOptions.DriverType == UnitOfWorkDriverType.PostgreSql ? "::jsonb" : "";


            var query = $@"
            INSERT INTO PersonalDocumentProcess
            (Id, ProjectId, AccountId, WorkspaceId, Status, ProcessType, Documents, BlockedNote, SearchText, CreatedAt, UpdatedAt)
            VALUES (@Id, @ProjectId, @AccountId, @WorkspaceId, @Status, @ProcessType, @Documents{innerJsonType}, @BlockedNote, @SearchText, @CreatedAt, @UpdatedAt)";

            // True when the insert affected at least one row.
            return await _unitOfWork.WriteAsync(async (transaction) =>
            {
                return await transaction.ExecuteAsync(query, entity) > 0;
            }, false);


        }

        public async Task<bool> UpdateAsync(PersonalDocumentProcessEntity entity)
        {

            // UpdatedAt is set on the caller's entity before the write, so the caller sees the new
            // timestamp even if no row matches.
            entity.UpdatedAt = DateTime.UtcNow;

            var innerJsonType = _dbDriverOptions.DriverType == UnitOfWorkDriverType.PostgreSql ? "::jsonb" : "";

            // Every mutable column is overwritten from the entity, so it must be fully populated;
            // Id and CreatedAt are left unchanged.
            var query = $@"
            UPDATE PersonalDocumentProcess
            SET AccountId = @AccountId,
                ProjectId = @ProjectId,
                WorkspaceId = @WorkspaceId,
                Status = @Status,
                ProcessType = @ProcessType,
                Documents = @Documents{innerJsonType},
                BlockedNote = @BlockedNote,
                SearchText = @SearchText,
                UpdatedAt = @UpdatedAt
            WHERE Id = @Id";

            // Returns false when no row has the entity's Id.
            return await _unitOfWork.WriteAsync(async (transaction) =>
            {
                return await transaction.ExecuteAsync(query, entity) > 0;
            }, false);


        }

        /// <summary>
        /// Returns the row with the given id, or null when there is none.
        /// </summary>
        public async Task<PersonalDocumentProcessEntity?> GetByIdAsync(string processId)
        {
            return await _unitOfWork.ReadAsync(async (transaction) =>
            {
                var queryData = "SELECT * FROM PersonalDocumentProcess WHERE Id = @Id";
                // nameof yields "Id", which matches the @Id placeholder.
                var queryParameters = new Dictionary<string, object?>() { { nameof(PersonalDocumentProcessEntity.Id), processId } };

                return await transaction.QueryFirstOrDefaultAsync<PersonalDocumentProcessEntity>(queryData, queryParameters);
            });
        }

        public async Task<bool> DeleteByIdAsync(string processId)
        {
            // The placeholder is built with nameof so it stays equal to the anonymous object's Id
            // property; the method returns false when no row was deleted.
            var query = $"DELETE FROM PersonalDocumentProcess WHERE Id = @{nameof(PersonalDocumentProcessEntity.Id)}";

            return await _unitOfWork.WriteAsync(async (transaction) =>
            {
                return await transaction.ExecuteAsync(query, new { Id = processId }) > 0;
            }, false);
        }
    }
}
