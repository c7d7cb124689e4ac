/*
 * Builds the PostgreSQL version of the personal info schema: the init script creates the same five
 * tables as the MySQL migrator in one transaction, and the constructor registers three keyed cases
 * that add the PersonalInfoChanges table and the IsDefault columns to older schemas. Every case
 * statement is guarded by IF NOT EXISTS, so on a schema made by the init script, which already has
 * those objects, the cases change nothing.
 */
using System.Data;
using Dapper;
using Dapper.Transaction;
using Jalvavik.Api.Data;
using Jalvavik.Api.Data.Migration;
using Jalvavik.Monitoring.Abstract;

namespace Jalvavik.Api.PersonalInfo;

class ApiPersonalInfoDataPostgreSqlMigrator : BaseDapperPostgreSqlDataMigrator
{
    public override string MigrationTableName => "PersonalInfoMigrationHistory";

    public ApiPersonalInfoDataPostgreSqlMigrator(IMonitoringService monitoring)
        : base(monitoring)
    {
        // Keys match those of the MySQL cases one for one.
        this.AddCase(new PostgreSqlPersonalInfoChangesTableMigrationCase());
        this.AddCase(new PostgreSqlPersonalAddressIsDefaultMigrationCase());
        this.AddCase(new PostgreSqlPersonalPhoneIsDefaultMigrationCase());
    }

    /// <summary>
    /// Unlike the MySQL script, no autocommit setting is issued, timestamps are TIMESTAMP with
    /// DEFAULT NOW(), and Documents is JSONB. UpdatedAt gets its value only at insert; nothing in
    /// this script changes it when a row is updated, so any later value has to come from the
    /// statements that update the row. PersonalInfo is created first because the address and phone
    /// tables reference it.
    /// </summary>
    protected override void ApplyInitScript(IDbTransaction transaction)
    {
        // Create PersonalInfo table
        transaction.Execute(
            @"
CREATE TABLE IF NOT EXISTS PersonalInfo (
    Id          VARCHAR(36) PRIMARY KEY,
    AccountId   VARCHAR(36) NOT NULL,
    WorkspaceId VARCHAR(36),
    FirstName   VARCHAR(255) NOT NULL,
    LastName    VARCHAR(255) NOT NULL,
    CreatedAt   TIMESTAMP NOT NULL DEFAULT NOW(),
    UpdatedAt   TIMESTAMP NOT NULL DEFAULT NOW()
)"
        );

        // Create PersonalAddress table
        transaction.Execute(
            @"
CREATE TABLE IF NOT EXISTS PersonalAddress (
    Id              VARCHAR(36) PRIMARY KEY,
    PersonalInfoId  VARCHAR(36) NOT NULL,
    Address         VARCHAR(255) NOT NULL,
    Country         VARCHAR(50) NOT NULL,
    City            VARCHAR(50) NOT NULL,
    PostalCode      VARCHAR(20) NOT NULL,
    IsDefault       BOOLEAN NOT NULL DEFAULT FALSE,
    CreatedAt       TIMESTAMP NOT NULL DEFAULT NOW(),
    UpdatedAt       TIMESTAMP NOT NULL DEFAULT NOW(),
    FOREIGN KEY (PersonalInfoId) REFERENCES PersonalInfo(Id) ON DELETE RESTRICT ON UPDATE CASCADE
)"
        );

        // Create PersonalPhone table
        transaction.Execute(
            @"
CREATE TABLE IF NOT EXISTS PersonalPhone (
    Id              VARCHAR(36) PRIMARY KEY,
    PersonalInfoId  VARCHAR(36) NOT NULL,
    PhoneNumber     VARCHAR(50) NOT NULL,
    IsDefault       BOOLEAN NOT NULL DEFAULT FALSE,
    CreatedAt       TIMESTAMP NOT NULL DEFAULT NOW(),
    UpdatedAt       TIMESTAMP NOT NULL DEFAULT NOW(),
    FOREIGN KEY (PersonalInfoId) REFERENCES PersonalInfo(Id) ON DELETE RESTRICT ON UPDATE CASCADE
)"
        );

        // Create PersonalDocumentProcess table
        transaction.Execute(
            @"
CREATE TABLE IF NOT EXISTS PersonalDocumentProcess (
    Id                  VARCHAR(36) PRIMARY KEY,
    AccountId           VARCHAR(36) NOT NULL,
    WorkspaceId         VARCHAR(36),
    ProcessType         VARCHAR(50) NOT NULL,
    Status              VARCHAR(50) NOT NULL,
    Documents           JSONB NOT NULL,
    BlockedNote         VARCHAR(256),
    CreatedAt           TIMESTAMP NOT NULL DEFAULT NOW(),
    UpdatedAt           TIMESTAMP NOT NULL DEFAULT NOW()
)"
        );

        // Create PersonalInfoChanges table
        transaction.Execute(
            @"
CREATE TABLE IF NOT EXISTS PersonalInfoChanges (
    Id              VARCHAR(36) PRIMARY KEY,
    LinkedToId      VARCHAR(36) NOT NULL,
    LinkedType      VARCHAR(10) NOT NULL,
    ChangeType      VARCHAR(50) NOT NULL,
    Processed       BOOLEAN NOT NULL DEFAULT FALSE,
    CreatedAt       TIMESTAMP NOT NULL DEFAULT NOW()
)"
        );
    }
}
