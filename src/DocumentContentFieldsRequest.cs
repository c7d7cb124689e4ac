/*
 * One submitted field value, matched to a field by its content number.
 */
namespace Jalvavik.Api.PersonalInfo;

public sealed class DocumentContentFieldsRequest
{
    public required int ContentNumber { get; set; }
    public required string Value { get; set; }
}
