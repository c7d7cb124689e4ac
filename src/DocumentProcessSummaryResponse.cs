/*
 * Short description of a process type, with its translated title and description.
 */
using Jalvavik.Api.Core.Abstract;

namespace Jalvavik.Api.PersonalInfo;

public sealed class DocumentProcessSummaryResponse : BaseApiResponseDto
{
    public required string ProcessTitle { get; set; }
    public required string ProcessDescription { get; set; }
    public required ApiPersonalInfoDocumentProcessType ProcessType { get; set; }
}
