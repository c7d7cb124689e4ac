/*
 * Throws a bad-request error when the configurator requires a workspace and the given id fails the
 * UUID check; otherwise it returns without effect.
 */
using Jalvavik.Api.Core.Exceptions;
using Jalvavik.Api.PersonalInfo.Abstract;
using Jalvavik.Core.Extensions;

namespace Jalvavik.Api.PersonalInfo.Extensions;

internal static class WorkspaceRequiredValidator
{
    internal static void ValidateRequiredWorkspaceId(this ISupportPersonalInfoConfigurator configurator, string workspaceId)
    {
        // When no workspace is required, the id is never checked, so any value passes.
        if (configurator.IsWorkspaceRequired && !workspaceId.IsValidUUID())
        {
            throw new ApiBadRequestException("Workspace is required");
        }
    }
}
