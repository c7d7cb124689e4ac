/*
 * Adds FullName to PersonalAddress tables that lack it. The DEFAULT '' gives current rows a value,
 * since adding a NOT NULL column without a default fails on a non-empty table.
 */
using Dapper.Transaction;
using System.Data;

namespace Jalvavik.Api.PersonalInfo.Data.PostgreSql.Migrations
{
    internal class PostgreSqlPersonalAddressFullNameMigrationCase : Api.Data.Migration.IApiDataMigrationCase<IDbTransaction>
    {
        public string Key => "20260318100000_add_PersonalAddress_FullName";

        public void ExecuteMigration(IDbTransaction transaction)
        {
            transaction.Execute(@"
ALTER TABLE PersonalAddress
ADD COLUMN IF NOT EXISTS FullName VARCHAR(250) NOT NULL DEFAULT ''");
        }
    }
}
