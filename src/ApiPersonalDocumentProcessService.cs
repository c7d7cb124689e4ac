/*
 * Manages each account's document-verification processes: listing them, reading one, submitting a
 * single document, reviewing a single document or the whole process, and moving a process to
 * another workspace. Every read follows the same path. The process entity is loaded from the
 * process repository and the template for its process type is fetched from the configurator. The
 * two are mapped into a DocumentProcessResponse, which AddDocumentProcessMetadataAsync then
 * enriches. Writes change the entity, rebuild its Documents data from the edited response through
 * GetDocumentsJsonData, and persist it. They then call TraceProcessChangeIfNeededAsync, which
 * records a change entry only when the status becomes a final one.
 */
using Microsoft.AspNetCore.Http;
using Jalvavik.Api.Core.Enums;
using Jalvavik.Api.Core.Exceptions;
using Jalvavik.Api.Core.Response;
using Jalvavik.Api.Core.Response.Factory;
using Jalvavik.Api.Core.Types;
using Jalvavik.Api.Files;
using Jalvavik.Core.Extensions;
using Jalvavik.Core.Mapper;
using Jalvavik.Core.Utils;


namespace Jalvavik.Api.PersonalInfo;

/// <summary>
/// Holds no state of its own beyond the injected dependencies. All process persistence goes through
/// the process repository, and change tracing goes through the changes repository.
/// </summary>
internal sealed class ApiPersonalDocumentProcessService : IApiPersonalDocumentProcessService
{
    private readonly IApiPersonalDocumentProcessRepository _apiPersonalDocumentProcessRepository;
    private readonly IApiPersonalInfoChangesRepository _apiPersonalInfoChangesRepository;
    private readonly IApiFileService _fileService;
    private readonly ITypeMapper _mapper;
    private readonly ServiceConfiguratorProvider<ISupportPersonalInfoConfigurator> _configuratorProvider;
    /// <summary>
    /// The configurator is not cached. Every read of this property calls GetInstance again, so a
    /// method that uses Configurator several times asks the provider each time.
    /// </summary>
    private ISupportPersonalInfoConfigurator Configurator => _configuratorProvider.GetInstance();
    public ApiPersonalDocumentProcessService(IApiPersonalDocumentProcessRepository apiPersonalDocumentProcessRepository, IApiPersonalInfoChangesRepository apiPersonalInfoChangesRepository, ServiceConfiguratorProvider<ISupportPersonalInfoConfigurator> configuratorProvider, ITypeMapper mapper, IApiFileService fileService)
    {
        _apiPersonalDocumentProcessRepository = apiPersonalDocumentProcessRepository;
        _apiPersonalInfoChangesRepository = apiPersonalInfoChangesRepository;
        _configuratorProvider = configuratorProvider;
        _mapper = mapper;
        _fileService = fileService;
    }

    /// <summary>
    /// The begin and count values go to the repository unchanged and are echoed into the paged
    /// response alongside the repository's total. A single template fetch is shared by every item
    /// in the page.
    /// </summary>
    public async Task<IApiPagedListResponse<DocumentProcessResponse>> ListDocumentProcessesAsync(ApiPersonalInfoDocumentProcessType processType, string? workspaceId, int begin, int count)
    {

        // This runs before any repository access, so a missing workspace is handled before data is
        // read.
        WorkspaceRequiredValidator.ValidateRequiredWorkspaceId(Configurator, workspaceId);

        var (
        total,
        data) = await _apiPersonalDocumentProcessRepository.ListAsync(processType, workspaceId, begin, count);

        var documentProcessTemplate = Configurator.GetDocumentProcessTemplate(processType);

        // The template for the requested process type is passed as extra mapping input alongside
        // each entity.
        var process = _mapper.MapManyFromModels<DocumentProcessResponse, PersonalDocumentProcessEntity>(
            data,
            documentProcessTemplate
        );

        // Metadata is added one item at a time, awaiting each call. An index loop is used because
        // each list slot is replaced with the response returned by the configurator.
        for (int i = 0; i < process.Count; i++)
        {
            process[i] = await Configurator.AddDocumentProcessMetadataAsync(process[i]);
        }

        return ApiResponseFactory.CreatePagedListResponse(
            ResponseErrorCode.Success,
            process,
            total,
            begin,
            count,
            null
        );
    }

