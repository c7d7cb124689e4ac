/*
 * Adds ProjectId as a nullable column so existing PersonalDocumentProcess rows are accepted.
 * Filling it and then enforcing NOT NULL are left to later cases.
 */
using Dapper.Transaction;
using System.Data;

namespace Jalvavik.Api.PersonalInfo.Data.PostgreSql.Migrations
{
    internal class PostgreSqlPersonalDocumentProcessProjectIdMigrationCase : Api.Data.Migration.IApiDataMigrationCase<IDbTransaction>
    {
        public string Key => "20260405000000_add_PersonalDocumentProcess_ProjectId";

        public void ExecuteMigration(IDbTransaction transaction)
        {
            transaction.Execute(@"
ALTER TABLE PersonalDocumentProcess
ADD COLUMN IF NOT EXISTS ProjectId VARCHAR(36)");
        }
    }
}
