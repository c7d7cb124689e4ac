/*
 * Request body for reviewing a whole document process: the new status and an optional note.
 */
using System.ComponentModel.DataAnnotations;

namespace Jalvavik.Api.PersonalInfo;

public sealed class DocumentProcessReviewRequest
{
    [Required]
    public ApiPersonalInfoDocumentProcessStatus Status { get; set; }
    public string? Note { get; set; }
}
