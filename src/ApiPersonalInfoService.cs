/*
 * Reads and changes the personal info that one account keeps in one workspace: its first and last
 * name, plus its linked addresses and phones. The method that looks a record up by its own id has
 * no workspace or account check. Every other public method first checks the workspace id against
 * the current configurator, then loads the record with its links through
 * GetPersonalInfoWithLinkAsync, and only then asks the repository to change anything. Repository
 * failures come back as Failed or FailedToRetrieveData responses. The one exception is a failed
 * change trace after a name create or update, which throws ApiFailedException.
 */
using Jalvavik.Api.Auth.Identity;
using Jalvavik.Api.Core.Account;
using Jalvavik.Api.Core.Enums;
using Jalvavik.Api.Core.Exceptions;
using Jalvavik.Api.Core.Response;
using Jalvavik.Api.Core.Response.Factory;
using Jalvavik.Core.Mapper;
using Jalvavik.Core.Utils;

namespace Jalvavik.Api.PersonalInfo
{
    internal sealed class ApiPersonalInfoService : IApiPersonalInfoService
    {
        private readonly IApiPersonalInfoRepository _apiPersonalInfoRepository;
        private readonly IApiPersonalInfoChangesRepository _apiPersonalInfoChangesRepository;
        private readonly ITypeMapper _mapper;
        private readonly ServiceConfiguratorProvider<ISupportPersonalInfoConfigurator> _configuratorProvider;

        /// <summary>
        /// GetInstance is called on every read of this property, so each validation uses whatever
        /// configurator the provider returns at that moment.
        /// </summary>
        private ISupportPersonalInfoConfigurator Configurator => _configuratorProvider.GetInstance();

        public ApiPersonalInfoService(
            IApiPersonalInfoRepository apiPersonalInfoRepository,
            IApiPersonalInfoChangesRepository apiPersonalInfoChangesRepository,
            ITypeMapper mapper,
            ServiceConfiguratorProvider<ISupportPersonalInfoConfigurator> configuratorProvider)
        {
            _apiPersonalInfoRepository = apiPersonalInfoRepository;
            _apiPersonalInfoChangesRepository = apiPersonalInfoChangesRepository;
            _mapper = mapper;
            _configuratorProvider = configuratorProvider;
        }

        public async Task<IApiResponse<PersonalInfoResponse>> GetPersonalInfoAsync(string accountId, string workspaceId)
        {
            // The workspace check runs before any repository call, so a read by account always
            // goes through the current configurator's workspace rules first.
            WorkspaceRequiredValidator.ValidateRequiredWorkspaceId(Configurator, workspaceId);

            var entity = await _apiPersonalInfoRepository.GetPersonalInfoWithLinkAsync(accountId, workspaceId);
            // A null result means no record exists for this account and workspace pair. It is
            // reported as FailedToRetrieveData rather than Failed.
            if (entity == null)
            {
                return ApiResponseFactory.Create<PersonalInfoResponse>(ResponseErrorCode.FailedToRetrieveData);
            }

            var response = _mapper.MapFromModel<PersonalInfoResponse, PersonalInfoWithLinksEntity>(entity);
            return ApiResponseFactory.Create(ResponseErrorCode.Success, response);
        }

        /// <summary>
        /// This overload looks a record up by its id alone. It skips the workspace validation and
        /// does not compare the record to any account, so any existing id is returned.
        /// </summary>
        public async Task<IApiResponse<PersonalInfoResponse>> GetPersonalInfoAsync(string infoId)
        {
            var entity = await _apiPersonalInfoRepository.GetPersonalInfoAsync(infoId);
            if (entity == null)
            {
                return ApiResponseFactory.Create<PersonalInfoResponse>(ResponseErrorCode.FailedToRetrieveData);
            }

            var response = _mapper.MapFromModel<PersonalInfoResponse, PersonalInfoWithLinksEntity>(entity);
            return ApiResponseFactory.Create(ResponseErrorCode.Success, response);
        }

        /// <summary>
        /// Records a change entry linked as Info for the given record id. When the repository
        /// reports false, this throws instead of returning a response, so the create or update it
        /// follows has already been stored when the exception leaves the caller.
        /// </summary>
        private async Task TraceInfoChangeAsync(string infoId, ApiPersonalInfoChangeType changeType)
        {
            if (!await _apiPersonalInfoChangesRepository.TraceAsync(changeType, ApiPersonalInfoLinkedType.Info, infoId))
            {
                throw new ApiFailedException("Failed to trace process change");
            }
        }

