// Replacement for the package Dapper.Transaction (not served by a registry); hands on to Dapper on the transaction's connection.
using System.Data;

namespace Dapper.Transaction;

public static class TransactionExtensions
{
    /// <summary>
    /// A null Connection throws InvalidOperationException here, where Dapper.Transaction
    /// dereferences it and gets NullReferenceException; these overloads also lack its
    /// commandTimeout and commandType parameters.
    /// </summary>
    private static IDbConnection Connection(IDbTransaction transaction) =>
        transaction.Connection ?? throw new InvalidOperationException("The transaction has no connection; it was already committed or rolled back.");

    public static int Execute(this IDbTransaction transaction, string sql, object? param = null) =>
        Connection(transaction).Execute(sql, param, transaction);

    public static Task<int> ExecuteAsync(this IDbTransaction transaction, string sql, object? param = null) =>
        Connection(transaction).ExecuteAsync(sql, param, transaction);

    public static Task<IEnumerable<T>> QueryAsync<T>(this IDbTransaction transaction, string sql, object? param = null) =>
        Connection(transaction).QueryAsync<T>(sql, param, transaction);

    public static Task<T?> QueryFirstOrDefaultAsync<T>(this IDbTransaction transaction, string sql, object? param = null) =>
        Connection(transaction).QueryFirstOrDefaultAsync<T>(sql, param, transaction);

    public static Task<IEnumerable<TReturn>> QueryAsync<TFirst, TSecond, TThird, TReturn>(this IDbTransaction transaction, string sql,
        Func<TFirst, TSecond, TThird, TReturn> map, object? param = null, string splitOn = "Id") =>
        Connection(transaction).QueryAsync(sql, map, param, transaction, splitOn: splitOn);
}
