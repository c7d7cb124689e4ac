/*
 * Adds IsDefault to PersonalPhone tables that lack it. Existing rows get FALSE from the default,
 * and a column already created by the init script is left alone.
 */
using Dapper.Transaction;
using System.Data;

namespace Jalvavik.Api.PersonalInfo.Data.PostgreSql.Migrations
{
    internal class PostgreSqlPersonalPhoneIsDefaultMigrationCase : Api.Data.Migration.IApiDataMigrationCase<IDbTransaction>
    {
        public string Key => "20251122140001_add_PersonalPhone_IsDefault";

        public void ExecuteMigration(IDbTransaction transaction)
        {
            transaction.Execute(@"
ALTER TABLE PersonalPhone
ADD COLUMN IF NOT EXISTS IsDefault BOOLEAN NOT NULL DEFAULT FALSE");
        }
    }
}