        public async Task<IApiResponse<PersonalInfoResponse>> CreateOrUpdatePersonalInfoAsync(string accountId, string workspaceId, string firstName, string lastName)
        {
            WorkspaceRequiredValidator.ValidateRequiredWorkspaceId(Configurator, workspaceId);

            // Whether a record exists for this account and workspace decides the branch. For
            // example, the first call for a pair creates the record, and a second call with new
            // names updates that same record.
            var existing = await _apiPersonalInfoRepository.GetPersonalInfoWithLinkAsync(accountId, workspaceId);

            if (existing == null)
            {
                // The id is a new Guid in string form. CreatedAt and UpdatedAt come from two
                // separate UtcNow reads, so they can differ by a few ticks.
                var entity = new PersonalInfoEntity
                {
                    Id = Guid.NewGuid().ToString(),
                    AccountId = accountId,
                    WorkspaceId = workspaceId,
                    FirstName = firstName,
                    LastName = lastName,
                    CreatedAt = DateTime.UtcNow,
                    UpdatedAt = DateTime.UtcNow
                };

                if (!await _apiPersonalInfoRepository.CreatePersonalInfoAsync(entity))
                {
                    return ApiResponseFactory.Create<PersonalInfoResponse>(ResponseErrorCode.Failed, "Failed to create personal info");
                }

                // Tracing happens only after the insert succeeded; a failed insert returns early
                // and writes no change entry.
                await TraceInfoChangeAsync(entity.Id, ApiPersonalInfoChangeType.InfoCreated);
            }
            else
            {
                // The loaded entity is changed in place, so its Id and CreatedAt are kept and only
                // the names and UpdatedAt are overwritten.
                existing.FirstName = firstName;
                existing.LastName = lastName;
                existing.UpdatedAt = DateTime.UtcNow;

                if (!await _apiPersonalInfoRepository.UpdatePersonalInfoAsync(existing))
                {
                    return ApiResponseFactory.Create<PersonalInfoResponse>(ResponseErrorCode.Failed, "Failed to update personal info");
                }

                await TraceInfoChangeAsync(existing.Id, ApiPersonalInfoChangeType.InfoUpdated);
            }

            // The record is read again instead of mapping the entity held in memory, so the
            // response carries the linked addresses and phones as stored. If this read returns
            // null, the write and its trace have already happened even though the response says
            // Failed.
            var updated = await _apiPersonalInfoRepository.GetPersonalInfoWithLinkAsync(accountId, workspaceId);
            if (updated == null)
            {
                return ApiResponseFactory.Create<PersonalInfoResponse>(ResponseErrorCode.Failed, "Failed to retrieve updated personal info");
            }

            var response = _mapper.MapFromModel<PersonalInfoResponse, PersonalInfoWithLinksEntity>(updated);
            return ApiResponseFactory.Create(ResponseErrorCode.Success, response);
        }

        public async Task<IApiResponseMessage> AddAddressAsync(string accountId, string workspaceId, string address, string country, string city, string postalCode)
        {
            WorkspaceRequiredValidator.ValidateRequiredWorkspaceId(Configurator, workspaceId);

            var info = await _apiPersonalInfoRepository.GetPersonalInfoWithLinkAsync(accountId, workspaceId);
            if (info == null)
            {
                return ApiResponseFactory.Create(ResponseErrorCode.Failed, "Failed to add address, No personal info");
            }

            // The new address becomes the default only when the record has no addresses yet. For
            // example, with zero existing addresses IsDefault is true, and with two existing
            // addresses it is false.
            var entity = new PersonalAddressEntity
            {
                Id = Guid.NewGuid().ToString(),
                PersonalInfoId = info.Id,
                Address = address,
                Country = country,
                City = city,
                PostalCode = postalCode,
                IsDefault = info.Addresses.Count == 0,
                CreatedAt = DateTime.UtcNow,
                UpdatedAt = DateTime.UtcNow
            };

            if (!await _apiPersonalInfoRepository.CreateAddressAsync(entity))
            {
                return ApiResponseFactory.Create(ResponseErrorCode.Failed, "Failed to add address");
            }

            // The null is cast to string so the compiler picks the Create overload that takes a
            // message; success carries no message text.
            return ApiResponseFactory.Create(ResponseErrorCode.Success, (string?)null);
        }

        public async Task<IApiResponseMessage> DeleteAddressAsync(string accountId, string workspaceId, string addressId)
        {
            WorkspaceRequiredValidator.ValidateRequiredWorkspaceId(Configurator, workspaceId);

            var info = await _apiPersonalInfoRepository.GetPersonalInfoWithLinkAsync(accountId, workspaceId);
            // The conditions short-circuit, so the repository delete runs only when the record
            // exists and the address id is among its own addresses. An address id from another
            // record fails without being deleted. All three failure causes return the same
            // message.
            if (info == null || !info.Addresses.Any(a => a.Id == addressId) || !await _apiPersonalInfoRepository.DeleteAddressAsync(addressId))
            {
                return ApiResponseFactory.Create(ResponseErrorCode.Failed, "Failed to delete address");
            }

            return ApiResponseFactory.Create(ResponseErrorCode.Success, (string?)null);
        }

