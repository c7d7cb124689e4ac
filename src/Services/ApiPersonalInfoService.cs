/*
 * Manages a caller's personal info record and its linked addresses and phones, turning each
 * request into repository reads and writes and wrapping the outcome in an API response. Most
 * methods first load the record for the caller's account and workspace together with its links,
 * then look up child items only inside that loaded record before writing. Creating, updating and
 * deleting the record itself also write a trace through the changes repository, after the main
 * write succeeds. Entities become response DTOs through the type mapper, and address locations are
 * checked against per-project, per-workspace country configuration before they are saved.
 */
using Jalvavik.Api.Core.Enums;
using Jalvavik.Api.Core.Response;
using Jalvavik.Api.Core.Response.Factory;
using Jalvavik.Api.PersonalInfo.Abstract;
using Jalvavik.Api.PersonalInfo.Dto;
using Jalvavik.Api.PersonalInfo.Entity;
using Jalvavik.Api.PersonalInfo.Repository;
using Jalvavik.Core.Mapper;
using Jalvavik.Core.Utils;
using System;
using System.Linq;
using System.Threading.Tasks;


namespace Jalvavik.Api.PersonalInfo.Services;


/// <summary>Internal PersonalInfo service.</summary>
internal sealed class ApiPersonalInfoService : IApiPersonalInfoService
{
    /// <summary>
    /// Reads and writes records, addresses and phones; every public method calls it, usually first
    /// to load the caller's record.
    /// </summary>
    private readonly IApiPersonalInfoRepository _apiPersonalInfoRepository;
    /// <summary>
    /// Receives a trace only for record-level create, update and delete; address and phone changes
    /// are not traced in this class.
    /// </summary>
    private readonly IApiPersonalInfoChangesRepository _apiPersonalInfoChangesRepository;
    /// <summary>
    /// Turns entities into response DTOs; after most writes the response is mapped from the
    /// in-memory entity rather than from a fresh read.
    /// </summary>
    private readonly ITypeMapper _mapper;
    /// <summary>
    /// Supplies the configurator that holds the country, state and city lists used to validate
    /// addresses.
    /// </summary>
    private readonly ServiceConfiguratorProvider<ISupportPersonalInfoConfigurator> _configuratorProvider;


    /// <summary>
    /// Resolved from the provider on each access rather than stored in a field, so each validation
    /// uses the instance GetInstance returns at that moment.
    /// </summary>
    private ISupportPersonalInfoConfigurator Configurator => _configuratorProvider.GetInstance();


    /// <summary>
    /// The four dependencies are stored as given, with no null checks, so a missing one only shows
    /// up when a method uses it.
    /// </summary>
    public ApiPersonalInfoService(IApiPersonalInfoRepository apiPersonalInfoRepository, 
                                  IApiPersonalInfoChangesRepository apiPersonalInfoChangesRepository,
                                  ITypeMapper mapper,
                                  ServiceConfiguratorProvider<ISupportPersonalInfoConfigurator> configuratorProvider) 
    {
        _apiPersonalInfoRepository = apiPersonalInfoRepository;
        _apiPersonalInfoChangesRepository = apiPersonalInfoChangesRepository;
        _mapper = mapper;
        _configuratorProvider = configuratorProvider;
    }


    /// <summary>
    /// Keyed by the caller's account and target workspace; a null result becomes ResourceNotFound
    /// with no message, otherwise the linked entity is mapped.
    /// </summary>
    public async Task<IApiResponse<PersonalInfoResponse>> GetPersonalInfoAsync(PersonalInfoCallerIdentity caller)
    {
        var info = await _apiPersonalInfoRepository.GetPersonalInfoWithLinkAsync(caller.AccountId, caller.ForWorkspaceId);

        if (info == null) 
        {
            return ApiResponseFactory.Create<PersonalInfoResponse>(ResponseErrorCode.ResourceNotFound);
        }

        var response = _mapper.MapFromModel<PersonalInfoResponse, PersonalInfoWithLinksEntity>(info);

        return ApiResponseFactory.Create(ResponseErrorCode.NoError, response);
    }


