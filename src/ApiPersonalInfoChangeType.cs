using System.ComponentModel.DataAnnotations;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;

using Jalvavik.Api.Core.Exceptions;
using Jalvavik.Api.Core.Types;

namespace Jalvavik.Api.PersonalInfo;

/// <summary>
/// The ApiPersonalInfoChangeType provides a strongly-typed representation of
/// personal info change types for API operations. This class guarantees type safety and
/// standardization by identifying the type of change in personal information.
/// This class is sealed and inherits from TypedString, providing serialization and validation
/// through a custom JSON converter.
/// </summary>
[JsonConverter(typeof(TypedStringJsonConverter<ApiPersonalInfoChangeType>))]
public sealed class ApiPersonalInfoChangeType : TypedString<ApiPersonalInfoChangeType>
{
    /// <summary>
    /// Maps a process status to the change type recorded for it. Only InReview, Approved, Archived
    /// and Blocked have a mapping. PendingSubmit, or any status added later without a branch here,
    /// throws ApiInvalidOperationException. Comparison is by equality against the static instances.
    /// </summary>
    public static ApiPersonalInfoChangeType FromProcessStatus(ApiPersonalInfoDocumentProcessStatus status)
    {
        if (status == ApiPersonalInfoDocumentProcessStatus.InReview)
        {
            return ProcessStatusInReview;
        }
        else if (status == ApiPersonalInfoDocumentProcessStatus.Approved)
        {
            return ProcessStatusApproved;
        }
        else if (status == ApiPersonalInfoDocumentProcessStatus.Archived)
        {
            return ProcessStatusArchived;
        }
        else if (status == ApiPersonalInfoDocumentProcessStatus.Blocked)
        {
            return ProcessStatusBlocked;
        }
        else
        {
            // Reached for PendingSubmit, which records no change, and for any unmapped status.
            throw new ApiInvalidOperationException($"Unsupported process status: {status}");
        }
    }

    /// <summary>
    /// Public parameterless constructor for the base and converter. The Info values are never
    /// produced by FromProcessStatus and must be picked directly by callers. Texts are stored in
    /// ChangeType, which holds up to 50 characters.
    /// </summary>
    public ApiPersonalInfoChangeType() { }

    /// <summary>
    /// ApiPersonalInfoChangeType
    /// </summary>
    public static readonly ApiPersonalInfoChangeType ProcessStatusInReview =
        Init(nameof(ProcessStatusInReview));

    /// <summary>
    /// ApiPersonalInfoChangeType
    /// </summary>
    public static readonly ApiPersonalInfoChangeType ProcessStatusApproved =
        Init(nameof(ProcessStatusApproved));

    /// <summary>
    /// ApiPersonalInfoChangeType
    /// </summary>
    public static readonly ApiPersonalInfoChangeType ProcessStatusArchived =
        Init(nameof(ProcessStatusArchived));

    /// <summary>
    /// ApiPersonalInfoChangeType
    /// </summary>
    public static readonly ApiPersonalInfoChangeType ProcessStatusBlocked =
        Init(nameof(ProcessStatusBlocked));

    /// <summary>
    /// ApiPersonalInfoChangeType
    /// </summary>
    public static readonly ApiPersonalInfoChangeType InfoCreated =
        Init(nameof(InfoCreated));

    /// <summary>
    /// ApiPersonalInfoChangeType
    /// </summary>
    public static readonly ApiPersonalInfoChangeType InfoUpdated =
        Init(nameof(InfoUpdated));

    /// <summary>
    /// ApiPersonalInfoChangeType
    /// </summary>
    public static readonly ApiPersonalInfoChangeType InfoDeleted =
        Init(nameof(InfoDeleted));
}
