// Replacement for the missing framework's Jalvavik.Api.Core.Validation (not served by a registry); written from the module's calls.
using System.ComponentModel.DataAnnotations;

namespace Jalvavik.Api.Core.Validation;

/// <summary>The value must be one of the listed strings (ordinal); null passes.</summary>
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter)]
public sealed class AnyOfAttribute(params string[] values) : ValidationAttribute
{
    public string[] Values { get; } = values;

    protected override ValidationResult? IsValid(object? value, ValidationContext validationContext) =>
        value is null || Values.Contains(value.ToString(), StringComparer.Ordinal)
            ? ValidationResult.Success
            : new ValidationResult($"The field {validationContext.DisplayName} must be one of: {string.Join(", ", Values)}.",
                validationContext.MemberName is { } member ? [member] : null);
}