    /// <summary>
    /// Looks up by record ID alone, with no caller check, and maps the result as the linked entity
    /// type, like the caller-based overload.
    /// </summary>
    public async Task<IApiResponse<PersonalInfoResponse>> GetPersonalInfoAsync(string infoId)
    {
        var info = await _apiPersonalInfoRepository.GetPersonalInfoAsync(infoId);

        if (info == null)
        {
            return ApiResponseFactory.Create<PersonalInfoResponse>(ResponseErrorCode.ResourceNotFound);
        }

        var response = _mapper.MapFromModel<PersonalInfoResponse, PersonalInfoWithLinksEntity>(info);
        return ApiResponseFactory.Create(ResponseErrorCode.NoError, response);
    }


    /// <summary>
    /// Removes children before the parent: each address, then each phone, then the record. Any
    /// false result returns at once and earlier deletions stay done; for example, if the second of
    /// three addresses fails, the first is gone while the phones and the record remain.
    /// </summary>
    public async Task<IApiResponseMessage> DeletePersonalInfoAsync(string infoId)
    {
        var personalInfo = await _apiPersonalInfoRepository.GetPersonalInfoAsync(infoId);
        if (personalInfo == null)    
        {
            return ApiResponseFactory.Create(ResponseErrorCode.ResourceNotFound, "Personal info not found");
        }

        foreach (var address in personalInfo.Addresses)
        {
            bool result = await _apiPersonalInfoRepository.DeleteAddressAsync(address.Id);
            if (!result)
            {
                return ApiResponseFactory.Create(ResponseErrorCode.InternalServerError, "Failed to delete address");
            }
        }

        foreach (var phone in personalInfo.Phones)  
        {
            bool result = await _apiPersonalInfoRepository.DeletePhoneAsync(phone.Id);
            if (!result)
            {
                return ApiResponseFactory.Create(ResponseErrorCode.InternalServerError, "Failed to delete phone");
            }
        }

        // Reached only after every address and phone delete reported success.
        bool success = await _apiPersonalInfoRepository.DeletePersonalInfoAsync(infoId);
        if (!success)
        {
            return ApiResponseFactory.Create(ResponseErrorCode.InternalServerError, "Failed to delete personal info");
        }

        // Traced only after the record delete succeeded, keyed by the deleted record's ID.
        await _apiPersonalInfoChangesRepository.TraceInfoChangeAsync(
            infoId,
            ApiPersonalInfoChangeType.InfoDeleted
        );

        return ApiResponseFactory.Create(ResponseErrorCode.NoError);
    }

