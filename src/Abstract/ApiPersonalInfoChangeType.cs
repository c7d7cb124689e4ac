/*
 * Defines the kinds of change that can happen to personal info records and document processes, as
 * string-backed values of TypedString, each created by Init from its own member name.
 * System.Text.Json reads and writes this type through TypedStringJsonConverter. FromProcessStatus
 * turns a process status into the matching change kind.
 */
using System.Text.Json.Serialization;
using Jalvavik.Api.Core;
using Jalvavik.Api.Core.Exceptions;
using Jalvavik.Api.Core.Types;

namespace Jalvavik.Api.PersonalInfo.Abstract;

[JsonConverter(typeof(TypedStringJsonConverter<ApiPersonalInfoChangeType>))]
public sealed class ApiPersonalInfoChangeType : TypedString<ApiPersonalInfoChangeType>
{
    public static readonly ApiPersonalInfoChangeType ProcessStatusInReview = Init(nameof(ProcessStatusInReview));
    public static readonly ApiPersonalInfoChangeType ProcessStatusPendingSubmit = Init(nameof(ProcessStatusPendingSubmit));
    public static readonly ApiPersonalInfoChangeType ProcessStatusApproved = Init(nameof(ProcessStatusApproved));
    public static readonly ApiPersonalInfoChangeType ProcessStatusBlocked = Init(nameof(ProcessStatusBlocked));
    public static readonly ApiPersonalInfoChangeType ProcessDeleted = Init(nameof(ProcessDeleted));
    public static readonly ApiPersonalInfoChangeType InfoCreated = Init(nameof(InfoCreated));
    public static readonly ApiPersonalInfoChangeType InfoUpdated = Init(nameof(InfoUpdated));
    public static readonly ApiPersonalInfoChangeType InfoDeleted = Init(nameof(InfoDeleted));

    /// <summary>
    /// Maps each of the four process statuses to its ProcessStatus change, so Approved gives
    /// ProcessStatusApproved. ProcessDeleted and the three Info values never come from this method.
    /// </summary>
    public static ApiPersonalInfoChangeType FromProcessStatus(ApiPersonalInfoDocumentProcessStatus status)
    {
        if (status == ApiPersonalInfoDocumentProcessStatus.InReview) return ProcessStatusInReview;
        if (status == ApiPersonalInfoDocumentProcessStatus.PendingSubmit) return ProcessStatusPendingSubmit;
        if (status == ApiPersonalInfoDocumentProcessStatus.Approved) return ProcessStatusApproved;
        if (status == ApiPersonalInfoDocumentProcessStatus.Blocked) return ProcessStatusBlocked;

        // Any status other than these four ends here, with the status written into the exception
        // message.
        throw new ApiInvalidOperationException($"Unsupported process status: {status}");
    }
}
