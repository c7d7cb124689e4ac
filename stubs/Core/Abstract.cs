// Replacement for the missing framework's Jalvavik.Api.Core.Abstract (not served by a registry); written from the module's calls.
namespace Jalvavik.Api.Core.Abstract;

/// <summary>Base of the module's response DTOs.</summary>
public abstract class BaseApiResponseDto;
