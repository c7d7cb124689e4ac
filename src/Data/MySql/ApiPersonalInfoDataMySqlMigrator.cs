/*
 * Defines the MySQL migrator for the personal info store. It names the history table, registers
 * the migration cases in order and supplies the script that creates the tables. Schema cases take
 * an IDbTransaction, while the ProjectId backfill case takes a service provider, and AddCase
 * accepts both kinds.
 */
using System.Data;
using Dapper.Transaction;
using Jalvavik.Api.Data.Migration;
using Jalvavik.Api.PersonalInfo.Data.CodeMigrations;
using Jalvavik.Api.PersonalInfo.Data.MySql.Migrations;
using Jalvavik.Monitoring.Abstract;

namespace Jalvavik.Api.PersonalInfo.Data.MySql
{
    internal class ApiPersonalInfoDataMySqlMigrator : BaseDapperMySqlDataMigrator
    {
        /// <summary>
        /// Name given to the base migrator for this store's migration history table.
        /// </summary>
        public override string MigrationTableName
        {
            get { return "PersonalInfoMigrationHistory"; }
        }

        public ApiPersonalInfoDataMySqlMigrator(IMonitoringService monitoring)
            : base(monitoring)
        {
            // Cases are added in ascending order of their Key values. The three ProjectId cases
            // depend on this sequence: add the nullable column, copy each process's account
            // ProjectId into it, then make it NOT NULL, which would otherwise meet rows still
            // holding NULL.
            AddCase(new MySqlPersonalInfoChangesTableMigrationCase());
            AddCase(new MySqlPersonalAddressIsDefaultMigrationCase());
            AddCase(new MySqlPersonalPhoneIsDefaultMigrationCase());
            AddCase(new MySqlPersonalDocumentProcessSearchMigrationCase());
            AddCase(new MySqlPersonalAddressFullNameMigrationCase());
            AddCase(new MySqlPersonalDocumentProcessProjectIdMigrationCase());
            AddCase(new PersonalDocumentProcessSetProjectIdMigrationCase());
            AddCase(new MySqlPersonalDocumentProcessProjectIdNotNullMigrationCase());
            AddCase(new MySqlPersonalAddressStateMigrationCase());
        }

        protected override void ApplyInitScript(IDbTransaction transaction)
        {
            // Turns off MySQL autocommit for the session before the DDL below, although CREATE
            // TABLE still commits implicitly in MySQL.
            transaction.Execute(@"SET autocommit = 0");

            // IF NOT EXISTS lets the script run against a database that already has these tables.
            // Each table is created in its current shape and already holds the columns the cases
            // add, such as IsDefault, FullName, State and a NOT NULL ProjectId.
            transaction.Execute(@"
CREATE TABLE IF NOT EXISTS PersonalInfo (
    Id          VARCHAR(36) PRIMARY KEY,
    AccountId   VARCHAR(36) NOT NULL,
    WorkspaceId VARCHAR(36),
    FirstName   VARCHAR(255) NOT NULL,
    LastName    VARCHAR(255) NOT NULL,
    CreatedAt   DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
    UpdatedAt   DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP
)");

            // The foreign key rejects deleting a PersonalInfo row that still has addresses and
            // carries a changed PersonalInfo Id over to them.
            transaction.Execute(@"
CREATE TABLE IF NOT EXISTS PersonalAddress (
    Id              VARCHAR(36) PRIMARY KEY,
    PersonalInfoId  VARCHAR(36) NOT NULL,
    FullName        VARCHAR(250) NOT NULL,
    Address         VARCHAR(255) NOT NULL,
    Country         VARCHAR(50) NOT NULL,
    State           VARCHAR(50) NOT NULL DEFAULT '',
    City            VARCHAR(50) NOT NULL,
    PostalCode      VARCHAR(20) NOT NULL,
    IsDefault       BOOLEAN NOT NULL DEFAULT FALSE,
    CreatedAt       DATETIME(6) NOT NULL DEFAULT CURRENT_TIMESTAMP(6),
    UpdatedAt       DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP,
    FOREIGN KEY (PersonalInfoId) REFERENCES PersonalInfo(Id) ON DELETE RESTRICT ON UPDATE CASCADE
)");

            transaction.Execute(@"
CREATE TABLE IF NOT EXISTS PersonalPhone (
    Id              VARCHAR(36) PRIMARY KEY,
    PersonalInfoId  VARCHAR(36) NOT NULL,
    PhoneNumber     VARCHAR(50) NOT NULL,
    IsDefault       BOOLEAN NOT NULL DEFAULT FALSE,
    CreatedAt       DATETIME(6) NOT NULL DEFAULT CURRENT_TIMESTAMP(6),
    UpdatedAt       DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP,
    FOREIGN KEY (PersonalInfoId) REFERENCES PersonalInfo(Id) ON DELETE RESTRICT ON UPDATE CASCADE
)");

            // SearchIndex is AUTO_INCREMENT but is not the primary key, so MySQL needs the
            // separate idx_SearchIndex on it. The FULLTEXT index serves text search on SearchText.
            transaction.Execute(@"
CREATE TABLE IF NOT EXISTS PersonalDocumentProcess (
    Id                  VARCHAR(36) PRIMARY KEY,
    ProjectId           VARCHAR(36) NOT NULL,
    AccountId           VARCHAR(36) NOT NULL,
    WorkspaceId         VARCHAR(36),
    ProcessType         VARCHAR(50) NOT NULL,
    Status              VARCHAR(50) NOT NULL,
    Documents           JSON NOT NULL,
    BlockedNote         VARCHAR(256),
    SearchText          TEXT NOT NULL,
    SearchIndex         BIGINT NOT NULL AUTO_INCREMENT,
    CreatedAt           DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
    UpdatedAt           DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP,
    INDEX idx_SearchIndex (SearchIndex),
    FULLTEXT INDEX idx_PersonalDocumentProcess_SearchText_fulltext (SearchText)
)");

            // Uses the same definition as MySqlPersonalInfoChangesTableMigrationCase, and IF NOT
            // EXISTS makes either statement a no-op once the table exists.
            transaction.Execute(@"
CREATE TABLE IF NOT EXISTS PersonalInfoChanges (
    Id              VARCHAR(36) PRIMARY KEY,
    LinkedToId      VARCHAR(36) NOT NULL,
    LinkedType      VARCHAR(10) NOT NULL,
    ChangeType      VARCHAR(50) NOT NULL,
    Processed       BOOLEAN NOT NULL DEFAULT FALSE,
    CreatedAt       DATETIME(6) NOT NULL DEFAULT CURRENT_TIMESTAMP(6)
)");
        }
    }
}
