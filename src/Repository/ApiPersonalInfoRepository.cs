/*
 * Reads and writes a person's record, with its addresses and phones, through a keyed unit of work,
 * running Dapper SQL on the transaction that the unit of work hands out. Both lookups share
 * QueryPersonalInfoAsync, which runs inside ReadAsync and folds the rows of a double LEFT JOIN
 * into one grouped entity. Each write runs inside WriteAsync and reports whether its last
 * statement affected at least one row. The set-default methods run two statements there, and every
 * other write runs one. The update methods stamp UpdatedAt on the passed entity before binding it,
 * so callers see the new time on their own object.
 */
using Dapper.Transaction;
using Jalvavik.Api.Data;
using Microsoft.Extensions.DependencyInjection;
using Jalvavik.Api.PersonalInfo.Abstract;
using Jalvavik.Api.PersonalInfo.Entity;
using Jalvavik.Core.Extensions;
using System.Data;

namespace Jalvavik.Api.PersonalInfo.Repository;

internal class ApiPersonalInfoRepository : IApiPersonalInfoRepository
{
    /// <summary>
    /// Every method goes through this unit of work's ReadAsync or WriteAsync, and none opens a
    /// connection itself.
    /// </summary>
    private readonly IUnitOfWork<IDbTransaction> _unitOfWork;

    /// <summary>
    /// The container supplies the unit of work registered under the
    /// ApiPersonalInfoConsts.UnitOfWorkName key.
    /// </summary>
    public ApiPersonalInfoRepository([FromKeyedServices(ApiPersonalInfoConsts.UnitOfWorkName)] IUnitOfWork<IDbTransaction> unitOfWork)
    {
        _unitOfWork = unitOfWork;
    }

    /// <summary>
    /// The query must select PersonalInfo columns first, then a group of columns starting at
    /// AddressId, then a group starting at PhoneId. splitOn cuts each row at those names into the
    /// three objects passed to the map callback.
    /// </summary>
    private async Task<PersonalInfoWithLinksEntity?> QueryPersonalInfoAsync(string query, Dictionary<string, object?> queryParams)
    {
        return await _unitOfWork.ReadAsync(async transaction =>
        {
            // Groups rows by person Id, because the joins repeat the person on every row and the
            // same entry must be reused rather than rebuilt per row.
            var lookup = new Dictionary<string, PersonalInfoWithLinksEntity>();

            // Rows are the cross product of a person's addresses and phones. A person with 2
            // addresses and 3 phones comes back as 6 rows, with each address appearing 3 times and
            // each phone twice.
            await transaction.QueryAsync<PersonalInfoEntity, PersonalAddressEntityRaw, PersonalPhoneEntityRaw, PersonalInfoWithLinksEntity>(
                query,
                (info, address, phone) =>
                {
                    if (!lookup.TryGetValue(info.Id, out var entry))
                    {
                        entry = new PersonalInfoWithLinksEntity
                        {
                            Id = info.Id,
                            AccountId = info.AccountId,
                            WorkspaceId = info.WorkspaceId,
                            FirstName = info.FirstName,
                            LastName = info.LastName,
                            CreatedAt = info.CreatedAt,
                            UpdatedAt = info.UpdatedAt
                        };
                        lookup.Add(entry.Id, entry);
                    }

                    // A person with no addresses still gets rows whose address part is empty, so
                    // the null and IsValidUUID checks stop such rows from adding anything. The Any
                    // check drops the repeats caused by the phone join, leaving 2 addresses in the
                    // example above.
                    if (address != null && address.AddressId.IsValidUUID() &&
                        !entry.Addresses.Any(x => x.Id == address.AddressId))
                    {
                        entry.Addresses.Add(address.ToPersonalAddressEntity());
                    }

                    // Phones are filtered the same way, since each one repeats once per address;
                    // the example above ends with 3 phones.
                    if (phone != null && phone.PhoneId.IsValidUUID() &&
                        !entry.Phones.Any(x => x.Id == phone.PhoneId))
                    {
                        entry.Phones.Add(phone.ToPersonalPhoneEntity());
                    }

                    // Dapper collects these return values into a list that is discarded here; the
                    // result is read from lookup instead.
                    return entry;
                },
                queryParams,
                splitOn: "AddressId,PhoneId");

            // Only one grouped entry is returned, and if the query matched several people the rest
            // are dropped. When nothing matches, lookup is empty and the result is null.
            var result = lookup.Values.FirstOrDefault();
            if (result != null)
            {
                // Rebuilds both lists ordered newest first by CreatedAt, whatever row order the
                // joins produced.
                result.Addresses = [.. result.Addresses.OrderByDescending(x => x.CreatedAt)];
                result.Phones = [.. result.Phones.OrderByDescending(x => x.CreatedAt)];
            }

            return result;
        });
    }

