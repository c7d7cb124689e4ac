// Plain stand-in for the missing sign-in service (Jalvavik.Api.Auth.Identity.Abstract): base types the module and the host derive from; callers come from the host's settings.
using Jalvavik.Api.Core.Enums;
using Jalvavik.Api.Core.Exceptions;
using Jalvavik.Api.Data.Dependency;
using Jalvavik.Api.Data.Provider;
using Microsoft.AspNetCore.Mvc;

namespace Jalvavik.Api.Auth.Identity.Abstract;

/// <summary>Base of the host's permissions class: each string property holds the permission an account must have; filters name the property.</summary>
public abstract class BaseApiPermissions;

/// <summary>Base of the host's configurator: it tells the database of the auth unit of work ("ApiAuthUnitOfWork").</summary>
public abstract class BaseApiAuthConfigurator<TPermissions> where TPermissions : BaseApiPermissions
{
    public abstract UnitOfWorkDriverType DriverType { get; }
    /// <summary>Sets the driver and connection string of a unit of work (its Key is already set).</summary>
    public abstract void ConfigureUnitOfWorkProvider(ApiUnitOfWorkOptions options);
}

/// <summary>The caller behind the request's bearer token.</summary>
public interface IAuthContextMetaData
{
    string AccountId { get; }
    string ProjectId { get; }
    /// <summary>The project's name.</summary>
    string Project { get; }
    /// <summary>Throws (403) when the account is not linked to the workspace.</summary>
    void ValidateWorkspaceLink(string workspaceId);
}

/// <summary>Thrown when the caller may not act on a resource, e.g. a workspace it is not linked to: answers 403.</summary>
public class ApiForbiddenException(string message) : ApiException(message, ResponseErrorCode.Forbidden);

/// <summary>Controller whose MetaData is the caller of the request's "Authorization: Bearer &lt;token&gt;"; an absent or unknown token throws ApiUnauthorizedException (401).</summary>
public abstract class BaseTokenProtectedController<TMetaData> : ControllerBase where TMetaData : IAuthContextMetaData
{
    protected TMetaData MetaData =>
        ApiAuthAccountStore.ResolveCaller(HttpContext) is TMetaData metaData
            ? metaData
            : throw new ApiUnauthorizedException("A valid bearer token is required");
}