    /// <summary>
    /// When the account has no stored process yet, the response is built from the template alone,
    /// with the (accountId, workspaceId) tuple as extra mapping input. Callers still get a full
    /// process shape before the first submission, and nothing is saved in that case.
    /// </summary>
    public async Task<IApiResponse<DocumentProcessResponse>> GetCurrentDocumentProcessAsync(ApiPersonalInfoDocumentProcessType processType, string accountId, string? workspaceId)
    {

        WorkspaceRequiredValidator.ValidateRequiredWorkspaceId(Configurator, workspaceId);

        var process = await _apiPersonalDocumentProcessRepository.GetByAccountIdAsync(processType, accountId, workspaceId);

        var documentProcessTemplate = Configurator.GetDocumentProcessTemplate(processType);

        var response = process is null
            ? _mapper.MapFromModel<DocumentProcessResponse, ApiPersonalInfoDocumentProcessTemplate>(
                documentProcessTemplate,
                additionalVariable: (accountId, workspaceId))
            : _mapper.MapFromModel<DocumentProcessResponse, PersonalDocumentProcessEntity>(
                process,
                additionalVariable: documentProcessTemplate);

        response = await Configurator.AddDocumentProcessMetadataAsync(response);

        return ApiResponseFactory.Create(
            ResponseErrorCode.Success,
            response);
    }

    /// <summary>
    /// An unknown id produces a NotFound response rather than an exception. The template is chosen
    /// from the process type stored on the entity, converted with AsTyped.
    /// </summary>
    public async Task<IApiResponse<DocumentProcessResponse>> GetDocumentProcessAsync(string processId)
    {
        var process = await _apiPersonalDocumentProcessRepository.GetByIdAsync(processId);

        if (process is null)
        {
            return ApiResponseFactory.Create<DocumentProcessResponse>(
                ResponseErrorCode.NotFound
            );
        }

        var documentProcessTemplate = Configurator.GetDocumentProcessTemplate(process.ProcessType.AsTyped<ApiPersonalInfoDocumentProcessType>());

        var response = _mapper.MapFromModel<DocumentProcessResponse, PersonalDocumentProcessEntity>(
            process,
            additionalVariable: documentProcessTemplate);

        response = await Configurator.AddDocumentProcessMetadataAsync(response);

        return ApiResponseFactory.Create(
            ResponseErrorCode.Success,
            response);
    }

    /// <summary>
    /// The three checks short-circuit in order: the status must differ from the old one, the new
    /// status must be final, and only then is the changes repository called. An exception is thrown
    /// only when that trace call returns false. Every caller saves its update before calling this,
    /// so a failed trace surfaces as an exception after the write has already happened.
    /// </summary>
    private async Task TraceProcessChangeIfNeededAsync(
        string processId,
        string oldStatus,
        ApiPersonalInfoDocumentProcessStatus newStatus)
    {
        if (oldStatus != newStatus && newStatus.IsFinalStatus() &&
            !await _apiPersonalInfoChangesRepository.TraceAsync(
                ApiPersonalInfoChangeType.FromProcessStatus(newStatus),
                ApiPersonalInfoLinkedType.Process,
                processId))
        {
            throw new ApiFailedException("Failed to trace process change");
        }
    }

