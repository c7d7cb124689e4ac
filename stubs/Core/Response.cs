// Replacement for the missing framework's Jalvavik.Api.Core.Response (not served by a registry); written from the module's calls.
using Jalvavik.Api.Core.Enums;
using Jalvavik.Api.Core.Extensions;
using Microsoft.AspNetCore.Mvc;

namespace Jalvavik.Api.Core.Response;

public interface IApiResponseMessage
{
    ResponseErrorCode Code { get; }
    string? Message { get; }
    bool IsApiSuccess { get; }
}

public interface IApiResponse<out T> : IApiResponseMessage
{
    T? Response { get; }
}

public interface IApiListResponse<T> : IApiResponseMessage
{
    IList<T> Items { get; }
}

public interface IApiPagedListResponse<T> : IApiListResponse<T>;

public interface IApiBrowsedListResponse<T> : IApiListResponse<T>
{
    long? CurrentIndex { get; }
    long? PreviousIndex { get; }
    long? NextIndex { get; }
}

public class ApiResponseMessage : IApiResponseMessage
{
    public ResponseErrorCode Code { get; init; }
    public string? Message { get; init; }
    public bool IsApiSuccess => Code.IsSuccess();
}

public class ApiResponse<T> : ApiResponseMessage, IApiResponse<T>
{
    public T? Response { get; init; }
}

public class ApiListResponse<T> : ApiResponseMessage, IApiPagedListResponse<T>
{
    public IList<T> Items { get; init; } = new List<T>();
}

public class ApiBrowsedListResponse<T> : ApiListResponse<T>, IApiBrowsedListResponse<T>
{
    public long? CurrentIndex { get; init; }
    public long? PreviousIndex { get; init; }
    public long? NextIndex { get; init; }
}

public static class ApiResponseExtensions
{
    /// <summary>The HTTP status for a response code.</summary>
    public static int ToHttpStatus(this ResponseErrorCode code) => code switch
    {
        _ when code.IsSuccess() => 200,
        ResponseErrorCode.NotFound or ResponseErrorCode.ResourceNotFound => 404,
        ResponseErrorCode.BadRequest => 400,
        ResponseErrorCode.Unauthorized => 401,
        ResponseErrorCode.Forbidden => 403,
        _ => 500
    };

    /// <summary>The response as JSON (its runtime type, so every property is written) with the status from its code.</summary>
    public static IActionResult AsActionResult(this IApiResponseMessage response) =>
        new ObjectResult(response) { StatusCode = response.Code.ToHttpStatus(), DeclaredType = response.GetType() };
}
