/*
 * PostgreSQL counterparts of the MySQL cases, with identical keys, each running one DDL statement
 * on the given transaction. Every statement is guarded by IF NOT EXISTS, so it does nothing where
 * the init script already created the table or column.
 */
using System.Data;
using Dapper.Transaction;
using Jalvavik.Api.Data.Migration;

namespace Jalvavik.Api.PersonalInfo;

class PostgreSqlPersonalInfoChangesTableMigrationCase : IApiDataMigrationCase<IDbTransaction>
{
    public string Key => "20251122132000_add_PersonalInfoChangesTable";

    public void ExecuteMigration(IDbTransaction transaction)
    {
        transaction.Execute(
            @"
CREATE TABLE IF NOT EXISTS PersonalInfoChanges (
    Id              VARCHAR(36) PRIMARY KEY,
    LinkedToId      VARCHAR(36) NOT NULL,
    LinkedType      VARCHAR(10) NOT NULL,
    ChangeType      VARCHAR(50) NOT NULL,
    Processed       BOOLEAN NOT NULL DEFAULT FALSE,
    CreatedAt       TIMESTAMP NOT NULL DEFAULT NOW()
)"
        );
    }
}

class PostgreSqlPersonalAddressIsDefaultMigrationCase : IApiDataMigrationCase<IDbTransaction>
{
    public string Key => "20251122140000_add_PersonalAddress_IsDefault";

    public void ExecuteMigration(IDbTransaction transaction)
    {
        // Existing rows receive FALSE through the default, which is what allows a NOT NULL column
        // to be added to a populated table. The phone case below works the same way.
        transaction.Execute(
            @"
ALTER TABLE PersonalAddress
ADD COLUMN IF NOT EXISTS IsDefault BOOLEAN NOT NULL DEFAULT FALSE"
        );
    }
}

class PostgreSqlPersonalPhoneIsDefaultMigrationCase : IApiDataMigrationCase<IDbTransaction>
{
    public string Key => "20251122140001_add_PersonalPhone_IsDefault";

    public void ExecuteMigration(IDbTransaction transaction)
    {
        transaction.Execute(
            @"
ALTER TABLE PersonalPhone
ADD COLUMN IF NOT EXISTS IsDefault BOOLEAN NOT NULL DEFAULT FALSE"
        );
    }
}
