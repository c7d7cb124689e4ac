using System.Collections.Generic;

namespace Jalvavik.Api.PersonalInfo;

/// <summary>
/// Entity class representing a PersonalInfo record with linked addresses and phones.
/// </summary>
class PersonalInfoWithLinksEntity : PersonalInfoEntity
{
    /// <summary>
    /// Gets or sets the list of personal addresses linked to this personal info.
    /// </summary>
    public List<PersonalAddressEntity> Addresses { get; set; } = [];

    /// <summary>
    /// Gets or sets the list of personal phones linked to this personal info.
    /// </summary>
    public List<PersonalPhoneEntity> Phones { get; set; } = [];
}
