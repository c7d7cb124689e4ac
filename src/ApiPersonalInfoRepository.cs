/*
 * Loads a personal-info record together with its addresses and phones in a single joined query,
 * and runs single-row writes on the PersonalInfo, PersonalAddress and PersonalPhone tables. Both
 * loaders build aliased SQL and pass it to QueryPersonalInfoAsync, which uses Dapper multi-mapping
 * to fold the joined rows into one entity. Every operation goes through the keyed unit of work,
 * with reads inside ReadAsync and writes inside WriteAsync. The default address or phone is
 * changed only by the SetDefault methods, which first clear the flag on every row of the owner and
 * then set it on one.
 */
using Dapper.Transaction;
using Microsoft.Extensions.DependencyInjection;
using Jalvavik.Api.Data;
using Jalvavik.Core.Extensions;
using System.Data;

namespace Jalvavik.Api.PersonalInfo
{
    internal class ApiPersonalInfoRepository : IApiPersonalInfoRepository
    {
        private readonly IUnitOfWork<IDbTransaction> _unitOfWork;

        public ApiPersonalInfoRepository(
            [FromKeyedServices(ApiPersonalInfoConsts.UnitOfWorkName)]
            IUnitOfWork<System.Data.IDbTransaction> unitOfWork
        )
        {
            _unitOfWork = unitOfWork;
        }

        /// <summary>
        /// Folds the joined rows of query into one PersonalInfoWithLinksEntity. The SQL must alias
        /// the columns so that AddressId starts the address columns and PhoneId starts the phone
        /// columns, because those names are the split points.
        /// </summary>
        private async Task<PersonalInfoWithLinksEntity?> QueryPersonalInfoAsync(string query, Dictionary<string, object> queryParams)
        {
            return await _unitOfWork.ReadAsync(async transaction =>
            {
                // Keyed by PersonalInfo Id, so every joined row for the same person adds to one
                // shared entity instead of creating a new one.
                var lookup = new Dictionary<string, PersonalInfoWithLinksEntity>();

                await transaction.QueryAsync<
                    PersonalInfoEntity,
                    PersonalAddressEntityRaw,
                    PersonalPhoneEntityRaw,
                    PersonalInfoWithLinksEntity
                >(
                    query,
                    (info, address, phone) =>
                    {
                        // The first row for an Id creates the entity from the PersonalInfo
                        // columns; later rows reuse it.
                        if (!lookup.TryGetValue(info.Id, out var existingInfo))
                        {
                            existingInfo = new PersonalInfoWithLinksEntity
                            {
                                Id = info.Id,
                                AccountId = info.AccountId,
                                WorkspaceId = info.WorkspaceId,
                                FirstName = info.FirstName,
                                LastName = info.LastName,
                                CreatedAt = info.CreatedAt,
                                UpdatedAt = info.UpdatedAt
                            };

                            lookup.Add(existingInfo.Id, existingInfo);
                        }

                        // Joining both addresses and phones repeats each pair, so 2 addresses and
                        // 3 phones give 6 rows with each address appearing 3 times; the Id check
                        // keeps one copy of each. A person with no address gets null columns from
                        // the LEFT JOIN, which are skipped here.
                        if (address != null && address.AddressId.IsValidUUID() && !existingInfo.Addresses.Any(x => x.Id == address.AddressId))
                        {
                            existingInfo.Addresses.Add(address.ToPersonalAddressEntity());
                        }

                        // Deduplicates phones the same way; with 2 addresses, each phone appears
                        // twice in the rows.
                        if (phone != null && phone.PhoneId.IsValidUUID() && !existingInfo.Phones.Any(x => x.Id == phone.PhoneId))
                        {
                            existingInfo.Phones.Add(phone.ToPersonalPhoneEntity());
                        }

                        return existingInfo;
                    },
                    param: queryParams,
                    splitOn: "AddressId,PhoneId"
                );

                // Returns null when the query matched nothing; if several PersonalInfo rows
                // matched, only one of them is returned.
                return lookup.Values.FirstOrDefault();
            });
        }

        public async Task<PersonalInfoWithLinksEntity?> GetPersonalInfoAsync(string infoId)
        {
            // The Address and Phone prefixes keep these columns from clashing with p.*, which also
            // has Id, CreatedAt and UpdatedAt, and they match the names the Raw entities map.
            var sql = @"
                SELECT
                    p.*,

                    a.Id AS AddressId,
                    a.PersonalInfoId AS AddressPersonalInfoId,
                    a.Address AS AddressAddress,
                    a.Country AS AddressCountry,
                    a.City AS AddressCity,
                    a.PostalCode AS AddressPostalCode,
                    a.IsDefault AS AddressIsDefault,
                    a.CreatedAt AS AddressCreatedAt,
                    a.UpdatedAt AS AddressUpdatedAt,

                    ph.Id AS PhoneId,
                    ph.PersonalInfoId AS PhonePersonalInfoId,
                    ph.PhoneNumber AS PhonePhoneNumber,
                    ph.IsDefault AS PhoneIsDefault,
                    ph.CreatedAt AS PhoneCreatedAt,
                    ph.UpdatedAt AS PhoneUpdatedAt

                FROM PersonalInfo p
                LEFT JOIN PersonalAddress a ON a.PersonalInfoId = p.Id
                LEFT JOIN PersonalPhone ph ON ph.PersonalInfoId = p.Id
                WHERE p.Id = @InfoId
            ";

            return await QueryPersonalInfoAsync(sql, new Dictionary<string, object>
            {
                {"InfoId", infoId }
            });
        }