    /// <summary>
    /// Sets the status of the whole process. Only final statuses are accepted here.
    /// </summary>
    public async Task<IApiResponse<DocumentProcessResponse>> ReviewDocumentProcessAsync(
        string processId,
        DocumentProcessReviewRequest request)
    {
        var process = await _apiPersonalDocumentProcessRepository.GetByIdAsync(processId);

        if (process is null)
        {
            return ApiResponseFactory.Create<DocumentProcessResponse>(
                ResponseErrorCode.NotFound
            );
        }

        // A non-final status such as PendingSubmit is rejected with Invalid before anything is
        // changed.
        if (!request.Status.IsFinalStatus())
        {
            return ApiResponseFactory.Create<DocumentProcessResponse>(
                ResponseErrorCode.Invalid,
                message: "Invalid process status update"
            );
        }

        // Re-sending the current status returns Success with a message and no data. No write or
        // trace happens in that case.
        if (process.Status == request.Status)
        {
            return ApiResponseFactory.Create<DocumentProcessResponse>(
                                ResponseErrorCode.Success,
                message: "Already updated"
            );
        }

        var oldStatus = process.Status;
        process.Status = request.Status;
        // Approving clears any blocked note. Any other final status stores the request's note,
        // which may itself be null.
        process.BlockedNote = request.Status == ApiPersonalInfoDocumentProcessStatus.Approved ? null : request.Note;

        if (!await _apiPersonalDocumentProcessRepository.UpdateAsync(process))
        {
            return ApiResponseFactory.Create<DocumentProcessResponse>(
                ResponseErrorCode.Invalid,
                message: "Failed to update process"
            );
        }

        // The status captured before the change is passed in, so a real status change is traced as
        // its new final status.
        await TraceProcessChangeIfNeededAsync(process.Id, oldStatus, request.Status);

        var documentProcessTemplate = Configurator.GetDocumentProcessTemplate(process.ProcessType.AsTyped<ApiPersonalInfoDocumentProcessType>());

        var result = _mapper.MapFromModel<DocumentProcessResponse, PersonalDocumentProcessEntity>(
            process,
            additionalVariable: documentProcessTemplate);

        result = await Configurator.AddDocumentProcessMetadataAsync(result);

        return ApiResponseFactory.Create(
            ResponseErrorCode.Success,
            result
        );
    }

