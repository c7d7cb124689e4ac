// Replacement for the missing framework's Jalvavik.Api.Core.Enums (not served by a registry); written from the module's calls.
using System.Text.Json.Serialization;

namespace Jalvavik.Api.Core.Enums;

/// <summary>Outcome of an API call; written to JSON by name.</summary>
[JsonConverter(typeof(JsonStringEnumConverter<ResponseErrorCode>))]
public enum ResponseErrorCode
{
    Success,
    NoError,
    NotFound,
    ResourceNotFound,
    BadRequest,
    Unauthorized,
    Forbidden,
    InternalServerError
}
