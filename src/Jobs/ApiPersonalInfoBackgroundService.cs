/*
 * Polls for pending change records and hands each one to the configurator together with the loaded
 * process or info and its account. Each pass opens a fresh service scope, fetches a batch, and
 * handles records one at a time. A handled record is marked processed and both units of work are
 * committed, while a failure rolls both back and enlarges the next batch. Passes are separated by
 * a fixed wait until the host stops the service.
 */
namespace Jalvavik.Api.PersonalInfo.Jobs;

using Jalvavik.Api.Auth.Identity.Services;
using Jalvavik.Api.Core.Types;
using Jalvavik.Api.Data;
using Jalvavik.Api.PersonalInfo.Abstract;
using Jalvavik.Api.PersonalInfo.Repository;
using Jalvavik.Api.PersonalInfo.Services;
using Jalvavik.Monitoring.Abstract;
using System.Data;

public sealed class ApiPersonalInfoBackgroundService : BackgroundService
{
    /// <summary>
    /// Only the root provider is held. Repositories and units of work are resolved per pass from a
    /// new scope, so none of them outlives one pass.
    /// </summary>
    private readonly IServiceProvider _serviceProvider;
    private readonly IMonitoringService<ApiPersonalInfoBackgroundService> _monitoring;
    /// <summary>
    /// The wait starts after a pass finishes, so passes run ten seconds plus processing time apart,
    /// whether or not records were found or a pass failed.
    /// </summary>
    private readonly TimeSpan _processingInterval = TimeSpan.FromSeconds(10);
    /// <summary>
    /// At most this many records, plus those that failed in the pass before, are fetched per pass,
    /// so failing records never hold back the rest and a backlog of 35 records takes four passes,
    /// roughly 30 seconds plus processing time.
    /// </summary>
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
        // Carries the number of failures in one pass over to the next pass's fetch size.
        var failedRecords = 0;

        while (!stoppingToken.IsCancellationRequested)
        {
            try
            {
                // Disposed at the end of every iteration, including when a catch below handles an
                // exception.
                using var scope = _serviceProvider.CreateScope();
                var provider = scope.ServiceProvider;

                var changesRepository = provider.GetRequiredService<IApiPersonalInfoChangesRepository>();
                var personalInfoService = provider.GetRequiredService<IApiPersonalInfoService>();
                var processService = provider.GetRequiredService<IApiPersonalDocumentProcessService>();
                var accountService = provider.GetRequiredService<IApiAccountService>();
                var configurator = provider.GetRequiredService<ISupportPersonalInfoConfigurator>();
                // Two separate units of work, one for personal info and one for auth, are
                // committed or rolled back together after each record.
                var infoUnitOfWork = provider.GetRequiredKeyedService<IUnitOfWork<IDbTransaction>>(ApiPersonalInfoConsts.UnitOfWorkName);
                var authUnitOfWork = provider.GetRequiredKeyedService<IUnitOfWork<IDbTransaction>>("ApiAuthUnitOfWork");

                try
                {
                    // For example, two failures in the previous pass make this fetch ask for 12
                    // records.
                    var unprocessedChanges = await changesRepository.GetUnprocessedAsync(_batchSize + failedRecords);
                    // Reset only after a fetch succeeds. If the fetch throws, the next pass asks
                    // for the same enlarged number again.
                    failedRecords = 0;
                    if (unprocessedChanges.Any())
                    {
                        _monitoring.LogInformation($"Found {unprocessedChanges.Count()} pending change records to process.");
                        foreach (var record in unprocessedChanges)
                        {
                            try
                            {
                                _monitoring.LogInformation("Processing change record " + record.Id + " for process " + record.LinkedToId);
                                // Both known link types follow the same steps: load the linked
                                // resource, load its complete account, then call the matching
                                // configurator method.
                                if (record.LinkedType == ApiPersonalInfoLinkedType.Process)
                                {
                                    var processResult = await processService.GetDocumentProcessAsync(record.LinkedToId);
                                    if (processResult.IsApiSuccess)
                                    {
                                        var accountResults = await accountService.GetCompleteAccountAsync(processResult.Response.AccountId);
                                        if (accountResults.IsApiSuccess)
                                        {
                                            await configurator.ProcessChangedAsync(record.ChangeType.AsTyped<ApiPersonalInfoChangeType>(), processResult.Response, accountResults.Response);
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
                                        var accountResults = await accountService.GetCompleteAccountAsync(infoResult.Response.AccountId);
                                        if (accountResults.IsApiSuccess)
                                        {
                                            await configurator.InfoChangedAsync(record.ChangeType.AsTyped<ApiPersonalInfoChangeType>(), infoResult.Response, accountResults.Response);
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
                                    // An unknown link type is only logged and still falls through
                                    // to be marked processed.
                                    _monitoring.LogWarning($"Unknown change record {record.Id} type {record.LinkedType}");

                                }
                                // Also reached after the not-found warnings above, so those
                                // records are marked processed after a warning and are not fetched
                                // again.
                                await changesRepository.MarkAsProcessedAsync(record.Id);
                                _monitoring.LogInformation("Successfully processed change record " + record.Id + " for process " + record.LinkedToId);
                                // Commits come only after marking. An exception anywhere above
                                // goes to the catch, which rolls back instead of committing.
                                infoUnitOfWork.CommitActiveTransaction();
                                authUnitOfWork.CommitActiveTransaction();
                            }
                            catch (Exception ex)
                            {
                                // Rolling back per record lets the remaining records in the batch
                                // continue; the failed record stays pending and is picked up
                                // again, next to a full batch of others.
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
                    // Covers failures outside the per-record handling, such as the fetch itself.
                    // The loop then waits and tries again.
                    infoUnitOfWork.RollbackActiveTransaction();
                    authUnitOfWork.RollbackActiveTransaction();
                    _monitoring.LogException("Inner: Error processing pending change records", ex);
                }
            }
            catch (Exception ex)
            {
                // Catches failures in creating the scope or resolving services, so one bad pass
                // never ends the loop.
                _monitoring.LogException("Outer: Error processing pending change records", ex);
            }

            // Stopping the host during this wait throws OperationCanceledException out of
            // ExecuteAsync. The log below is reached only when the token is set while a pass is
            // running.
            await Task.Delay(_processingInterval, stoppingToken);
        }

        _monitoring.LogInformation("Personal Info Background Service is stopping.");
    }
}
