/*
 * Fills PersonalDocumentProcess.ProjectId for existing rows by copying the ProjectId of each
 * process's account. It works through services taken from the scoped provider, not through a
 * database transaction. It blocks on every async call with .Result and stops at the first process
 * whose account lookup or update fails.
 */
using System;
using System.IO;
using Microsoft.Extensions.DependencyInjection;
using Jalvavik.Api.Auth.Identity.Services;
using Jalvavik.Api.Data.Migration;
using Jalvavik.Api.PersonalInfo.Repository;

namespace Jalvavik.Api.PersonalInfo.Data.CodeMigrations
{
    internal class PersonalDocumentProcessSetProjectIdMigrationCase : IApiCodeMigrationCase
    {
        public string Key
        {
            get { return "20260405000001_set_PersonalDocumentProcess_ProjectId"; }
        }

        public void ExecuteMigration(IServiceProvider scopedProvider)
        {
            IApiPersonalDocumentProcessRepository processRepository = scopedProvider.GetRequiredService<IApiPersonalDocumentProcessRepository>();
            IApiAccountService accountService = scopedProvider.GetRequiredService<IApiAccountService>();

            // Loads every process at once. If there are none, the loop does nothing and the
            // migration completes.
            var processes = processRepository.GetAllAsync().Result;

            foreach (var process in processes)
            {
                // Makes one account lookup per process. A process whose account lookup fails makes
                // the whole migration throw, after earlier processes have already been passed to
                // UpdateAsync.
                var account = accountService.GetCompleteAccountAsync(process.AccountId).Result;
                if (account.IsApiSuccess)
                {
                    process.ProjectId = account.Response.ProjectId;
                    if (!processRepository.UpdateAsync(process).Result)
                    {
                        throw new InvalidOperationException("Failed to update process " + process.Id + " with project id " + process.ProjectId);
                    }
                }
                else
                {
                    throw new InvalidDataException("Invalid account id " + process.AccountId + " for process " + process.Id);
                }
            }
        }
    }
}