    public async Task<PersonalInfoWithLinksEntity?> GetPersonalInfoAsync(string infoId)
    {
        // The joined columns carry Address and Phone prefixes so they don't collide with
        // PersonalInfo's own Id, CreatedAt and UpdatedAt from p.*, and so that AddressId and
        // PhoneId exist as split points.
        const string query = @"
                SELECT
                    p.*,

                    a.Id AS AddressId,
                    a.PersonalInfoId AS AddressPersonalInfoId,
                    a.Address AS AddressAddress,
                    a.FullName AS AddressFullName,
                    a.Country AS AddressCountry,
                    a.State AS AddressState,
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

        var queryParams = new Dictionary<string, object?>
        {
            { "InfoId", infoId }
        };

        return await QueryPersonalInfoAsync(query, queryParams);
    }

    /// <summary>
    /// Looks up by account and narrows to a workspace only when workspaceId is a valid UUID. A null
    /// or malformed value searches all of the account's rows, and still only one grouped entry
    /// comes back.
    /// </summary>
    public async Task<PersonalInfoWithLinksEntity?> GetPersonalInfoWithLinkAsync(string accountId, string? workspaceId)
    {
        // Not const, because the workspace condition may be appended; the string ends inside the
        // WHERE clause, so the appended text starts with a space and AND.
        string query = @"
                SELECT
                    p.*,

                    a.Id AS AddressId,
                    a.PersonalInfoId AS AddressPersonalInfoId,
                    a.Address AS AddressAddress,
                    a.FullName AS AddressFullName,
                    a.Country AS AddressCountry,
                    a.State AS AddressState,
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

        var queryParams = new Dictionary<string, object?>
        {
            { "AccountId", accountId }
        };

        if (workspaceId.IsValidUUID())
        {
            query += " AND p.WorkspaceId = @WorkspaceId";
            queryParams.Add("WorkspaceId", workspaceId);
        }

        return await QueryPersonalInfoAsync(query, queryParams);
    }

    /// <summary>
    /// Id, AccountId, WorkspaceId and both timestamps are taken from the entity as given; this
    /// method sets none of them. Returns true when a row was inserted.
    /// </summary>
    public async Task<bool> CreatePersonalInfoAsync(PersonalInfoEntity personalInfo)
    {
        const string query = @"
            INSERT INTO PersonalInfo (Id, AccountId, WorkspaceId, FirstName, LastName, CreatedAt, UpdatedAt)
            VALUES (@Id, @AccountId, @WorkspaceId, @FirstName, @LastName, @CreatedAt, @UpdatedAt)";

        return await _unitOfWork.WriteAsync(async transaction =>
        {
            int result = await transaction.ExecuteAsync(query, personalInfo);

            return result > 0;
        }, false);
    }

    /// <summary>
    /// AccountId and WorkspaceId are written too, so an update can move the record to another
    /// account or workspace. Returns false when no row has the given Id.
    /// </summary>
    public async Task<bool> UpdatePersonalInfoAsync(PersonalInfoEntity personalInfo)
    {
        // Set before the statement so the new time is both stored and visible on the caller's
        // object.
        personalInfo.UpdatedAt = DateTime.UtcNow;

        const string query = @"UPDATE PersonalInfo
            SET AccountId = @AccountId, WorkspaceId = @WorkspaceId, FirstName = @FirstName, LastName = @LastName, UpdatedAt = @UpdatedAt WHERE Id = @Id";

        return await _unitOfWork.WriteAsync(async transaction =>
        {
            int result = await transaction.ExecuteAsync(query, personalInfo);

            return result > 0;
        }, false);
    }

    /// <summary>
    /// False means no PersonalInfo row had this Id.
    /// </summary>
    public async Task<bool> DeletePersonalInfoAsync(string id)
    {
        return await _unitOfWork.WriteAsync(async transaction =>
        {
            int result = await transaction.ExecuteAsync("DELETE FROM PersonalInfo WHERE Id = @Id", new
            {
                Id = id
            });

            return result > 0;
        }, false);
    }

    /// <summary>
    /// Id, timestamps and IsDefault come from the entity. Inserting with IsDefault true does not
    /// clear this person's other defaults; SetDefaultAddressAsync does that.
    /// </summary>
    public async Task<bool> CreateAddressAsync(PersonalAddressEntity address)
    {
        const string query = @"
            INSERT INTO PersonalAddress (Id, PersonalInfoId, Address, FullName, Country, State, City, PostalCode, IsDefault, CreatedAt, UpdatedAt)
            VALUES (@Id, @PersonalInfoId, @Address, @FullName, @Country, @State, @City, @PostalCode, @IsDefault, @CreatedAt, @UpdatedAt)";

        return await _unitOfWork.WriteAsync(async transaction =>
        {
            int result = await transaction.ExecuteAsync(query, address);

            return result > 0;
        }, false);
    }

    public async Task<bool> UpdateAddressAsync(PersonalAddressEntity address)
    {
        address.UpdatedAt = DateTime.UtcNow;

        // PersonalInfoId and IsDefault are not in the SET list, so this update cannot move an
        // address to another person or change which address is the default.
        const string query = @"
            UPDATE PersonalAddress
            SET Address = @Address, FullName = @FullName, Country = @Country, State = @State, City = @City, PostalCode = @PostalCode, UpdatedAt = @UpdatedAt
            WHERE Id = @Id";

        return await _unitOfWork.WriteAsync(async transaction =>
        {
            int result = await transaction.ExecuteAsync(query, address);

            return result > 0;
        }, false);
    }

