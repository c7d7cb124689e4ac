/*
 * Lists the four statuses of a document process, each built by Init from its member name.
 * IsFinalStatus separates the end states from the states that are still open.
 */
using System.Text.Json.Serialization;
using Jalvavik.Api.Core.Types;

namespace Jalvavik.Api.PersonalInfo.Abstract;

[JsonConverter(typeof(TypedStringJsonConverter<ApiPersonalInfoDocumentProcessStatus>))]
public sealed class ApiPersonalInfoDocumentProcessStatus : TypedString<ApiPersonalInfoDocumentProcessStatus>
{
    public static readonly ApiPersonalInfoDocumentProcessStatus PendingSubmit = Init(nameof(PendingSubmit));
    public static readonly ApiPersonalInfoDocumentProcessStatus InReview = Init(nameof(InReview));
    public static readonly ApiPersonalInfoDocumentProcessStatus Approved = Init(nameof(Approved));
    public static readonly ApiPersonalInfoDocumentProcessStatus Blocked = Init(nameof(Blocked));

    /// <summary>
    /// True only for Approved and Blocked; PendingSubmit and InReview give false.
    /// </summary>
    public bool IsFinalStatus() => (this == Approved || this == Blocked);
}
