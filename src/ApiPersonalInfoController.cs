/*
 * Exposes HTTP endpoints for a caller's personal details (name, addresses, phone numbers) and for
 * document processes that users submit and administrators review. Every action forwards to one of
 * two injected services or the configurator and converts the returned result into the response
 * with AsActionResult. Personal-info actions always scope work to MetaData.AccountId, which comes
 * from the token context, and check the workspace link only when workspaceId passes IsValidUUID.
 * Document-process actions pass workspaceId on without that check. Admin-only actions work by
 * process type or process id, with no account filter.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Mvc;
using Jalvavik.Api.Auth.Identity.Abstract;
using Jalvavik.Api.Auth.Identity.Filter;
using Jalvavik.Api.Core.Response;
using Jalvavik.Api.Core.Types;
using Jalvavik.Api.Core.Enums;
using Jalvavik.Api.Core.Response.Factory;
using Jalvavik.Api.Data.Filter;
using System.Data;
using Jalvavik.Localization;
using Jalvavik.Core.Extensions;

namespace Jalvavik.Api.PersonalInfo;

/// <summary>
/// These class-level declarations add 404, 401, 403 and 400 to the documented responses of every
/// action, on top of each action's own 200 entry; 400 is declared without a body type.
/// </summary>
[ProducesResponseType(404, Type = typeof(IApiResponseMessage))]
[ProducesResponseType(401, Type = typeof(IApiResponseMessage))]
[ProducesResponseType(403, Type = typeof(IApiResponseMessage))]
[ProducesResponseType(400)]
[UnitOfWork<IDbTransaction>(ApiPersonalInfoConsts.UnitOfWorkName)]
public class ApiPersonalInfoController(
    IApiPersonalInfoService apiPersonalInfoService,
    IApiPersonalDocumentProcessService apiPersonalDocumentProcessService,
    ISupportPersonalInfoConfigurator configurator)
    : BaseTokenProtectedController<IAuthContextMetaData>
{
    /// <summary>
    /// Permission for end-user actions; the summaries endpoint also accepts the admin permission
    /// below.
    /// </summary>
    private const string PermPersonalInfoDocumentProcess = "PersonalInfoDocumentProcess";
    /// <summary>
    /// Permission for cross-account actions: listing every process of a type, reading one by id,
    /// and reviewing processes or documents.
    /// </summary>
    private const string PermAdminPersonalInfoDocumentProcess = "AdminPersonalInfoDocumentProcess";

    private readonly IApiPersonalInfoService _apiPersonalInfoService = apiPersonalInfoService;

    private readonly IApiPersonalDocumentProcessService _apiPersonalDocumentProcessService =
        apiPersonalDocumentProcessService;

    private readonly ISupportPersonalInfoConfigurator _configurator = configurator;

    [ApiRequiredPermission(PermPersonalInfoDocumentProcess)]
    [HttpGet("info")]
    [ProducesResponseType(200, Type = typeof(IApiResponse<PersonalInfoResponse>))]
    public async Task<IActionResult> GetPersonalInfo([FromQuery(Name = "workspaceId")] string? workspaceId)
    {
        // The link check runs only for values that pass IsValidUUID; any other workspaceId skips
        // it and still reaches the service unchanged. The same guard repeats in each personal-info
        // action, so a new action of this kind needs it too.
        if (workspaceId.IsValidUUID())
        {
            MetaData.ValidateWorkspaceLink(workspaceId);
        }

        // The account always comes from the token metadata, never from the request, so a caller
        // can only read their own record.
        var personalInfo = await _apiPersonalInfoService.GetPersonalInfoAsync(MetaData.AccountId, workspaceId);

        // The controller adds no status logic; success or failure is whatever the service result
        // carries.
        return personalInfo.AsActionResult();
    }

    [ApiRequiredPermission(PermPersonalInfoDocumentProcess)]
    [HttpPost("info")]
    [ProducesResponseType(200, Type = typeof(IApiResponse<PersonalInfoResponse>))]
    public async Task<IActionResult> CreateOrUpdatePersonalInfo(
        [FromBody] CreateOrUpdatePersonalInfoRequest request,
        [FromQuery(Name = "workspaceId")] string? workspaceId)
    {
        if (workspaceId.IsValidUUID())
        {
            MetaData.ValidateWorkspaceLink(workspaceId);
        }

        // Only FirstName and LastName are taken from the body. Addresses and phones have their own
        // endpoints.
        var personalInfo = await _apiPersonalInfoService.CreateOrUpdatePersonalInfoAsync(
            MetaData.AccountId, workspaceId,
            request.FirstName, request.LastName);

        return personalInfo.AsActionResult();
    }

    [ApiRequiredPermission(PermPersonalInfoDocumentProcess)]
    [HttpPost("info/address")]
    [ProducesResponseType(200, Type = typeof(IApiResponse<PersonalInfoResponse>))]
    public async Task<IActionResult> AddAddress(
        [FromQuery(Name = "workspaceId")] string? workspaceId,
        [FromBody] AddAddressRequest request)
    {
        if (workspaceId.IsValidUUID())
        {
            MetaData.ValidateWorkspaceLink(workspaceId);
        }

        // All four address parts are forwarded as received; any validation of them happens in the
        // service.
        var addAddress =
            await _apiPersonalInfoService.AddAddressAsync(MetaData.AccountId, workspaceId,
                request.Address, request.Country, request.City, request.PostalCode);

        return addAddress.AsActionResult();
    }

    [ApiRequiredPermission(PermPersonalInfoDocumentProcess)]
    [HttpDelete("address/{addressId}")]
    [ProducesResponseType(200, Type = typeof(IApiResponseMessage))]
    public async Task<IActionResult> DeleteAddress(
        [FromRoute(Name = "addressId")] string? addressId,
        [FromQuery(Name = "workspaceId")] string? workspaceId)
    {
        if (workspaceId.IsValidUUID())
        {
            MetaData.ValidateWorkspaceLink(workspaceId);
        }

        // The address id comes from the route, but the delete is still scoped by the caller's
        // account and workspaceId.
        var deleteAddress =
            await _apiPersonalInfoService.DeleteAddressAsync(MetaData.AccountId, workspaceId, addressId);

        return deleteAddress.AsActionResult();
    }

    [ApiRequiredPermission(PermPersonalInfoDocumentProcess)]
    [HttpPost("info/phone")]
    [ProducesResponseType(200, Type = typeof(IApiResponse<PersonalInfoResponse>))]
    public async Task<IActionResult> AddPhone(
        [FromQuery(Name = "workspaceId")] string? workspaceId,
        [FromBody] AddPhoneRequest request)
    {
        if (workspaceId.IsValidUUID())
        {
            MetaData.ValidateWorkspaceLink(workspaceId);
        }

        // Only the number is forwarded; the response type is the full personal info, not just the
        // new phone.
        var addPhone = await _apiPersonalInfoService.AddPhoneAsync(MetaData.AccountId, workspaceId,
            request.PhoneNumber);

        return addPhone.AsActionResult();
    }

    [ApiRequiredPermission(PermPersonalInfoDocumentProcess)]
    [HttpDelete("phone/{phoneId}")]
    [ProducesResponseType(200, Type = typeof(IApiResponseMessage))]
    public async Task<IActionResult> DeletePhone(
        [FromRoute(Name = "phoneId")] string? phoneId,
        [FromQuery(Name = "workspaceId")] string? workspaceId)
    {
        if (workspaceId.IsValidUUID())
        {
            MetaData.ValidateWorkspaceLink(workspaceId);
        }

        var deletePhone =
            await _apiPersonalInfoService.DeletePhoneAsync(MetaData.AccountId, workspaceId, phoneId);

        return deletePhone.AsActionResult();
    }

    [ApiRequiredPermission(PermPersonalInfoDocumentProcess)]
    [HttpPut("address/{addressId}/setDefault")]
    [ProducesResponseType(200, Type = typeof(IApiResponseMessage))]
    public async Task<IActionResult> SetDefaultAddress(
        [FromRoute(Name = "addressId")] string? addressId,
        [FromQuery(Name = "workspaceId")] string? workspaceId)
    {
        if (workspaceId.IsValidUUID())
        {
            MetaData.ValidateWorkspaceLink(workspaceId);
        }

        // Setting a default is a separate PUT by id, so adding an address never changes which one
        // is default here.
        var setDefaultAddress = await _apiPersonalInfoService.SetDefaultAddressAsync(MetaData.AccountId, workspaceId,
            addressId);

        return setDefaultAddress.AsActionResult();
    }

    [ApiRequiredPermission(PermPersonalInfoDocumentProcess)]
    [HttpPut("phone/{phoneId}/setDefault")]
    [ProducesResponseType(200, Type = typeof(IApiResponseMessage))]
    public async Task<IActionResult> SetDefaultPhone(
        [FromRoute(Name = "phoneId")] string? phoneId,
        [FromQuery(Name = "workspaceId")] string? workspaceId)
    {
        if (workspaceId.IsValidUUID())
        {
            MetaData.ValidateWorkspaceLink(workspaceId);
        }

        var setDefaultPhone =
            await _apiPersonalInfoService.SetDefaultPhoneAsync(MetaData.AccountId, workspaceId, phoneId);

        return setDefaultPhone.AsActionResult();
    }

    /// <summary>
    /// Either permission is enough, so both users and admins can see which process types exist.
    /// </summary>
    [ApiRequireOneOfPermission(PermPersonalInfoDocumentProcess, PermAdminPersonalInfoDocumentProcess)]
    [HttpGet("documentProcess/summaries")]
    [ProducesResponseType(200, Type = typeof(IApiPagedListResponse<DocumentProcessSummaryResponse>))]
    public IActionResult ListDocumentProcessSummaries()
    {
        // No service or database call is made; the list comes straight from configuration, which
        // is why this action is synchronous.
        var templates = _configurator.GetProcessTemplates();

        // Select is deferred, so Translate runs for each template whenever the sequence is
        // enumerated, not at this line. The keys from configuration become text here, and only
        // three fields reach the client.
        var response = templates.Select(t => new DocumentProcessSummaryResponse
        {
            ProcessTitle = t.ProcessTitleKey.Translate(),
            ProcessDescription = t.ProcessDescriptionKey.Translate(),
            ProcessType = t.ProcessType
        });

        // The code is fixed at Success, so an empty template list yields an empty successful list
        // rather than 404.
        return ApiResponseFactory.CreateListResponse(ResponseErrorCode.Success, response).AsActionResult();
    }

    [ApiRequiredPermission(PermAdminPersonalInfoDocumentProcess)]
    [HttpGet("documentProcess/{processType}/list")]
    [ProducesResponseType(200, Type = typeof(IApiPagedListResponse<DocumentProcessResponse>))]
    public async Task<IActionResult> ListDocumentProcesses(
        [FromRoute(Name = "processType")] string processType,
        [FromQuery(Name = "workspaceId")] string? workspaceId,
        [FromQuery(Name = "begin")] int begin,
        [FromQuery(Name = "count")] [Range(1, 999)]
        int count = 20)
    {
        // No account id is passed, so this lists processes of every user, optionally narrowed by
        // workspaceId. If begin is absent it binds to 0, and if count is absent it is 20. For
        // example, ?begin=40 asks for 20 items starting at 40. The Range attribute allows count
        // from 1 to 999.
        var documentProcesses = await _apiPersonalDocumentProcessService.ListDocumentProcessesAsync(
            processType.AsTyped<ApiPersonalInfoDocumentProcessType>(),
            workspaceId,
            begin, count);

        return documentProcesses.AsActionResult();
    }

    [ApiRequiredPermission(PermPersonalInfoDocumentProcess)]
    [HttpGet("documentProcess/{processType}/current")]
    [ProducesResponseType(200, Type = typeof(IApiResponse<DocumentProcessResponse>))]
    public async Task<IActionResult> GetCurrentDocumentProcess([FromRoute(Name = "processType")] string processType,
        [FromQuery(Name = "workspaceId")] string? workspaceId)
    {
        // Unlike the list above, this looks up the process of the calling account only, for the
        // given type and workspace.
        var documentProcess = await _apiPersonalDocumentProcessService.GetCurrentDocumentProcessAsync(
            processType.AsTyped<ApiPersonalInfoDocumentProcessType>(),
            MetaData.AccountId,
            workspaceId);

        return documentProcess.AsActionResult();
    }

    [ApiRequiredPermission(PermAdminPersonalInfoDocumentProcess)]
    [HttpGet("documentProcess/{processId}/detail")]
    [ProducesResponseType(200, Type = typeof(IApiResponse<DocumentProcessResponse>))]
    public async Task<IActionResult> GetDocumentProcess([FromRoute(Name = "processId")] string processId)
    {
        // The lookup uses only processId, so admins can open any user's process.
        var documentProcess = await _apiPersonalDocumentProcessService.GetDocumentProcessAsync(processId);

        return documentProcess.AsActionResult();
    }

    [ApiRequiredPermission(PermAdminPersonalInfoDocumentProcess)]
    [HttpPost("documentProcess/{processId}/review")]
    [ProducesResponseType(200, Type = typeof(IApiResponse<DocumentProcessResponse>))]
    public async Task<IActionResult> ReviewDocumentProcess([FromRoute(Name = "processId")] string processId,
        [FromBody] DocumentProcessReviewRequest request)
    {
        // The whole review body is handed to the service, which decides what the review changes.
        var documentProcess = await _apiPersonalDocumentProcessService.ReviewDocumentProcessAsync(
            processId, request);

        return documentProcess.AsActionResult();
    }

    [ApiRequiredPermission(PermPersonalInfoDocumentProcess)]
    [HttpPost("document/{processType}/submit")]
    [ProducesResponseType(200, Type = typeof(IApiResponse<DocumentProcessResponse>))]
    public async Task<IActionResult> SubmitDocument(
        [FromRoute(Name = "processType")] string processType,
        [FromForm] DocumentRequest request,
        [FromQuery(Name = "workspaceId")] string? workspaceId)
    {
        // The request is bound from form fields, not JSON, which lets clients send a multipart
        // upload. The process is tied to the caller's account and the type from the route.
        var documentProcess = await _apiPersonalDocumentProcessService.SubmitDocumentAsync(
            processType.AsTyped<ApiPersonalInfoDocumentProcessType>(), request,
            MetaData.AccountId,
            workspaceId);

        return documentProcess.AsActionResult();
    }

    [ApiRequiredPermission(PermAdminPersonalInfoDocumentProcess)]
    [HttpPost("document/{processId}/review")]
    [ProducesResponseType(200, Type = typeof(IApiResponse<DocumentProcessResponse>))]
    public async Task<IActionResult> ReviewDocument([FromRoute(Name = "processId")] string processId,
        [FromBody] DocumentReviewRequest request)
    {
        // Reviews target a process by id, like the process review above, but take a document-level
        // review body.
        var documentProcess = await _apiPersonalDocumentProcessService.ReviewDocumentAsync(processId, request);

        return documentProcess.AsActionResult();
    }
}