    public async Task<bool> DeleteAddressAsync(string id)
    {
        return await _unitOfWork.WriteAsync(async transaction =>
        {
            int result = await transaction.ExecuteAsync("DELETE FROM PersonalAddress WHERE Id = @Id", new
            {
                Id = id
            });

            return result > 0;
        }, false);
    }

    /// <summary>
    /// Both statements run on one transaction. First every address of the person is cleared, then
    /// the chosen one is flagged; in the reverse order the reset would clear the new default. The
    /// second WHERE also checks PersonalInfoId, so an addressId belonging to someone else matches 0
    /// rows and false is returned after the reset has already run in this transaction.
    /// </summary>
    public async Task<bool> SetDefaultAddressAsync(string personalInfoId, string addressId)
    {
        return await _unitOfWork.WriteAsync(async transaction =>
        {
            const string resetQuery = @"
                UPDATE PersonalAddress
                SET IsDefault = @IsDefault, UpdatedAt = @UpdatedAt
                WHERE PersonalInfoId = @PersonalInfoId";

            // The reset's row count is ignored, so a person with no addresses simply affects 0
            // rows here.
            await transaction.ExecuteAsync(resetQuery, new { IsDefault = false, UpdatedAt = DateTime.UtcNow, PersonalInfoId = personalInfoId });

            const string query = @"
                UPDATE PersonalAddress
                SET IsDefault = @IsDefault, UpdatedAt = @UpdatedAt
                WHERE Id = @Id AND PersonalInfoId = @PersonalInfoId";

            int result = await transaction.ExecuteAsync(query, new
            {
                IsDefault = true,
                UpdatedAt = DateTime.UtcNow,
                Id = addressId,
                PersonalInfoId = personalInfoId
            });

            return result > 0;
        }, false);
    }

    /// <summary>
    /// Follows the same pattern as CreateAddressAsync: IsDefault is stored as given, and other
    /// phones are left untouched.
    /// </summary>
    public async Task<bool> CreatePhoneAsync(PersonalPhoneEntity phone)
    {
        const string query = @"
            INSERT INTO PersonalPhone (Id, PersonalInfoId, PhoneNumber, IsDefault, CreatedAt, UpdatedAt)
            VALUES (@Id, @PersonalInfoId, @PhoneNumber, @IsDefault, @CreatedAt, @UpdatedAt)";

        return await _unitOfWork.WriteAsync(async transaction =>
        {
            int result = await transaction.ExecuteAsync(query, phone);

            return result > 0;
        }, false);
    }

    public async Task<bool> UpdatePhoneAsync(PersonalPhoneEntity phone)
    {
        phone.UpdatedAt = DateTime.UtcNow;

        // Only PhoneNumber and UpdatedAt change; the default flag is managed by
        // SetDefaultPhoneAsync.
        const string query = @"
            UPDATE PersonalPhone
            SET PhoneNumber = @PhoneNumber, UpdatedAt = @UpdatedAt
            WHERE Id = @Id";

        return await _unitOfWork.WriteAsync(async transaction =>
        {
            int result = await transaction.ExecuteAsync(query, phone);

            return result > 0;
        }, false);
    }

    public async Task<bool> DeletePhoneAsync(string id)
    {
        return await _unitOfWork.WriteAsync(async transaction =>
        {
            int result = await transaction.ExecuteAsync("DELETE FROM PersonalPhone WHERE Id = @Id", new
            {
                Id = id
            });

            return result > 0;
        }, false);
    }

    /// <summary>
    /// Mirrors SetDefaultAddressAsync against PersonalPhone. It clears all of the person's phones,
    /// then flags phoneId only if that phone belongs to the person; false means the second update
    /// matched nothing.
    /// </summary>
    public async Task<bool> SetDefaultPhoneAsync(string personalInfoId, string phoneId)
    {
        return await _unitOfWork.WriteAsync(async transaction =>
        {
            const string resetQuery = @"
                UPDATE PersonalPhone
                SET IsDefault = @IsDefault, UpdatedAt = @UpdatedAt
                WHERE PersonalInfoId = @PersonalInfoId";

            await transaction.ExecuteAsync(resetQuery, new { IsDefault = false, UpdatedAt = DateTime.UtcNow, PersonalInfoId = personalInfoId });

            const string query = @"
                UPDATE PersonalPhone
                SET IsDefault = @IsDefault, UpdatedAt = @UpdatedAt
                WHERE Id = @Id AND PersonalInfoId = @PersonalInfoId";

            int result = await transaction.ExecuteAsync(query, new
            {
                IsDefault = true,
                UpdatedAt = DateTime.UtcNow,
                Id = phoneId,
                PersonalInfoId = personalInfoId
            });

            return result > 0;
        }, false);
    }
}
