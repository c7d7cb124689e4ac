/*
 * Runs a hosted loop that opens a DI scope each cycle, fetches unprocessed personal info change
 * records and, for each one, loads the linked document process or personal info plus its account,
 * then hands them to the configurator. Each record is marked processed and both units of work are
 * committed separately, so an exception on one record rolls back only that record's active
 * transactions. The number of records that threw in a cycle is added to the next fetch size.
 * Nested try blocks keep errors in resolving, fetching or processing from ending the loop.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Jalvavik.Api.Auth.Identity.Services;
using Jalvavik.Api.Core.Response;
using Jalvavik.Api.Core.Types;
using Jalvavik.Api.Data;
using Jalvavik.Monitoring.Abstract;
using System.Data;

namespace Jalvavik.Api.PersonalInfo;


public sealed class ApiPersonalInfoBackgroundService : BackgroundService
{
    /// <summary>
    /// Services are resolved through a new scope each cycle instead of being injected here, so
    /// scoped dependencies get fresh instances every cycle.
    /// </summary>
    private readonly IServiceProvider _serviceProvider;
    private readonly IMonitoringService<ApiPersonalInfoBackgroundService> _monitoring;

    /// <summary>
    /// The delay starts after a batch finishes, so the real cycle is 30 seconds plus processing
    /// time. With a batch of 10, at most 10 records, plus those that failed in the cycle before,
    /// are fetched per cycle, so failing records do not hold back the rest.
    /// </summary>
    private readonly TimeSpan _processingInterval = TimeSpan.FromSeconds(30);
    private readonly int _batchSize = 10;

    public ApiPersonalInfoBackgroundService(
        IServiceProvider serviceProvider,
        IMonitoringService<ApiPersonalInfoBackgroundService> monitoring)
    {
        _serviceProvider = serviceProvider;
        _monitoring = monitoring;
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        _monitoring.LogInformation("Personal Info Background Service is starting.");
        // Kept across cycles: it counts the records that threw in the last processed batch, and it
        // enlarges the next fetch.
        var failedRecords = 0;

        while (!stoppingToken.IsCancellationRequested)
        {
            try
            {
                // Create a scope for dependency resolution
                using (var scope = _serviceProvider.CreateScope())
                {
                    var serviceProvider = scope.ServiceProvider;
                    var changesRepository = serviceProvider.GetRequiredService<IApiPersonalInfoChangesRepository>();
                    var personalInfoService = serviceProvider.GetRequiredService<IApiPersonalInfoService>();
                    var processService = serviceProvider.GetRequiredService<IApiPersonalDocumentProcessService>();
                    var accountService = serviceProvider.GetRequiredService<IApiAccountService>();
                    var configurator = serviceProvider.GetRequiredService<ISupportPersonalInfoConfigurator>();
                    // Two separate units of work: one is keyed by
                    // ApiPersonalInfoConsts.UnitOfWorkName and one by "ApiAuthUnitOfWork". Both
                    // are committed or rolled back together for each record.
                    var infoUnitOfWork = serviceProvider.GetRequiredKeyedService<IUnitOfWork<IDbTransaction>>(ApiPersonalInfoConsts.UnitOfWorkName);
                    var authUnitOfWork = serviceProvider.GetRequiredKeyedService<IUnitOfWork<IDbTransaction>>("ApiAuthUnitOfWork");

                    try
                    {
                        // Example: if 3 records threw last cycle, 13 are requested now. If this
                        // call throws, the reset below is skipped, so the old count carries into
                        // the next cycle.
                        IEnumerable<PersonalInfoChangesEntity> pendingRecords = await changesRepository.GetUnprocessedAsync(_batchSize + failedRecords);
                        // The count is reset only after a successful fetch, so it reflects just
                        // the failures within this batch.
                        failedRecords = 0;

                        if (pendingRecords.Any())
                        {
                            _monitoring.LogInformation($"Found {pendingRecords.Count()} pending change records to process.");

                            foreach (var record in pendingRecords)
                            {
                                try
                                {
                                    _monitoring.LogInformation($"Processing change record {record.Id} for process {record.LinkedToId}");

                                    // Both known branches follow the same pattern. They load the
                                    // linked resource, then the account by that resource's
                                    // AccountId, and call the configurator only when both lookups
                                    // report IsApiSuccess.
                                    if (record.LinkedType == ApiPersonalInfoLinkedType.Process)
                                    {
                                        var processResult = await processService.GetDocumentProcessAsync(record.LinkedToId);
                                        if (processResult.IsApiSuccess)
                                        {
                                            var accountResult = await accountService.GetCompleteAccountAsync(processResult.Response.AccountId);
                                            if (accountResult.IsApiSuccess)
                                            {
                                                // The stored ChangeType is converted with AsTyped to
                                                // ApiPersonalInfoChangeType before it is passed on,
                                                // together with the process and the account.
                                                await configurator.ProcessChangedAsync(record.ChangeType.AsTyped<ApiPersonalInfoChangeType>(), processResult.Response, accountResult.Response);
                                            }
                                            else
                                            {
                                                _monitoring.LogWarning($"Auth account not found for record {record.Id} type {record.LinkedType}");
                                            }
                                        }
                                        else
                                        {
                                            _monitoring.LogWarning($"Resource not found for record {record.Id} type {record.LinkedType}");
                                        }
                                    }
                                    else if (record.LinkedType == ApiPersonalInfoLinkedType.Info)
                                    {
                                        var infoResult = await personalInfoService.GetPersonalInfoAsync(record.LinkedToId);
                                        if (infoResult.IsApiSuccess)
                                        {
                                            var accountResult = await accountService.GetCompleteAccountAsync(infoResult.Response.AccountId);
                                            if (accountResult.IsApiSuccess)
                                            {
                                                // Same as the process branch, but the info result
                                                // goes to InfoChangedAsync instead of
                                                // ProcessChangedAsync.
                                                await configurator.InfoChangedAsync(record.ChangeType.AsTyped<ApiPersonalInfoChangeType>(), infoResult.Response, accountResult.Response);
                                            }
                                            else
                                            {
                                                _monitoring.LogWarning($"Auth account not found for record {record.Id} type {record.LinkedType}");
                                            }
                                        }
                                        else
                                        {
                                            _monitoring.LogWarning($"Resource not found for record {record.Id} type {record.LinkedType}");
                                        }
                                    }
                                    else
                                    {
                                        _monitoring.LogWarning($"Unknown change record {record.Id} type {record.LinkedType}");
                                    }

                                    // The record is marked processed even when the resource or
                                    // account is missing or the linked type is unknown, so those
                                    // cases are logged once and never retried. Only a thrown
                                    // exception leaves the record unmarked, and it is then picked
                                    // up again next cycle, next to a full batch of others.
                                    await changesRepository.MarkAsProcessedAsync(record.Id);

                                    _monitoring.LogInformation($"Successfully processed change record {record.Id} for process {record.LinkedToId}");

                                    // The commits come after marking, so a throw from the
                                    // configurator or from marking reaches the catch below before
                                    // anything is committed for this record.
                                    infoUnitOfWork.CommitActiveTransaction();
                                    authUnitOfWork.CommitActiveTransaction();
                                }
                                catch (Exception ex)
                                {
                                    // Each thrown record adds one to the next cycle's fetch size.
                                    // The loop then moves on to the next record rather than
                                    // aborting the batch.
                                    failedRecords++;
                                    infoUnitOfWork.RollbackActiveTransaction();
                                    authUnitOfWork.RollbackActiveTransaction();
                                    _monitoring.LogException($"Failed to process change record {record.Id} for process {record.LinkedToId}", ex);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Per-record exceptions are caught above. This catch is reached by errors
                        // in fetching or enumerating the batch, and it rolls back whatever
                        // transactions are active.
                        infoUnitOfWork.RollbackActiveTransaction();
                        authUnitOfWork.RollbackActiveTransaction();
                        _monitoring.LogException("Inner: Error processing pending change records", ex);
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches failures in creating the scope or resolving services, such as a missing
                // registration. The loop then still waits and retries.
                _monitoring.LogException("Outer: Error processing pending change records", ex);
            }

            // Wait before next processing cycle
            await Task.Delay(_processingInterval, stoppingToken);
        }

        // This runs when the loop check sees cancellation. A cancellation during the delay instead
        // ends the method through the exception Task.Delay throws, which lies outside the try
        // blocks.
        _monitoring.LogInformation("Personal Info Background Service is stopping.");
    }
}
