// Replacement for Jalvavik.Api.Data.IUnitOfWork (framework not served by a registry): one lazily begun transaction per scope.
namespace Jalvavik.Api.Data;

public interface IUnitOfWork<T>
{
    /// <summary>The open transaction, begun (and its connection opened) on first use.</summary>
    T GetActiveTransaction();

    /// <summary>Commits the open transaction, if any; the next use begins a new one.</summary>
    void CommitActiveTransaction();

    /// <summary>Rolls back the open transaction, if any; the next use begins a new one.</summary>
    void RollbackActiveTransaction();

    Task<TResult> ReadAsync<TResult>(Func<T, Task<TResult>> read);

    /// <summary>Runs <paramref name="write"/> on the active transaction; with <paramref name="commit"/> true the
    /// transaction is committed right after it succeeds, otherwise the owner of the unit commits later.</summary>
    Task<TResult> WriteAsync<TResult>(Func<T, Task<TResult>> write, bool commit);
}
