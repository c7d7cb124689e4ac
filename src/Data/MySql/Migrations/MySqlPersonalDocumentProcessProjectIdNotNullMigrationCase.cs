/*
 * Makes PersonalDocumentProcess.ProjectId NOT NULL after the backfill case has filled it. MODIFY
 * COLUMN restates the whole definition, so VARCHAR(36) has to match the column's type.
 */
using System.Data;
using Dapper.Transaction;
using Jalvavik.Api.Data.Migration;

namespace Jalvavik.Api.PersonalInfo.Data.MySql.Migrations
{
    internal class MySqlPersonalDocumentProcessProjectIdNotNullMigrationCase : IApiDataMigrationCase<IDbTransaction>
    {
        public string Key
        {
            get { return "20260405010000_alter_PersonalDocumentProcess_ProjectId_NotNull"; }
        }

        public void ExecuteMigration(IDbTransaction transaction)
        {
            transaction.Execute(@"
ALTER TABLE PersonalDocumentProcess
MODIFY COLUMN ProjectId VARCHAR(36) NOT NULL");
        }
    }
}
