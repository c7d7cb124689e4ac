using System.ComponentModel.DataAnnotations;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;

using Jalvavik.Api.Core.Types;

namespace Jalvavik.Api.PersonalInfo;

/// <summary>
/// The ApiPersonalInfoDocumentProcessType provides a strongly-typed representation of personal info document
/// process types for API operations. - The types that are defined in the dependency API modules.
/// This class guarantees type safety and standardization by, identifying the type of a personal info document process.
/// This class inherits from TypedString, providing serialization and validation
/// through a custom JSON converter.
/// </summary>
[JsonConverter(typeof(TypedStringJsonConverter<ApiPersonalInfoDocumentProcessType>))]
public class ApiPersonalInfoDocumentProcessType : TypedString<ApiPersonalInfoDocumentProcessType>
{
    /// <summary>
    /// This class is not sealed and declares no values, so the allowed process types must come from
    /// other code. ProcessType values are stored in a 50-character column.
    /// </summary>
    public ApiPersonalInfoDocumentProcessType() { }
}
