/*
 * Runs the personal-document verification workflow for an account: paging through processes,
 * listing an account's own process summaries, reading one process, and the changes submit, skip,
 * review, block, clear, delete and workspace move. Each read builds a DocumentProcessResponse
 * through the shared ITypeMapper. It maps either the stored PersonalDocumentProcessEntity with a
 * DocumentProcessTemplateContext or, when none exists, the configured template. Most reads then
 * call ApplyTemplateChangeRevert with the stored document JSON and finish with
 * Configurator.AddDocumentProcessMetadataAsync. Writes change the entity, save it through the
 * process repository, and record the status transition in the changes repository only after the
 * save succeeds. Submit and skip follow one order: snapshot the stored document statuses, let the
 * revert adjust them, derive the process status, then restore the other documents' statuses before
 * saving.
 */
using Microsoft.AspNetCore.Http;
using Jalvavik.Api.Auth.Identity.Services;
using Jalvavik.Api.Core.Enums;
using Jalvavik.Api.Core.Exceptions;
using Jalvavik.Api.Core.Extensions;
using Jalvavik.Api.Core.Response;
using Jalvavik.Api.Core.Response.Factory;
using Jalvavik.Api.Core.Types;
using Jalvavik.Api.Files;
using Jalvavik.Api.PersonalInfo.Abstract;
using Jalvavik.Api.PersonalInfo.Dto;
using Jalvavik.Api.PersonalInfo.Entity;
using Jalvavik.Api.PersonalInfo.Extensions;
using Jalvavik.Api.PersonalInfo.Repository;
using Jalvavik.Core.Extensions;
using Jalvavik.Core.Mapper;
using Jalvavik.Core.Utils;
using Jalvavik.Localization;

namespace Jalvavik.Api.PersonalInfo.Services;

/// <summary>
/// Keeps no per-request state of its own; each method loads what it needs from the repositories, so
/// the fields below are only the injected collaborators.
/// </summary>
internal sealed class ApiPersonalDocumentProcessService : IApiPersonalDocumentProcessService
{
    /// <summary>
    /// Loads, creates, updates and deletes PersonalDocumentProcessEntity records and serves the
    /// paged browse query.
    /// </summary>
    private readonly IApiPersonalDocumentProcessRepository _apiPersonalDocumentProcessRepository;
    /// <summary>
    /// Receives a trace of each process status transition or deletion, written only after the
    /// matching repository write succeeded.
    /// </summary>
    private readonly IApiPersonalInfoChangesRepository _apiPersonalInfoChangesRepository;
    /// <summary>
    /// Upserts and deletes the uploaded document files, always inside
    /// ApiPersonalInfoConsts.PersonalInfoProcessFolder.
    /// </summary>
    private readonly IApiFileService _fileService;
    private readonly IApiProjectService _projectService;
    private readonly ITypeMapper _mapper;
    /// <summary>
    /// Provides the project-specific configurator that supplies templates, countries, search text
    /// and response enrichment.
    /// </summary>
    private readonly ServiceConfiguratorProvider<ISupportPersonalInfoConfigurator> _configuratorProvider;

    /// <summary>
    /// Calls GetInstance on every access, so each use of Configurator in a method goes through the
    /// provider again rather than through a stored field.
    /// </summary>
    private ISupportPersonalInfoConfigurator Configurator => _configuratorProvider.GetInstance();

    public ApiPersonalDocumentProcessService(IApiPersonalDocumentProcessRepository apiPersonalDocumentProcessRepository, IApiPersonalInfoChangesRepository apiPersonalInfoChangesRepository, ServiceConfiguratorProvider<ISupportPersonalInfoConfigurator> configuratorProvider, ITypeMapper mapper, IApiFileService fileService, IApiProjectService projectService)
    {
        _apiPersonalDocumentProcessRepository = apiPersonalDocumentProcessRepository;
        _apiPersonalInfoChangesRepository = apiPersonalInfoChangesRepository;
        _configuratorProvider = configuratorProvider;
        _mapper = mapper;
        _fileService = fileService;
        _projectService = projectService;
    }

    /// <summary>
    /// Turns a stored ProjectId into the project name that templates are keyed by. A failed lookup
    /// or an empty payload becomes an ApiFatalException, so callers never receive a null name.
    /// </summary>
    private async Task<string> ResolveProjectNameAsync(string projectId)
    {
        var project = await _projectService.GetProjectByIdAsync(projectId);

        if (!project.IsApiSuccess || project.Response == null)
        {
            throw new ApiFatalException($"Unable to resolve project name for project id: {projectId}");
        }

        return project.Response.Name;
    }

    /// <summary>
    /// Caller-based overload: the caller already carries ProjectName, so no project lookup is made.
    /// The result is complete at once and is only wrapped in a Task to match the entity overload.
    /// </summary>
    private Task<DocumentProcessTemplateContext> GetTemplateAsync(PersonalInfoCallerIdentity caller, ApiPersonalInfoDocumentProcessType processType)
    {
        var template = Configurator.GetDocumentProcessTemplate(caller.ProjectName, processType);

        return Task.FromResult(new DocumentProcessTemplateContext
        {
            Template = template,
            Caller = caller
        });
    }

    /// <summary>
    /// Entity-based overload for paths that only have a process id. It resolves the project name
    /// from entity.ProjectId, rebuilds the caller identity from the stored record, and picks the
    /// template by the entity's stored ProcessType.
    /// </summary>
    private async Task<DocumentProcessTemplateContext> GetTemplateAsync(PersonalDocumentProcessEntity entity)
    {
        var projectName = await ResolveProjectNameAsync(entity.ProjectId);

        var callerIdentity = entity.GetCallerIdentity(projectName);

        var template = Configurator.GetDocumentProcessTemplate(projectName, entity.ProcessType.AsTyped<ApiPersonalInfoDocumentProcessType>());

        return new DocumentProcessTemplateContext
        {
            Template = template,
            Caller = callerIdentity
        };
    }

