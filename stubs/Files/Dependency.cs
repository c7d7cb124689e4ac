// Replacement for the missing file service's registration (Jalvavik.Api.Files.Dependency): the host names the local root folder.
using Microsoft.Extensions.DependencyInjection;

namespace Jalvavik.Api.Files.Dependency;

public static class ApiFileServiceExtensions
{
    /// <summary>Registers IApiFileService storing files under rootFolder (created on first upload).</summary>
    public static IServiceCollection AddApiFileSupport(this IServiceCollection services, string rootFolder)
    {
        if (string.IsNullOrWhiteSpace(rootFolder))
            throw new ArgumentException("A root folder for files is required", nameof(rootFolder));
        services.AddSingleton<IApiFileService>(new ApiLocalFileService(rootFolder));
        return services;
    }
}
