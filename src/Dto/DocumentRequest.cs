/*
 * Submission of one document by number, with optional primary and secondary uploads and the field
 * values to save.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Http;
namespace Jalvavik.Api.PersonalInfo.Dto;

public sealed class DocumentRequest
{
    [Required] public int DocumentNumber { get; set; }
    public IFormFile? File { get; set; }
    public IFormFile? SecondaryFile { get; set; }
    public required IList<DocumentContentFieldsRequest> ContentFields { get; set; }
}
