/*
 * Request and response shapes for a person's details: name, addresses and phones, plus the country
 * list used when picking locations. The create, add and update requests combine the required
 * modifier with the Required attribute. The first makes deserialization and object creation demand
 * the member. The second makes model validation reject null or empty strings.
 * PersonalInfoCallerIdentity is the caller record that DocumentProcessTemplateContext pairs with a
 * template.
 */
using Jalvavik.Api.Core.Abstract;
using Jalvavik.Api.Data;
namespace Jalvavik.Api.PersonalInfo.Dto;

/// <summary>
/// Wraps the country, state and city lists described in ApiPersonalInfoLocation.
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
    /// <summary>
    /// A person's addresses and phones are returned in full, each with its own Id and IsDefault
    /// flag.
    /// </summary>
    public required IList<PersonalAddressResponse> Addresses { get; set; }
    public required IList<PersonalPhoneResponse> Phones { get; set; }
}

public class PersonalAddressResponse : BaseApiResponseDto
{
    public required string Id { get; set; }
    public required string PersonalInfoId { get; set; }

    public required string Address { get; set; }
    public required string FullName { get; set; }
    public required string Country { get; set; }
    public required string State { get; set; }
    public required string City { get; set; }
    public required string PostalCode { get; set; }
    public required bool IsDefault { get; set; }
}

public class PersonalPhoneResponse : BaseApiResponseDto
{
    public required string Id { get; set; }
    public required string PersonalInfoId { get; set; }
    public required string PhoneNumber { get; set; }
    public required bool IsDefault { get; set; }
}

/// <summary>
/// Both names must be present and non-empty for the request to pass validation.
/// </summary>
public sealed class CreateOrUpdatePersonalInfoRequest
{
    [System.ComponentModel.DataAnnotations.Required]
    public required string FirstName { get; set; }
    [System.ComponentModel.DataAnnotations.Required]
    public required string LastName { get; set; }
}

/// <summary>
/// All six address parts are required and must be non-empty.
/// </summary>
public sealed class AddAddressRequest
{
    [System.ComponentModel.DataAnnotations.Required]
    public required string Address { get; set; }
    [System.ComponentModel.DataAnnotations.Required]
    public required string FullName { get; set; }
    [System.ComponentModel.DataAnnotations.Required]
    public required string Country { get; set; }
    [System.ComponentModel.DataAnnotations.Required]
    public required string State { get; set; }
    [System.ComponentModel.DataAnnotations.Required]
    public required string City { get; set; }
    [System.ComponentModel.DataAnnotations.Required]
    public required string PostalCode { get; set; }
}

/// <summary>
/// Same fields as AddAddressRequest. Keep them in step with the UPDATE statement, which writes
/// exactly these six columns.
/// </summary>
public sealed class UpdateAddressRequest
{
    [System.ComponentModel.DataAnnotations.Required]
    public required string Address { get; set; }
    [System.ComponentModel.DataAnnotations.Required]
    public required string FullName { get; set; }
    [System.ComponentModel.DataAnnotations.Required]
    public required string Country { get; set; }
    [System.ComponentModel.DataAnnotations.Required]
    public required string State { get; set; }
    [System.ComponentModel.DataAnnotations.Required]
    public required string City { get; set; }
    [System.ComponentModel.DataAnnotations.Required]
    public required string PostalCode { get; set; }
}

/// <summary>
/// Identifies the project, the account and the target workspace for a request.
/// </summary>
public sealed class PersonalInfoCallerIdentity
{
    public required string ProjectId { get; set; }
    public required string ProjectName { get; set; }
    public required string AccountId { get; set; }
    public required string ForWorkspaceId { get; set; }
}
