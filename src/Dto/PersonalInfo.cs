using Jalvavik.Api.Core.Abstract;
using Jalvavik.Api.Data;
namespace Jalvavik.Api.PersonalInfo.Dto;

/// <summary>
/// The country list with nested states and cities, as offered to clients.
/// </summary>
public class PersonalInfoCountryResponse : BaseApiResponseDto
{
    public required IList<CountryResponse> Countries { get; set; }
}

public class PersonalInfoResponse : BaseApiResponseDto
{
    public required string Id { get; set; }
    public required string AccountId { get; set; }
    public required string WorkspaceId { get; set; }
    public required string FirstName { get; set; }
    public required string LastName { get; set; }
    public required IList<PersonalAddressResponse> Addresses { get; set; }
    public required IList<PersonalPhoneResponse> Phones { get; set; }
}

public class PersonalPhoneResponse : BaseApiResponseDto
{
    public required string Id { get; set; }
    public required string PersonalInfoId { get; set; }
    public required string PhoneNumber { get; set; }
    public required bool IsDefault { get; set; }
}

/// <summary>
/// ForWorkspaceId is the workspace being acted on, which need not be the caller's own.
/// </summary>
public sealed class PersonalInfoCallerIdentity
{
    public required string ProjectId { get; set; }
    public required string ProjectName { get; set; }
    public required string AccountId { get; set; }
    public required string ForWorkspaceId { get; set; }
}
