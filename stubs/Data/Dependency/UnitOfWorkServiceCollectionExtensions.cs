// Replacement for Jalvavik.Api.Data.Dependency (framework not served by a registry): registers keyed scoped units of work.
using System.Data;
using Jalvavik.Api.Data.Provider;
using Microsoft.Extensions.DependencyInjection;

namespace Jalvavik.Api.Data.Dependency;

/// <summary>Settings of one keyed unit of work; DriverType and ConnectionString come from the host's configurator.</summary>
public class ApiUnitOfWorkOptions : ApiUnitOfWorkDbDriverOptions
{
    public string Key { get; set; } = "";
    public string ConnectionString { get; set; } = "";
}

public static class UnitOfWorkServiceCollectionExtensions
{
    /// <summary>Registers a scoped IUnitOfWork&lt;TTransaction&gt; under options.Key; may be called once per key.</summary>
    public static IServiceCollection AddUnitOfWorkSupport<TTransaction>(this IServiceCollection services, Action<ApiUnitOfWorkOptions> configure)
    {
        if (typeof(TTransaction) != typeof(IDbTransaction))
            throw new NotSupportedException($"Only IUnitOfWork<{nameof(IDbTransaction)}> is supported, not {typeof(TTransaction).Name}.");
        var options = new ApiUnitOfWorkOptions();
        configure(options);
        if (string.IsNullOrWhiteSpace(options.Key))
            throw new ArgumentException("A unit of work needs a Key.", nameof(configure));
        if (services.Any(d => d.IsKeyedService && Equals(d.ServiceKey, options.Key) && d.ServiceType == typeof(IUnitOfWork<IDbTransaction>)))
            throw new InvalidOperationException($"A unit of work with key '{options.Key}' is already registered.");
        var driverType = options.DriverType;
        var connectionString = options.ConnectionString;
        services.AddKeyedScoped<IUnitOfWork<IDbTransaction>>(options.Key, (_, _) => new DbUnitOfWork(driverType, connectionString));
        return services;
    }
}
