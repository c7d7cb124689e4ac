// Replacement for the missing framework's Jalvavik.Api.Core.Extensions (not served by a registry); written from the module's calls.
using Jalvavik.Api.Core.Enums;
using Microsoft.Extensions.DependencyInjection;

namespace Jalvavik.Api.Core.Extensions;

public static class ResponseErrorCodeExtensions
{
    public static bool IsSuccess(this ResponseErrorCode code) => code is ResponseErrorCode.Success or ResponseErrorCode.NoError;
}

public static class ServiceCollectionExtensions
{
    /// <summary>True when a service of type T (keyed or not) is already registered.</summary>
    public static bool IsRegistered<T>(this IServiceCollection services) => services.Any(d => d.ServiceType == typeof(T));
}
