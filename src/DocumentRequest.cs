/*
 * Submission for one document: its number, optional primary and secondary files, and field values.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Http;

namespace Jalvavik.Api.PersonalInfo;

public sealed class DocumentRequest
{
    [Required]
    public int DocumentNumber { get; set; }
    public IFormFile? File { get; set; }
    public IFormFile? SecondaryFile { get; set; }
    public required IList<DocumentContentFieldsRequest> ContentFields { get; set; }
}
