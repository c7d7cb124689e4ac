/*
 * Extends the personal info record with its address and phone lists, both empty by default.
 */
namespace Jalvavik.Api.PersonalInfo.Entity;

internal class PersonalInfoWithLinksEntity : PersonalInfoEntity
{
    public List<PersonalAddressEntity> Addresses { get; set; } = [];
    public List<PersonalPhoneEntity> Phones { get; set; } = [];
}