    /// <summary>
    /// Upsert keyed on the caller's account and workspace: no record means a new one with a fresh
    /// GUID, otherwise the names are overwritten on the loaded entity and saved.
    /// </summary>
    public async Task<IApiResponse<PersonalInfoResponse>> CreateOrUpdatePersonalInfoAsync(PersonalInfoCallerIdentity caller, string firstName, string lastName)
    {
        var existing = await _apiPersonalInfoRepository.GetPersonalInfoWithLinkAsync(caller.AccountId, caller.ForWorkspaceId);

        if (existing == null)
        {
            // The two timestamps come from separate DateTime.UtcNow reads, so they can differ
            // slightly.
            var newPersonalInfo = new PersonalInfoEntity
            {
                Id = Guid.NewGuid().ToString(),
                AccountId = caller.AccountId,
                WorkspaceId = caller.ForWorkspaceId,
                FirstName = firstName,
                LastName = lastName,
                CreatedAt = DateTime.UtcNow,
                UpdatedAt = DateTime.UtcNow
            };

            bool createResult = await _apiPersonalInfoRepository.CreatePersonalInfoAsync(newPersonalInfo);
            if (!createResult)
            {
                return ApiResponseFactory.Create<PersonalInfoResponse>(ResponseErrorCode.InternalServerError, "Failed to create personal info");
            }

            // The trace follows a successful create only, so a failed create leaves no InfoCreated
            // entry.
            await _apiPersonalInfoChangesRepository.TraceInfoChangeAsync(
                newPersonalInfo.Id,
                ApiPersonalInfoChangeType.InfoCreated
            );
        }
        else
        {
            // Only the names and UpdatedAt change; ID, account, workspace and CreatedAt keep their
            // loaded values.
            existing.FirstName = firstName;
            existing.LastName = lastName;
            existing.UpdatedAt = DateTime.UtcNow;

            bool updateResult = await _apiPersonalInfoRepository.UpdatePersonalInfoAsync(existing);
            if (!updateResult)
            {
                return ApiResponseFactory.Create<PersonalInfoResponse>(ResponseErrorCode.InternalServerError, "Failed to update personal info");
            }

            await _apiPersonalInfoChangesRepository.TraceInfoChangeAsync(
                existing.Id,
                ApiPersonalInfoChangeType.InfoUpdated
            );
        }

        // Reloaded rather than mapped from the written entity, because the create branch holds a
        // plain PersonalInfoEntity while the response is mapped from the linked entity type.
        var info = await _apiPersonalInfoRepository.GetPersonalInfoWithLinkAsync(caller.AccountId, caller.ForWorkspaceId);
        if (info == null)
        {
            return ApiResponseFactory.Create<PersonalInfoResponse>(ResponseErrorCode.InternalServerError, "Failed to retrieve updated personal info");
        }
        
        var response = _mapper.MapFromModel<PersonalInfoResponse, PersonalInfoWithLinksEntity>(info);
        
        return ApiResponseFactory.Create(ResponseErrorCode.NoError, response);
    }


    /// <summary>
    /// Walks country, then state, then city, comparing with case-sensitive ordinal string equality;
    /// only the first country or state with a matching name is searched. Example: a country "A"
    /// whose state "B" lists city "C" passes for (A, B, C) but fails for (a, B, C) or (A, B, D).
    /// </summary>
    private bool IsValidCountryStateCity(string country, string state, string city, string projectName, string workspaceId)
    {
        var countryConfig = Configurator.GetCountries(projectName, workspaceId)
            .FirstOrDefault(c => c.CountryNameValue == country);
        
        if (countryConfig == null)
        {
            return false;
        }

        var stateConfig = countryConfig.States.FirstOrDefault(s => s.StateNameValue == state);
        if (stateConfig == null)
        {
            return false;
        }

        if (!stateConfig.Cities.Any(c => c.CityNameValue == city))
        {
            return false;
        }

        return true;
    }


