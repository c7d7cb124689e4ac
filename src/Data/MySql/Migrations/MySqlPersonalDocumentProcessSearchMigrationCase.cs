/*
 * Adds search support to PersonalDocumentProcess in three statements: a SearchText column, an
 * auto-incremented SearchIndex column, and a FULLTEXT index on SearchText.
 */
using System.Data;
using Dapper.Transaction;
using Jalvavik.Api.Data.Migration;

namespace Jalvavik.Api.PersonalInfo.Data.MySql.Migrations
{
    internal class MySqlPersonalDocumentProcessSearchMigrationCase : IApiDataMigrationCase<IDbTransaction>
    {
        public string Key
        {
            get { return "20260312000000_add_PersonalDocumentProcess_SearchTextAndIndex"; }
        }

        /// <summary>
        /// MySQL requires an AUTO_INCREMENT column to be indexed, which is why SearchIndex and
        /// idx_SearchIndex are added in one ALTER. Existing rows receive sequential SearchIndex
        /// values.
        /// </summary>
        public void ExecuteMigration(IDbTransaction transaction)
        {
            // Add SearchText column
            transaction.Execute(@"
ALTER TABLE PersonalDocumentProcess
ADD COLUMN SearchText TEXT NOT NULL");

            // Add SearchIndex column with AUTO_INCREMENT support
            transaction.Execute(@"
ALTER TABLE PersonalDocumentProcess
ADD COLUMN SearchIndex BIGINT NOT NULL AUTO_INCREMENT,
ADD INDEX idx_SearchIndex (SearchIndex)");

            // Create FULLTEXT index on SearchText
            transaction.Execute(@"
CREATE FULLTEXT INDEX idx_PersonalDocumentProcess_SearchText_fulltext
ON PersonalDocumentProcess(SearchText)");
        }
    }
}
