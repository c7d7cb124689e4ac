// Replacement for the missing framework's Jalvavik.Core.Utils (not served by a registry); written from the module's calls.
using Microsoft.Extensions.DependencyInjection;

namespace Jalvavik.Core.Utils;

/// <summary>Marker of a host-supplied configurator registered with AddScopedServiceConfigurator.</summary>
public interface IServiceConfigurator;

public static class ActivatorUtils
{
    /// <summary>Calls T's public constructor with the most parameters, passing each parameter's default value (or null/default).</summary>
    public static T CreateInstanceWithDefaultParams<T>()
    {
        var ctor = typeof(T).GetConstructors().OrderByDescending(c => c.GetParameters().Length).FirstOrDefault()
                   ?? throw new InvalidOperationException($"{typeof(T).FullName} has no public constructor");
        var args = ctor.GetParameters()
            .Select(p => p.HasDefaultValue ? p.DefaultValue : p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null)
            .ToArray();
        return (T)ctor.Invoke(args);
    }
}

/// <summary>Gives the scoped instance of a configurator registered with AddScopedServiceConfigurator.</summary>
public class ServiceConfiguratorProvider<TI>(IServiceProvider serviceProvider) where TI : class
{
    public TI GetInstance() => serviceProvider.GetRequiredService<TI>();
}

public static class ServiceConfiguratorExtensions
{
    /// <summary>Registers T scoped as TI, and ServiceConfiguratorProvider&lt;TI&gt; (scoped) giving it.</summary>
    public static IServiceCollection AddScopedServiceConfigurator<TI, T>(this IServiceCollection services)
        where TI : class, IServiceConfigurator where T : class, TI
    {
        services.AddScoped<TI, T>();
        services.AddScoped<ServiceConfiguratorProvider<TI>>();
        return services;
    }
}
