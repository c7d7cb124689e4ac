// Replacement for the missing framework's Jalvavik.Api.Core.Controllers (not served by a registry); written from the module's calls.
using System.Reflection;
using Jalvavik.Api.Core.Enums;
using Jalvavik.Api.Core.Exceptions;
using Jalvavik.Api.Core.Response;
using Jalvavik.Api.Core.Response.Factory;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ApplicationParts;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.DependencyInjection;

namespace Jalvavik.Api.Core.Controllers;

public static class ControllerServiceCollectionExtensions
{
    /// <summary>
    /// Adds MVC controllers exposing T and, of T's assembly, only the controllers registered this way
    /// (other assemblies keep MVC's usual discovery). Also adds, once: the filter turning ApiException into
    /// a response message (400/401/403/500 by its Code) and the filter answering an invalid model state
    /// with a 400 response message. Safe to call more than once.
    /// </summary>
    public static IServiceCollection RegisterController<T>(this IServiceCollection services) where T : ControllerBase
    {
        var mvc = services.AddControllers();
        var assembly = typeof(T).Assembly;
        if (!mvc.PartManager.ApplicationParts.OfType<AssemblyPart>().Any(p => p.Assembly == assembly))
            mvc.PartManager.ApplicationParts.Add(new AssemblyPart(assembly));

        var provider = mvc.PartManager.FeatureProviders.OfType<RegisteredControllerFeatureProvider>().FirstOrDefault();
        if (provider is null)
        {
            foreach (var standard in mvc.PartManager.FeatureProviders.Where(p => p.GetType() == typeof(ControllerFeatureProvider)).ToList())
                mvc.PartManager.FeatureProviders.Remove(standard);
            mvc.PartManager.FeatureProviders.Add(provider = new RegisteredControllerFeatureProvider());

            services.Configure<MvcOptions>(o =>
            {
                o.Filters.Add<ApiExceptionFilter>();
                o.Filters.Add<ApiModelStateFilter>();
                // Optional query values (e.g. a missing search or status list) are the module's to check.
                o.SuppressImplicitRequiredAttributeForNonNullableReferenceTypes = true;
            });
        }
        provider.Register(typeof(T));
        return services;
    }
}

/// <summary>MVC's controller discovery, except that of an assembly with registered controllers only those are taken.</summary>
internal sealed class RegisteredControllerFeatureProvider : ControllerFeatureProvider
{
    private readonly HashSet<Type> _registered = [];

    public void Register(Type controller)
    {
        lock (_registered) _registered.Add(controller);
    }

    protected override bool IsController(TypeInfo typeInfo)
    {
        if (!base.IsController(typeInfo)) return false;
        lock (_registered)
            return _registered.Contains(typeInfo.AsType()) || _registered.All(t => t.Assembly != typeInfo.Assembly);
    }
}

/// <summary>An ApiException thrown by an action (or its binding or filters) becomes a response message with its Code's status.</summary>
internal sealed class ApiExceptionFilter : IExceptionFilter
{
    public void OnException(ExceptionContext context)
    {
        if (context.Exception is not ApiException ex) return;
        context.Result = ApiResponseFactory.Create(ex.Code, ex.Message).AsActionResult();
        context.ExceptionHandled = true;
    }
}

/// <summary>An invalid model state (missing required field, value out of range…) answers 400 with a response message; runs after the attribute filters (auth).</summary>
internal sealed class ApiModelStateFilter : IActionFilter, IOrderedFilter
{
    public int Order => 1000;

    public void OnActionExecuting(ActionExecutingContext context)
    {
        if (context.ModelState.IsValid) return;
        var errors = context.ModelState
            .Where(e => e.Value is { Errors.Count: > 0 })
            .SelectMany(e => e.Value!.Errors.Select(err =>
                (e.Key.Length > 0 ? e.Key + ": " : "") +
                (err.ErrorMessage.Length > 0 ? err.ErrorMessage : err.Exception?.Message ?? "Invalid value")));
        context.Result = ApiResponseFactory.Create(ResponseErrorCode.BadRequest, string.Join("; ", errors)).AsActionResult();
    }

    public void OnActionExecuted(ActionExecutedContext context) { }
}
