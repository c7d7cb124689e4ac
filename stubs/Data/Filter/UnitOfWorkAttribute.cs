// Replacement for Jalvavik.Api.Data.Filter (framework not served by a registry): runs a controller's actions in a keyed unit of work.
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.DependencyInjection;

namespace Jalvavik.Api.Data.Filter;

/// <summary>After the action the keyed unit of work is committed, or rolled back when the action threw.</summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = true)]
public sealed class UnitOfWorkAttribute<T> : Attribute, IAsyncActionFilter
{
    public string Key { get; }

    public UnitOfWorkAttribute(string key) => Key = key;

    public async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
    {
        var unitOfWork = context.HttpContext.RequestServices.GetRequiredKeyedService<IUnitOfWork<T>>(Key);
        var executed = await next();
        if (executed.Exception is not null)
            unitOfWork.RollbackActiveTransaction();
        else
            unitOfWork.CommitActiveTransaction();
    }
}
