// Plain stand-in for the missing sign-in service (Jalvavik.Api.Auth.Identity): accounts and projects come from the host's settings.
using Jalvavik.Api.Auth.Identity.Abstract;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace Jalvavik.Api.Auth.Identity;

/// <summary>The settings section: { "Accounts": [ { Token, AccountId, ProjectId, Permissions, Workspaces } ], "Projects": [ { Id, Name } ] }.</summary>
public class ApiAuthStandInSettings
{
    public List<ApiAuthStandInAccount> Accounts { get; set; } = [];
    public List<ApiAuthStandInProject> Projects { get; set; } = [];
}

public class ApiAuthStandInAccount
{
    public string Token { get; set; } = "";
    public string AccountId { get; set; } = "";
    public string ProjectId { get; set; } = "";
    /// <summary>Permission values (the strings the host's permissions properties hold).</summary>
    public List<string> Permissions { get; set; } = [];
    /// <summary>Ids of the workspaces the account is linked to.</summary>
    public List<string> Workspaces { get; set; } = [];
}

public class ApiAuthStandInProject
{
    public string Id { get; set; } = "";
    public string Name { get; set; } = "";
}

/// <summary>Looks up the configured accounts (by token or id) and projects; ids compare case-insensitively, tokens exactly.</summary>
public sealed class ApiAuthAccountStore
{
    private readonly ApiAuthStandInSettings _settings;

    public ApiAuthAccountStore(ApiAuthStandInSettings settings)
    {
        foreach (var account in settings.Accounts)
        {
            if (string.IsNullOrWhiteSpace(account.Token) || string.IsNullOrWhiteSpace(account.AccountId))
                throw new InvalidOperationException("Every configured account needs a Token and an AccountId");
            if (FindProjectIn(settings, account.ProjectId) is null)
                throw new InvalidOperationException($"Account {account.AccountId} names project {account.ProjectId}, which is not among the configured Projects");
        }
        if (settings.Accounts.GroupBy(a => a.Token, StringComparer.Ordinal).Any(g => g.Count() > 1))
            throw new InvalidOperationException("Two configured accounts share a token");
        _settings = settings;
    }

    public ApiAuthStandInAccount? FindAccount(string? accountId) =>
        _settings.Accounts.FirstOrDefault(a => string.Equals(a.AccountId, accountId, StringComparison.OrdinalIgnoreCase));

    public ApiAuthStandInAccount? FindAccountByToken(string? token) =>
        string.IsNullOrEmpty(token) ? null : _settings.Accounts.FirstOrDefault(a => string.Equals(a.Token, token, StringComparison.Ordinal));

    public ApiAuthStandInProject? FindProject(string? projectId) => FindProjectIn(_settings, projectId);

    private static ApiAuthStandInProject? FindProjectIn(ApiAuthStandInSettings settings, string? projectId) =>
        settings.Projects.FirstOrDefault(p => string.Equals(p.Id, projectId, StringComparison.OrdinalIgnoreCase));

    /// <summary>The account of the request's "Authorization: Bearer &lt;token&gt;" header, or null.</summary>
    public ApiAuthStandInAccount? FindAccount(HttpContext context)
    {
        var header = context.Request.Headers.Authorization.ToString();
        const string scheme = "Bearer ";
        return header.StartsWith(scheme, StringComparison.OrdinalIgnoreCase) ? FindAccountByToken(header[scheme.Length..].Trim()) : null;
    }

    /// <summary>The caller of the request, or null when the token is absent or unknown.</summary>
    internal static IAuthContextMetaData? ResolveCaller(HttpContext context)
    {
        var store = context.RequestServices.GetRequiredService<ApiAuthAccountStore>();
        return store.FindAccount(context) is { } account
            ? new AuthContextMetaData(account, store.FindProject(account.ProjectId)!.Name)
            : null;
    }

    private sealed class AuthContextMetaData(ApiAuthStandInAccount account, string projectName) : IAuthContextMetaData
    {
        public string AccountId => account.AccountId;
        public string ProjectId => account.ProjectId;
        public string Project => projectName;

        public void ValidateWorkspaceLink(string workspaceId)
        {
            if (!account.Workspaces.Contains(workspaceId, StringComparer.OrdinalIgnoreCase))
                throw new ApiForbiddenException($"Account is not linked to workspace {workspaceId}");
        }
    }
}
