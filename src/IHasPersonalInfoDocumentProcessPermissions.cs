/*
 * Permission names a permissions type exposes for the document-process endpoints.
 */
namespace Jalvavik.Api.PersonalInfo
{
    public interface IHasPersonalInfoDocumentProcessPermissions
    {
        string PersonalInfoDocumentProcess { get; }
        string AdminPersonalInfoDocumentProcess { get; }
    }
}
