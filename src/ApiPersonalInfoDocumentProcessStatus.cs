using System.ComponentModel.DataAnnotations;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;

using Jalvavik.Api.Core.Types;

namespace Jalvavik.Api.PersonalInfo;

/// <summary>
/// The ApiPersonalInfoDocumentProcessStatus provides a strongly-typed representation
/// of personal info document process statuses for API operations. This class guarantees
/// type safety and standardization by identifying the status of a personal info document process.
/// This class is sealed and inherits from TypedString, providing serialization and validation
/// through a custom JSON converter.
/// </summary>
[JsonConverter(typeof(TypedStringJsonConverter<ApiPersonalInfoDocumentProcessStatus>))]
public sealed class ApiPersonalInfoDocumentProcessStatus : TypedString<ApiPersonalInfoDocumentProcessStatus>
{
    /// <summary>
    /// Approved, Archived and Blocked end a process. PendingSubmit and InReview return false, so
    /// callers still treat such processes as open. A new value counts as open until it is added
    /// here.
    /// </summary>
    public bool IsFinalStatus() =>
        this == Approved || this == Archived || this == Blocked;

    /// <summary>
    /// Public parameterless constructor for the base and converter. Value texts come from nameof
    /// and are stored in the Status column, which holds at most 50 characters.
    /// </summary>
    public ApiPersonalInfoDocumentProcessStatus() { }

    /// <summary>
    /// ApiPersonalInfoDocumentProcessStatus
    /// </summary>
    public static readonly ApiPersonalInfoDocumentProcessStatus PendingSubmit =
        Init(nameof(PendingSubmit));

    /// <summary>
    /// ApiPersonalInfoDocumentProcessStatus
    /// </summary>
    public static readonly ApiPersonalInfoDocumentProcessStatus InReview =
        Init(nameof(InReview));

    /// <summary>
    /// ApiPersonalInfoDocumentProcessStatus
    /// </summary>
    public static readonly ApiPersonalInfoDocumentProcessStatus Approved =
        Init(nameof(Approved));

    /// <summary>
    /// ApiPersonalInfoDocumentProcessStatus
    /// </summary>
    public static readonly ApiPersonalInfoDocumentProcessStatus Archived =
        Init(nameof(Archived));

    /// <summary>
    /// ApiPersonalInfoDocumentProcessStatus
    /// </summary>
    public static readonly ApiPersonalInfoDocumentProcessStatus Blocked =
        Init(nameof(Blocked));
}
