/*
 * Declares the process type as a TypedString with no predefined values, and it is left unsealed,
 * unlike the other value types here.
 */
using System.Text.Json.Serialization;
using Jalvavik.Api.Core.Types;

namespace Jalvavik.Api.PersonalInfo.Abstract;

[JsonConverter(typeof(TypedStringJsonConverter<ApiPersonalInfoDocumentProcessType>))]
public class ApiPersonalInfoDocumentProcessType : TypedString<ApiPersonalInfoDocumentProcessType> { }
