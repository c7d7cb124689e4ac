/*
 * Defines the PostgreSQL schema for personal info. It gives the base Dapper migrator two things:
 * an init script that creates each table in its current shape, and a list of migration cases for
 * databases whose tables lack later columns. Everything runs on the IDbTransaction the caller
 * passes, so a failure can be rolled back as one unit. Most statements use IF NOT EXISTS, so on a
 * fresh database the cases that add columns the init script already made do nothing.
 */
using Dapper.Transaction;
using Microsoft.Extensions.DependencyInjection;
using Jalvavik.Api.Data;
using Jalvavik.Api.Data.Migration;
using Jalvavik.Api.PersonalInfo.Data.CodeMigrations;
using Jalvavik.Api.PersonalInfo.Data.PostgreSql.Migrations;
using Jalvavik.Monitoring.Abstract;
using System.Data;

namespace Jalvavik.Api.PersonalInfo.Data.PostgreSql
{
    internal class ApiPersonalInfoDataPostgreSqlMigrator : BaseDapperPostgreSqlDataMigrator
    {
        public override string MigrationTableName => "PersonalInfoMigrationHistory";

        /// <summary>
        /// The ProjectId steps depend on one another. The nullable column must exist and be filled
        /// before SET NOT NULL can succeed, so keep their relative order here as add, fill, then
        /// not-null.
        /// </summary>
        public ApiPersonalInfoDataPostgreSqlMigrator(IMonitoringService monitoring)
            : base(monitoring)
        {
            AddCase(new PostgreSqlPersonalInfoChangesTableMigrationCase());
            AddCase(new PostgreSqlPersonalAddressIsDefaultMigrationCase());
            AddCase(new PostgreSqlPersonalPhoneIsDefaultMigrationCase());
            AddCase(new PostgreSqlPersonalDocumentProcessSearchMigrationCase());
            AddCase(new PostgreSqlPersonalAddressFullNameMigrationCase());
            AddCase(new PostgreSqlPersonalDocumentProcessProjectIdMigrationCase());
            AddCase(new PersonalDocumentProcessSetProjectIdMigrationCase());
            AddCase(new PostgreSqlPersonalDocumentProcessProjectIdNotNullMigrationCase());
            AddCase(new PostgreSqlPersonalAddressStateMigrationCase());
        }

        /// <summary>
        /// CREATE TABLE IF NOT EXISTS leaves an existing table untouched, so older tables still
        /// need the cases to gain new columns.
        /// </summary>
        protected override void ApplyInitScript(IDbTransaction transaction)
        {
            transaction.Execute(@"
CREATE TABLE IF NOT EXISTS PersonalInfo (
    Id          VARCHAR(36) PRIMARY KEY,
    AccountId   VARCHAR(36) NOT NULL,
    WorkspaceId VARCHAR(36),
    FirstName   VARCHAR(255) NOT NULL,
    LastName    VARCHAR(255) NOT NULL,
    CreatedAt   TIMESTAMP NOT NULL DEFAULT NOW(),
    UpdatedAt   TIMESTAMP NOT NULL DEFAULT NOW()
)");

            // Must follow PersonalInfo because of the foreign key. RESTRICT blocks deleting a
            // PersonalInfo row that still has addresses, and CASCADE carries an Id change into
            // PersonalInfoId.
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
    CreatedAt       TIMESTAMP NOT NULL DEFAULT NOW(),
    UpdatedAt       TIMESTAMP NOT NULL DEFAULT NOW(),
    FOREIGN KEY (PersonalInfoId) REFERENCES PersonalInfo(Id) ON DELETE RESTRICT ON UPDATE CASCADE
)");

            transaction.Execute(@"
CREATE TABLE IF NOT EXISTS PersonalPhone (
    Id              VARCHAR(36) PRIMARY KEY,
    PersonalInfoId  VARCHAR(36) NOT NULL,
    PhoneNumber     VARCHAR(50) NOT NULL,
    IsDefault       BOOLEAN NOT NULL DEFAULT FALSE,
    CreatedAt       TIMESTAMP NOT NULL DEFAULT NOW(),
    UpdatedAt       TIMESTAMP NOT NULL DEFAULT NOW(),
    FOREIGN KEY (PersonalInfoId) REFERENCES PersonalInfo(Id) ON DELETE RESTRICT ON UPDATE CASCADE
)");

            // BIGSERIAL makes SearchIndex NOT NULL and fills it from its own sequence on insert.
            // ProjectId is NOT NULL here, the same end state the ProjectId cases reach.
            transaction.Execute(@"
CREATE TABLE IF NOT EXISTS PersonalDocumentProcess (
    Id                  VARCHAR(36) PRIMARY KEY,
    ProjectId           VARCHAR(36) NOT NULL,
    AccountId           VARCHAR(36) NOT NULL,
    WorkspaceId         VARCHAR(36),
    ProcessType         VARCHAR(50) NOT NULL,
    Status              VARCHAR(50) NOT NULL,
    Documents           JSONB NOT NULL,
    BlockedNote         VARCHAR(256),
    SearchText          TEXT NOT NULL DEFAULT '',
    SearchIndex         BIGSERIAL,
    CreatedAt           TIMESTAMP NOT NULL DEFAULT NOW(),
    UpdatedAt           TIMESTAMP NOT NULL DEFAULT NOW()
)");

            // Must come after the table. Queries use this GIN index only when they repeat the
            // exact expression to_tsvector('simple', SearchText).
            transaction.Execute(@"
CREATE INDEX IF NOT EXISTS idx_PersonalDocumentProcess_SearchText_fulltext
ON PersonalDocumentProcess USING GIN (to_tsvector('simple', SearchText))");

            // Same definition as the PersonalInfoChanges migration case, so whichever of the two
            // runs second skips creation.
            transaction.Execute(@"
CREATE TABLE IF NOT EXISTS PersonalInfoChanges (
    Id              VARCHAR(36) PRIMARY KEY,
    LinkedToId      VARCHAR(36) NOT NULL,
    LinkedType      VARCHAR(10) NOT NULL,
    ChangeType      VARCHAR(50) NOT NULL,
    Processed       BOOLEAN NOT NULL DEFAULT FALSE,
    CreatedAt       TIMESTAMP NOT NULL DEFAULT NOW()
)");
        }
    }
}
