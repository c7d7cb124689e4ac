// Replacement for the framework's ADO.NET unit of work (not served by a registry); hands on to Npgsql or MySqlConnector.
using System.Data;
using System.Data.Common;
using Jalvavik.Api.Data.Provider;
using MySqlConnector;
using Npgsql;

namespace Jalvavik.Api.Data;

internal sealed class DbUnitOfWork : IUnitOfWork<IDbTransaction>, IDisposable
{
    private readonly UnitOfWorkDriverType _driverType;
    private readonly string _connectionString;
    private DbConnection? _connection;
    private DbTransaction? _transaction;
    private bool _disposed;

    public DbUnitOfWork(UnitOfWorkDriverType driverType, string connectionString)
    {
        _driverType = driverType;
        _connectionString = connectionString;
    }

    private DbConnection PrepareConnection()
    {
        ObjectDisposedException.ThrowIf(_disposed, this);
        if (string.IsNullOrWhiteSpace(_connectionString))
            throw new InvalidOperationException("The unit of work has no connection string; set it in ConfigureUnitOfWorkProvider.");
        if (_connection is { State: ConnectionState.Broken })
        {
            _connection.Dispose();
            _connection = null;
        }
        return _connection ??= _driverType switch
        {
            UnitOfWorkDriverType.PostgreSql => new NpgsqlConnection(_connectionString),
            UnitOfWorkDriverType.MySql => new MySqlConnection(_connectionString),
            _ => throw new InvalidOperationException($"Unsupported unit of work driver {_driverType}"),
        };
    }

    public IDbTransaction GetActiveTransaction()
    {
        if (_transaction is not null) return _transaction;
        var connection = PrepareConnection();
        if (connection.State != ConnectionState.Open) connection.Open();
        return _transaction = connection.BeginTransaction();
    }

    private async Task<IDbTransaction> GetActiveTransactionAsync()
    {
        if (_transaction is not null) return _transaction;
        var connection = PrepareConnection();
        if (connection.State != ConnectionState.Open) await connection.OpenAsync();
        return _transaction = await connection.BeginTransactionAsync();
    }

    public void CommitActiveTransaction() => EndTransaction(t => t.Commit());

    public void RollbackActiveTransaction() => EndTransaction(t => t.Rollback());

    private void EndTransaction(Action<DbTransaction> end)
    {
        var transaction = _transaction;
        if (transaction is null) return;
        _transaction = null;
        try { end(transaction); }
        finally { transaction.Dispose(); }
    }

    public async Task<TResult> ReadAsync<TResult>(Func<IDbTransaction, Task<TResult>> read) =>
        await read(await GetActiveTransactionAsync());

    public async Task<TResult> WriteAsync<TResult>(Func<IDbTransaction, Task<TResult>> write, bool commit)
    {
        var result = await write(await GetActiveTransactionAsync());
        if (commit) CommitActiveTransaction();
        return result;
    }

    public void Dispose()
    {
        if (_disposed) return;
        _disposed = true;
        try { RollbackActiveTransaction(); }
        finally
        {
            _connection?.Dispose();
            _connection = null;
        }
    }
}