    /// <summary>Addresses</summary>
    public async Task<IApiResponse<PersonalAddressResponse>> AddAddressAsync(PersonalInfoCallerIdentity caller, string address, string fullName, string country, string state, string city, string postalCode)
    {
        // Runs before any repository read, so a bad location fails without touching storage; the
        // caller's project name and target workspace select the configuration.
        if (!IsValidCountryStateCity(country, state, city, caller.ProjectName, caller.ForWorkspaceId))
        {
            return ApiResponseFactory.Create<PersonalAddressResponse>(ResponseErrorCode.InternalServerError, "Invalid country, state or city for workspace");
        }

        var info = await _apiPersonalInfoRepository.GetPersonalInfoWithLinkAsync(caller.AccountId, caller.ForWorkspaceId);
        if (info == null)
        {
            return ApiResponseFactory.Create<PersonalAddressResponse>(ResponseErrorCode.InternalServerError, "Failed to add address, No personal info");
        }

        // IsDefault is true only when the loaded record has no addresses yet, so the first address
        // becomes the default: with 0 loaded addresses it is true, with 2 it is false.
        var newAddress = new PersonalAddressEntity
        {
            Id = Guid.NewGuid().ToString(),
            PersonalInfoId = info.Id,
            Address = address,
            FullName = fullName,
            Country = country,
            State = state,
            City = city,
            PostalCode = postalCode,
            IsDefault = info.Addresses.Count == 0,
            CreatedAt = DateTime.UtcNow,
            UpdatedAt = DateTime.UtcNow
        };

        bool result = await _apiPersonalInfoRepository.CreateAddressAsync(newAddress);
        if (!result)
        {
            return ApiResponseFactory.Create<PersonalAddressResponse>(ResponseErrorCode.InternalServerError, "Failed to add address");
        }

        // Mapped from the entity built here, so the response shows exactly the values passed to
        // CreateAddressAsync.
        var response = _mapper.MapFromModel<PersonalAddressResponse, PersonalAddressEntity>(newAddress);
        return ApiResponseFactory.Create(ResponseErrorCode.NoError, response);
    }

    
    public async Task<IApiListResponse<PersonalAddressResponse>> GetAddressesAsync(PersonalInfoCallerIdentity caller)
    {
        var info = await _apiPersonalInfoRepository.GetPersonalInfoWithLinkAsync(caller.AccountId, caller.ForWorkspaceId);
        if (info == null)
        {
            return ApiResponseFactory.CreateListResponse<PersonalAddressResponse>(ResponseErrorCode.ResourceNotFound, "Personal info not found");
        }

        // A record with no addresses yields NoError and an empty list, unlike a missing record,
        // which gives ResourceNotFound.
        var response = _mapper.MapManyFromModels<PersonalAddressResponse, PersonalAddressEntity>(info.Addresses);
        return ApiResponseFactory.CreateListResponse(ResponseErrorCode.NoError, response);
    }


    public async Task<IApiResponse<PersonalAddressResponse>> UpdateAddressAsync(PersonalInfoCallerIdentity caller, string addressId, string address, string fullName, string country, string state, string city, string postalCode)
    {
        // Same location check as AddAddressAsync, applied to the new values before the address is
        // looked up.
        if (!IsValidCountryStateCity(country, state, city, caller.ProjectName, caller.ForWorkspaceId))
        {
            return ApiResponseFactory.Create<PersonalAddressResponse>(ResponseErrorCode.InternalServerError, "Invalid country, state or city for workspace");
        }

        var info = await _apiPersonalInfoRepository.GetPersonalInfoWithLinkAsync(caller.AccountId, caller.ForWorkspaceId);
        if (info == null)    
        {
            return ApiResponseFactory.Create<PersonalAddressResponse>(ResponseErrorCode.InternalServerError, "Failed to add address, No personal info");
        }

        // Searching only the caller's loaded addresses means an ID from another record gives
        // "Address not found" and never reaches the repository.
        var existingAddress = info.Addresses.FirstOrDefault(a => a.Id == addressId);

        if (existingAddress == null)
        {
            return ApiResponseFactory.Create<PersonalAddressResponse>(ResponseErrorCode.InternalServerError, "Address not found");
        }

        // IsDefault, CreatedAt and UpdatedAt are left as loaded; only the address fields are
        // overwritten.
        existingAddress.Address = address;
        existingAddress.FullName = fullName;
        existingAddress.Country = country;
        existingAddress.State = state;
        existingAddress.City = city;
        existingAddress.PostalCode = postalCode;

        bool result = await _apiPersonalInfoRepository.UpdateAddressAsync(existingAddress);
        if (!result)
        {
            return ApiResponseFactory.Create<PersonalAddressResponse>(ResponseErrorCode.InternalServerError, "Failed to update address");
        }

        var response = _mapper.MapFromModel<PersonalAddressResponse, PersonalAddressEntity>(existingAddress);
        return ApiResponseFactory.Create(ResponseErrorCode.NoError, response);
    }


