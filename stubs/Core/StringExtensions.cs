// Replacement for the missing framework's Jalvavik.Core.Extensions (not served by a registry); written from the module's calls.
using System.Diagnostics.CodeAnalysis;
using System.Text.RegularExpressions;

namespace Jalvavik.Core.Extensions;

public static partial class StringExtensions
{
    /// <summary>True when the string parses as a Guid.</summary>
    public static bool IsValidUUID([NotNullWhen(true)] this string? value) => Guid.TryParse(value, out _);

    /// <summary>True when the string is not null, empty or white space.</summary>
    public static bool IsValidStr([NotNullWhen(true)] this string? value) => !string.IsNullOrWhiteSpace(value);

    /// <summary>True when the string holds any white-space character.</summary>
    public static bool HasWhiteSpace(this string? value) => value is not null && value.Any(char.IsWhiteSpace);

    /// <summary>Trimmed, lower-case (invariant), inner white-space runs made one space; null gives "".</summary>
    public static string NormalizeSearchText(this string? value) =>
        value is null ? "" : WhiteSpaceRuns().Replace(value.Trim().ToLowerInvariant(), " ");

    [GeneratedRegex(@"\s+")]
    private static partial Regex WhiteSpaceRuns();
}
