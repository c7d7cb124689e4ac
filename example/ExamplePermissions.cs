using Jalvavik.Api.Auth.Identity.Abstract;
using Jalvavik.Api.PersonalInfo.Abstract;

namespace Jalvavik.Example;

/// <summary>
/// The permission values an account must hold for each of the module's permission names.
/// </summary>
public class ExamplePermissions : BaseApiPermissions, IHasPersonalInfoDocumentProcessPermissions
{
    public string PersonalInfoDocumentProcess => "personalinfo.use";
    public string AdminPersonalInfoDocumentProcess => "personalinfo.admin";
    public string DeletePersonalInfoDocumentProcess => "personalinfo.delete";
}
