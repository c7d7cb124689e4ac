/*
 * Names the three kinds of validation formula, regex, numeric range and date range, each built by
 * Init from its member name.
 */
using System.Text.Json.Serialization;
using Jalvavik.Api.Core.Types;

namespace Jalvavik.Api.PersonalInfo.Abstract;

[JsonConverter(typeof(TypedStringJsonConverter<ValidationFormulaType>))]
public sealed class ValidationFormulaType: TypedString<ValidationFormulaType>
{
    public static readonly ValidationFormulaType Regex = Init(nameof(Regex));
    public static readonly ValidationFormulaType Range = Init(nameof(Range));
    public static readonly ValidationFormulaType DateRange = Init(nameof(DateRange));
}