    /// <summary>
    /// Keyset pagination over SearchIndex: index is the cursor and indexLinkedTo picks the
    /// direction. The method fetches one row more than pageSize, and that extra row shows that
    /// another page exists without a separate count query.
    /// </summary>
    public async Task<IApiBrowsedListResponse<DocumentProcessResponse>> BrowseDocumentProcessesAsync(PersonalInfoCallerIdentity caller, ApiPersonalInfoDocumentProcessType processType, ApiPersonalInfoDocumentProcessStatus[] processStatusList, string? search, long? index, string? indexLinkedTo, int pageSize, CancellationToken cancellationToken)
    {
        // Any value other than the exact string "previous", null included, pages forward.
        bool isForward = indexLinkedTo != "previous";
        // Asks for pageSize + 1 rows filtered by type, statuses, the caller's project and
        // workspace, and the normalized search text. The reversal below depends on the order the
        // repository uses for each direction.
        var results = await _apiPersonalDocumentProcessRepository.BrowseAsync(processType: processType, processStatusList: processStatusList, projectId: caller.ProjectId, workspaceId: caller.ForWorkspaceId, index: index, isForward: isForward, count: pageSize + 1, search: search.NormalizeSearchText());

        // With no rows, the method falls through to an empty list response that carries no cursor
        // values.
        if (results.Any())
        {
            // Determine the extra entity used only to compute boundaries (not to be returned to the caller)
            PersonalDocumentProcessEntity? extraEntity = null;

            // Forward example with pageSize 10: 11 rows mean the 11th is the extra one and its
            // SearchIndex becomes nextIndex, while 7 rows mean there is no extra row and nextIndex
            // stays null. Backward, the same count test is applied after the list is reversed into
            // ascending order, so the extra row sits first instead of last.
            if (isForward)
            {
                // Forward: the first result is returned to caller.
                // The extra is the last item, which means "there is a next page".
                extraEntity = (results.Count == pageSize + 1) ? results.Last() : null;
            }
            else
            {
                // Backward: DB returned results ordered by SearchIndex DESC.
                // Reverse to make DESC-sorted list locally and make it ASC order
                results = results.Reverse().ToList();

                // After reversing, the extra now resides at the first position. That is used
                // to check whether there are more pages.
                extraEntity = (results.Count == pageSize + 1) ? results.First() : null;
            }

            // Remove the extra item from returned result set (it was only used to compute hasNext/hasPrevious)
            if (extraEntity != null)
            {
                // After this removal the cursors are set. Forward pages report previousIndex only
                // when an input index was given, and nextIndex comes from the extra row. Backward
                // pages report the incoming index as nextIndex, and previousIndex only when the
                // extra row proved that earlier rows exist. Example, backward with pageSize 10 and
                // 11 rows: the first row is dropped, and the new first row's SearchIndex becomes
                // both localCurrentIndex and previousIndex.
                results.Remove(extraEntity);
            }

            // Local current index is the first item of our returned list.
            // after reordering,results[0] corresponds to the earliest item on the current page and local current index will be used and compared to input index
            var localCurrentIndex = results.First().SearchIndex;

            // Selecting searchIndex of the previous page, if exist
            long? previousIndex = index.HasValue && (isForward || extraEntity != null) ? localCurrentIndex : null;

            // Selecting searchIndex of the next page, if exist
            long? nextIndex = isForward ? extraEntity?.SearchIndex : index;

            // One template serves the whole page because every row shares the requested
            // processType and the caller's project.
            var processTemplate = await GetTemplateAsync(caller, processType);

            //mapping all process entities to process response objects
            var responses = _mapper.MapManyFromModels<DocumentProcessResponse, PersonalDocumentProcessEntity>(results, processTemplate);

            //make complete the responses with needed information which is obtained in the mapping
            for (int i = 0; i < responses.Count; i++)
            {
                // The loop pairs responses[i] with results[i], so it depends on the mapped list
                // keeping the order and length of results. Each response is reverted against its
                // own stored document JSON.
                responses[i].ApplyTemplateChangeRevert(results[i].Documents.GetDocumentsDataFromJson());
                // Metadata is added after the revert, so the configurator sees the adjusted
                // documents of each row.
                responses[i] = await Configurator.AddDocumentProcessMetadataAsync(responses[i]);
            }

            // localCurrentIndex is the SearchIndex of the first row returned after any reversal,
            // which is the earliest item of the page in ascending order.
            return ApiResponseFactory.CreateBrowsedListResponse(ResponseErrorCode.Success, responses, localCurrentIndex, previousIndex, nextIndex);
        }

        // Return empty data list
        return ApiResponseFactory.CreateBrowsedListResponse(ResponseErrorCode.Success, Array.Empty<DocumentProcessResponse>());
    }