        /// <summary>
        /// Looks a person up by account and, when workspaceId passes IsValidUUID, also by
        /// workspace.
        /// </summary>
        public async Task<PersonalInfoWithLinksEntity?> GetPersonalInfoWithLinkAsync(string accountId, string workspaceId)
        {
            var sql = @"
                SELECT
                    p.*,

                    a.Id AS AddressId,
                    a.PersonalInfoId AS AddressPersonalInfoId,
                    a.Address AS AddressAddress,
                    a.Country AS AddressCountry,
                    a.City AS AddressCity,
                    a.PostalCode AS AddressPostalCode,
                    a.IsDefault AS AddressIsDefault,
                    a.CreatedAt AS AddressCreatedAt,
                    a.UpdatedAt AS AddressUpdatedAt,

                    ph.Id AS PhoneId,
                    ph.PersonalInfoId AS PhonePersonalInfoId,
                    ph.PhoneNumber AS PhonePhoneNumber,
                    ph.IsDefault AS PhoneIsDefault,
                    ph.CreatedAt AS PhoneCreatedAt,
                    ph.UpdatedAt AS PhoneUpdatedAt

                FROM PersonalInfo p
                LEFT JOIN PersonalAddress a ON a.PersonalInfoId = p.Id
                LEFT JOIN PersonalPhone ph ON ph.PersonalInfoId = p.Id
                WHERE p.AccountId = @AccountId
            ";

            var dictionaryValues = new Dictionary<string, object>
            {
                {"AccountId", accountId }
            };

            if (workspaceId.IsValidUUID())
            {
                // This can be appended directly because the SQL ends with its WHERE clause and has
                // no ORDER BY.
                sql += " AND p.WorkspaceId = @WorkspaceId";
                dictionaryValues.Add("WorkspaceId", workspaceId);
            }

            return await QueryPersonalInfoAsync(sql, dictionaryValues);
        }

        public async Task<bool> CreatePersonalInfoAsync(PersonalInfoEntity personalInfo)
        {
            var query = @"
            INSERT INTO PersonalInfo (Id, AccountId, WorkspaceId, FirstName, LastName, CreatedAt, UpdatedAt)
            VALUES (@Id, @AccountId, @WorkspaceId, @FirstName, @LastName, @CreatedAt, @UpdatedAt)";

            return await _unitOfWork.WriteAsync(async transaction =>
            {
                var res = await transaction.ExecuteAsync(query, personalInfo);

                return res > 0;
            }, false);
        }

        /// <summary>
        /// Rewrites every column except CreatedAt for the row with the given Id; returns false when
        /// that Id does not exist.
        /// </summary>
        public async Task<bool> UpdatePersonalInfoAsync(PersonalInfoEntity personalInfo)
        {
            var query = @"UPDATE PersonalInfo
            SET AccountId = @AccountId, WorkspaceId = @WorkspaceId, FirstName = @FirstName, LastName = @LastName, UpdatedAt = @UpdatedAt WHERE Id = @Id";

            return await _unitOfWork.WriteAsync(async transaction =>
            {
                var res = await transaction.ExecuteAsync(query, personalInfo);

                return res > 0;
            }, false);
        }

        /// <summary>
        /// Deletes only the PersonalInfo row; this method issues no statements against the address
        /// or phone tables.
        /// </summary>
        public async Task<bool> DeletePersonalInfoAsync(string id)
        {
            return await _unitOfWork.WriteAsync(async transaction =>
            {
                var res = await transaction.ExecuteAsync("DELETE FROM PersonalInfo WHERE Id = @Id", new { Id = id });

                return res > 0;
            }, false);
        }

        public async Task<bool> CreateAddressAsync(PersonalAddressEntity address)
        {
            var query = @"
            INSERT INTO PersonalAddress (Id, PersonalInfoId, Address, Country, City, PostalCode, IsDefault, CreatedAt, UpdatedAt)
            VALUES (@Id, @PersonalInfoId, @Address, @Country, @City, @PostalCode, @IsDefault, @CreatedAt, @UpdatedAt)";

            return await _unitOfWork.WriteAsync(async transaction =>
            {
                var res = await transaction.ExecuteAsync(query, address);

                return res > 0;
            }, false);
        }

