/*
 * Builds the MySQL schema for personal info in two parts: the init script creates the
 * PersonalInfo, PersonalAddress, PersonalPhone, PersonalDocumentProcess and PersonalInfoChanges
 * tables in one transaction, and the constructor registers three keyed migration cases with the
 * base migrator. The init script already holds the PersonalInfoChanges table and both IsDefault
 * columns that these cases add to an older schema. When the script and the cases run is decided by
 * BaseDapperMySqlDataMigrator.
 */
using System.Data;
using Dapper;
using Dapper.Transaction;
using Jalvavik.Api.Data;
using Jalvavik.Api.Data.Migration;
using Jalvavik.Monitoring.Abstract;

namespace Jalvavik.Api.PersonalInfo;

class ApiPersonalInfoDataMySqlMigrator : BaseDapperMySqlDataMigrator
{
    /// <summary>
    /// Kept identical to the PostgreSQL migrator's value, so both engines use one table name for
    /// their migration history.
    /// </summary>
    public override string MigrationTableName => "PersonalInfoMigrationHistory";

    public ApiPersonalInfoDataMySqlMigrator(IMonitoringService monitoring)
        : base(monitoring)
    {
        // Each case is identified only by its Key string, and these three keys match the
        // PostgreSQL cases, which are registered in the same order.
        this.AddCase(new MySqlPersonalInfoChangesTableMigrationCase());
        this.AddCase(new MySqlPersonalAddressIsDefaultMigrationCase());
        this.AddCase(new MySqlPersonalPhoneIsDefaultMigrationCase());
    }

    /// <summary>
    /// Every table uses VARCHAR(36) ids. UpdatedAt columns carry ON UPDATE CURRENT_TIMESTAMP, so
    /// MySQL refreshes them whenever a row changes. PersonalAddress and PersonalPhone reference
    /// PersonalInfo with ON DELETE RESTRICT, so a PersonalInfo row cannot be deleted while an
    /// address or phone still points at it. ON UPDATE CASCADE carries an Id change into those rows.
    /// This is why PersonalInfo is created first. Documents is a MySQL JSON column.
    /// </summary>
    protected override void ApplyInitScript(IDbTransaction transaction)
    {
        // For some reason MySQL is supporting ROLLBACK AND COMMIT transactions, this
        // is also causing issues with the migration process, so we need to disable autocommit,
        // otherwise migration will fail as transaction is committed in implicitly DDL.
        transaction.Execute("SET autocommit = 0");

        // Create PersonalInfo table
        transaction.Execute(
            @"
CREATE TABLE IF NOT EXISTS PersonalInfo (
    Id          VARCHAR(36) PRIMARY KEY,
    AccountId   VARCHAR(36) NOT NULL,
    WorkspaceId VARCHAR(36),
    FirstName   VARCHAR(255) NOT NULL,
    LastName    VARCHAR(255) NOT NULL,
    CreatedAt   DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
    UpdatedAt   DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP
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
    CreatedAt       DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
    UpdatedAt       DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP,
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
    CreatedAt       DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
    UpdatedAt       DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP,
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
    Documents           JSON NOT NULL,
    BlockedNote         VARCHAR(256),
    CreatedAt           DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
    UpdatedAt           DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP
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
    CreatedAt       DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
)"
        );
    }
}
