/*
 * Adds IsDefault to PersonalAddress tables that lack it, setting existing rows to FALSE through
 * the default. IF NOT EXISTS skips the column the init script already created.
 */
using Dapper.Transaction;
using System.Data;

namespace Jalvavik.Api.PersonalInfo.Data.PostgreSql.Migrations
{
    internal class PostgreSqlPersonalAddressIsDefaultMigrationCase : Api.Data.Migration.IApiDataMigrationCase<IDbTransaction>
    {
        public string Key => "20251122140000_add_PersonalAddress_IsDefault";

        public void ExecuteMigration(IDbTransaction transaction)
        {
            transaction.Execute(@"
ALTER TABLE PersonalAddress
ADD COLUMN IF NOT EXISTS IsDefault BOOLEAN NOT NULL DEFAULT FALSE");
        }
    }
}
