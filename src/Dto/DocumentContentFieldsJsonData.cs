/*
 * Stored form of one content field, with its type as text and a nullable value.
 */
namespace Jalvavik.Api.PersonalInfo.Dto;

public sealed class DocumentContentFieldsJsonData
{
    public required int ContentNumber { get; set; }
    public required string Type { get; set; }
    public required string? Value { get; set; }
}
