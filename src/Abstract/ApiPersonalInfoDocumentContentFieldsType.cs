/*
 * Lists the kinds a data field can have: number, string, date-time, option list or phone number.
 * Each value is built by Init from its member name, and System.Text.Json handles the type through
 * TypedStringJsonConverter.
 */
using System.Text.Json.Serialization;
using Jalvavik.Api.Core.Types;

namespace Jalvavik.Api.PersonalInfo.Abstract;

[JsonConverter(typeof(TypedStringJsonConverter<ApiPersonalInfoDocumentContentFieldsType>))]
public sealed class ApiPersonalInfoDocumentContentFieldsType : TypedString<ApiPersonalInfoDocumentContentFieldsType>
{
    public static readonly ApiPersonalInfoDocumentContentFieldsType Number = Init(nameof(Number));
    public static readonly ApiPersonalInfoDocumentContentFieldsType String = Init(nameof(String));
    public static readonly ApiPersonalInfoDocumentContentFieldsType DateTime = Init(nameof(DateTime));
    public static readonly ApiPersonalInfoDocumentContentFieldsType OptionList = Init(nameof(OptionList));
    public static readonly ApiPersonalInfoDocumentContentFieldsType PhoneNumber = Init(nameof(PhoneNumber));
}