    /// <summary>
    /// Validates one submitted document against the template, stores its field values or files, and
    /// marks it InReview. The process is then created or updated, with its status derived from the
    /// remaining documents.
    /// </summary>
    public async Task<IApiResponse<DocumentProcessResponse>> SubmitDocumentAsync(
        ApiPersonalInfoDocumentProcessType processType,
        DocumentRequest request,
        string accountId,
        string? workspaceId
    )
    {

        WorkspaceRequiredValidator.ValidateRequiredWorkspaceId(Configurator, workspaceId);

        var current = await _apiPersonalDocumentProcessRepository.GetByAccountIdAsync(processType, accountId, workspaceId);

        // A missing process passes this check. Only an existing Blocked process stops a
        // submission.
        if (current?.Status == ApiPersonalInfoDocumentProcessStatus.Blocked)
        {
            throw new ApiUnauthorizedException("This process is blocked you can not submit documents");
        }

        var template = Configurator.GetDocumentProcessTemplate(processType);

        // Uses the same template-or-entity mapping as GetCurrentDocumentProcessAsync, so a first
        // submission is checked against the template's document list.
        var response = current is null
            ? _mapper.MapFromModel<DocumentProcessResponse, ApiPersonalInfoDocumentProcessTemplate>(
            template,
            additionalVariable: (accountId, workspaceId))
            : _mapper.MapFromModel<DocumentProcessResponse, PersonalDocumentProcessEntity>(
                current,
                additionalVariable: template);

        var targetDocument = response.Documents
            .FirstOrDefault(d => d.DocumentNumber == request.DocumentNumber);

        if (targetDocument is null)
        {
            throw new ApiBadRequestException($"Invalid document number: {request.DocumentNumber}");
        }

        // Counts are compared through null-conditionals. Two null lists match, but a null list
        // against an empty one does not, because null differs from 0. Example: a template with 3
        // fields and a request with 2 throws with Expected: 3, Actual: 2.
        if (targetDocument.Content.ContentFields?.Count != request.ContentFields?.Count)
        {
            throw new ApiBadRequestException($"Content fields count does not match with template for document: {request.DocumentNumber}. Expected: {targetDocument.Content.ContentFields?.Count}, Actual: {request.ContentFields?.Count}");
        }

        // Catches requests that have the right number of fields but the wrong numbers. Example:
        // template numbers {1,2,3} and request numbers {1,2,4} throw with "Numbers not in
        // template: [4]" and "Missing required numbers: [3]". A duplicated number in the request
        // also fails, because its set comes out smaller.
        if (request.ContentFields != null && targetDocument.Content.ContentFields != null)
        {
            var templateContentNumbers = targetDocument.Content.ContentFields
                .Select(cf => cf.ContentNumber)
                .ToHashSet();

            var actualContentNumbers = request.ContentFields
                .Select(cf => cf.ContentNumber)
                .ToHashSet();

            if (!actualContentNumbers.SetEquals(templateContentNumbers))
            {
                var missingNumbers = templateContentNumbers.Except(actualContentNumbers);
                var extraNumbers = actualContentNumbers.Except(templateContentNumbers);

                var errorMessage = $"Content field numbers do not match template for document: {request.DocumentNumber}.";
                if (extraNumbers.Any())
                {
                    errorMessage += $" Numbers not in template: [{string.Join(", ", extraNumbers)}].";
                }
                if (missingNumbers.Any())
                {
                    errorMessage += $" Missing required numbers: [{string.Join(", ", missingNumbers)}].";
                }

                throw new ApiBadRequestException(errorMessage);
            }
        }

        // Only the first document with a matching number is edited, because of the break below.
        for (int i = 0; i < response.Documents.Count; i++)
        {
            if (response.Documents[i].DocumentNumber == request.DocumentNumber)
            {
                if (targetDocument.Content.ContentType == ApiPersonalInfoDocumentContentType.DataFields)
                {
                    // In this branch a null template field list is a template error, not a client
                    // error.
                    if (targetDocument.Content.ContentFields is null)
                    {
                        throw new ApiFatalException("Invalid document template structure");
                    }

                    // The First lookup always finds a template field here, because the
                    // set-equality check above has already matched every request number.
                    response.Documents[i].Content.ContentFields =
                        request.ContentFields?.Select(cf =>
                        {
                            var templateField = targetDocument.Content.ContentFields.First(tcf => tcf.ContentNumber == cf.ContentNumber);

                            // An empty or invalid value is allowed only for optional fields.
                            // IsValidValue still runs afterwards, so an empty optional value must
                            // pass that check too.
                            if (!cf.Value.IsValidStr() && !templateField.IsOptional)
                            {
                                throw new ApiBadRequestException($"Value required for content type {templateField.Type}");
                            }

                            if (!templateField.IsValidValue(cf.Value))
                            {
                                throw new ApiBadRequestException($"Invalid value {cf.Value} for content type {templateField.Type}");
                            }

                            // The stored field keeps only the number, the value and the template's
                            // type. The label is empty, the options map is empty, and IsOptional
                            // is false regardless of the template.
                            return new DocumentContentFieldsResponse
                            {
                                ContentNumber = cf.ContentNumber,
                                Value = cf.Value,
                                LabelKey = string.Empty,
                                Type = templateField.Type,
                                OptionKeyValues = new Dictionary<string, string>(),
                                IsOptional = false
                            };
                        }).ToList();

                    // Remove undefined file properties
                    response.Documents[i].Content.FileUrl = null;
                    response.Documents[i].Content.SecondaryFileUrl = null;
                }
                else
                {
                    // Every content type other than DataFields is handled as a file upload, which
                    // needs an allowed-extension list from the template.
                    if (response.Documents[i].Content.AllowedFileExtensions is null)
                    {
                        throw new ApiFatalException("Invalid document template structure");
                    }

                    // A primary file is required on every submission in this branch, even when the
                    // document already has a file URL.
                    if (request.File == null)
                    {
                        throw new ApiBadRequestException(message: "File is required");
                    }

                    // Only GovernmentId documents require a second file. For other types a missing
                    // secondary file leaves the helper to keep or drop the existing secondary URL.
                    if (response.Documents[i].DocumentType == ApiPersonalInfoDocumentType.GovernmentId && request.SecondaryFile == null)
                    {
                        throw new ApiBadRequestException(message: "Secondary file is required");
                    }

                    // Remove undefined content fields
                    response.Documents[i].Content.ContentFields = null;

                    // Returns null when there is neither a new file nor an existing URL. Otherwise
                    // the file id from the existing URL is reused, so a resubmission overwrites
                    // the same stored file. A new GUID is used when no id can be obtained.
                    async Task<string?> upsertFileAsync(IFormFile? file, string? currentFileUrl, int? maxSizeMb, string[] allowedFileExtensions)
                    {
                        if (file is null && !currentFileUrl.IsValidStr())
                        {
                            return null;
                        }

                        var fileId = ApiFilePathHelper.GetFileIdFromStandardUrlPath(currentFileUrl);
                        fileId ??= Guid.NewGuid().ToString();

                        // Validation runs only when a new file is supplied, and only the status
                        // and message of its result are read. With no new file, UpsertFileAsync is
                        // still called with the existing id and a null file.
                        if (file is not null)
                        {
                            var validationResult = _fileService.ConstructFileMetadata(
                            file,
                            ApiPersonalInfoConsts.PersonalInfoProcessFolder,
                            maxSizeMb,
                            allowedFileExtensions,
                            fileId);

                            // A validation failure is the client's fault and raises a bad-request
                            // exception. A failure from the storage call below raises
                            // ApiFailedException instead.
                            if (!validationResult.Status.IsSuccess())
                            {
                                throw new ApiBadRequestException("Failed to upsert file: " + validationResult.Message);
                            }
                        }

                        var result = await _fileService.UpsertFileAsync(
                                    fileId,
                                    file,
                                    ApiPersonalInfoConsts.PersonalInfoProcessFolder,
                                    allowedFileExtensions
                                );

                        if (!result.Status.IsSuccess())
                        {
                            throw new ApiFailedException("Failed to upsert file: " + result.Message);
                        }

                        return result.Data?.FileUrl;
                    }

                    // Primary and secondary files are stored one after the other. Both use the
                    // same size limit and the same allowed extensions from the document's content.
                    response.Documents[i].Content.FileUrl = await upsertFileAsync(request.File, response.Documents[i].Content.FileUrl, response.Documents[i].Content.MaxSizeMb, response.Documents[i].Content.AllowedFileExtensions!);
                    response.Documents[i].Content.SecondaryFileUrl = await upsertFileAsync(request.SecondaryFile, response.Documents[i].Content.SecondaryFileUrl, response.Documents[i].Content.MaxSizeMb, response.Documents[i].Content.AllowedFileExtensions!);


                }

                // Whatever the content type, the submitted document moves to InReview.
                response.Documents[i].Status = ApiPersonalInfoDocumentStatus.InReview;
                break;
            }
        }

        // NextDoc is read after the document's status change above. When it is null the whole
        // process goes to InReview; otherwise it stays PendingSubmit.
        var processStatus = response.NextDoc == null
            ? ApiPersonalInfoDocumentProcessStatus.InReview
            : ApiPersonalInfoDocumentProcessStatus.PendingSubmit;

        // A process being created counts as coming from PendingSubmit when deciding whether to
        // trace.
        var oldStatus = current?.Status ?? ApiPersonalInfoDocumentProcessStatus.PendingSubmit;

        // A first submission creates the entity with a fresh GUID id, the submitted documents, and
        // no blocked note.
        if (current is null)
        {
            current = new PersonalDocumentProcessEntity
            {
                Id = Guid.NewGuid().ToString(),
                AccountId = accountId,
                WorkspaceId = workspaceId,
                ProcessType = processType,
                Status = processStatus,
                CreatedAt = DateTime.UtcNow,
                UpdatedAt = DateTime.UtcNow,
                Documents = response.GetDocumentsJsonData(),
                BlockedNote = null
            };

            if (!await _apiPersonalDocumentProcessRepository.CreateAsync(current))
            {
                return ApiResponseFactory.Create<DocumentProcessResponse>(
                    ResponseErrorCode.Invalid,
                    message: "Failed to create process");
            }
        }
        else
        {
            current.UpdatedAt = DateTime.UtcNow;
            current.Status = processStatus;
            current.Documents = response.GetDocumentsJsonData();
            if (!await _apiPersonalDocumentProcessRepository.UpdateAsync(current))
            {
                return ApiResponseFactory.Create<DocumentProcessResponse>(
                    ResponseErrorCode.Invalid,
                    message: "Failed to update process");
            }
        }

        // The status passed to tracing is read from the response built above.
        await TraceProcessChangeIfNeededAsync(current.Id, oldStatus, response.Status);

        // The response is re-mapped from the saved entity, so the caller sees the documents as
        // serialized. The in-memory copy, which has stripped labels and options, is not returned.
        response = _mapper.MapFromModel<DocumentProcessResponse, PersonalDocumentProcessEntity>(
            current,
            additionalVariable: template);

        response = await Configurator.AddDocumentProcessMetadataAsync(response);

        return ApiResponseFactory.Create(
            ResponseErrorCode.Success,
            response);

    }

