/*
 * Creates the PersonalInfoChanges table, whose rows pair a linked Id and linked type with a change
 * type and a Processed flag that defaults to FALSE. IF NOT EXISTS makes the statement a no-op
 * where the init script already created the identical table.
 */
using System.Data;
using Dapper.Transaction;
using Jalvavik.Api.Data.Migration;

namespace Jalvavik.Api.PersonalInfo.Data.MySql.Migrations
{
    internal class MySqlPersonalInfoChangesTableMigrationCase : IApiDataMigrationCase<IDbTransaction>
    {
        public string Key
        {
            get { return "20251122132000_add_PersonalInfoChangesTable"; }
        }

        public void ExecuteMigration(IDbTransaction transaction)
        {
            transaction.Execute(@"
CREATE TABLE IF NOT EXISTS PersonalInfoChanges (
    Id              VARCHAR(36) PRIMARY KEY,
    LinkedToId      VARCHAR(36) NOT NULL,
    LinkedType      VARCHAR(10) NOT NULL,
    ChangeType      VARCHAR(50) NOT NULL,
    Processed       BOOLEAN NOT NULL DEFAULT FALSE,
    CreatedAt       DATETIME(6) NOT NULL DEFAULT CURRENT_TIMESTAMP(6)
)");
        }
    }
}
