// Replacement for the framework's Dapper migrators (not served by a registry): history-table migrations for PostgreSQL and MySQL.
using System.Data;
using System.Text.RegularExpressions;
using Dapper;
using Jalvavik.Monitoring.Abstract;

namespace Jalvavik.Api.Data.Migration;

/// <summary>
/// Runs registered cases in order and records each key in the table MigrationTableName. Without that table the
/// init script builds the full current schema and every key is recorded as applied. Subclasses give the dialect.
/// </summary>
public abstract partial class BaseDapperDataMigrator : IApiDataMigrator<IDbTransaction>
{
    private readonly IMonitoringService _monitoring;
    private readonly List<(string Key, Action<IServiceProvider, IDbTransaction> Run)> _cases = new();

    protected BaseDapperDataMigrator(IMonitoringService monitoring) => _monitoring = monitoring;

    public abstract string MigrationTableName { get; }

    /// <summary>Builds the full current schema on an empty database.</summary>
    protected abstract void ApplyInitScript(IDbTransaction transaction);

    /// <summary>SQL giving the number of tables named @Name in the current schema.</summary>
    protected abstract string TableExistsSql { get; }

    /// <summary>SQL type of the AppliedAt column.</summary>
    protected abstract string TimestampType { get; }

    protected void AddCase(IApiDataMigrationCase<IDbTransaction> migrationCase) =>
        Add(migrationCase.Key, (_, transaction) => migrationCase.ExecuteMigration(transaction));

    protected void AddCase(IApiCodeMigrationCase migrationCase) =>
        Add(migrationCase.Key, (provider, _) => migrationCase.ExecuteMigration(provider));

    private void Add(string key, Action<IServiceProvider, IDbTransaction> run)
    {
        if (string.IsNullOrWhiteSpace(key) || key.Length > 255)
            throw new ArgumentException("A migration case key must be 1 to 255 characters long.");
        if (_cases.Any(c => c.Key == key))
            throw new ArgumentException($"The migration case key '{key}' is registered twice.");
        _cases.Add((key, run));
    }

    [GeneratedRegex("^[A-Za-z_][A-Za-z0-9_]*$")]
    private static partial Regex IdentifierRegex();

    public MigrationResult ApplyMigrations(IServiceProvider provider, IDbTransaction transaction)
    {
        var connection = transaction.Connection ?? throw new InvalidOperationException("The migration transaction has no connection.");
        var table = MigrationTableName;
        if (!IdentifierRegex().IsMatch(table))
            throw new InvalidOperationException($"Invalid migration table name '{table}'.");
        var insert = $"INSERT INTO {table} (MigrationKey) VALUES (@Key)";

        if (connection.ExecuteScalar<long>(TableExistsSql, new { Name = table }, transaction) == 0)
        {
            _monitoring.LogInformation($"Migration table {table} not found: applying the init script.");
            ApplyInitScript(transaction);
            connection.Execute($"CREATE TABLE {table} (MigrationKey VARCHAR(255) NOT NULL PRIMARY KEY, AppliedAt {TimestampType} NOT NULL DEFAULT CURRENT_TIMESTAMP)", transaction: transaction);
            foreach (var (key, _) in _cases)
                connection.Execute(insert, new { Key = key }, transaction);
            _monitoring.LogInformation($"Initial migration done; {_cases.Count} case(s) recorded in {table}.");
            return MigrationResult.InitialMigration;
        }

        var applied = connection.Query<string>($"SELECT MigrationKey FROM {table}", transaction: transaction).ToHashSet();
        var result = MigrationResult.NoContent;
        foreach (var (key, run) in _cases.Where(c => !applied.Contains(c.Key)))
        {
            _monitoring.LogInformation($"Applying migration {key}.");
            run(provider, transaction);
            connection.Execute(insert, new { Key = key }, transaction);
            result = MigrationResult.Success;
        }
        _monitoring.LogInformation(result == MigrationResult.Success ? $"Migrations applied to {table}." : $"No pending migrations in {table}.");
        return result;
    }
}

public abstract class BaseDapperPostgreSqlDataMigrator : BaseDapperDataMigrator
{
    protected BaseDapperPostgreSqlDataMigrator(IMonitoringService monitoring) : base(monitoring) { }

    // Unquoted identifiers are folded to lower case by PostgreSQL.
    protected override string TableExistsSql =>
        "SELECT COUNT(*) FROM information_schema.tables WHERE table_schema = current_schema() AND lower(table_name) = lower(@Name)";

    protected override string TimestampType => "TIMESTAMP";
}

public abstract class BaseDapperMySqlDataMigrator : BaseDapperDataMigrator
{
    protected BaseDapperMySqlDataMigrator(IMonitoringService monitoring) : base(monitoring) { }

    protected override string TableExistsSql =>
        "SELECT COUNT(*) FROM information_schema.tables WHERE table_schema = DATABASE() AND lower(table_name) = lower(@Name)";

    protected override string TimestampType => "DATETIME";
}
