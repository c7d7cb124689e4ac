using System.ComponentModel.DataAnnotations;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;

using Jalvavik.Api.Core.Types;

namespace Jalvavik.Api.PersonalInfo;

/// <summary>
/// The ApiPersonalInfoDocumentContentType provides a strongly-typed representation of document content
/// type for API operations. This class guarantees type safety and standardization by,
/// identifying the content type of the document - with file or with data fields.
/// This class is sealed and inherits from TypedString, providing serialization and validation
/// through a custom JSON converter.
/// </summary>
[JsonConverter(typeof(TypedStringJsonConverter<ApiPersonalInfoDocumentContentType>))]
public sealed class ApiPersonalInfoDocumentContentType : TypedString<ApiPersonalInfoDocumentContentType>
{
    /// <summary>
    /// Public parameterless constructor for the TypedString base and converter. A document content
    /// is either File or DataFields. Values come from nameof, so renaming a field changes the text
    /// written to JSON and storage.
    /// </summary>
    public ApiPersonalInfoDocumentContentType() { }

    /// <summary>
    /// ApiPersonalInfoDocumentContentType
    /// </summary>
    public static readonly ApiPersonalInfoDocumentContentType File =
        Init(nameof(File));

    /// <summary>
    /// ApiPersonalInfoDocumentContentType
    /// </summary>
    public static readonly ApiPersonalInfoDocumentContentType DataFields =
        Init(nameof(DataFields));
}