    /// <summary>
    /// Applies a reviewer's status and note to one document and recomputes the process status from
    /// the response.
    /// </summary>
    public async Task<IApiResponse<DocumentProcessResponse>> ReviewDocumentAsync(string processId, DocumentReviewRequest request)
    {

        var process = await _apiPersonalDocumentProcessRepository.GetByIdAsync(processId);

        if (process is null)
        {
            return ApiResponseFactory.Create<DocumentProcessResponse>(
                ResponseErrorCode.NotFound
            );
        }

        // Blocked processes reject document reviews with an exception rather than an error
        // response.
        if (process.Status == ApiPersonalInfoDocumentProcessStatus.Blocked)
        {
            throw new ApiUnauthorizedException("This process is blocked you can not review documents");
        }

        var template = Configurator.GetDocumentProcessTemplate(process.ProcessType.AsTyped<ApiPersonalInfoDocumentProcessType>());

        var response = _mapper.MapFromModel<DocumentProcessResponse, PersonalDocumentProcessEntity>(
            process,
            additionalVariable: template);

        // If no document matches the number, nothing is saved. The current mapped process is still
        // returned with Success.
        for (int i = 0; i < response.Documents.Count; i++)
        {
            if (response.Documents[i].DocumentNumber == request.DocumentNumber)
            {
                response.Documents[i].Status = request.Status;
                response.Documents[i].Note = request.Note;

                var oldStatus = process.Status;
                process.UpdatedAt = DateTime.UtcNow;
                // The process status is taken from response.Status, read after this document's
                // status and note have been set.
                process.Status = response.Status;
                process.Documents = response.GetDocumentsJsonData();
                // A failed update returns Invalid before any tracing happens.
                if (!await _apiPersonalDocumentProcessRepository.UpdateAsync(process))
                {
                    return ApiResponseFactory.Create<DocumentProcessResponse>(
                        ResponseErrorCode.Invalid,
                        message: "Failed to update process");
                }

                await TraceProcessChangeIfNeededAsync(process.Id, oldStatus, response.Status);

                break;
            }
        }

        response = await Configurator.AddDocumentProcessMetadataAsync(response);

        return ApiResponseFactory.Create(
            ResponseErrorCode.Success,
            response);
    }

    /// <summary>
    /// Overwrites the process's workspace with the given value. No workspace validation happens in
    /// this method, and the result is a message-only response without process data.
    /// </summary>
    public async Task<IApiResponseMessage> SetWorkspaceIdAsync(string processId, string workspaceId)
    {
        var process = await _apiPersonalDocumentProcessRepository.GetByIdAsync(processId);

        if (process is null)
        {
            return ApiResponseFactory.Create(
                ResponseErrorCode.NotFound
            );
        }

        process.WorkspaceId = workspaceId;

        if (!await _apiPersonalDocumentProcessRepository.UpdateAsync(process))
        {
            return ApiResponseFactory.Create(
                ResponseErrorCode.Invalid,
                message: "Failed to update process"
            );
        }

        return ApiResponseFactory.Create(
            ResponseErrorCode.Success
        );
    }
}
