/*
 * Gives the two kinds of document content, a file or a set of data fields, each built by Init from
 * its member name.
 */
using System.Text.Json.Serialization;
using Jalvavik.Api.Core.Types;

namespace Jalvavik.Api.PersonalInfo.Abstract;

[JsonConverter(typeof(TypedStringJsonConverter<ApiPersonalInfoDocumentContentType>))]
public sealed class ApiPersonalInfoDocumentContentType : TypedString<ApiPersonalInfoDocumentContentType>
{
    public static readonly ApiPersonalInfoDocumentContentType File = Init(nameof(File));
    public static readonly ApiPersonalInfoDocumentContentType DataFields = Init(nameof(DataFields));
}