        public async Task<IApiResponseMessage> AddPhoneAsync(string accountId, string workspaceId, string phoneNumber)
        {
            WorkspaceRequiredValidator.ValidateRequiredWorkspaceId(Configurator, workspaceId);

            var info = await _apiPersonalInfoRepository.GetPersonalInfoWithLinkAsync(accountId, workspaceId);
            if (info == null)
            {
                return ApiResponseFactory.Create(ResponseErrorCode.Failed, "Failed to add phone, No personal info");
            }

            // Phones follow the same default rule as addresses: only the first phone added to a
            // record gets IsDefault true.
            var entity = new PersonalPhoneEntity
            {
                Id = Guid.NewGuid().ToString(),
                PersonalInfoId = info.Id,
                PhoneNumber = phoneNumber,
                IsDefault = info.Phones.Count == 0,
                CreatedAt = DateTime.UtcNow,
                UpdatedAt = DateTime.UtcNow
            };

            if (!await _apiPersonalInfoRepository.CreatePhoneAsync(entity))
            {
                return ApiResponseFactory.Create(ResponseErrorCode.Failed, "Failed to add phone");
            }

            return ApiResponseFactory.Create(ResponseErrorCode.Success, (string?)null);
        }

        public async Task<IApiResponseMessage> DeletePhoneAsync(string accountId, string workspaceId, string phoneId)
        {
            WorkspaceRequiredValidator.ValidateRequiredWorkspaceId(Configurator, workspaceId);

            var info = await _apiPersonalInfoRepository.GetPersonalInfoWithLinkAsync(accountId, workspaceId);
            // As with addresses, the delete call is reached only when the phone id belongs to this
            // record's Phones. A missing record, a foreign id or a failed delete all produce the
            // same response.
            if (info == null || !info.Phones.Any(p => p.Id == phoneId) || !await _apiPersonalInfoRepository.DeletePhoneAsync(phoneId))
            {
                return ApiResponseFactory.Create(ResponseErrorCode.Failed, "Failed to delete phone");
            }

            return ApiResponseFactory.Create(ResponseErrorCode.Success, (string?)null);
        }

        public async Task<IApiResponseMessage> SetDefaultAddressAsync(string accountId, string workspaceId, string addressId)
        {
            WorkspaceRequiredValidator.ValidateRequiredWorkspaceId(Configurator, workspaceId);

            var info = await _apiPersonalInfoRepository.GetPersonalInfoWithLinkAsync(accountId, workspaceId);
            if (info == null)
            {
                // A missing record gets its own message here, separate from the failure when the
                // address is not found or the update fails.
                return ApiResponseFactory.Create(ResponseErrorCode.Failed, "Failed to set default address, No personal info");
            }

            // The ownership check runs on the loaded Addresses before the repository call. The
            // record id is passed together with the address id, so the repository gets both the
            // owner and the chosen address.
            if (!info.Addresses.Any(a => a.Id == addressId) || !await _apiPersonalInfoRepository.SetDefaultAddressAsync(info.Id, addressId))
            {
                return ApiResponseFactory.Create(ResponseErrorCode.Failed, "Failed to set default address");
            }

            return ApiResponseFactory.Create(ResponseErrorCode.Success, (string?)null);
        }

        public async Task<IApiResponseMessage> SetDefaultPhoneAsync(string accountId, string workspaceId, string phoneId)
        {
            WorkspaceRequiredValidator.ValidateRequiredWorkspaceId(Configurator, workspaceId);

            var info = await _apiPersonalInfoRepository.GetPersonalInfoWithLinkAsync(accountId, workspaceId);
            if (info == null)
            {
                return ApiResponseFactory.Create(ResponseErrorCode.Failed, "Failed to set default phone, No personal info");
            }

            // As for addresses, the phone must appear in this record's Phones before the
            // repository is asked to make it the default for info.Id.
            if (!info.Phones.Any(p => p.Id == phoneId) || !await _apiPersonalInfoRepository.SetDefaultPhoneAsync(info.Id, phoneId))
            {
                return ApiResponseFactory.Create(ResponseErrorCode.Failed, "Failed to set default phone");
            }

            return ApiResponseFactory.Create(ResponseErrorCode.Success, (string?)null);
        }
    }
}
