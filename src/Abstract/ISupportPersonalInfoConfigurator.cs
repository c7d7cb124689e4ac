/*
 * Configures personal info per project. It gives the workspace requirement, process templates and
 * countries, builds search text, adds metadata to process responses, and is notified after a
 * process or an info record changes.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Jalvavik.Api.Auth.Identity.Dto;
using Jalvavik.Api.PersonalInfo.Dto;
using Jalvavik.Core.Utils;

namespace Jalvavik.Api.PersonalInfo.Abstract;

public interface ISupportPersonalInfoConfigurator : IServiceConfigurator
{
    bool GetWorkspaceRequiredFor(string projectName);
    IList<ApiPersonalInfoDocumentProcessTemplate> GetProcessTemplates(string projectName);

    /// <summary>
    /// Takes the first template whose ProcessType equals the given type. Through LINQ First it
    /// throws InvalidOperationException when no template matches, and it calls GetProcessTemplates
    /// again on every use.
    /// </summary>
    ApiPersonalInfoDocumentProcessTemplate GetDocumentProcessTemplate(string projectName, ApiPersonalInfoDocumentProcessType processType)
        => GetProcessTemplates(projectName).First(x => x.ProcessType == processType);

    IList<CountryTemplate> GetCountries(string projectName, string workspaceId);
    Task<string> GetSearchTextAsync(DocumentProcessResponse process);
    Task<DocumentProcessResponse> AddDocumentProcessMetadataAsync(DocumentProcessResponse process);
    Task<DocumentProcessOwnSummaryResponse> EnrichDocumentProcessOwnResponseAsync(DocumentProcessResponse process, DocumentProcessOwnSummaryResponse response);

    /// <summary>
    /// Receives the change kind together with the process and the full account it belongs to;
    /// InfoChangedAsync does the same for an info record.
    /// </summary>
    Task ProcessChangedAsync(ApiPersonalInfoChangeType change, DocumentProcessResponse process, ApiCompleteAccountResponse account);
    Task InfoChangedAsync(ApiPersonalInfoChangeType change, PersonalInfoResponse info, ApiCompleteAccountResponse account);
}
