/*
 * Exposes HTTP endpoints for a caller's personal record (name, addresses, phones), a country,
 * state and city lookup, and document processes that can be submitted, skipped, reviewed, blocked,
 * cleared or deleted. Most actions follow one pattern. They resolve the caller's identity from the
 * token metadata and the workspaceId query value through the configurator, then pass it with the
 * request fields to IApiPersonalInfoService or IApiPersonalDocumentProcessService. The returned
 * response is turned into an IActionResult with AsActionResult. Admin and delete actions instead
 * act on a raw id and resolve no identity, and the class attribute places every action in the
 * named IDbTransaction unit of work.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Jalvavik.Api.Core.Validation;
using Jalvavik.Api.PersonalInfo.Abstract;
using Jalvavik.Api.PersonalInfo.Dto;
using Jalvavik.Api.PersonalInfo.Extensions;
using Jalvavik.Api.PersonalInfo.Services;
using Jalvavik.Api.Auth.Identity.Abstract;
using Jalvavik.Api.Auth.Identity.Filter;
using Jalvavik.Api.Core.Enums;
using Jalvavik.Api.Core.Response;
using Jalvavik.Api.Core.Response.Factory;
using Jalvavik.Api.Core.Types;
using Jalvavik.Api.Data.Filter;
using Jalvavik.Localization;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Jalvavik.Api.PersonalInfo.Controllers;

/// <summary>
/// These class-level ProducesResponseType entries apply to every action, so each action declares
/// only its own 200 shape. The 404, 401 and 403 results carry an IApiResponseMessage body, while
/// 400 declares no body type.
/// </summary>
[ProducesResponseType(typeof(IApiResponseMessage), 404)]
[ProducesResponseType(typeof(IApiResponseMessage), 401)]
[ProducesResponseType(typeof(IApiResponseMessage), 403)]
[ProducesResponseType(400)]
[UnitOfWork<IDbTransaction>(ApiPersonalInfoConsts.UnitOfWorkName)]
public class ApiPersonalInfoController : BaseTokenProtectedController<IAuthContextMetaData>
{
// --- CAUTION! do not change the value of this const ---
    private const string PermPersonalInfoDocumentProcess = "PersonalInfoDocumentProcess";
    /// <summary>
    /// Holders of this permission can browse, fetch the detail of, block and review any process by
    /// id. It is also accepted, alongside the base permission, for the list of all process
    /// summaries.
    /// </summary>
    private const string PermAdminPersonalInfoDocumentProcess = "AdminPersonalInfoDocumentProcess";
    /// <summary>
    /// Gates the destructive actions: DeletePersonalInfo, DeleteDocumentProcess and
    /// ClearDocumentProcess. None of them resolves a caller identity here; each passes only its
    /// route id on to the service.
    /// </summary>
    private const string PermDeletePersonalInfoDocumentProcess = "DeletePersonalInfoDocumentProcess";

    /// <summary>
    /// Backs the personal record actions for name, addresses and phones. Every call is keyed by the
    /// resolved identity except DeletePersonalInfoAsync, which gets only the info id.
    /// </summary>
    private readonly IApiPersonalInfoService _apiPersonalInfoService;
    /// <summary>
    /// Backs every documentProcess and document route except the full summary list, which is built
    /// here from configurator templates. It covers listing, browsing, submitting, skipping,
    /// reviewing, blocking, deleting and clearing.
    /// </summary>
    private readonly IApiPersonalDocumentProcessService _apiPersonalDocumentProcessService;
    /// <summary>
    /// Used in two ways: to resolve the caller identity through GetCallerIdentityFor, and directly
    /// for the country and process-template lookups.
    /// </summary>
    private readonly ISupportPersonalInfoConfigurator _configurator;

    public ApiPersonalInfoController(
        IApiPersonalInfoService apiPersonalInfoService,
        IApiPersonalDocumentProcessService apiPersonalDocumentProcessService,
        ISupportPersonalInfoConfigurator configurator)
    {
        _apiPersonalInfoService = apiPersonalInfoService;
        _apiPersonalDocumentProcessService = apiPersonalDocumentProcessService;
        _configurator = configurator;
    }

    /// <summary>
    /// A read-only lookup built from the configured country templates for the caller's project and
    /// workspace. It makes no service call, which is why it is the only synchronous action besides
    /// the summary list.
    /// </summary>
    [HttpGet("countries")]
    [ProducesResponseType(typeof(IApiResponse<PersonalInfoCountryResponse>), 200)]
    [ApiRequiredPermission(PermPersonalInfoDocumentProcess)]
    public IActionResult GetCountries([FromQuery(Name = "workspaceId")] string workspaceId)
    {
        // Only ProjectName is read from the resolved identity here, and the raw workspaceId is
        // passed again beside it.
        var identity = MetaData.GetCallerIdentityFor(_configurator, workspaceId);
        var countryTemplates = _configurator.GetCountries(identity.ProjectName, workspaceId);

        // Each level pairs a display name translated from its name key with the untranslated
        // Value. For example, a country with two states of three cities each becomes one
        // CountryResponse whose States array has two entries, each holding a Cities array of
        // three. Countries end up in a List while states and cities become arrays, and an empty
        // template set yields an empty Countries list.
        return ApiResponseFactory.Create(ResponseErrorCode.Success, new PersonalInfoCountryResponse
        {
            Countries = countryTemplates.Select(cot => new CountryResponse
            {
                CountryName = cot.CountryNameKey.Translate(),
                CountryNameValue = cot.CountryNameValue,
                PhonePrefix = cot.PhonePrefix,
                States = cot.States.Select(sta => new StateResponse
                {
                    StateName = sta.StateNameKey.Translate(),
                    StateNameValue = sta.StateNameValue,
                    Cities = sta.Cities.Select(cit => new CityResponse
                    {
                        CityName = cit.CityNameKey.Translate(),
                        CityNameValue = cit.CityNameValue
                    }).ToArray()
                }).ToArray()
            }).ToList()
        }).AsActionResult();
    }

    /// <summary>
    /// The service builds the full response, including its error code, and AsActionResult only
    /// converts it. The controller itself adds no status logic.
    /// </summary>
    [HttpGet("info")]
    [ProducesResponseType(typeof(IApiResponse<PersonalInfoResponse>), 200)]
    [ApiRequiredPermission(PermPersonalInfoDocumentProcess)]
    public async Task<IActionResult> GetPersonalInfo([FromQuery(Name = "workspaceId")] string workspaceId)
    {
        var identity = MetaData.GetCallerIdentityFor(_configurator, workspaceId);
        
        var response = await _apiPersonalInfoService.GetPersonalInfoAsync(identity);

        return response.AsActionResult();
    }

    /// <summary>
    /// Takes no workspaceId and resolves no caller identity, so the record is addressed solely by
    /// infoId. The delete permission is required here instead of the base one.
    /// </summary>
    [HttpDelete("info/{infoId}")]
    [ProducesResponseType(typeof(IApiResponseMessage), 200)]
    [ApiRequiredPermission(PermDeletePersonalInfoDocumentProcess)]
    public async Task<IActionResult> DeletePersonalInfo(
        [FromRoute(Name = "infoId")] string infoId)
    {
        var response = await _apiPersonalInfoService.DeletePersonalInfoAsync(infoId);

        return response.AsActionResult();
    }

    /// <summary>
    /// One POST serves both creation and update. Only FirstName and LastName from the body reach
    /// the service, which receives the identity and decides between the two.
    /// </summary>
    [HttpPost("info")]
    [ProducesResponseType(typeof(IApiResponse<PersonalInfoResponse>), 200)]
    [ApiRequiredPermission(PermPersonalInfoDocumentProcess)]
    public async Task<IActionResult> CreateOrUpdatePersonalInfo(
        [FromBody] CreateOrUpdatePersonalInfoRequest request,
        [FromQuery(Name = "workspaceId")] string workspaceId)
    {
        var identity = MetaData.GetCallerIdentityFor(_configurator, workspaceId);

        var response = await _apiPersonalInfoService.CreateOrUpdatePersonalInfoAsync(
            identity, request.FirstName, request.LastName);

        return response.AsActionResult();
    }

    [HttpPost("info/address")]
    [ProducesResponseType(typeof(IApiResponse<PersonalAddressResponse>), 200)]
    [ApiRequiredPermission(PermPersonalInfoDocumentProcess)]
    public async Task<IActionResult> AddAddress(
        [FromQuery(Name = "workspaceId")] string workspaceId,
        [FromBody] AddAddressRequest request)
    {
        var identity = MetaData.GetCallerIdentityFor(_configurator, workspaceId);

        // The six request fields are passed positionally, so their order here must match the
        // service signature: address, full name, country, state, city, postal code. Swapping two
        // string arguments would still compile.
        var response = await _apiPersonalInfoService.AddAddressAsync(
            identity, request.Address, request.FullName,
            request.Country, request.State, request.City, request.PostalCode);

        return response.AsActionResult();
    }

    /// <summary>
    /// Returns the caller's addresses as a plain list response with no paging parameters.
    /// </summary>
    [HttpGet("addresses")]
    [ProducesResponseType(typeof(IApiListResponse<PersonalAddressResponse>), 200)]
    [ApiRequiredPermission(PermPersonalInfoDocumentProcess)]
    public async Task<IActionResult> GetAddresses(
        [FromQuery(Name = "workspaceId")] string workspaceId)
    {
        var identity = MetaData.GetCallerIdentityFor(_configurator, workspaceId);

        var response = await _apiPersonalInfoService.GetAddressesAsync(identity);

        return response.AsActionResult();
    }

    [HttpPatch("address/{addressId}")]
    [ProducesResponseType(typeof(IApiResponse<PersonalAddressResponse>), 200)]
    [ApiRequiredPermission(PermPersonalInfoDocumentProcess)]
    public async Task<IActionResult> UpdateAddress(
        [FromRoute(Name = "addressId")] string addressId,
        [FromQuery(Name = "workspaceId")] string workspaceId,
        [FromBody] UpdateAddressRequest request)
    {
        var identity = MetaData.GetCallerIdentityFor(_configurator, workspaceId);

        // The route addressId goes right after the identity, ahead of the same six fields
        // AddAddress passes in the same order. Although this is a PATCH, every field from the body
        // is forwarded, so how absent values are treated is left to the service.
        var response = await _apiPersonalInfoService.UpdateAddressAsync(
            identity, addressId, request.Address, request.FullName,
            request.Country, request.State, request.City, request.PostalCode);

        return response.AsActionResult();
    }

    [HttpDelete("address/{addressId}")]
    [ProducesResponseType(typeof(IApiResponseMessage), 200)]
    [ApiRequiredPermission(PermPersonalInfoDocumentProcess)]
    public async Task<IActionResult> DeleteAddress(
        [FromRoute(Name = "addressId")] string addressId,
        [FromQuery(Name = "workspaceId")] string workspaceId)
    {
        var identity = MetaData.GetCallerIdentityFor(_configurator, workspaceId);

        var response = await _apiPersonalInfoService.DeleteAddressAsync(identity, addressId);

        return response.AsActionResult();
    }

    /// <summary>
    /// Adds one phone number taken from the body. The declared 200 type is the whole
    /// PersonalInfoResponse rather than a single phone entry, unlike UpdatePhone.
    /// </summary>
    [HttpPost("info/phone")]
    [ProducesResponseType(typeof(IApiResponse<PersonalInfoResponse>), 200)]
    [ApiRequiredPermission(PermPersonalInfoDocumentProcess)]
    public async Task<IActionResult> AddPhone(
        [FromQuery(Name = "workspaceId")] string workspaceId,
        [FromBody] AddPhoneRequest request)
    {
        var identity = MetaData.GetCallerIdentityFor(_configurator, workspaceId);

        var response = await _apiPersonalInfoService.AddPhoneAsync(identity, request.PhoneNumber);

        return response.AsActionResult();
    }

    /// <summary>
    /// Lists the caller's phones as a plain list response, mirroring GetAddresses.
    /// </summary>
    [HttpGet("phones")]
    [ProducesResponseType(typeof(IApiListResponse<PersonalPhoneResponse>), 200)]
    [ApiRequiredPermission(PermPersonalInfoDocumentProcess)]
    public async Task<IActionResult> GetPhones(
        [FromQuery(Name = "workspaceId")] string workspaceId)
    {
        var identity = MetaData.GetCallerIdentityFor(_configurator, workspaceId);

        var response = await _apiPersonalInfoService.GetPhonesAsync(identity);

        return response.AsActionResult();
    }

    [HttpPatch("phone/{phoneId}")]
    [ProducesResponseType(typeof(IApiResponse<PersonalPhoneResponse>), 200)]
    [ApiRequiredPermission(PermPersonalInfoDocumentProcess)]
    public async Task<IActionResult> UpdatePhone(
        [FromRoute(Name = "phoneId")] string phoneId,
        [FromQuery(Name = "workspaceId")] string workspaceId,
        [FromBody] UpdatePhoneRequest request)
    {
        var identity = MetaData.GetCallerIdentityFor(_configurator, workspaceId);

        // Passes the route phoneId and the new number from the body, with the identity first.
        var response = await _apiPersonalInfoService.UpdatePhoneAsync(identity, phoneId, request.PhoneNumber);

        return response.AsActionResult();
    }

    [HttpDelete("phone/{phoneId}")]
    [ProducesResponseType(typeof(IApiResponseMessage), 200)]
    [ApiRequiredPermission(PermPersonalInfoDocumentProcess)]
    public async Task<IActionResult> DeletePhone(
        [FromRoute(Name = "phoneId")] string phoneId,
        [FromQuery(Name = "workspaceId")] string workspaceId)
    {
        var identity = MetaData.GetCallerIdentityFor(_configurator, workspaceId);

        var response = await _apiPersonalInfoService.DeletePhoneAsync(identity, phoneId);

        return response.AsActionResult();
    }

    /// <summary>
    /// A PATCH with no body: the address id and the identity are all the service receives to mark
    /// the default.
    /// </summary>
    [HttpPatch("address/{addressId}/setDefault")]
    [ProducesResponseType(typeof(IApiResponseMessage), 200)]
    [ApiRequiredPermission(PermPersonalInfoDocumentProcess)]
    public async Task<IActionResult> SetDefaultAddress(
        [FromRoute(Name = "addressId")] string addressId,
        [FromQuery(Name = "workspaceId")] string workspaceId)
    {
        var identity = MetaData.GetCallerIdentityFor(_configurator, workspaceId);

        var response = await _apiPersonalInfoService.SetDefaultAddressAsync(identity, addressId);

        return response.AsActionResult();
    }

    /// <summary>
    /// Mirrors SetDefaultAddress for phones, taking only the route id and the identity.
    /// </summary>
    [HttpPatch("phone/{phoneId}/setDefault")]
    [ProducesResponseType(typeof(IApiResponseMessage), 200)]
    [ApiRequiredPermission(PermPersonalInfoDocumentProcess)]
    public async Task<IActionResult> SetDefaultPhone(
        [FromRoute(Name = "phoneId")] string phoneId,
        [FromQuery(Name = "workspaceId")] string workspaceId)
    {
        var identity = MetaData.GetCallerIdentityFor(_configurator, workspaceId);

        var response = await _apiPersonalInfoService.SetDefaultPhoneAsync(identity, phoneId);

        return response.AsActionResult();
    }

    /// <summary>
    /// Provide list of all registered document process on the server. 
    /// This list can be used for populating the 'ProcessType' element appear in some controller's methods.
    /// </summary>
    [HttpGet("documentProcess/summaries")]
    [ProducesResponseType(typeof(IApiPagedListResponse<DocumentProcessSummaryResponse>), 200)]
    [ApiRequireOneOfPermission(PermPersonalInfoDocumentProcess, PermAdminPersonalInfoDocumentProcess)]
    public IActionResult ListDocumentProcessSummaries()
    {
        // Templates are looked up by MetaData.Project directly, without GetCallerIdentityFor or a
        // workspaceId, so the result is the same for every workspace of a project. Title and
        // description are translated from keys, while ProcessType passes through untranslated.
        var processTypeItems = _configurator.GetProcessTemplates(MetaData.Project)
            .Select(t => new DocumentProcessSummaryResponse
            {
                ProcessTitle = t.ProcessTitleKey.Translate(),
                ProcessDescription = t.ProcessDescriptionKey.Translate(),
                ProcessType = t.ProcessType
            });

        // CreateListResponse wraps the projected sequence with the success code before conversion
        // to an action result.
        return ApiResponseFactory.CreateListResponse(ResponseErrorCode.Success, processTypeItems).AsActionResult();
    }

    /// <summary>
    /// Per-caller counterpart of the summary list, scoped by the resolved identity. Unlike the full
    /// list, it names only the base permission.
    /// </summary>
    [HttpGet("documentProcess/summaries/own")]
    [ProducesResponseType(typeof(IApiPagedListResponse<DocumentProcessOwnSummaryResponse>), 200)]
    [ApiRequireOneOfPermission(PermPersonalInfoDocumentProcess)]
    public async Task<IActionResult> ListDocumentProcessOwnSummaries(
        [FromQuery(Name = "workspaceId")] string workspaceId)
    {
        var identity = MetaData.GetCallerIdentityFor(_configurator, workspaceId);
        
        var response = await _apiPersonalDocumentProcessService
            .ListDocumentProcessOwnSummariesAsync(identity);
        
        return response.AsActionResult();
    }

    /// <summary>
    /// Browsing is driven by index, indexLinkedTo and pageSize rather than page numbers. AnyOf
    /// limits indexLinkedTo to current, next or previous (default current), and Range declares
    /// pageSize within 1 to 200 (default 20).
    /// </summary>
    [HttpGet("documentProcess/{processType}/list")]
    [ProducesResponseType(typeof(IApiBrowsedListResponse<DocumentProcessResponse>), 200)]
    [ApiRequiredPermission(PermAdminPersonalInfoDocumentProcess)]
    public async Task<IActionResult> BrowseDocumentProcesses(
        CancellationToken cancellationToken,
        [FromRoute(Name = "processType")] string processType,
        [FromQuery(Name = "processStatusList")] string processStatusList,
        [FromQuery(Name = "workspaceId")] string workspaceId,
        [FromQuery(Name = "search")] string search,
        [FromQuery(Name = "index")] long? index = null,
        [FromQuery(Name = "indexLinkedTo")] [AnyOf("current", "next", "previous")] string indexLinkedTo = "current",
        [FromQuery(Name = "pageSize")] [Range(1, 200)] int pageSize = 20)
    {
        var identity = MetaData.GetCallerIdentityFor(_configurator, workspaceId);

        // AsTyped converts the processType route text to the process-type enum, and GetTypedArray
        // converts processStatusList to a status array before the call. The request
        // CancellationToken is forwarded here, the only action that does so.
        var response = await _apiPersonalDocumentProcessService.BrowseDocumentProcessesAsync(
            identity, processType.AsTyped<ApiPersonalInfoDocumentProcessType>(),
            processStatusList.GetTypedArray<ApiPersonalInfoDocumentProcessStatus>(),
            search, index, indexLinkedTo, pageSize, cancellationToken);

        return response.AsActionResult();
    }

    /// <summary>
    /// Returns the caller's current process of the given type, keyed by identity and typed process
    /// type rather than by a process id.
    /// </summary>
    [HttpGet("documentProcess/{processType}/current")]
    [ProducesResponseType(typeof(IApiResponse<DocumentProcessResponse>), 200)]
    [ApiRequiredPermission(PermPersonalInfoDocumentProcess)]
    public async Task<IActionResult> GetCurrentDocumentProcess(
        [FromRoute(Name = "processType")] string processType,
        [FromQuery(Name = "workspaceId")] string workspaceId)
    {
        var identity = MetaData.GetCallerIdentityFor(_configurator, workspaceId);

        var response = await _apiPersonalDocumentProcessService
            .GetCurrentDocumentProcessAsync(identity, processType.AsTyped<ApiPersonalInfoDocumentProcessType>());

        return response.AsActionResult();
    }

    /// <summary>
    /// Admin view addressed by process id alone. No identity is resolved, so the service receives
    /// nothing about the caller.
    /// </summary>
    [HttpGet("documentProcess/{processId}/detail")]
    [ProducesResponseType(typeof(IApiResponse<DocumentProcessResponse>), 200)]
    [ApiRequiredPermission(PermAdminPersonalInfoDocumentProcess)]
    public async Task<IActionResult> GetDocumentProcess([FromRoute(Name = "processId")] string processId)
    {
        var response = await _apiPersonalDocumentProcessService.GetDocumentProcessAsync(processId);

        return response.AsActionResult();
    }

    [HttpPost("documentProcess/{processId}/block")]
    [ProducesResponseType(typeof(IApiResponse<DocumentProcessResponse>), 200)]
    [ApiRequiredPermission(PermAdminPersonalInfoDocumentProcess)]
    public async Task<IActionResult> BlockDocumentProcess(
        [FromRoute(Name = "processId")] string processId, [FromBody] DocumentProcessBlockRequest request)
    {
        // Block details come from the JSON body and are passed through with the process id,
        // unchanged by the controller.
        var response = await _apiPersonalDocumentProcessService.BlockDocumentProcessAsync(processId, request);
        
        return response.AsActionResult();
    }

    /// <summary>
    /// The request is bound from form fields through FromForm rather than a JSON body, unlike the
    /// other POST actions. The typed process type and the caller identity are sent along with it.
    /// </summary>
    [HttpPost("document/{processType}/submit")]
    [ProducesResponseType(typeof(IApiResponse<DocumentProcessResponse>), 200)]
    [ApiRequiredPermission(PermPersonalInfoDocumentProcess)]
    public async Task<IActionResult> SubmitDocument([FromRoute(Name = "processType")] string processType,
        [FromForm] DocumentRequest request, [FromQuery(Name = "workspaceId")] string workspaceId)
    {
        var identity = MetaData.GetCallerIdentityFor(_configurator, workspaceId);

        var response = await _apiPersonalDocumentProcessService.SubmitDocumentAsync(
            identity, processType.AsTyped<ApiPersonalInfoDocumentProcessType>(), request);

        return response.AsActionResult();
    }

    /// <summary>
    /// documentNumber is bound as an int from the route, so a non-numeric segment cannot bind to
    /// it. It is forwarded with the typed process type and the identity.
    /// </summary>
    [HttpPost("document/{processType}/skip/{documentNumber}")]
    [ProducesResponseType(typeof(IApiResponse<DocumentProcessResponse>), 200)]
    [ApiRequiredPermission(PermPersonalInfoDocumentProcess)]
    public async Task<IActionResult> SkipDocument(
        [FromRoute(Name = "processType")] string processType,
        [FromRoute(Name = "documentNumber")] int documentNumber,
        [FromQuery(Name = "workspaceId")] string workspaceId)
    {
        var identity = MetaData.GetCallerIdentityFor(_configurator, workspaceId);

        var response = await _apiPersonalDocumentProcessService.SkipDocumentAsync(
            identity, processType.AsTyped<ApiPersonalInfoDocumentProcessType>(), documentNumber);

        return response.AsActionResult();
    }

    [HttpPost("document/{processId}/review")]
    [ProducesResponseType(typeof(IApiResponse<DocumentProcessResponse>), 200)]
    [ApiRequiredPermission(PermAdminPersonalInfoDocumentProcess)]
    public async Task<IActionResult> ReviewDocument(
        [FromRoute(Name = "processId")] string processId, [FromBody] DocumentReviewRequest request)
    {
        // The review content comes from the JSON body, and the process is addressed by id alone,
        // with no identity.
        var response = await _apiPersonalDocumentProcessService.ReviewDocumentAsync(processId, request);

        return response.AsActionResult();
    }

    /// <summary>
    /// Guarded by the delete permission rather than the admin one, and takes only the route process
    /// id.
    /// </summary>
    [HttpDelete("document/{processId}")]
    [ProducesResponseType(typeof(IApiResponse<DocumentProcessResponse>), 200)]
    [ApiRequiredPermission(PermDeletePersonalInfoDocumentProcess)]
    public async Task<IActionResult> DeleteDocumentProcess(
        [FromRoute(Name = "processId")] string processId)
    {
        var response = await _apiPersonalDocumentProcessService.DeleteDocumentProcessAsync(processId);

        return response.AsActionResult();
    }

    /// <summary>
    /// Shares the delete permission with DeleteDocumentProcess but is a POST to a clear sub-route.
    /// Both pass only the process id to the service.
    /// </summary>
    [HttpPost("document/{processId}/clear")]
    [ProducesResponseType(typeof(IApiResponse<DocumentProcessResponse>), 200)]
    [ApiRequiredPermission(PermDeletePersonalInfoDocumentProcess)]
    public async Task<IActionResult> ClearDocumentProcess(
        [FromRoute(Name = "processId")] string processId)
    {
        var response = await _apiPersonalDocumentProcessService.ClearDocumentProcessAsync(processId);

        return response.AsActionResult();
    }
}
