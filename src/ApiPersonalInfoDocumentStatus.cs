using System.ComponentModel.DataAnnotations;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;

using Jalvavik.Api.Core.Types;

namespace Jalvavik.Api.PersonalInfo;

/// <summary>
/// The ApiPersonalInfoDocumentStatus provides a strongly-typed representation of
/// personal info document statuses for API operations. This class guarantees type safety and
/// standardization by identifying the status of a personal info document.
/// This class is sealed and inherits from TypedString, providing serialization and validation
/// through a custom JSON converter.
/// </summary>
[JsonConverter(typeof(TypedStringJsonConverter<ApiPersonalInfoDocumentStatus>))]
public sealed class ApiPersonalInfoDocumentStatus : TypedString<ApiPersonalInfoDocumentStatus>
{
    /// <summary>
    /// Public parameterless constructor for the base and converter. These four values describe a
    /// single document inside a process, separate from the process status type. Each value's text
    /// is its field name, so renames alter persisted data.
    /// </summary>
    public ApiPersonalInfoDocumentStatus() { }

    /// <summary>
    /// ApiPersonalInfoDocumentStatus
    /// </summary>
    public static readonly ApiPersonalInfoDocumentStatus PendingSubmit =
        Init(nameof(PendingSubmit));

    /// <summary>
    /// ApiPersonalInfoDocumentStatus
    /// </summary>
    public static readonly ApiPersonalInfoDocumentStatus InReview =
        Init(nameof(InReview));

    /// <summary>
    /// ApiPersonalInfoDocumentStatus
    /// </summary>
    public static readonly ApiPersonalInfoDocumentStatus Revoked =
        Init(nameof(Revoked));

    /// <summary>
    /// ApiPersonalInfoDocumentStatus
    /// </summary>
    public static readonly ApiPersonalInfoDocumentStatus Approved =
        Init(nameof(Approved));
}