    public async Task<IApiResponseMessage> DeleteAddressAsync(PersonalInfoCallerIdentity caller, string addressId)
    {
        var info = await _apiPersonalInfoRepository.GetPersonalInfoWithLinkAsync(caller.AccountId, caller.ForWorkspaceId);
        if (info == null)
        {
            return ApiResponseFactory.Create(ResponseErrorCode.InternalServerError, "Failed to delete address, No personal info");
        }

        // An ID not among the caller's addresses is treated as already gone: nothing is deleted
        // and the result is still NoError.
        var address = info.Addresses.FirstOrDefault(a => a.Id == addressId);
        if (address != null)
        {
            if (!await _apiPersonalInfoRepository.DeleteAddressAsync(addressId))
            {
                return ApiResponseFactory.Create(ResponseErrorCode.InternalServerError, "Failed to delete address");
            }
        }

        return ApiResponseFactory.Create(ResponseErrorCode.NoError);
    }


    /// <summary>Phones</summary>
    public async Task<IApiResponse<PersonalPhoneResponse>> AddPhoneAsync(PersonalInfoCallerIdentity caller, string phoneNumber)
    {
        var info = await _apiPersonalInfoRepository.GetPersonalInfoWithLinkAsync(caller.AccountId, caller.ForWorkspaceId);
        if (info == null)
        {
            return ApiResponseFactory.Create<PersonalPhoneResponse>(ResponseErrorCode.InternalServerError, "Failed to add phone, No personal info");
        }

        // As with addresses, the first phone on a record becomes the default, because IsDefault is
        // true only when the loaded Phones list is empty.
        var newPhone = new PersonalPhoneEntity
        {
            Id = Guid.NewGuid().ToString(),
            PersonalInfoId = info.Id,
            PhoneNumber = phoneNumber,
            IsDefault = info.Phones.Count == 0,
            CreatedAt = DateTime.UtcNow,
            UpdatedAt = DateTime.UtcNow
        };

        bool result = await _apiPersonalInfoRepository.CreatePhoneAsync(newPhone);
        if (!result)
        {
            return ApiResponseFactory.Create<PersonalPhoneResponse>(ResponseErrorCode.InternalServerError, "Failed to add phone");
        }

        // Mapped from the in-memory entity, so the response carries the generated ID and the
        // computed IsDefault.
        var response = _mapper.MapFromModel<PersonalPhoneResponse, PersonalPhoneEntity>(newPhone);
        return ApiResponseFactory.Create(ResponseErrorCode.NoError, response);
    }


    public async Task<IApiListResponse<PersonalPhoneResponse>> GetPhonesAsync(PersonalInfoCallerIdentity caller)
    {
        var info = await _apiPersonalInfoRepository.GetPersonalInfoWithLinkAsync(caller.AccountId, caller.ForWorkspaceId);
        if (info == null)
        {
            return ApiResponseFactory.CreateListResponse<PersonalPhoneResponse>(ResponseErrorCode.ResourceNotFound, "Personal info not found");
        }

        // A record with no phones yields NoError and an empty list.
        var response = _mapper.MapManyFromModels<PersonalPhoneResponse, PersonalPhoneEntity>(info.Phones);
        return ApiResponseFactory.CreateListResponse(ResponseErrorCode.NoError, response);
    }


    public async Task<IApiResponse<PersonalPhoneResponse>> UpdatePhoneAsync(PersonalInfoCallerIdentity caller, string phoneId, string phoneNumber)
    {
        var info = await _apiPersonalInfoRepository.GetPersonalInfoWithLinkAsync(caller.AccountId, caller.ForWorkspaceId);
        if (info == null)
        {
            return ApiResponseFactory.Create<PersonalPhoneResponse>(ResponseErrorCode.ResourceNotFound, "Personal info not found");
        }

        // Scoped to the caller's own phones, as with address updates; a foreign ID gives "Phone
        // not found".
        var existingPhone = info.Phones.FirstOrDefault(p => p.Id == phoneId);

        if (existingPhone == null)
        {
            return ApiResponseFactory.Create<PersonalPhoneResponse>(ResponseErrorCode.InternalServerError, "Phone not found");
        }

        // Only the number changes; the default flag and timestamps keep their loaded values.
        existingPhone.PhoneNumber = phoneNumber;

        bool result = await _apiPersonalInfoRepository.UpdatePhoneAsync(existingPhone);
        if (!result)
        {
            return ApiResponseFactory.Create<PersonalPhoneResponse>(ResponseErrorCode.InternalServerError, "Failed to update phone");
        }

        var response = _mapper.MapFromModel<PersonalPhoneResponse, PersonalPhoneEntity>(existingPhone);
        return ApiResponseFactory.Create(ResponseErrorCode.NoError, response);
    }


