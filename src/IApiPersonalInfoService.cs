/*
 * Public personal-info operations addressed by account and workspace, plus one lookup by info id.
 * Creating and updating share a single call that takes the first and last name. Addresses and
 * phones are added, deleted or made default by id, and those calls return only a message response.
 */
using Jalvavik.Api.Core.Response;

namespace Jalvavik.Api.PersonalInfo
{
    public interface IApiPersonalInfoService
    {
        Task<IApiResponse<PersonalInfoResponse>> GetPersonalInfoAsync(string infoId);
        Task<IApiResponse<PersonalInfoResponse>> GetPersonalInfoAsync(string accountId, string workspaceId);

        Task<IApiResponse<PersonalInfoResponse>> CreateOrUpdatePersonalInfoAsync(string accountId, string workspaceId,
            string firstName, string lastName);

        Task<IApiResponseMessage> AddAddressAsync(string accountId, string workspaceId, string address, string country, string city, string postalCode);
        Task<IApiResponseMessage> DeleteAddressAsync(string accountId, string workspaceId, string addressId);
        Task<IApiResponseMessage> SetDefaultAddressAsync(string accountId, string workspaceId, string addressId);
        Task<IApiResponseMessage> AddPhoneAsync(string accountId, string workspaceId, string phoneNumber);
        Task<IApiResponseMessage> DeletePhoneAsync(string accountId, string workspaceId, string phoneId);
        Task<IApiResponseMessage> SetDefaultPhoneAsync(string accountId, string workspaceId, string phoneId);
    }
}
