/*
 * Validation formulas: a type tag with untyped Content, plus three content classes that each test
 * a string. The regex class tests a pattern. The two range classes parse a number or date and
 * compare it with bounds that may be missing. Any value that fails to parse is invalid.
 */
using System.Text.RegularExpressions;
using Jalvavik.Api.PersonalInfo.Abstract;

namespace Jalvavik.Api.PersonalInfo.Dto;

public sealed class ValidationFormula
{
    public required ValidationFormulaType Type { get; set; }
    /// <summary>
    /// Typed as object, so readers must cast it to the content class that matches Type, as
    /// RegexPattern does.
    /// </summary>
    public required object Content { get; set; }
}

public sealed class RegexValidationFormulaContent : IValidationFormulaContent
{
    public required string Criteria { get; set; }

    public bool IsValid(string value)
    {
        // An unanchored match: criteria "\d+" accepts "ab1" unless the pattern adds ^ and $.
        return Regex.IsMatch(value, Criteria);
    }
}

public sealed class RangeValidationFormulaContent : IValidationFormulaContent
{
    public double? Min { get; set; }
    public double? Max { get; set; }

    public bool IsValid(string value)
    {
        // Parsed with the current culture.
        if (!double.TryParse(value, out var numericValue)) return false;
        // Bounds are inclusive and a null bound skips that side; with Min 0 and Max 10, "10"
        // passes and "10.5" fails.
        if (Min.HasValue && numericValue < Min.Value) return false;
        if (Max.HasValue && numericValue > Max.Value) return false;
        return true;
    }
}

public sealed class DateRangeValidationFormulaContent : IValidationFormulaContent
{
    public DateTime? Min { get; set; }
    public DateTime? Max { get; set; }

    public bool IsValid(string value)
    {
        // Parsed with the current culture; both date bounds are inclusive and optional.
        if (!DateTime.TryParse(value, out var dateValue)) return false;
        if (Min.HasValue && dateValue < Min.Value) return false;
        if (Max.HasValue && dateValue > Max.Value) return false;
        return true;
    }
}
