/*
 * Internal storage for personal info with its addresses and phones. Reads return the record with
 * its linked data, or null when nothing matches. Writes report success as a boolean. The default
 * address and phone are set through the personal-info id together with the child id.
 */
namespace Jalvavik.Api.PersonalInfo
{
    internal interface IApiPersonalInfoRepository
    {
        Task<PersonalInfoWithLinksEntity?> GetPersonalInfoAsync(string infoId);
        Task<PersonalInfoWithLinksEntity?> GetPersonalInfoWithLinkAsync(string accountId, string workspaceId);
        Task<bool> CreatePersonalInfoAsync(PersonalInfoEntity personalInfo);
        Task<bool> UpdatePersonalInfoAsync(PersonalInfoEntity personalInfo);
        Task<bool> DeletePersonalInfoAsync(string id);
        Task<bool> UpdateAddressAsync(PersonalAddressEntity address);
        Task<bool> CreateAddressAsync(PersonalAddressEntity address);
        Task<bool> DeleteAddressAsync(string id);
        Task<bool> SetDefaultAddressAsync(string personalInfoId, string addressId);

        Task<bool> CreatePhoneAsync(PersonalPhoneEntity phone);
        Task<bool> UpdatePhoneAsync(PersonalPhoneEntity phone);
        Task<bool> DeletePhoneAsync(string id);
        Task<bool> SetDefaultPhoneAsync(string personalInfoId, string phoneId);
    }
}
