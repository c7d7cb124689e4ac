// Plain stand-in for the missing sign-in service (Jalvavik.Api.Auth.Identity.Dependency): registers the stand-in fed from the host's settings.
using System.Data;
using Jalvavik.Api.Auth.Identity.Abstract;
using Jalvavik.Api.Auth.Identity.Services;
using Jalvavik.Api.Data.Dependency;
using Jalvavik.Core.Utils;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Jalvavik.Api.Auth.Identity.Dependency;

public static class ApiAuthStandInExtensions
{
    /// <summary>Registers the accounts and projects of authSection (shape: ApiAuthStandInSettings), IApiAccountService,
    /// IApiProjectService, TPermissions (also as BaseApiPermissions) and the keyed unit of work "ApiAuthUnitOfWork",
    /// configured by TApiAuthConfigurator.</summary>
    public static IServiceCollection AddApiAuthStandIn<TApiAuthConfigurator, TPermissions>(this IServiceCollection services, IConfiguration authSection)
        where TApiAuthConfigurator : BaseApiAuthConfigurator<TPermissions>
        where TPermissions : BaseApiPermissions
    {
        var settings = authSection.Get<ApiAuthStandInSettings>() ?? new ApiAuthStandInSettings();
        services.AddSingleton(new ApiAuthAccountStore(settings));
        services.AddSingleton<IApiAccountService, ApiAccountService>();
        services.AddSingleton<IApiProjectService, ApiProjectService>();

        var permissions = Activator.CreateInstance<TPermissions>();
        services.AddSingleton(permissions);
        services.AddSingleton<BaseApiPermissions>(permissions);

        var configurator = ActivatorUtils.CreateInstanceWithDefaultParams<TApiAuthConfigurator>();
        services.AddUnitOfWorkSupport<IDbTransaction>(o =>
        {
            o.Key = "ApiAuthUnitOfWork";
            o.DriverType = configurator.DriverType;
            configurator.ConfigureUnitOfWorkProvider(o);
        });
        return services;
    }
}
