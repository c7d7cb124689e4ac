/*
 * Three MySQL migration cases, each with a fixed Key and each running one DDL statement on the
 * given transaction: one creates PersonalInfoChanges, and two add a NOT NULL IsDefault flag that
 * defaults to FALSE.
 */
using System.Data;
using Dapper.Transaction;
using Jalvavik.Api.Data.Migration;

namespace Jalvavik.Api.PersonalInfo;

class MySqlPersonalInfoChangesTableMigrationCase : IApiDataMigrationCase<IDbTransaction>
{
    public string Key => "20251122132000_add_PersonalInfoChangesTable";

    public void ExecuteMigration(IDbTransaction transaction)
    {
        // Same definition as the init script; IF NOT EXISTS makes it harmless when the table
        // already exists.
        transaction.Execute(
            @"
CREATE TABLE IF NOT EXISTS PersonalInfoChanges (
    Id              VARCHAR(36) PRIMARY KEY,
    LinkedToId      VARCHAR(36) NOT NULL,
    LinkedType      VARCHAR(10) NOT NULL,
    ChangeType      VARCHAR(50) NOT NULL,
    Processed       BOOLEAN NOT NULL DEFAULT FALSE,
    CreatedAt       DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
)"
        );
    }
}

class MySqlPersonalAddressIsDefaultMigrationCase : IApiDataMigrationCase<IDbTransaction>
{
    public string Key => "20251122140000_add_PersonalAddress_IsDefault";

    public void ExecuteMigration(IDbTransaction transaction)
    {
        // DEFAULT FALSE lets a NOT NULL column be added to a table that already has rows, and all
        // of those rows get FALSE.
        transaction.Execute(
            @"
ALTER TABLE PersonalAddress
ADD COLUMN IsDefault BOOLEAN NOT NULL DEFAULT FALSE"
        );
    }
}

class MySqlPersonalPhoneIsDefaultMigrationCase : IApiDataMigrationCase<IDbTransaction>
{
    public string Key => "20251122140001_add_PersonalPhone_IsDefault";

    public void ExecuteMigration(IDbTransaction transaction)
    {
        transaction.Execute(
            @"
ALTER TABLE PersonalPhone
ADD COLUMN IsDefault BOOLEAN NOT NULL DEFAULT FALSE"
        );
    }
}
