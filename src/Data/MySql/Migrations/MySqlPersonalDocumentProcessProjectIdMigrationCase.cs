/*
 * Adds ProjectId to PersonalDocumentProcess as a nullable column with no default. Existing rows
 * hold NULL until the backfill code migration sets them, and a later case then makes the column
 * NOT NULL.
 */
using System.Data;
using Dapper.Transaction;
using Jalvavik.Api.Data.Migration;

namespace Jalvavik.Api.PersonalInfo.Data.MySql.Migrations
{
    internal class MySqlPersonalDocumentProcessProjectIdMigrationCase : IApiDataMigrationCase<IDbTransaction>
    {
        public string Key
        {
            get { return "20260405000000_add_PersonalDocumentProcess_ProjectId"; }
        }

        public void ExecuteMigration(IDbTransaction transaction)
        {
            transaction.Execute(@"
ALTER TABLE PersonalDocumentProcess
ADD COLUMN ProjectId VARCHAR(36)");
        }
    }
}
