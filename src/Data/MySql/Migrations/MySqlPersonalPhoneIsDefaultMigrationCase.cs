/*
 * Adds IsDefault to PersonalPhone. The FALSE default lets the NOT NULL column be added to a table
 * that already has rows, so every existing phone starts as not default.
 */
using System.Data;
using Dapper.Transaction;
using Jalvavik.Api.Data.Migration;

namespace Jalvavik.Api.PersonalInfo.Data.MySql.Migrations
{
    internal class MySqlPersonalPhoneIsDefaultMigrationCase : IApiDataMigrationCase<IDbTransaction>
    {
        public string Key
        {
            get { return "20251122140001_add_PersonalPhone_IsDefault"; }
        }

        public void ExecuteMigration(IDbTransaction transaction)
        {
            transaction.Execute(@"
ALTER TABLE PersonalPhone
ADD COLUMN IsDefault BOOLEAN NOT NULL DEFAULT FALSE");
        }
    }
}
