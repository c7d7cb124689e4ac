/*
 * Pairs a process template with the caller identity it is resolved for; both are set once at
 * initialisation.
 */
namespace Jalvavik.Api.PersonalInfo.Dto;

internal sealed class DocumentProcessTemplateContext
{
    public required ApiPersonalInfoDocumentProcessTemplate Template { get; init; }
    public required PersonalInfoCallerIdentity Caller { get; init; }
}
