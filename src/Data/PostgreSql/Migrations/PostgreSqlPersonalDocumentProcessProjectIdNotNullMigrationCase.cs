/*
 * Enforces NOT NULL on ProjectId. PostgreSQL scans the table and raises an error if any row is
 * still null, so ProjectId must be filled first. Running it again on an already NOT NULL column is
 * harmless.
 */
using Dapper.Transaction;
using System.Data;

namespace Jalvavik.Api.PersonalInfo.Data.PostgreSql.Migrations
{
    internal class PostgreSqlPersonalDocumentProcessProjectIdNotNullMigrationCase : Api.Data.Migration.IApiDataMigrationCase<IDbTransaction>
    {
        public string Key => "20260405000002_alter_PersonalDocumentProcess_ProjectId_NotNull";

        public void ExecuteMigration(IDbTransaction transaction)
        {
            transaction.Execute(@"
ALTER TABLE PersonalDocumentProcess
ALTER COLUMN ProjectId SET NOT NULL");
        }
    }
}
