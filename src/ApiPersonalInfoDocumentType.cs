using System.ComponentModel.DataAnnotations;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;

using Jalvavik.Api.Core.Types;

namespace Jalvavik.Api.PersonalInfo;

/// <summary>
/// The ApiPersonalInfoDocumentType provides a strongly-typed representation of document content
/// type for API operations. This class guarantees type safety and standardization by,
/// identifying the type of the document - Document, Image, Selfie, GovernmentId or DataFields.
/// This class is sealed and inherits from TypedString, providing serialization and validation
/// through a custom JSON converter.
/// </summary>
[JsonConverter(typeof(TypedStringJsonConverter<ApiPersonalInfoDocumentType>))]
public sealed class ApiPersonalInfoDocumentType : TypedString<ApiPersonalInfoDocumentType>
{
    /// <summary>
    /// Public parameterless constructor for the base and converter. DataFields shares its text with
    /// the content type value of the same name, but the two belong to different types. Renaming a
    /// field changes the serialized value.
    /// </summary>
    public ApiPersonalInfoDocumentType() { }

    /// <summary>
    /// ApiPersonalInfoDocumentType
    /// </summary>
    public static readonly ApiPersonalInfoDocumentType Document =
        Init(nameof(Document));

    /// <summary>
    /// ApiPersonalInfoDocumentType
    /// </summary>
    public static readonly ApiPersonalInfoDocumentType Image =
        Init(nameof(Image));

    /// <summary>
    /// ApiPersonalInfoDocumentType
    /// </summary>
    public static readonly ApiPersonalInfoDocumentType Selfie =
        Init(nameof(Selfie));

    /// <summary>
    /// ApiPersonalInfoDocumentType
    /// </summary>
    public static readonly ApiPersonalInfoDocumentType GovernmentId =
        Init(nameof(GovernmentId));

    /// <summary>
    /// ApiPersonalInfoDocumentType
    /// </summary>
    public static readonly ApiPersonalInfoDocumentType DataFields =
        Init(nameof(DataFields));
}