    /// <summary>
    /// Builds one summary for each configured template of the caller's project, whether or not the
    /// caller has started that process yet.
    /// </summary>
    public async Task<IApiListResponse<DocumentProcessOwnSummaryResponse>> ListDocumentProcessOwnSummariesAsync(PersonalInfoCallerIdentity caller)
    {
        // Loads only processes whose type appears in the project's templates, scoped to the
        // caller's account and workspace.
        var currentProcesses = await _apiPersonalDocumentProcessRepository.GetOwnProcessesByAccountIdAsync(caller.AccountId, caller.ForWorkspaceId, Configurator.GetProcessTemplates(caller.ProjectName).Select(t => t.ProcessType).ToArray());

        // ToDictionary throws on a repeated key, so this expects at most one own process per
        // process type.
        var currentProcessesByType = currentProcesses.ToDictionary(p => p.ProcessType.AsTyped<ApiPersonalInfoDocumentProcessType>());

        var templatesResponse = new List<DocumentProcessOwnSummaryResponse>();

        // Iterates the templates rather than the stored processes, so the output order and count
        // follow the configurator's template list.
        foreach (var template in Configurator.GetProcessTemplates(caller.ProjectName))
        {
            DocumentProcessResponse processResponse;

            // A started process is mapped from its entity and then reverted against its stored
            // document JSON; an unstarted one is mapped straight from the template with the
            // caller.
            if (currentProcessesByType.TryGetValue(template.ProcessType, out PersonalDocumentProcessEntity? currentProcess))
            {
                processResponse = _mapper.MapFromModel<DocumentProcessResponse, PersonalDocumentProcessEntity>(currentProcess, new DocumentProcessTemplateContext
                {
                    Template = template,
                    Caller = caller
                });

                // apply document changes from the template
                processResponse.ApplyTemplateChangeRevert(currentProcess.Documents.GetDocumentsDataFromJson());
            }
            else
            {
                // Prepare new process response from the template
                processResponse = _mapper.MapFromModel<DocumentProcessResponse, ApiPersonalInfoDocumentProcessTemplate>(template, caller);
            }

            // ProcessStatus stays null for templates the caller has not started, which keeps "not
            // started" apart from any real status. The status description is left null for the
            // configurator step below.
            var summary = new DocumentProcessOwnSummaryResponse
            {
                ProcessTitle = template.ProcessTitleKey.Translate(),
                ProcessDescription = template.ProcessDescriptionKey.Translate(),
                ProcessType = template.ProcessType,
                ProcessStatus = currentProcessesByType.ContainsKey(template.ProcessType) ? processResponse.Status : null,
                ProcessStatusDescription = null
            };

            // The configurator gets both the full process response and the draft summary, and its
            // returned summary is the one kept.
            summary = await Configurator.EnrichDocumentProcessOwnResponseAsync(processResponse, summary);

            templatesResponse.Add(summary);
        }

        return ApiResponseFactory.CreateListResponse(ResponseErrorCode.Success, templatesResponse);
    }

    /// <summary>
    /// Returns the caller's process of this type, or a blank response shaped by the template when
    /// none is stored yet. Nothing is persisted.
    /// </summary>
    public async Task<IApiResponse<DocumentProcessResponse>> GetCurrentDocumentProcessAsync(PersonalInfoCallerIdentity caller, ApiPersonalInfoDocumentProcessType processType)
    {
        var current = await _apiPersonalDocumentProcessRepository.GetByAccountIdAsync(processType, caller.AccountId, caller.ForWorkspaceId);
        var template = await GetTemplateAsync(caller, processType);

        // The template branch passes only the template and caller, while the entity branch passes
        // the whole context.
        var processResponse = current == null
            ? _mapper.MapFromModel<DocumentProcessResponse, ApiPersonalInfoDocumentProcessTemplate>(template.Template, template.Caller)
            : _mapper.MapFromModel<DocumentProcessResponse, PersonalDocumentProcessEntity>(current, template);

        // Only a stored process has document JSON to revert against; a response built from the
        // template is used as mapped.
        if (current != null)
        {
            // apply document changes from the template
            processResponse.ApplyTemplateChangeRevert(current.Documents.GetDocumentsDataFromJson());
        }

        // Enrichment runs in both branches, so a blank response carries the same metadata as a
        // stored one.
        processResponse = await Configurator.AddDocumentProcessMetadataAsync(processResponse);

        return ApiResponseFactory.Create(ResponseErrorCode.Success, processResponse);
    }

    /// <summary>
    /// Lookup by process id with no owner scoping. A missing id returns NotFound instead of
    /// throwing.
    /// </summary>
    public async Task<IApiResponse<DocumentProcessResponse>> GetDocumentProcessAsync(string processId)
    {
        var process = await _apiPersonalDocumentProcessRepository.GetByIdAsync(processId);

        if (process == null)
        {
            return ApiResponseFactory.Create<DocumentProcessResponse>(ResponseErrorCode.NotFound);
        }

        // Uses the entity overload, so the project name and caller identity come from the stored
        // record rather than from the current request.
        var template = await GetTemplateAsync(process);

        var processResponse = _mapper.MapFromModel<DocumentProcessResponse, PersonalDocumentProcessEntity>(process, template);

        // apply document changes from the template
        processResponse.ApplyTemplateChangeRevert(process.Documents.GetDocumentsDataFromJson());

        processResponse = await Configurator.AddDocumentProcessMetadataAsync(processResponse);

        return ApiResponseFactory.Create(ResponseErrorCode.Success, processResponse);
    }

    /// <summary>
    /// Sets the whole process to Blocked with the given note, whatever its current status. The
    /// document data is left as stored.
    /// </summary>
    public async Task<IApiResponse<DocumentProcessResponse>> BlockDocumentProcessAsync(string processId, DocumentProcessBlockRequest request)
    {
        var process = await _apiPersonalDocumentProcessRepository.GetByIdAsync(processId);

        if (process == null)
        {
            return ApiResponseFactory.Create<DocumentProcessResponse>(ResponseErrorCode.NotFound);
        }

        var newStatus = ApiPersonalInfoDocumentProcessStatus.Blocked;
        // Captured before the overwrite so the trace records the real previous status.
        string? oldStatus = process.Status;

        process.Status = newStatus.ToString();
        process.BlockedNote = request.BlockedNote;

        // When the save fails, the in-memory entity is already changed, but nothing is traced and
        // an error response is returned.
        if (!await _apiPersonalDocumentProcessRepository.UpdateAsync(process))
        {
            return ApiResponseFactory.Create<DocumentProcessResponse>(ResponseErrorCode.InternalServerError, "Failed to update process");
        }

        // The trace runs only after a successful update, so the history holds no transition that
        // was not stored.
        await _apiPersonalInfoChangesRepository.TraceProcessChangeAsync(process.Id, oldStatus.AsTyped<ApiPersonalInfoDocumentProcessStatus>(), newStatus);

        var template = await GetTemplateAsync(process);

        // This response is mapped and enriched without the ApplyTemplateChangeRevert step that the
        // read methods use.
        var processResponse = _mapper.MapFromModel<DocumentProcessResponse, PersonalDocumentProcessEntity>(process, template);

        processResponse = await Configurator.AddDocumentProcessMetadataAsync(processResponse);

        return ApiResponseFactory.Create(ResponseErrorCode.Success, processResponse);
    }

