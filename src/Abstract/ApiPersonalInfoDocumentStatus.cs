/*
 * Lists the five statuses a single document can have. Beside the pending, in-review and approved
 * states it adds Rejected and Skipped, which the process status does not have.
 */
using System.Text.Json.Serialization;
using Jalvavik.Api.Core.Types;

namespace Jalvavik.Api.PersonalInfo.Abstract;

[JsonConverter(typeof(TypedStringJsonConverter<ApiPersonalInfoDocumentStatus>))]
public sealed class ApiPersonalInfoDocumentStatus : TypedString<ApiPersonalInfoDocumentStatus>
{
    public static readonly ApiPersonalInfoDocumentStatus PendingSubmit = Init(nameof(PendingSubmit));
    public static readonly ApiPersonalInfoDocumentStatus InReview = Init(nameof(InReview));
    public static readonly ApiPersonalInfoDocumentStatus Rejected = Init(nameof(Rejected));
    public static readonly ApiPersonalInfoDocumentStatus Approved = Init(nameof(Approved));
    public static readonly ApiPersonalInfoDocumentStatus Skipped = Init(nameof(Skipped));
}
