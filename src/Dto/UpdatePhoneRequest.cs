/*
 * Request body holding the replacement phone number, validated as required.
 */
using System.ComponentModel.DataAnnotations;

namespace Jalvavik.Api.PersonalInfo.Dto;

public sealed class UpdatePhoneRequest
{
    [Required] public required string PhoneNumber { get; set; }
}
