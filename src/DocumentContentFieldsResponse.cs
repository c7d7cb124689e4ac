/*
 * A data field as returned to clients, with translated labels, its current value and a check of
 * candidate values.
 */
using Jalvavik.Api.Core.Abstract;

namespace Jalvavik.Api.PersonalInfo;

public sealed class DocumentContentFieldsResponse : BaseApiResponseDto
{
    public required int ContentNumber { get; set; }
    public required string LabelKey { get; set; }
    public required ApiPersonalInfoDocumentContentFieldsType Type { get; set; }
    public required IDictionary<string, string> OptionKeyValues { get; set; }
    public required string Value { get; set; }
    public required bool IsOptional { get; set; }

    /// <summary>
    /// String accepts any value. Number and DateTime must parse in the current culture. OptionList
    /// must equal one of the option values, not a label: with {"Yes": "Y"}, "Y" passes and "Yes"
    /// fails. Any other type fails.
    /// </summary>
    internal bool IsValidValue(string value)
    {
        if (Type == ApiPersonalInfoDocumentContentFieldsType.String)
            return true;

        if (Type == ApiPersonalInfoDocumentContentFieldsType.Number)
            return Double.TryParse(value, out _);

        if (Type == ApiPersonalInfoDocumentContentFieldsType.DateTime)
            return DateTime.TryParse(value, out _);

        return Type == ApiPersonalInfoDocumentContentFieldsType.OptionList &&
               OptionKeyValues != null && OptionKeyValues.Any(kv => kv.Value == value);
    }
}
