/*
 * Stores a personal info record together with its addresses and phones. The record can be read by
 * its own id or by account and workspace, and both reads return the record with its links.
 */
using System.Threading.Tasks;
using Jalvavik.Api.PersonalInfo.Entity;

namespace Jalvavik.Api.PersonalInfo.Repository;

internal interface IApiPersonalInfoRepository
{
    Task<PersonalInfoWithLinksEntity> GetPersonalInfoAsync(string infoId);
    Task<PersonalInfoWithLinksEntity> GetPersonalInfoWithLinkAsync(string accountId, string workspaceId);
    Task<bool> CreatePersonalInfoAsync(PersonalInfoEntity personalInfo);
    Task<bool> UpdatePersonalInfoAsync(PersonalInfoEntity personalInfo);
    Task<bool> DeletePersonalInfoAsync(string id);

    Task<bool> CreateAddressAsync(PersonalAddressEntity address);
    Task<bool> UpdateAddressAsync(PersonalAddressEntity address);
    Task<bool> DeleteAddressAsync(string addressId);
    /// <summary>
    /// Takes the owning personal info id with the address id, so the default is chosen within one
    /// record; SetDefaultPhoneAsync works the same way for phones.
    /// </summary>
    Task<bool> SetDefaultAddressAsync(string personalInfoId, string addressId);

    Task<bool> CreatePhoneAsync(PersonalPhoneEntity phone);
    Task<bool> UpdatePhoneAsync(PersonalPhoneEntity phone);
    Task<bool> DeletePhoneAsync(string phoneId);
    Task<bool> SetDefaultPhoneAsync(string personalInfoId, string phoneId);
}
