using System;
using System.ComponentModel.DataAnnotations;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;

using Jalvavik.Api.Core.Types;

namespace Jalvavik.Api.PersonalInfo;

/// <summary>
/// The ApiPersonalInfoDocumentContentFieldsType provides a strongly-typed representation of
/// document content field data types for API operations. This class guarantees type safety and
/// standardization by, identifying the data type of fields in document content.
/// This class is sealed and inherits from TypedString, providing serialization and validation
/// through a custom JSON converter.
/// </summary>
[JsonConverter(typeof(TypedStringJsonConverter<ApiPersonalInfoDocumentContentFieldsType>))]
public sealed class ApiPersonalInfoDocumentContentFieldsType : TypedString<ApiPersonalInfoDocumentContentFieldsType>
{
    /// <summary>
    /// Public parameterless constructor for the TypedString base and its JSON converter. The usable
    /// values are only the static fields below, each named after its own field through nameof, so
    /// renaming a field changes the stored and serialized text.
    /// </summary>
    public ApiPersonalInfoDocumentContentFieldsType() { }

    /// <summary>
    /// ApiPersonalInfoDocumentContentFieldsType
    /// </summary>
    public static readonly ApiPersonalInfoDocumentContentFieldsType Number =
        Init(nameof(Number));

    /// <summary>
    /// ApiPersonalInfoDocumentContentFieldsType
    /// </summary>
    public static readonly ApiPersonalInfoDocumentContentFieldsType String =
        Init(nameof(String));

    /// <summary>
    /// ApiPersonalInfoDocumentContentFieldsType
    /// </summary>
    public static readonly ApiPersonalInfoDocumentContentFieldsType DateTime =
        Init(nameof(DateTime));

    /// <summary>
    /// ApiPersonalInfoDocumentContentFieldsType
    /// </summary>
    public static readonly ApiPersonalInfoDocumentContentFieldsType OptionList =
        Init(nameof(OptionList));
}
