// Plain stand-in for the missing sign-in service (Jalvavik.Api.Auth.Identity.Dto): account and project answers built from the host's settings.
namespace Jalvavik.Api.Auth.Identity.Dto;

public class ApiCompleteAccountResponse
{
    public required string AccountId { get; init; }
    public required string ProjectId { get; init; }
}

public class ApiProjectResponse
{
    public required string Id { get; init; }
    public required string Name { get; init; }
}
