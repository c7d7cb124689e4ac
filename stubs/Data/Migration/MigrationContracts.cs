// Replacement for Jalvavik.Api.Data.Migration contracts (framework not served by a registry): migration cases and migrators.
namespace Jalvavik.Api.Data.Migration;

public enum MigrationResult
{
    /// <summary>No history table existed: the init script built the schema and every case was recorded.</summary>
    InitialMigration,
    /// <summary>Every case was already recorded.</summary>
    NoContent,
    /// <summary>At least one pending case ran.</summary>
    Success,
}

/// <summary>A schema or data change run on the migration transaction.</summary>
public interface IApiDataMigrationCase<T>
{
    string Key { get; }
    void ExecuteMigration(T transaction);
}

/// <summary>A change written in code with the migration's scoped services.</summary>
public interface IApiCodeMigrationCase
{
    string Key { get; }
    void ExecuteMigration(IServiceProvider scopedProvider);
}

public interface IApiDataMigrator<T>
{
    /// <summary>Applies pending cases on <paramref name="transaction"/>; the caller commits or rolls back.</summary>
    MigrationResult ApplyMigrations(IServiceProvider provider, T transaction);
}
