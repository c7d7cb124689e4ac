/*
 * Lists the kinds of submitted document: a general document, an image, a selfie, a government ID,
 * or data fields. Each value is built by Init from its member name.
 */
using System.Text.Json.Serialization;
using Jalvavik.Api.Core.Types;

namespace Jalvavik.Api.PersonalInfo.Abstract;

[JsonConverter(typeof(TypedStringJsonConverter<ApiPersonalInfoDocumentType>))]
public sealed class ApiPersonalInfoDocumentType : TypedString<ApiPersonalInfoDocumentType>
{
    public static readonly ApiPersonalInfoDocumentType Document = Init(nameof(Document));
    public static readonly ApiPersonalInfoDocumentType Image = Init(nameof(Image));
    public static readonly ApiPersonalInfoDocumentType Selfie = Init(nameof(Selfie));
    public static readonly ApiPersonalInfoDocumentType GovernmentId = Init(nameof(GovernmentId));
    public static readonly ApiPersonalInfoDocumentType DataFields = Init(nameof(DataFields));
}
