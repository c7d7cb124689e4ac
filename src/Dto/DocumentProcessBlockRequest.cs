/*
 * Request body carrying the note saved when a document process is blocked.
 */
using System.ComponentModel.DataAnnotations;

namespace Jalvavik.Api.PersonalInfo.Dto;

public sealed class DocumentProcessBlockRequest
{
    [Required] public string BlockedNote { get; set; } = default!;
}
