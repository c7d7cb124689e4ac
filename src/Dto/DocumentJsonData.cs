/*
 * Stored form of one document in a process, with status and note as text; Version and
 * StructureHash may be absent.
 */
namespace Jalvavik.Api.PersonalInfo.Dto;

public sealed class DocumentJsonData
{
    public required int DocumentNumber { get; set; }
    public required string Status { get; set; }
    public required string Note { get; set; }
    public required DocumentContentJsonData Content { get; set; }
    public string? Version { get; set; }
    public string? StructureHash { get; set; }
}
