/*
 * Creates the PersonalInfoChanges table where it is missing, using the same DDL as the init
 * script, so IF NOT EXISTS skips it when the table exists. Each new row starts with Processed set
 * to FALSE unless a value is given.
 */
using Dapper.Transaction;
using System.Data;

namespace Jalvavik.Api.PersonalInfo.Data.PostgreSql.Migrations
{
    internal class PostgreSqlPersonalInfoChangesTableMigrationCase : Api.Data.Migration.IApiDataMigrationCase<IDbTransaction>
    {
        public string Key => "20251122132000_add_PersonalInfoChangesTable";

        public void ExecuteMigration(IDbTransaction transaction)
        {
            transaction.Execute(@"
CREATE TABLE IF NOT EXISTS PersonalInfoChanges (
    Id              VARCHAR(36) PRIMARY KEY,
    LinkedToId      VARCHAR(36) NOT NULL,
    LinkedType      VARCHAR(10) NOT NULL,
    ChangeType      VARCHAR(50) NOT NULL,
    Processed       BOOLEAN NOT NULL DEFAULT FALSE,
    CreatedAt       TIMESTAMP NOT NULL DEFAULT NOW()
)");
        }
    }
}
