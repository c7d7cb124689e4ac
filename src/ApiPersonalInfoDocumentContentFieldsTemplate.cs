/*
 * Template for one data field inside a document, holding its number, label key, value type,
 * selectable options and whether the field may be left empty.
 */
namespace Jalvavik.Api.PersonalInfo;

public sealed class ApiPersonalInfoDocumentContentFieldsTemplate
{
    public required int ContentNumber { get; set; }
    public required string LabelKey { get; set; }
    public required ApiPersonalInfoDocumentContentFieldsType Type { get; set; }
    public required IList<(string LabelKey, string Value)> OptionKeyValues { get; set; }
    public required bool IsOptional { get; set; }
}
