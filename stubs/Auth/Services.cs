// Plain stand-in for the missing sign-in service (Jalvavik.Api.Auth.Identity.Services): account and project look-ups answered from the host's settings.
using Jalvavik.Api.Auth.Identity.Dto;
using Jalvavik.Api.Core.Enums;
using Jalvavik.Api.Core.Response;
using Jalvavik.Api.Core.Response.Factory;

namespace Jalvavik.Api.Auth.Identity.Services;

public interface IApiAccountService
{
    /// <summary>The account, or code NotFound when no account has that id.</summary>
    Task<IApiResponse<ApiCompleteAccountResponse>> GetCompleteAccountAsync(string accountId);
}

public interface IApiProjectService
{
    /// <summary>The project, or code NotFound when no project has that id.</summary>
    Task<IApiResponse<ApiProjectResponse>> GetProjectByIdAsync(string projectId);
}

internal sealed class ApiAccountService(ApiAuthAccountStore store) : IApiAccountService
{
    public Task<IApiResponse<ApiCompleteAccountResponse>> GetCompleteAccountAsync(string accountId) =>
        Task.FromResult(store.FindAccount(accountId) is { } account
            ? ApiResponseFactory.Create(ResponseErrorCode.Success, new ApiCompleteAccountResponse { AccountId = account.AccountId, ProjectId = account.ProjectId })
            : ApiResponseFactory.Create<ApiCompleteAccountResponse>(ResponseErrorCode.NotFound, $"Account {accountId} not found"));
}

internal sealed class ApiProjectService(ApiAuthAccountStore store) : IApiProjectService
{
    public Task<IApiResponse<ApiProjectResponse>> GetProjectByIdAsync(string projectId) =>
        Task.FromResult(store.FindProject(projectId) is { } project
            ? ApiResponseFactory.Create(ResponseErrorCode.Success, new ApiProjectResponse { Id = project.Id, Name = project.Name })
            : ApiResponseFactory.Create<ApiProjectResponse>(ResponseErrorCode.NotFound, $"Project {projectId} not found"));
}
