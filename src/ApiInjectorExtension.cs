/*
 * Registers the personal-info module and, at endpoint setup, applies its database migrations.
 * AddApiPersonalInfo needs the file service to be registered already. It then builds one
 * configurator up front and reads the driver type and unit-of-work settings from it. Keyed driver
 * options, a keyed unit of work and a driver-specific keyed migrator are registered, followed by
 * mapper cases, services, repositories, a hosted background service, translations and the
 * controller. UseApiPersonalInfo later resolves the unit of work and migrator by the same keys, so
 * it has to run after AddApiPersonalInfo.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.ApplicationModels;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;
using Jalvavik.Api.Auth.Identity.Abstract;
using Jalvavik.Api.Auth.Identity.Dependency;
using Jalvavik.Api.Auth.Identity.Dto;
using Jalvavik.Api.Core.Controllers;
using Jalvavik.Api.Core.Exceptions;
using Jalvavik.Api.Data;
using Jalvavik.Api.Data.Dependency;
using Jalvavik.Api.Data.Migration;
using Jalvavik.Api.PersonalInfo;
using Jalvavik.Api.Files;
using Jalvavik.Api.Files.Dependency;
using Jalvavik.Localization;
using System.Data;
using System.Reflection;
using Jalvavik.Core.Mapper.Dependency;
using Jalvavik.Core.Utils;
using Microsoft.Extensions.Hosting;
using Jalvavik.Monitoring.Abstract;

namespace Jalvavik.Api.PersonalInfo
{
    public static class ApiInjectorExtension
    {
        public static IServiceCollection AddApiPersonalInfo<TApiAuthConfigurator, TPermissions>(this IServiceCollection services)
            where TApiAuthConfigurator : BaseApiAuthConfigurator<TPermissions>, ISupportPersonalInfoConfigurator
            where TPermissions : BaseApiPermissions, IHasPersonalInfoDocumentProcessPermissions
        {
            // Only descriptors added so far are inspected, so AddApiFileSupport must be called
            // before this method or startup fails here.
            if (!services.Any(d => d.ServiceType == typeof(IApiFileService)))
            {
                throw new ApiFatalException("IApiFileService service is required for ApiPersonalInfo use AddApiFileSupport");
            }
            services.AddScopedServiceConfigurator<ISupportPersonalInfoConfigurator, TApiAuthConfigurator>();
            // This instance is separate from the scoped configurator registered above. It exists
            // only at registration time and is captured by the lambdas below, so the driver
            // options factory reads its DriverType when the options are first resolved.
            TApiAuthConfigurator configurator = ActivatorUtils.CreateInstanceWithDefaultParams<TApiAuthConfigurator>();
            services.AddKeyedSingleton<ApiUnitOfWorkDbDriverOptions>(ApiPersonalInfoConsts.DbDriverOptions, (serviceProvider, serviceKey) => new()
            {
                DriverType = configurator.DriverType
            });
            services.AddUnitOfWorkSupport<IDbTransaction>(o =>
            {
                o.Key = ApiPersonalInfoConsts.UnitOfWorkName;
                configurator.ConfigureUnitOfWorkProvider(o);
            });
            // Only MySql and PostgreSql get a migrator. Any other driver type aborts registration,
            // even though the unit of work has already been added.
            switch (configurator.DriverType)
            {
                case Data.Provider.UnitOfWorkDriverType.MySql:
                    services.AddKeyedTransient<IApiDataMigrator<IDbTransaction>, ApiPersonalInfoDataMySqlMigrator>(ApiPersonalInfoConsts.DbMigratorName);
                    break;
                case Data.Provider.UnitOfWorkDriverType.PostgreSql:
                    services.AddKeyedTransient<IApiDataMigrator<IDbTransaction>, ApiPersonalInfoDataPostgreSqlMigrator>(ApiPersonalInfoConsts.DbMigratorName);
                    break;
                default:
                    throw new ApiFatalException($"Unexpected driver type {configurator.DriverType}");
            }

            services.AddTypeMapper(o =>
            {
                PersonalInfoApiMapperCasesInjector.AddPersonalInfoApiMapperCases(o);
            });

            //services
            services.AddTransient<IApiPersonalInfoService, ApiPersonalInfoService>();
            services.AddTransient<IApiPersonalDocumentProcessService, ApiPersonalDocumentProcessService>();

            //repositories
            services.AddTransient<IApiPersonalInfoRepository, ApiPersonalInfoRepository>();
            services.AddTransient<IApiPersonalDocumentProcessRepository, ApiPersonalDocumentProcessRepository>();
            services.AddTransient<IApiPersonalInfoChangesRepository, ApiPersonalInfoChangesRepository>();

            //background services
            services.AddHostedService<ApiPersonalInfoBackgroundService>();

            //locales
            var assembly = Assembly.GetExecutingAssembly();
            // GetExecutingAssembly returns the assembly that holds this code, so the translations
            // embedded as resources in this module are the ones loaded.
            services.AddTranslationsFromResource(assembly);

            //controllers
            services.RegisterController<ApiPersonalInfoController>();

            return services;
        }

        public static IEndpointRouteBuilder UseApiPersonalInfo(this IEndpointRouteBuilder builder, bool skipMigrationCheck = false)
        {
            // The scope is disposed when the method returns. Scoped services resolved here live
            // only for the file check and the migration.
            using var scope = builder.ServiceProvider.CreateScope();
            var serviceProvider = scope.ServiceProvider;
            // The file service is checked again by resolving it. skipMigrationCheck skips only the
            // migration branch, not this check.
            if (serviceProvider.GetService<IApiFileService>() == null)
            {
                throw new ApiFatalException("IFileService is required for ApiPersonalInfo");
            }
            else if (!skipMigrationCheck)
            {
                var unitOfWork = serviceProvider.GetRequiredKeyedService<IUnitOfWork<IDbTransaction>>(ApiPersonalInfoConsts.UnitOfWorkName);
                var migrator = serviceProvider.GetRequiredKeyedService<IApiDataMigrator<IDbTransaction>>(ApiPersonalInfoConsts.DbMigratorName);
                var monitoringService = serviceProvider.GetRequiredService<IMonitoringService>();
                try
                {
                    // Each listed result just breaks, and an unlisted result falls through the
                    // switch as well, so the commit runs for any returned value. Only an exception
                    // leads to rollback.
                    switch (migrator.ApplyMigrations(unitOfWork.GetActiveTransaction()))
                    {
                        case MigrationResult.Success:
                        case MigrationResult.SchemaAlreadyUpToDate:
                        case MigrationResult.NewSchemaCreated:
                            break;
                    }
                    unitOfWork.CommitActiveTransaction();
                }
                catch (Exception ex)
                {
                    // After rolling back and logging, the exception is rethrown so that endpoint
                    // setup does not continue with a failed migration.
                    unitOfWork.RollbackActiveTransaction();
                    monitoringService.LogException("Failed to execute auth migration scripts", ex);
                    monitoringService.LogError("Failed to execute auth migration scripts");
                    throw;
                }
            }
            return builder;
        }
    }
}