    public async Task<IApiResponseMessage> DeletePhoneAsync(PersonalInfoCallerIdentity caller, string phoneId)
    {
        var info = await _apiPersonalInfoRepository.GetPersonalInfoWithLinkAsync(caller.AccountId, caller.ForWorkspaceId);
        if (info == null)
        {
            return ApiResponseFactory.CreateListResponse<PersonalPhoneResponse>(ResponseErrorCode.ResourceNotFound, "Personal info not found");
        }

        // A phone ID missing from the caller's record is not an error; the repository is called
        // only for a phone found there.
        var phone = info.Phones.FirstOrDefault(p => p.Id == phoneId);
        if (phone != null)
        {
            if (!await _apiPersonalInfoRepository.DeletePhoneAsync(phoneId))
            {
                return ApiResponseFactory.Create(ResponseErrorCode.InternalServerError, "Failed to delete phone");
            }
        }

        return ApiResponseFactory.Create(ResponseErrorCode.NoError);
    }


    /// <summary>
    /// The address ID must be one of the caller's loaded addresses before the repository call
    /// clears the old default, so an unknown or foreign ID changes nothing.
    /// </summary>
    public async Task<IApiResponseMessage> SetDefaultAddressAsync(PersonalInfoCallerIdentity caller, string addressId)
    {
        var info = await _apiPersonalInfoRepository.GetPersonalInfoWithLinkAsync(caller.AccountId, caller.ForWorkspaceId);
        if (info == null)
        {
            return ApiResponseFactory.Create(ResponseErrorCode.InternalServerError, "Failed to set default address, No personal info");
        }

        // The && short-circuits, so both an unknown ID and a false repository result end in the
        // same error message.
        bool success = info.Addresses.Any(a => a.Id == addressId) && await _apiPersonalInfoRepository.SetDefaultAddressAsync(info.Id, addressId);
        if (!success)
        {
            return ApiResponseFactory.Create(ResponseErrorCode.InternalServerError, "Failed to set default address");
        }

        return ApiResponseFactory.Create(ResponseErrorCode.NoError);
    }


    /// <summary>
    /// The phone ID must be one of the caller's loaded phones before the repository call clears
    /// the old default, so an unknown or foreign ID changes nothing.
    /// </summary>
    public async Task<IApiResponseMessage> SetDefaultPhoneAsync(PersonalInfoCallerIdentity caller, string phoneId)
    {
        var info = await _apiPersonalInfoRepository.GetPersonalInfoWithLinkAsync(caller.AccountId, caller.ForWorkspaceId);
        if (info == null)
        {
            return ApiResponseFactory.Create(ResponseErrorCode.InternalServerError, "Failed to set default phone, No personal info");
        }

        // Same short-circuit as for addresses: a phone ID outside the loaded record never reaches
        // SetDefaultPhoneAsync.
        bool success = info.Phones.Any(p => p.Id == phoneId) && await _apiPersonalInfoRepository.SetDefaultPhoneAsync(info.Id, phoneId);
        if (!success)
        {
            return ApiResponseFactory.Create(ResponseErrorCode.InternalServerError, "Failed to set default phone");
        }

        return ApiResponseFactory.Create(ResponseErrorCode.NoError);
    }

}
