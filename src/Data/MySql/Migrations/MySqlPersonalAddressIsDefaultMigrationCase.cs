/*
 * Adds IsDefault to PersonalAddress. The FALSE default lets the NOT NULL column be added to a
 * filled table, so every existing address starts as not default.
 */
using System.Data;
using Dapper.Transaction;
using Jalvavik.Api.Data.Migration;

namespace Jalvavik.Api.PersonalInfo.Data.MySql.Migrations
{
    internal class MySqlPersonalAddressIsDefaultMigrationCase : IApiDataMigrationCase<IDbTransaction>
    {
        public string Key
        {
            get { return "20251122140000_add_PersonalAddress_IsDefault"; }
        }

        public void ExecuteMigration(IDbTransaction transaction)
        {
            transaction.Execute(@"
ALTER TABLE PersonalAddress
ADD COLUMN IsDefault BOOLEAN NOT NULL DEFAULT FALSE");
        }
    }
}
