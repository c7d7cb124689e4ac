/*
 * Wires the personal info module into the host. AddApiPersonalInfo registers the driver options,
 * unit of work, migrator, mapper, services, repositories, translations and controller, and
 * AddApiPersonalInfoJobs adds the background service. UseApiPersonalInfo runs the migrations at
 * startup. The registration checks look only at earlier entries in the service collection, so call
 * file support first, then AddApiPersonalInfo, then the jobs. UseApiPersonalInfo resolves the unit
 * of work and migrator by the same ApiPersonalInfoConsts keys used here.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;
using Jalvavik.Api.Auth.Identity.Abstract;
using Jalvavik.Api.Auth.Identity.Dto;
using Jalvavik.Api.Core.Controllers;
using Jalvavik.Api.Core.Exceptions;
using Jalvavik.Api.Core.Extensions;
using Jalvavik.Api.Data;
using Jalvavik.Api.Data.Dependency;
using Jalvavik.Api.Data.Migration;
using Jalvavik.Api.Data.Provider;
using Jalvavik.Api.Files;
using Jalvavik.Api.PersonalInfo.Abstract;
using Jalvavik.Api.PersonalInfo.Controllers;
using Jalvavik.Api.PersonalInfo.Data.MySql;
using Jalvavik.Api.PersonalInfo.Data.PostgreSql;
using Jalvavik.Api.PersonalInfo.Jobs;
using Jalvavik.Api.PersonalInfo.Repository;
using Jalvavik.Api.PersonalInfo.Repository.Mapper;
using Jalvavik.Api.PersonalInfo.Services;
using Jalvavik.Core.Mapper.Dependency;
using Jalvavik.Core.Utils;
using Jalvavik.Localization;
using Jalvavik.Monitoring.Abstract;
using System;
using System.Data;
using System.Reflection;

namespace Jalvavik.Api.PersonalInfo.Dependency
{
    public static class ApiInjectorExtension
    {
        public static IServiceCollection AddApiPersonalInfo<TApiAuthConfigurator, TPermissions>(this IServiceCollection services)
            where TApiAuthConfigurator : BaseApiAuthConfigurator<TPermissions>, ISupportPersonalInfoConfigurator
            where TPermissions : BaseApiPermissions, IHasPersonalInfoDocumentProcessPermissions
        {
            // Sees only earlier registrations, so AddApiFileSupport must be called before this
            // method or registration stops here.
            if (!services.IsRegistered<IApiFileService>())
                throw new ApiFatalException("IApiFileService service is required for ApiPersonalInfo use AddApiFileSupport");

            services.AddScopedServiceConfigurator<ISupportPersonalInfoConfigurator, TApiAuthConfigurator>();
            // This instance is built at registration time. Its DriverType feeds both the options
            // singleton and the migrator choice below, so the two come from the same object.
            var configurator = ActivatorUtils.CreateInstanceWithDefaultParams<TApiAuthConfigurator>();
            // The lambda captures that instance, so the options are built from it on first
            // resolve.
            services.AddKeyedSingleton(ApiPersonalInfoConsts.DbDriverOptions, (serviceProvider, serviceKey) => new ApiUnitOfWorkDbDriverOptions
            {
                DriverType = configurator.DriverType,
            });
            // Keyed by UnitOfWorkName, the key UseApiPersonalInfo uses to get the transaction that
            // migrations run in.
            services.AddUnitOfWorkSupport<IDbTransaction>(o =>
            {
                o.Key = ApiPersonalInfoConsts.UnitOfWorkName;
                configurator.ConfigureUnitOfWorkProvider(o);
            });
            // Only MySql and PostgreSql have migrators. Any other driver value throws here, during
            // registration, rather than later when something is resolved.
            switch (configurator.DriverType)
            {
                case UnitOfWorkDriverType.MySql:
                    services.AddKeyedTransient<IApiDataMigrator<IDbTransaction>, ApiPersonalInfoDataMySqlMigrator>(ApiPersonalInfoConsts.DbMigratorName);
                    break;
                case UnitOfWorkDriverType.PostgreSql:
                    services.AddKeyedTransient<IApiDataMigrator<IDbTransaction>, ApiPersonalInfoDataPostgreSqlMigrator>(ApiPersonalInfoConsts.DbMigratorName);
                    break;
                default:
                    throw new ApiFatalException($"Unexpected driver type {configurator.DriverType}");
            }

            services.AddTypeMapper(o =>
            {
                o.AddPersonalInfoApiMapperCases();
            });

            services.AddTransient<IApiPersonalInfoService, ApiPersonalInfoService>();
            services.AddTransient<IApiPersonalDocumentProcessService, ApiPersonalDocumentProcessService>();

            services.AddTransient<IApiPersonalInfoRepository, ApiPersonalInfoRepository>();
            services.AddTransient<IApiPersonalDocumentProcessRepository, ApiPersonalDocumentProcessRepository>();
            services.AddTransient<IApiPersonalInfoChangesRepository, ApiPersonalInfoChangesRepository>();

            // Returns the assembly holding this code, so translations come from this module's
            // resources.
            var assembly = Assembly.GetExecutingAssembly();
            services.AddTranslationsFromResource(assembly);

            services.RegisterController<ApiPersonalInfoController>();

            return services;
        }

        public static IServiceCollection AddApiPersonalInfoJobs(this IServiceCollection services)
        {
            // Like the file check above, this sees only earlier registrations, so
            // AddApiPersonalInfo must come first.
            if (!services.IsRegistered<IApiPersonalInfoService>())
                throw new ApiFatalException("IApiPersonalInfoService is required for the personal info jobs, use AddApiPersonalInfo first");

            services.AddHostedService<ApiPersonalInfoBackgroundService>();
            return services;
        }

        /// <summary>
        /// skipMigrationCheck skips only the migration run; the file service check still applies.
        /// </summary>
        public static IEndpointRouteBuilder UseApiPersonalInfo(this IEndpointRouteBuilder builder, bool skipMigrationCheck = false)
        {
            // The scope lets scoped services be resolved at startup and disposes them when it
            // ends.
            using (var scope = builder.ServiceProvider.CreateScope())
            {
                var provider = scope.ServiceProvider;
                if (provider.GetService<IApiFileService>() is null)
                    throw new ApiFatalException("IFileService is required for ApiPersonalInfo");

                if (!skipMigrationCheck)
                {
                    var unitOfWork = provider.GetRequiredKeyedService<IUnitOfWork<IDbTransaction>>(ApiPersonalInfoConsts.UnitOfWorkName);
                    var migrator = provider.GetRequiredKeyedService<IApiDataMigrator<IDbTransaction>>(ApiPersonalInfoConsts.DbMigratorName);
                    var monitoring = provider.GetRequiredService<IMonitoringService>();
                    try
                    {
                        // The returned result does not change the flow: any value reaches the
                        // commit below, and only an exception takes the rollback path.
                        switch (migrator.ApplyMigrations(provider, unitOfWork.GetActiveTransaction()))
                        {
                            case MigrationResult.InitialMigration:
                            case MigrationResult.NoContent:
                            case MigrationResult.Success:
                                break;
                        }

                        unitOfWork.CommitActiveTransaction();
                    }
                    catch (Exception ex)
                    {
                        // Rolls back first so no partial schema change is kept, then logs and
                        // rethrows so the host fails to start instead of running on an unmigrated
                        // schema.
                        unitOfWork.RollbackActiveTransaction();
                        monitoring.LogException("Failed to execute auth migration scripts", ex);
                        monitoring.LogError("Failed to execute auth migration scripts");
                        throw;
                    }
                }
            }

            return builder;
        }
    }
}