    /// <summary>
    /// Validates and stores one document of the caller's process and creates the process on the
    /// first submit. The document's status becomes InReview, and the process status follows from
    /// what remains open.
    /// </summary>
    public async Task<IApiResponse<DocumentProcessResponse>> SubmitDocumentAsync(PersonalInfoCallerIdentity caller, ApiPersonalInfoDocumentProcessType processType, DocumentRequest request)
    {
        // Loads the stored process, which may be null, and the caller's template. The template
        // decides which document numbers and content fields are valid.
        var current = await _apiPersonalDocumentProcessRepository.GetByAccountIdAsync(processType, caller.AccountId, caller.ForWorkspaceId);
        var templateContext = await GetTemplateAsync(caller, processType);

        var template = templateContext.Template;

        var response = current == null
            ? _mapper.MapFromModel<DocumentProcessResponse, ApiPersonalInfoDocumentProcessTemplate>(templateContext.Template, templateContext.Caller)
            : _mapper.MapFromModel<DocumentProcessResponse, PersonalDocumentProcessEntity>(current, templateContext);

        // Capture the persisted doc statuses BEFORE ApplyTemplateChangeRevert wipes them
        Dictionary<int, ApiPersonalInfoDocumentStatus>? realStatusesByDocNumber = null;

        // Everything in this block applies only to a stored process; a first submit has no
        // statuses to snapshot and no final status to check.
        if (current != null)
        {
            var processStatus = current.Status.AsTyped<ApiPersonalInfoDocumentProcessStatus>();

            // Store real DB statuses before any modifications
            realStatusesByDocNumber = response.Documents.ToDictionary(d => d.DocumentNumber, d => d.Status);

            //apply document changes from the template
            response.ApplyTemplateChangeRevert(current.Documents.GetDocumentsDataFromJson());

            // Allow resubmit after Approved only if there are PendingSubmit docs to resubmit
            bool hasPendingResubmits = response.Documents.Any(d => d.Status == ApiPersonalInfoDocumentStatus.PendingSubmit && realStatusesByDocNumber[d.DocumentNumber] != ApiPersonalInfoDocumentStatus.PendingSubmit);
            // Example: an Approved process whose stored document statuses are all
            // non-PendingSubmit, where the revert turns document 3 into PendingSubmit, gives
            // hasPendingResubmits true and is let through. With no such document, Approved stays
            // closed.
            bool isApprovedResubmit = processStatus == ApiPersonalInfoDocumentProcessStatus.Approved && hasPendingResubmits;

            // IsFinalStatus decides which statuses end a process. Any final status, other than the
            // Approved-with-reopened-documents case, rejects the submit with
            // ApiUnauthorizedException.
            if (processStatus.IsFinalStatus() && !isApprovedResubmit)
            {
                throw new ApiUnauthorizedException("This process is in final status you can not submit documents, please contact support for more information");
            }
        }

        // Document numbers are looked up in the response built from the template, so an unknown
        // number is rejected before any field check or upload.
        var targetDocument = response.Documents.FirstOrDefault(d => d.DocumentNumber == request.DocumentNumber);

        if (targetDocument is null)
        {
            throw new ApiBadRequestException($"Invalid document number: {request.DocumentNumber}");
        }

        // Check that the number of content fields matches the template
        if (targetDocument.Content.ContentFields?.Count != request.ContentFields?.Count)
        {
            // Also reached when one side is null and the other is an empty list, because the
            // null-conditional Count gives null rather than 0. Two nulls compare equal and pass.
            throw new ApiBadRequestException($"Content fields count does not match with template for document: {request.DocumentNumber}. Expected: {targetDocument.Content.ContentFields?.Count}, Actual: {request.ContentFields?.Count}");
        }

        // Validate content fields match template field definitions
        if (request.ContentFields != null && targetDocument.Content.ContentFields != null)
        {
            // Sets ignore order, so together with the count check a request can neither send a
            // number the template lacks nor leave one out.
            var contentFieldNumbers = targetDocument.Content.ContentFields.Select(cf => cf.ContentNumber).ToHashSet();

            var requestContentFieldNumbers = request.ContentFields.Select(cf => cf.ContentNumber).ToHashSet();

            if (!requestContentFieldNumbers.SetEquals(contentFieldNumbers))
            {
                // missingInRequest holds numbers the request sends that the template lacks, and
                // extraInRequest holds template numbers the request omits. The two messages below
                // label them that way.
                var missingInRequest = requestContentFieldNumbers.Except(contentFieldNumbers);
                var extraInRequest = contentFieldNumbers.Except(requestContentFieldNumbers);

                string errorMessage = $"Content field numbers do not match template for document: {request.DocumentNumber}.";

                if (missingInRequest.Any())
                {
                    errorMessage += $" Numbers not in template: [{string.Join(", ", missingInRequest)}].";
                }

                if (extraInRequest.Any())
                {
                    errorMessage += $" Missing required numbers: [{string.Join(", ", extraInRequest)}].";
                }

                throw new ApiBadRequestException(errorMessage);
            }
        }

        // Walks the documents by index rather than using targetDocument alone, because the
        // consistency hook below needs the position i.
        for (int i = 0; i < response.Documents.Count; i++)
        {
            if (response.Documents[i].DocumentNumber == request.DocumentNumber)
            {
                // Data-field documents take their values from the request's ContentFields; every
                // other content type takes uploaded files.
                if (targetDocument.Content.ContentType == ApiPersonalInfoDocumentContentType.DataFields) // Text
                {
                    // A data-field document whose template has no field list is a configuration
                    // error, so it is fatal rather than a bad request.
                    if (targetDocument.Content.ContentFields == null)
                    {
                        throw new ApiFatalException("Invalid document template structure");
                    }

                    // Check if request has content fields
                    if (request.ContentFields == null)
                    {
                        throw new ApiBadRequestException("Content fields are required for this document");
                    }

                    // Countries are loaded once per submit and passed to every field's
                    // IsValidValue check.
                    var countries = Configurator.GetCountries(caller.ProjectName, caller.ForWorkspaceId);

                    // Map content fields from request and set it into response
                    response.Documents[i].Content.ContentFields = request.ContentFields.Select(cf =>
                    {
                        // First cannot fail here, because the set comparison above already matched
                        // every request number to a template field.
                        var cfTemplate = targetDocument.Content.ContentFields.First(tcf => tcf.ContentNumber == cf.ContentNumber);

                        // A blank value passes only for fields whose rules are not IsRequired. A
                        // non-blank value must pass the type check and then the optional formula,
                        // in that order, and the first failure throws.
                        bool hasValue = cf.Value.IsValidStr();
                        var cfValidationRules = cfTemplate.ValidationRules;

                        if (!hasValue && cfValidationRules.IsRequired)
                        {
                            throw new ApiBadRequestException($"Value required for content type {cfTemplate.Type}");
                        }

                        if (hasValue && !cfTemplate.IsValidValue(cf.Value, countries))
                        {
                            throw new ApiBadRequestException($"Invalid value {cf.Value} for content type {cfTemplate.Type}");
                        }

                        if (hasValue && cfValidationRules.ValidationFormula != null)
                        {
                            // Test the validation formula and collect error message if it fails

                            if (cfValidationRules.ValidationFormula.Content is not IValidationFormulaContent validationFormulaContent)
                            {
                                // A formula whose content does not implement
                                // IValidationFormulaContent is a template error, so it surfaces as
                                // ApiFatalException instead of a client error.
                                throw new ApiFatalException($"ValidationFormula content for type {cfValidationRules.ValidationFormula.Type} does not implement {nameof(IValidationFormulaContent)}");
                            }

                            if (!validationFormulaContent.IsValid(cf.Value))
                            {
                                // The rule's own ErrorMessage is preferred when set; otherwise a
                                // generic message naming the value and field type is used.
                                throw new ApiBadRequestException(cfValidationRules.ErrorMessage.IsValidStr() ? cfValidationRules.ErrorMessage : $"Invalid value {cf.Value} for content type {cfTemplate.Type}");
                            }
                        }

                        // Apply transform to the value if it is valid
                        string? processedValue = TransformValue(cf.Value ?? string.Empty, cfValidationRules.Transform);

                        // The processed value is written onto the template field object itself,
                        // which becomes the element of the new ContentFields list, so stored
                        // fields carry the template's type and rules along with the value.
                        cfTemplate.Value = processedValue;

                        return cfTemplate;
                    }).ToList();

                    // Validate data consistency
                    var validContentFields = template.Documents.First(d => d.DocumentNumber == request.DocumentNumber).ValidContentFieldsAsync;

                    // ValidContentFieldsAsync is an optional hook per template document. It
                    // receives the whole response and the index of this document, so it can
                    // compare fields with each other, and it runs only after every field passed
                    // its own checks.
                    if (validContentFields is not null)
                    {
                        await validContentFields.Invoke(response, i);
                    }

                    // A data-field document keeps no files, so any ContentFiles section from the
                    // template or from earlier data is dropped.
                    response.Documents[i].Content.ContentFiles = null;
                }
                else
                {
                    // File documents must have a ContentFiles section from the template; without
                    // one the template is treated as broken, not the request.
                    var contentFiles = response.Documents[i].Content.ContentFiles ?? throw new ApiFatalException("Invalid document template structure");

                    // Local helper: returns null when there is neither a new file nor a stored
                    // URL, and rejects oversized files. Otherwise it upserts under the stored URL,
                    // or a fresh Guid when none exists, so a resubmission replaces the same stored
                    // file.
                    async Task<string?> UploadFileAsync(IFormFile? file, string? currentFileUrl, int? maxSizeMb, string[]? allowedFileExtensions)
                    {
                        if (file == null && !currentFileUrl.IsValidStr())
                        {
                            return null;
                        }

                        // The limit is computed in long bytes: maxSizeMb 5 allows up to 5 * 1024 *
                        // 1024 = 5,242,880 bytes, and a 5,242,881-byte file is refused. A null
                        // maxSizeMb means no size check.
                        if (file != null && maxSizeMb.HasValue && file.Length > maxSizeMb.Value * 1024L * 1024L)
                        {
                            throw new ApiBadRequestException($"Failed to upsert file: the file is larger than {maxSizeMb} MB");
                        }

                        var fileResult = await _fileService.UpsertFileAsync(currentFileUrl ?? Guid.NewGuid().ToString(), file!, ApiPersonalInfoConsts.PersonalInfoProcessFolder, allowedFileExtensions);

                        // Any non-success code from the file service stops the submit before
                        // anything is persisted.
                        if (!fileResult.Code.IsSuccess())
                        {
                            throw new ApiFailedException("Failed to upsert file: " + fileResult.Message);
                        }

                        // The result is null when the file service reports success without
                        // FileData.
                        return fileResult.FileData?.FileUrl;
                    }

                    // Every submit of a file document must carry the primary file, even when one
                    // is already stored.
                    if (request.File == null)
                    {
                        throw new ApiBadRequestException("File is required");
                    }

                    // GovernmentId documents also require the secondary file.
                    if (response.Documents[i].DocumentType == ApiPersonalInfoDocumentType.GovernmentId && request.SecondaryFile == null)
                    {
                        throw new ApiBadRequestException("Secondary file is required");
                    }

                    response.Documents[i].Content.ContentFields = null;
                    // The primary upload runs before the secondary. If the secondary upload then
                    // fails, the primary file has already been upserted while the process record
                    // is left unsaved.
                    contentFiles.FileUrl = await UploadFileAsync(request.File, contentFiles.FileUrl, contentFiles.MaxSizeMb, contentFiles.AllowedFileExtensions);
                    contentFiles.SecondaryFileUrl = await UploadFileAsync(request.SecondaryFile, contentFiles.SecondaryFileUrl, contentFiles.MaxSizeMb, contentFiles.AllowedFileExtensions);
                }

                // The submitted document moves to InReview with any earlier reviewer note cleared.
                response.Documents[i].Note = null; // Remove previous note
                response.Documents[i].Status = ApiPersonalInfoDocumentStatus.InReview;

                // Only the first document with the requested number is changed.
                break;
            }
        }

        // NextDoc is read while other documents still carry their reverted statuses. A document
        // reopened for resubmission therefore keeps the process in PendingSubmit, and the process
        // moves to InReview only when none remains.
        ApiPersonalInfoDocumentProcessStatus status = response.NextDoc != null ? ApiPersonalInfoDocumentProcessStatus.PendingSubmit : ApiPersonalInfoDocumentProcessStatus.InReview;

        // A process created here is traced as moving from PendingSubmit.
        string? oldStatus = current?.Status ?? ApiPersonalInfoDocumentProcessStatus.PendingSubmit;

        // Recalculate search text before saving
        var newSearchText = (await Configurator.GetSearchTextAsync(response)).NormalizeSearchText();

        // Restore real DB statuses so other documents with status else blocked, are never persisted with PendingSubmit
        if (realStatusesByDocNumber != null)
        {
            // realStatusesByDocNumber was built from these same response documents, so every
            // DocumentNumber seen here has an entry; a duplicate number would already have made
            // ToDictionary throw.
            foreach (var doc in response.Documents)
            {
                if (doc.DocumentNumber != request.DocumentNumber)
                {
                    doc.Status = realStatusesByDocNumber[doc.DocumentNumber];
                }
            }
        }

        // The first submit creates the entity with the caller's project, account and workspace.
        // Later submits update only the status, documents and search text in place.
        if (current == null)
        {
            current = new PersonalDocumentProcessEntity
            {
                Id = Guid.NewGuid().ToString(),
                ProjectId = caller.ProjectId,
                AccountId = caller.AccountId,
                WorkspaceId = caller.ForWorkspaceId,
                ProcessType = processType,
                Status = status,
                CreatedAt = DateTime.UtcNow,
                UpdatedAt = DateTime.UtcNow,
                Documents = response.GetDocumentsJsonData(),
                BlockedNote = null,
                SearchIndex = -1,
                SearchText = newSearchText
            };

            if (!await _apiPersonalDocumentProcessRepository.CreateAsync(current))
            {
                return ApiResponseFactory.Create<DocumentProcessResponse>(ResponseErrorCode.InternalServerError, "Failed to create process");
            }
        }
        else
        {
            current.Status = status;
            current.Documents = response.GetDocumentsJsonData();
            current.SearchText = newSearchText;

            if (!await _apiPersonalDocumentProcessRepository.UpdateAsync(current))
            {
                return ApiResponseFactory.Create<DocumentProcessResponse>(ResponseErrorCode.InternalServerError, "Failed to update process");
            }
        }

        // Traced after the save in both branches, with old and new statuses that may be equal.
        await _apiPersonalInfoChangesRepository.TraceProcessChangeAsync(current.Id, oldStatus.AsTyped<ApiPersonalInfoDocumentProcessStatus>(), status);

        // The response is mapped again from the saved entity rather than reused, so the caller
        // sees what was stored, reverted and enriched the same way the read methods do it.
        response = _mapper.MapFromModel<DocumentProcessResponse, PersonalDocumentProcessEntity>(current, templateContext);

        // apply document changes from the template
        response.ApplyTemplateChangeRevert(current.Documents.GetDocumentsDataFromJson());

        response = await Configurator.AddDocumentProcessMetadataAsync(response);

        return ApiResponseFactory.Create(ResponseErrorCode.Success, response);
    }

