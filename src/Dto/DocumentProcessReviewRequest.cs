/*
 * Request body for reviewing a document process: a required status and an optional free-text note.
 */
using Jalvavik.Api.PersonalInfo.Abstract;
using System.ComponentModel.DataAnnotations;

namespace Jalvavik.Api.PersonalInfo.Dto;

public sealed class DocumentProcessReviewRequest
{
    [Required]
    public ApiPersonalInfoDocumentProcessStatus Status { get; set; }
    public string? Note { get; set; }
}
