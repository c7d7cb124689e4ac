/*
 * Adds FullName to PersonalAddress. The empty-string default lets a NOT NULL column be added to a
 * table that already has rows, and each of those rows gets ''.
 */
using System.Data;
using Dapper.Transaction;
using Jalvavik.Api.Data.Migration;

namespace Jalvavik.Api.PersonalInfo.Data.MySql.Migrations
{
    internal class MySqlPersonalAddressFullNameMigrationCase : IApiDataMigrationCase<IDbTransaction>
    {
        public string Key
        {
            get { return "20260318100000_add_PersonalAddress_FullName"; }
        }

        public void ExecuteMigration(IDbTransaction transaction)
        {
            transaction.Execute(@"
ALTER TABLE PersonalAddress
ADD COLUMN FullName VARCHAR(250) NOT NULL DEFAULT ''");
        }
    }
}
