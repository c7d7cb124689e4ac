/*
 * Adds State to PersonalAddress tables that lack it, with existing rows set to an empty string by
 * the default. Where the column is already present, IF NOT EXISTS skips it.
 */
using Dapper.Transaction;
using System.Data;

namespace Jalvavik.Api.PersonalInfo.Data.PostgreSql.Migrations
{
    internal class PostgreSqlPersonalAddressStateMigrationCase : Api.Data.Migration.IApiDataMigrationCase<IDbTransaction>
    {
        public string Key => "20261004000000_add_PersonalAddress_State";

        public void ExecuteMigration(IDbTransaction transaction)
        {
            transaction.Execute(@"
ALTER TABLE PersonalAddress
ADD COLUMN IF NOT EXISTS State VARCHAR(50) NOT NULL DEFAULT ''");
        }
    }
}
