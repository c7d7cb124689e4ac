/*
 * Builds the caller identity that personal info operations run under, either from the
 * authenticated request or from a stored document process. The request path enforces the project's
 * workspace rule before building it.
 */
namespace Jalvavik.Api.PersonalInfo.Extensions;

using Jalvavik.Api.Auth.Identity.Abstract;
using Jalvavik.Api.Core.Exceptions;
using Jalvavik.Api.PersonalInfo.Abstract;
using Jalvavik.Api.PersonalInfo.Dto;
using Jalvavik.Api.PersonalInfo.Entity;
using Jalvavik.Core.Extensions;

internal static class PersonalInfoCallerIdentityExtensions
{
    /// <summary>
    /// A project that requires a workspace rejects an id that is not a valid UUID with a bad
    /// request. Any valid UUID is checked with ValidateWorkspaceLink even when not required. An
    /// invalid id for a project without the rule passes through unchanged as ForWorkspaceId.
    /// </summary>
    internal static PersonalInfoCallerIdentity GetCallerIdentityFor(this IAuthContextMetaData metaData, ISupportPersonalInfoConfigurator configurator, string workspaceId)
    {
        if (configurator.GetWorkspaceRequiredFor(metaData.Project) && !workspaceId.IsValidUUID())
        {
            throw new ApiBadRequestException("Workspace is required");
        }
        if (workspaceId.IsValidUUID())
        {
            metaData.ValidateWorkspaceLink(workspaceId);
        }

        return new PersonalInfoCallerIdentity()
        {
            AccountId = metaData.AccountId,
            ProjectId = metaData.ProjectId,
            ProjectName = metaData.Project,
            ForWorkspaceId = workspaceId
        };
    }

    /// <summary>
    /// The project name is passed in because the stored process keeps only the project id.
    /// </summary>
    internal static PersonalInfoCallerIdentity GetCallerIdentity(this PersonalDocumentProcessEntity entity, string projectName)
    {
        return new PersonalInfoCallerIdentity()
        {
            AccountId = entity.AccountId,
            ProjectId = entity.ProjectId,
            ProjectName = projectName,
            ForWorkspaceId = entity.WorkspaceId
        };
    }
}
