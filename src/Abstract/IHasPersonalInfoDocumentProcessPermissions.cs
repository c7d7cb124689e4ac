/*
 * Exposes three permission names as strings: process access, admin, and delete.
 */
namespace Jalvavik.Api.PersonalInfo.Abstract;

public interface IHasPersonalInfoDocumentProcessPermissions
{
    string PersonalInfoDocumentProcess { get; }
    string AdminPersonalInfoDocumentProcess { get; }
    string DeletePersonalInfoDocumentProcess { get; }
}
