/*
 * Response shapes for a content field, its options and its validation rules. The obsolete
 * properties hold no data of their own; each one is computed from a newer property on every read.
 * IsValidValue checks a raw value against the field's type only.
 */
using Jalvavik.Api.PersonalInfo.Abstract;
using System.Text.Json.Serialization;

namespace Jalvavik.Api.PersonalInfo.Dto;

public sealed class DocumentContentFieldOptionResponse
{
    public required string Label { get; set; }
    public required string Description { get; set; }
    public required string SavedValue { get; set; }
}

public sealed class ValidationRulesResponse
{
    public required bool IsRequired { get; set; }

    public required ValidationFormula ValidationFormula { get; set; }

    public required string ErrorMessage { get; set; }

    /// <summary>
    /// Serialized as the enum member's name rather than its number.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public required ApiPersonalInfoDocumentContentFieldsTransform Transform { get; set; }

    /// <summary>
    /// Yields the criteria only when the formula is tagged Regex and its Content really is a
    /// RegexValidationFormulaContent; any other case gives null.
    /// </summary>
    [Obsolete("Use ValidationFormula instead")]
    public string? RegexPattern => ValidationFormula?.Type == ValidationFormulaType.Regex
        ? (ValidationFormula.Content as RegexValidationFormulaContent)?.Criteria
        : null;
}

public sealed class DocumentContentFieldsResponse
{
    public required int ContentNumber { get; set; }
    public required string Label { get; set; }
    public required ApiPersonalInfoDocumentContentFieldsType Type { get; set; }
    public required IList<DocumentContentFieldOptionResponse> OptionsList { get; set; }
    public required string? Value { get; set; }
    public required ValidationRulesResponse ValidationRules { get; set; }

    [Obsolete("Use Label instead")]
    public string LabelKey => Label;

    /// <summary>
    /// Maps each option's Label to its SavedValue; two options with the same Label make
    /// ToDictionary throw.
    /// </summary>
    [Obsolete("Use OptionsList instead")]
    public IDictionary<string, string>? OptionKeyValues => OptionsList?.ToDictionary(k => k.Label, v => v.SavedValue);

    [Obsolete("Use ValidationRules.IsRequired instead")]
    public bool IsOptional => !ValidationRules.IsRequired;

    /// <summary>
    /// Only checks that the value fits the field type; ValidationRules such as IsRequired or the
    /// formula are not applied here.
    /// </summary>
    internal bool IsValidValue(string? value, IList<CountryTemplate>? countries = null)
    {
        if (Type == ApiPersonalInfoDocumentContentFieldsType.String)
        {
            return true;
        }
        else if (Type == ApiPersonalInfoDocumentContentFieldsType.Number)
        {
            // Parsed with the current culture; for example "3.5" passes and "abc" fails.
            return double.TryParse(value, out _);
        }
        else if (Type == ApiPersonalInfoDocumentContentFieldsType.DateTime)
        {
            return DateTime.TryParse(value, out _);
        }
        else if (Type == ApiPersonalInfoDocumentContentFieldsType.OptionList)
        {
            // Needs an exact, case-sensitive match with one option's SavedValue; a null list gives
            // false.
            return OptionsList?.Any(kv => kv.SavedValue == value) ?? false;
        }
        else if (Type == ApiPersonalInfoDocumentContentFieldsType.PhoneNumber)
        {
            // If countries is null, the empty fallback makes every phone number fail. With a "+47"
            // prefix, "+4712345678" passes.
            return value is null
                ? false
                : (countries ?? []).Any(c => value.StartsWith(c.PhonePrefix, StringComparison.Ordinal));
        }

        // Any type not handled above is rejected.
        return false;
    }
}
