/*
 * Adds State to PersonalAddress. The empty-string default lets the NOT NULL column be added to a
 * table with existing rows, and each of those rows gets ''.
 */
using System.Data;
using Dapper.Transaction;
using Jalvavik.Api.Data.Migration;

namespace Jalvavik.Api.PersonalInfo.Data.MySql.Migrations
{
    internal class MySqlPersonalAddressStateMigrationCase : IApiDataMigrationCase<IDbTransaction>
    {
        public string Key
        {
            get { return "20261004000000_add_PersonalAddress_State"; }
        }

        public void ExecuteMigration(IDbTransaction transaction)
        {
            transaction.Execute(@"
ALTER TABLE PersonalAddress
ADD COLUMN State VARCHAR(50) NOT NULL DEFAULT ''");
        }
    }
}