    /// <summary>
    /// Marks one optional document Skipped. It uses the same final-status gate, status rule,
    /// restore step and create-or-update path as SubmitDocumentAsync, but makes no content checks
    /// and no uploads.
    /// </summary>
    public async Task<IApiResponse<DocumentProcessResponse>> SkipDocumentAsync(PersonalInfoCallerIdentity caller, ApiPersonalInfoDocumentProcessType processType, int documentNumber)
    {
        var current = await _apiPersonalDocumentProcessRepository.GetByAccountIdAsync(processType, caller.AccountId, caller.ForWorkspaceId);

        var templateContext = await GetTemplateAsync(caller, processType);
        var template = templateContext.Template;

        var response = current == null
            ? _mapper.MapFromModel<DocumentProcessResponse, ApiPersonalInfoDocumentProcessTemplate>(templateContext.Template, templateContext.Caller)
            : _mapper.MapFromModel<DocumentProcessResponse, PersonalDocumentProcessEntity>(current, templateContext);

        // Capture the persisted doc statuses BEFORE ApplyTemplateChangeRevert wipes them
        Dictionary<int, ApiPersonalInfoDocumentStatus>? realStatusesByDocNumber = null;

        if (current != null)
        {
            var processStatus = current.Status.AsTyped<ApiPersonalInfoDocumentProcessStatus>();

            // Store real DB statuses before modifications
            realStatusesByDocNumber = response.Documents.ToDictionary(d => d.DocumentNumber, d => d.Status);

            //apply document changes from the template
            response.ApplyTemplateChangeRevert(current.Documents.GetDocumentsDataFromJson());

            // Allow skip after Approved only if there are PendingSubmit docs to resubmit
            bool hasPendingResubmits = response.Documents.Any(d => d.Status == ApiPersonalInfoDocumentStatus.PendingSubmit && realStatusesByDocNumber[d.DocumentNumber] != ApiPersonalInfoDocumentStatus.PendingSubmit);
            // As in submit, an Approved process accepts a skip only when the revert reopened some
            // document.
            bool isApprovedResubmit = processStatus == ApiPersonalInfoDocumentProcessStatus.Approved && hasPendingResubmits;

            if (processStatus.IsFinalStatus() && !isApprovedResubmit)
            {
                throw new ApiUnauthorizedException("This process is in final status you can not skip documents, please contact support for more information");
            }
        }

        var targetDocument = response.Documents.FirstOrDefault(d => d.DocumentNumber == documentNumber);

        if (targetDocument is null)
        {
            throw new ApiBadRequestException($"Invalid document number: {documentNumber}");
        }

        // Validate document is not required
        var templateDocument = template.Documents.First(d => d.DocumentNumber == documentNumber);

        // The required flag is read from the template document, not from the response, so a
        // required document cannot be skipped in any process state.
        if (templateDocument.IsRequired)
        {
            throw new ApiBadRequestException($"Document {documentNumber} is required and cannot be skipped");
        }

        targetDocument.Note = null; // Remove previous note
        // Any stored content of the skipped document is kept; only its note and status change.
        targetDocument.Status = ApiPersonalInfoDocumentStatus.Skipped;

        // Skipping the last open document moves the process to InReview, just as a final submit
        // does.
        ApiPersonalInfoDocumentProcessStatus status = response.NextDoc != null ? ApiPersonalInfoDocumentProcessStatus.PendingSubmit : ApiPersonalInfoDocumentProcessStatus.InReview;

        string? oldStatus = current?.Status ?? ApiPersonalInfoDocumentProcessStatus.PendingSubmit;

        // Recalculate search text before saving
        var newSearchText = (await Configurator.GetSearchTextAsync(response)).NormalizeSearchText();

        // Restore real DB statuses so other documents with status else blocked, are never persisted with PendingSubmit
        if (realStatusesByDocNumber != null)
        {
            foreach (var doc in response.Documents)
            {
                if (doc.DocumentNumber != documentNumber)
                {
                    // Documents other than the skipped one get their stored status back, so
                    // reopened documents are not saved as PendingSubmit.
                    doc.Status = realStatusesByDocNumber[doc.DocumentNumber];
                }
            }
        }

        // As in submit, a first action on a process creates it, here with the skipped document
        // already marked.
        if (current == null)
        {
            current = new PersonalDocumentProcessEntity
            {
                Id = Guid.NewGuid().ToString(),
                ProjectId = caller.ProjectId,
                AccountId = caller.AccountId,
                WorkspaceId = caller.ForWorkspaceId,
                ProcessType = processType,
                Status = status,
                CreatedAt = DateTime.UtcNow,
                UpdatedAt = DateTime.UtcNow,
                Documents = response.GetDocumentsJsonData(),
                BlockedNote = null,
                SearchIndex = -1,
                SearchText = newSearchText
            };

            if (!await _apiPersonalDocumentProcessRepository.CreateAsync(current))
            {
                return ApiResponseFactory.Create<DocumentProcessResponse>(ResponseErrorCode.InternalServerError, "Failed to create process");
            }
        }
        else
        {
            current.Status = status;
            current.Documents = response.GetDocumentsJsonData();
            current.SearchText = newSearchText;

            if (!await _apiPersonalDocumentProcessRepository.UpdateAsync(current))
            {
                return ApiResponseFactory.Create<DocumentProcessResponse>(ResponseErrorCode.InternalServerError, "Failed to update process");
            }
        }

        await _apiPersonalInfoChangesRepository.TraceProcessChangeAsync(current.Id, oldStatus.AsTyped<ApiPersonalInfoDocumentProcessStatus>(), status);

        response = _mapper.MapFromModel<DocumentProcessResponse, PersonalDocumentProcessEntity>(current, templateContext);

        // apply document changes from the template
        response.ApplyTemplateChangeRevert(current.Documents.GetDocumentsDataFromJson());

        response = await Configurator.AddDocumentProcessMetadataAsync(response);

        return ApiResponseFactory.Create(ResponseErrorCode.Success, response);
    }