        /// <summary>
        /// Leaves IsDefault and PersonalInfoId unchanged; the default is changed through
        /// SetDefaultAddressAsync.
        /// </summary>
        public async Task<bool> UpdateAddressAsync(PersonalAddressEntity address)
        {
            var query = @"
            UPDATE PersonalAddress
            SET Address = @Address, Country = @Country, City = @City, PostalCode = @PostalCode, UpdatedAt = @UpdatedAt
            WHERE Id = @Id";

            return await _unitOfWork.WriteAsync(async transaction =>
            {
                var res = await transaction.ExecuteAsync(query, address);

                return res > 0;
            }, false);
        }

        public async Task<bool> DeleteAddressAsync(string id)
        {
            return await _unitOfWork.WriteAsync(async transaction =>
            {
                var res = await transaction.ExecuteAsync("DELETE FROM PersonalAddress WHERE Id = @Id", new { Id = id });

                return res > 0;
            }, false);
        }

        /// <summary>
        /// Makes addressId the only default address of personalInfoId. Both statements run in one
        /// WriteAsync callback, clearing first and then setting, so at no point in the callback do
        /// two rows of the owner carry the flag.
        /// </summary>
        public async Task<bool> SetDefaultAddressAsync(string personalInfoId, string addressId)
        {
            return await _unitOfWork.WriteAsync(async transaction =>
            {
                var resetQuery = @"
                UPDATE PersonalAddress
                SET IsDefault = @IsDefault, UpdatedAt = @UpdatedAt
                WHERE PersonalInfoId = @PersonalInfoId";

                // Clears the flag on every address of the owner, including the one about to be
                // set.
                await transaction.ExecuteAsync(resetQuery, new { IsDefault = false, UpdatedAt = DateTime.UtcNow, PersonalInfoId = personalInfoId });

                var setQuery = @"
                UPDATE PersonalAddress
                SET IsDefault = @IsDefault, UpdatedAt = @UpdatedAt
                WHERE Id = @Id AND PersonalInfoId = @PersonalInfoId";

                // The PersonalInfoId condition means an address belonging to someone else matches
                // no row; the method then returns false after the flags of this owner have already
                // been cleared.
                var res = await transaction.ExecuteAsync(setQuery, new { IsDefault = true, UpdatedAt = DateTime.UtcNow, Id = addressId, PersonalInfoId = personalInfoId });

                return res > 0;
            }, false);
        }

        public async Task<bool> CreatePhoneAsync(PersonalPhoneEntity phone)
        {
            var query = @"
            INSERT INTO PersonalPhone (Id, PersonalInfoId, PhoneNumber, IsDefault, CreatedAt, UpdatedAt)
            VALUES (@Id, @PersonalInfoId, @PhoneNumber, @IsDefault, @CreatedAt, @UpdatedAt)";

            return await _unitOfWork.WriteAsync(async transaction =>
            {
                var res = await transaction.ExecuteAsync(query, phone);

                return res > 0;
            }, false);
        }

        /// <summary>
        /// Only the number and UpdatedAt change; IsDefault is managed by SetDefaultPhoneAsync.
        /// </summary>
        public async Task<bool> UpdatePhoneAsync(PersonalPhoneEntity phone)
        {
            var query = @"
            UPDATE PersonalPhone
            SET PhoneNumber = @PhoneNumber, UpdatedAt = @UpdatedAt
            WHERE Id = @Id";

            return await _unitOfWork.WriteAsync(async transaction =>
            {
                var res = await transaction.ExecuteAsync(query, phone);

                return res > 0;
            }, false);
        }

        public async Task<bool> DeletePhoneAsync(string id)
        {
            return await _unitOfWork.WriteAsync(async transaction =>
            {
                var res = await transaction.ExecuteAsync("DELETE FROM PersonalPhone WHERE Id = @Id", new { Id = id });

                return res > 0;
            }, false);
        }

        /// <summary>
        /// Same two-step pattern as SetDefaultAddressAsync, applied to phones: clear every phone of
        /// the owner, then set the chosen one, returning false if it does not belong to that owner.
        /// </summary>
        public async Task<bool> SetDefaultPhoneAsync(string personalInfoId, string phoneId)
        {
            return await _unitOfWork.WriteAsync(async transaction =>
            {
                var resetQuery = @"
                UPDATE PersonalPhone
                SET IsDefault = @IsDefault, UpdatedAt = @UpdatedAt
                WHERE PersonalInfoId = @PersonalInfoId";

                await transaction.ExecuteAsync(resetQuery, new { IsDefault = false, UpdatedAt = DateTime.UtcNow, PersonalInfoId = personalInfoId });

                var setQuery = @"
                UPDATE PersonalPhone
                SET IsDefault = @IsDefault, UpdatedAt = @UpdatedAt
                WHERE Id = @Id AND PersonalInfoId = @PersonalInfoId";

                var res = await transaction.ExecuteAsync(setQuery, new { IsDefault = true, UpdatedAt = DateTime.UtcNow, Id = phoneId, PersonalInfoId = personalInfoId });

                return res > 0;
            }, false);
        }
    }
}
