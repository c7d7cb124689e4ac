/*
 * Tells whether something is linked to a personal info record (Info) or to a document process
 * (Process).
 */
using System.Text.Json.Serialization;
using Jalvavik.Api.Core.Types;

namespace Jalvavik.Api.PersonalInfo.Abstract;

[JsonConverter(typeof(TypedStringJsonConverter<ApiPersonalInfoLinkedType>))]
public sealed class ApiPersonalInfoLinkedType : TypedString<ApiPersonalInfoLinkedType>
{
    public static readonly ApiPersonalInfoLinkedType Info = Init(nameof(Info));
    public static readonly ApiPersonalInfoLinkedType Process = Init(nameof(Process));
}