    /// <summary>
    /// Applies a reviewer's verdict and note to one document and takes the process status from the
    /// resulting response.
    /// </summary>
    public async Task<IApiResponse<DocumentProcessResponse>> ReviewDocumentAsync(string processId, DocumentReviewRequest request)
    {
        var process = await _apiPersonalDocumentProcessRepository.GetByIdAsync(processId);

        if (process == null)
        {
            return ApiResponseFactory.Create<DocumentProcessResponse>(ResponseErrorCode.NotFound);
        }

        // Only a Blocked process rejects review here; other statuses, final ones included, are
        // accepted.
        if (process.Status == ApiPersonalInfoDocumentProcessStatus.Blocked)
        {
            throw new ApiUnauthorizedException("This process is blocked you can not review documents");
        }

        var template = await GetTemplateAsync(process);

        // No revert step runs here, so the review works on the stored document statuses.
        var response = _mapper.MapFromModel<DocumentProcessResponse, PersonalDocumentProcessEntity>(process, template);

        for (int i = 0; i < response.Documents.Count; i++)
        {
            if (response.Documents[i].DocumentNumber == request.DocumentNumber)
            {
                response.Documents[i].Status = request.Status;
                response.Documents[i].Note = request.Note;

                string? oldStatus = process.Status;

                // The new process status is whatever response.Status reports after this document
                // change, so the rule that combines document statuses lives in the response type.
                process.Status = response.Status;
                process.Documents = response.GetDocumentsJsonData();

                if (!await _apiPersonalDocumentProcessRepository.UpdateAsync(process))
                {
                    return ApiResponseFactory.Create<DocumentProcessResponse>(ResponseErrorCode.InternalServerError, "Failed to update process");
                }

                // The trace records the stored old status against the status derived from the
                // response.
                await _apiPersonalInfoChangesRepository.TraceProcessChangeAsync(process.Id, oldStatus.AsTyped<ApiPersonalInfoDocumentProcessStatus>(), response.Status);

                // When no document has the requested number, nothing is saved or traced, and the
                // unchanged response is still returned with Success.
                break;
            }
        }

        response = await Configurator.AddDocumentProcessMetadataAsync(response);

        return ApiResponseFactory.Create(ResponseErrorCode.Success, response);
    }

