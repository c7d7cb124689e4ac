/*
 * Review decision for one document by number: the status to set and an optional note.
 */
using System.ComponentModel.DataAnnotations;
using Jalvavik.Api.PersonalInfo.Abstract;

namespace Jalvavik.Api.PersonalInfo.Dto;

public sealed class DocumentReviewRequest
{
    [Required] public int DocumentNumber { get; set; }
    [Required] public ApiPersonalInfoDocumentStatus Status { get; set; }
    public string? Note { get; set; }
}
