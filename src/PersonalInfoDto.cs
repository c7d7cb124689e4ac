/*
 * Request and response shapes for personal info and phones. Responses extend BaseApiResponseDto,
 * and the phone requests carry just the number.
 */
using Jalvavik.Api.Core.Abstract;

namespace Jalvavik.Api.PersonalInfo
{
    public class PersonalPhoneResponse : BaseApiResponseDto
    {
        public required string Id { get; set; }
        public required string PersonalInfoId { get; set; }

        public required string PhoneNumber { get; set; }
        public required bool IsDefault { get; set; }
    }

    public sealed class AddPhoneRequest
    {
        /// <summary>
        /// The DataAnnotations attribute also rejects null or empty strings during model
        /// validation, while the required keyword only forces the property to be set when the
        /// object is built.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required]
        public required string PhoneNumber { get; set; }
    }

    public sealed class UpdatePhoneRequest
    {
        [System.ComponentModel.DataAnnotations.Required]
        public required string PhoneNumber { get; set; }
    }

    public class PersonalInfoResponse : BaseApiResponseDto
    {
        public required string Id { get; set; }
        public required string AccountId { get; set; }
        public required string WorkspaceId { get; set; }

        public required string FirstName { get; set; }
        public required string LastName { get; set; }

        /// <summary>
        /// Filled from the deduplicated address and phone lists of the loaded entity, so each
        /// linked row appears once.
        /// </summary>
        public required IList<PersonalAddressResponse> Addresses { get; set; }
        public required IList<PersonalPhoneResponse> Phones { get; set; }
    }
}