    /// <summary>
    /// Moves a process to another workspace. Its status, documents and change history are left as
    /// they are.
    /// </summary>
    public async Task<IApiResponseMessage> SetWorkspaceIdAsync(string processId, string workspaceId)
    {
        var process = await _apiPersonalDocumentProcessRepository.GetByIdAsync(processId);

        if (process == null)
        {
            return ApiResponseFactory.Create(ResponseErrorCode.NotFound);
        }

        // Browse and own-process queries filter by the caller's ForWorkspaceId, so after this
        // update they find the process under the new workspace.
        process.WorkspaceId = workspaceId;

        if (!await _apiPersonalDocumentProcessRepository.UpdateAsync(process))
        {
            return ApiResponseFactory.Create(ResponseErrorCode.InternalServerError, "Failed to update process");
        }

        return ApiResponseFactory.Create(ResponseErrorCode.Success);
    }

    /// <summary>
    /// Removes the stored files before the record. If the record delete then fails, the files are
    /// already gone and an error is returned.
    /// </summary>
    public async Task<IApiResponseMessage> DeleteDocumentProcessAsync(string processId)
    {
        var process = await _apiPersonalDocumentProcessRepository.GetByIdAsync(processId);

        if (process == null)
        {
            return ApiResponseFactory.Create(ResponseErrorCode.NotFound);
        }

        var template = await GetTemplateAsync(process);

        // The entity is mapped only to read its documents' file URLs.
        var processResponse = _mapper.MapFromModel<DocumentProcessResponse, PersonalDocumentProcessEntity>(process, template);

        // Delete associated document files
        await DeleteDocumentFilesAsync(processResponse.Documents);

        if (!await _apiPersonalDocumentProcessRepository.DeleteByIdAsync(processId))
        {
            return ApiResponseFactory.Create(ResponseErrorCode.InternalServerError, "Failed to delete process");
        }

        // Trace process deletion
        await _apiPersonalInfoChangesRepository.TraceProcessDeletedAsync(processId);

        // Deletion is traced by id only, after the record was removed.
        return ApiResponseFactory.Create(ResponseErrorCode.Success);
    }

