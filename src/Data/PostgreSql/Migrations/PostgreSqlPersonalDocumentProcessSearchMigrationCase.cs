/*
 * Brings older PersonalDocumentProcess tables up to the init script's search columns and full-text
 * index, with each step guarded by IF NOT EXISTS.
 */
using Dapper.Transaction;
using System.Data;

namespace Jalvavik.Api.PersonalInfo.Data.PostgreSql.Migrations
{
    internal class PostgreSqlPersonalDocumentProcessSearchMigrationCase : Api.Data.Migration.IApiDataMigrationCase<IDbTransaction>
    {
        public string Key => "20260312000000_add_PersonalDocumentProcess_SearchTextAndIndex";

        public void ExecuteMigration(IDbTransaction transaction)
        {
            transaction.Execute(@"
ALTER TABLE PersonalDocumentProcess
ADD COLUMN IF NOT EXISTS SearchText TEXT NOT NULL DEFAULT ''");

            // The nextval default behind BIGSERIAL is evaluated per row, so each existing row
            // receives its own sequence number.
            transaction.Execute(@"
ALTER TABLE PersonalDocumentProcess
ADD COLUMN IF NOT EXISTS SearchIndex BIGSERIAL");

            // Runs last because it indexes SearchText. The 'simple' configuration lowercases words
            // without stemming or dropping stop words.
            transaction.Execute(@"
CREATE INDEX IF NOT EXISTS idx_PersonalDocumentProcess_SearchText_fulltext
ON PersonalDocumentProcess USING GIN (to_tsvector('simple', SearchText))");
        }
    }
}
