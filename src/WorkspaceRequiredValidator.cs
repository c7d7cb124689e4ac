/*
 * Throws unauthorized when the configurator requires a workspace and the given workspace id fails
 * the IsValidUUID check.
 */
using Jalvavik.Api.Core.Exceptions;
using Jalvavik.Core.Extensions;

namespace Jalvavik.Api.PersonalInfo;

internal static class WorkspaceRequiredValidator
{
    internal static void ValidateRequiredWorkspaceId(this ISupportPersonalInfoConfigurator configurator,
        string workspaceId)
    {
        if (configurator.IsWorkspaceRequired && !workspaceId.IsValidUUID())
            throw new ApiUnauthorizedException("Workspace is required");
    }
}