    /// <summary>
    /// Resets a process to its template state under the same id. It deletes the files, replaces the
    /// documents with a set built from the template, clears the blocked note and sets
    /// PendingSubmit.
    /// </summary>
    public async Task<IApiResponse<DocumentProcessResponse>> ClearDocumentProcessAsync(string processId)
    {
        var process = await _apiPersonalDocumentProcessRepository.GetByIdAsync(processId);

        if (process == null)
        {
            return ApiResponseFactory.Create<DocumentProcessResponse>(ResponseErrorCode.NotFound);
        }

        var templateContext = await GetTemplateAsync(process);

        // Mapped from the stored entity so the current file URLs can be found before the documents
        // are replaced.
        var response = _mapper.MapFromModel<DocumentProcessResponse, PersonalDocumentProcessEntity>(process, templateContext);

        // Delete associated document files
        await DeleteDocumentFilesAsync(response.Documents);

        // Build a fresh response with no content, all statuses reset to PendingSubmit
        var freshResponse = _mapper.MapFromModel<DocumentProcessResponse, ApiPersonalInfoDocumentProcessTemplate>(templateContext.Template, templateContext.Caller);

        // Compute searchText from the fresh response before saving
        var newSearchText = (await Configurator.GetSearchTextAsync(freshResponse)).NormalizeSearchText();

        // Typed before the overwrite so the trace records the status the process is cleared from.
        var oldStatus = process.Status.AsTyped<ApiPersonalInfoDocumentProcessStatus>();

        // Save the cleared response back to DB
        process.Status = ApiPersonalInfoDocumentProcessStatus.PendingSubmit;
        // The document JSON now holds only the template's blank documents, so no file URLs remain
        // that point at the deleted files.
        process.Documents = freshResponse.GetDocumentsJsonData();
        process.BlockedNote = null;
        process.SearchText = newSearchText;

        if (!await _apiPersonalDocumentProcessRepository.UpdateAsync(process))
        {
            return ApiResponseFactory.Create<DocumentProcessResponse>(ResponseErrorCode.InternalServerError, "Failed to clear process");
        }

        await _apiPersonalInfoChangesRepository.TraceProcessChangeAsync(process.Id, oldStatus, ApiPersonalInfoDocumentProcessStatus.PendingSubmit);

        // Mapped again from the saved entity; like block, no revert step follows before
        // enrichment.
        var result = _mapper.MapFromModel<DocumentProcessResponse, PersonalDocumentProcessEntity>(process, templateContext);

        result = await Configurator.AddDocumentProcessMetadataAsync(result);

        return ApiResponseFactory.Create(ResponseErrorCode.Success, result);
    }

    /// <summary>
    /// Deletes the primary and secondary file of each document that has them. Documents without
    /// ContentFiles, such as data-field ones, are skipped, and a failing delete call is not caught
    /// here.
    /// </summary>
    private async Task DeleteDocumentFilesAsync(IList<DocumentResponse> documents)
    {
        foreach (var document in documents)
        {
            var contentFiles = document.Content.ContentFiles;

            if (contentFiles?.FileUrl?.IsValidStr() == true)
            {
                await _fileService.DeleteFileAsync(document.Content.ContentFiles!.FileUrl!, ApiPersonalInfoConsts.PersonalInfoProcessFolder);
            }

            // Delete secondary file when it exists (GovernmentId documents)
            if (contentFiles?.SecondaryFileUrl?.IsValidStr() == true)
            {
                await _fileService.DeleteFileAsync(document.Content.ContentFiles!.SecondaryFileUrl!, ApiPersonalInfoConsts.PersonalInfoProcessFolder);
            }
        }
    }

    /// <summary>
    /// Applies the field's case transform with invariant culture. Example: "mARIA" gives "MARIA"
    /// for Uppercase, "maria" for Lowercase and "Maria" for Capitalize. An empty string comes back
    /// unchanged, and any other transform value leaves the input as it is.
    /// </summary>
    internal static string TransformValue(string value, ApiPersonalInfoDocumentContentFieldsTransform transform)
    {
        return transform switch
        {
            ApiPersonalInfoDocumentContentFieldsTransform.Uppercase => value.ToUpperInvariant(),
            ApiPersonalInfoDocumentContentFieldsTransform.Lowercase => value.ToLowerInvariant(),
            ApiPersonalInfoDocumentContentFieldsTransform.Capitalize => value.Length > 0 ? char.ToUpperInvariant(value[0]) + value[1..].ToLowerInvariant() : value,
            _ => value
        };
    }
}
