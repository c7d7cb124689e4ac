// Plain stand-in for the missing sign-in service (Jalvavik.Api.Auth.Identity.Filter): permission checks against the accounts in the host's settings.
using Jalvavik.Api.Auth.Identity.Abstract;
using Jalvavik.Api.Core.Enums;
using Jalvavik.Api.Core.Response;
using Jalvavik.Api.Core.Response.Factory;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.DependencyInjection;

namespace Jalvavik.Api.Auth.Identity.Filter;

/// <summary>The caller must hold the permission held by the named property of the registered permissions object.</summary>
public class ApiRequiredPermissionAttribute(string name) : ApiRequireOneOfPermissionAttribute(name);

/// <summary>The caller must hold at least one of the permissions held by the named properties of the registered permissions object.
/// No or unknown bearer token answers 401, a missing permission 403.</summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = true)]
public class ApiRequireOneOfPermissionAttribute(params string[] names) : Attribute, IAuthorizationFilter
{
    public void OnAuthorization(AuthorizationFilterContext context)
    {
        var services = context.HttpContext.RequestServices;
        var account = services.GetRequiredService<ApiAuthAccountStore>().FindAccount(context.HttpContext);
        if (account is null)
        {
            context.Result = Refuse(ResponseErrorCode.Unauthorized, "A valid bearer token is required");
            return;
        }
        var permissions = services.GetRequiredService<BaseApiPermissions>();
        var required = new List<string>();
        foreach (var name in names)
        {
            if (permissions.GetType().GetProperty(name)?.GetValue(permissions) is not string value)
            {
                context.Result = Refuse(ResponseErrorCode.InternalServerError, $"Permission {name} is not a string property of {permissions.GetType().Name}");
                return;
            }
            required.Add(value);
        }
        if (!required.Any(account.Permissions.Contains))
            context.Result = Refuse(ResponseErrorCode.Forbidden, "Missing permission: one of " + string.Join(", ", required));
    }

    // The body is the usual {code, message}; the code gives the status (401, 403, 500).
    private static IActionResult Refuse(ResponseErrorCode code, string message) => ApiResponseFactory.Create(code, message).AsActionResult();
}
