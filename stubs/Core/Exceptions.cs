// Replacement for the missing framework's Jalvavik.Api.Core.Exceptions (not served by a registry); written from the module's calls.
using Jalvavik.Api.Core.Enums;

namespace Jalvavik.Api.Core.Exceptions;

/// <summary>Base of the API exceptions; Code tells the HTTP status the exception filter answers with.</summary>
public abstract class ApiException : Exception
{
    protected ApiException(string message, ResponseErrorCode code) : base(message) => Code = code;
    public ResponseErrorCode Code { get; }
}

/// <summary>400 Bad Request.</summary>
public class ApiBadRequestException(string message) : ApiException(message, ResponseErrorCode.BadRequest);

/// <summary>401 Unauthorized.</summary>
public class ApiUnauthorizedException(string message) : ApiException(message, ResponseErrorCode.Unauthorized);

/// <summary>500: an operation failed.</summary>
public class ApiFailedException(string message) : ApiException(message, ResponseErrorCode.InternalServerError);

/// <summary>500: a configuration or programming error.</summary>
public class ApiFatalException(string message) : ApiException(message, ResponseErrorCode.InternalServerError);

/// <summary>500: the module throws it for internal inconsistencies (bad template, wrong mapper context, unknown status).</summary>
public class ApiInvalidOperationException(string message) : ApiException(message, ResponseErrorCode.InternalServerError);
