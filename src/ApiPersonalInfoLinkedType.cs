using System.ComponentModel.DataAnnotations;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;

using Jalvavik.Api.Core.Types;

namespace Jalvavik.Api.PersonalInfo;

/// <summary>
/// The ApiPersonalInfoLinkedType provides a strongly-typed representation
/// of personal info linked types for API operations. This class guarantees
/// type safety and standardization by identifying the type of entity that the
/// change is linked to.
/// This class is sealed and inherits from TypedString, providing serialization
/// and validation through a custom JSON converter.
/// </summary>
[JsonConverter(typeof(TypedStringJsonConverter<ApiPersonalInfoLinkedType>))]
public sealed class ApiPersonalInfoLinkedType : TypedString<ApiPersonalInfoLinkedType>
{
    /// <summary>
    /// Public parameterless constructor for the base and converter. Info and Process are written to
    /// the LinkedType column, which is VARCHAR(10). Any new value name must therefore fit in ten
    /// characters.
    /// </summary>
    public ApiPersonalInfoLinkedType() { }

    /// <summary>
    /// ApiPersonalInfoLinkedType
    /// </summary>
    public static readonly ApiPersonalInfoLinkedType Info =
        Init(nameof(Info));

    /// <summary>
    /// ApiPersonalInfoLinkedType
    /// </summary>
    public static readonly ApiPersonalInfoLinkedType Process =
        Init(nameof(Process));
}
