/*
 * Offers operations on a person's info, addresses and phones, wrapped in API response types. Most
 * calls are scoped by a PersonalInfoCallerIdentity. Reading and deleting a record can also go by
 * info id, and CreateOrUpdatePersonalInfoAsync both creates and updates the caller's first and
 * last name.
 */
using System.Threading.Tasks;
using Jalvavik.Api.Core.Response;
using Jalvavik.Api.PersonalInfo.Dto;

namespace Jalvavik.Api.PersonalInfo.Services;

public interface IApiPersonalInfoService
{
    Task<IApiResponse<PersonalInfoResponse>> GetPersonalInfoAsync(string infoId);
    Task<IApiResponse<PersonalInfoResponse>> GetPersonalInfoAsync(PersonalInfoCallerIdentity caller);
    Task<IApiResponse<PersonalInfoResponse>> CreateOrUpdatePersonalInfoAsync(PersonalInfoCallerIdentity caller, string firstName, string lastName);
    Task<IApiResponseMessage> DeletePersonalInfoAsync(string infoId);

    /// <summary>
    /// Takes each address part as a separate string and returns the stored address;
    /// UpdateAddressAsync takes the same parts plus the address id.
    /// </summary>
    Task<IApiResponse<PersonalAddressResponse>> AddAddressAsync(PersonalInfoCallerIdentity caller, string address, string fullName, string country, string state, string city, string postalCode);
    Task<IApiListResponse<PersonalAddressResponse>> GetAddressesAsync(PersonalInfoCallerIdentity caller);
    Task<IApiResponse<PersonalAddressResponse>> UpdateAddressAsync(PersonalInfoCallerIdentity caller, string addressId, string address, string fullName, string country, string state, string city, string postalCode);
    Task<IApiResponseMessage> DeleteAddressAsync(PersonalInfoCallerIdentity caller, string addressId);
    /// <summary>
    /// Works on the caller's record, taking only the address id; SetDefaultPhoneAsync does the same
    /// for phones.
    /// </summary>
    Task<IApiResponseMessage> SetDefaultAddressAsync(PersonalInfoCallerIdentity caller, string addressId);

    /// <summary>
    /// Takes the phone number as a plain string and returns the stored phone.
    /// </summary>
    Task<IApiResponse<PersonalPhoneResponse>> AddPhoneAsync(PersonalInfoCallerIdentity caller, string phoneNumber);
    Task<IApiListResponse<PersonalPhoneResponse>> GetPhonesAsync(PersonalInfoCallerIdentity caller);
    Task<IApiResponse<PersonalPhoneResponse>> UpdatePhoneAsync(PersonalInfoCallerIdentity caller, string phoneId, string phoneNumber);
    Task<IApiResponseMessage> DeletePhoneAsync(PersonalInfoCallerIdentity caller, string phoneId);
    Task<IApiResponseMessage> SetDefaultPhoneAsync(PersonalInfoCallerIdentity caller, string phoneId);
}
