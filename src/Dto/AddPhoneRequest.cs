/*
 * Request body holding the one phone number to add, validated as required.
 */
using System.ComponentModel.DataAnnotations;

namespace Jalvavik.Api.PersonalInfo.Dto;

public sealed class AddPhoneRequest
{
    [Required] public required string PhoneNumber { get; set; }
}
