/*
 * Submitted value for one content field, matched by ContentNumber.
 */
namespace Jalvavik.Api.PersonalInfo.Dto;

public sealed class DocumentContentFieldsRequest
{
    public required int ContentNumber { get; set; }
    public string? Value { get; set; }
}
