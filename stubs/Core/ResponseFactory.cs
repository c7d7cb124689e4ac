// Replacement for the missing framework's Jalvavik.Api.Core.Response.Factory (not served by a registry); written from the module's calls.
using Jalvavik.Api.Core.Enums;

namespace Jalvavik.Api.Core.Response.Factory;

public static class ApiResponseFactory
{
    public static IApiResponseMessage Create(ResponseErrorCode code, string? message = null) =>
        new ApiResponseMessage { Code = code, Message = message };

    public static IApiResponse<T> Create<T>(ResponseErrorCode code, string? message = null) =>
        new ApiResponse<T> { Code = code, Message = message };

    public static IApiResponse<T> Create<T>(ResponseErrorCode code, T response) =>
        new ApiResponse<T> { Code = code, Response = response };

    public static IApiPagedListResponse<T> CreateListResponse<T>(ResponseErrorCode code, IEnumerable<T> items) =>
        new ApiListResponse<T> { Code = code, Items = items.ToList() };

    public static IApiPagedListResponse<T> CreateListResponse<T>(ResponseErrorCode code, string? message) =>
        new ApiListResponse<T> { Code = code, Message = message };

    public static IApiBrowsedListResponse<T> CreateBrowsedListResponse<T>(ResponseErrorCode code, IEnumerable<T> items,
        long? currentIndex = null, long? previousIndex = null, long? nextIndex = null) =>
        new ApiBrowsedListResponse<T>
        {
            Code = code, Items = items.ToList(), CurrentIndex = currentIndex, PreviousIndex = previousIndex, NextIndex = nextIndex
        };
}
