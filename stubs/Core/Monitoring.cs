// Replacement for the missing framework's Jalvavik.Monitoring.Abstract (not served by a registry); written from the module's calls.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;

namespace Jalvavik.Monitoring.Abstract;

public interface IMonitoringService
{
    void LogInformation(string message);
    void LogWarning(string message);
    void LogError(string message);
    void LogException(string message, Exception ex);
}

public interface IMonitoringService<T> : IMonitoringService;

/// <summary>Hands every call on to an ILogger.</summary>
public class LoggerMonitoringService(ILogger logger) : IMonitoringService
{
    public LoggerMonitoringService(ILoggerFactory factory) : this(factory.CreateLogger("Jalvavik")) { }
    public void LogInformation(string message) => logger.LogInformation("{Message}", message);
    public void LogWarning(string message) => logger.LogWarning("{Message}", message);
    public void LogError(string message) => logger.LogError("{Message}", message);
    public void LogException(string message, Exception ex) => logger.LogError(ex, "{Message}", message);
}

public class LoggerMonitoringService<T>(ILogger<T> logger) : LoggerMonitoringService((ILogger)logger), IMonitoringService<T>;

public static class MonitoringServiceCollectionExtensions
{
    /// <summary>Registers IMonitoringService and IMonitoringService&lt;T&gt; (singletons over the registered logging).</summary>
    public static IServiceCollection AddMonitoring(this IServiceCollection services)
    {
        services.AddLogging();
        services.TryAddSingleton<IMonitoringService>(sp => new LoggerMonitoringService(sp.GetRequiredService<ILoggerFactory>()));
        services.TryAddSingleton(typeof(IMonitoringService<>), typeof(LoggerMonitoringService<>));
        return services;
    }
}
