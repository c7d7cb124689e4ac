/*
 * Request body for reviewing one document: its number, the new status and an optional note.
 */
using System.ComponentModel.DataAnnotations;

namespace Jalvavik.Api.PersonalInfo;

public sealed class DocumentReviewRequest
{
    [Required]
    public int DocumentNumber { get; set; }

    [Required]
    public ApiPersonalInfoDocumentStatus Status { get; set; }
    public string? Note { get; set; }
}
