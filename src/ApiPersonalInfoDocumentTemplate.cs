/*
 * Template for one document of a process, holding its translation keys, content kind, field
 * definitions, file limits and an optional inclusion rule.
 */
namespace Jalvavik.Api.PersonalInfo;

public sealed class ApiPersonalInfoDocumentTemplate
{
    public required int DocumentNumber { get; set; }
    public required string DocumentTitleKey { get; set; }
    public required string DocumentDescriptionKey { get; set; }
    public required ApiPersonalInfoDocumentType DocumentType { get; set; }
    public required ApiPersonalInfoDocumentContentType ContentType { get; set; }
    /// <summary>
    /// Must be non-null when ContentType is DataFields, or the process mapper throws.
    /// </summary>
    public required IList<ApiPersonalInfoDocumentContentFieldsTemplate> ContentFields { get; set; }
    public required string[] AllowedFileExtensions { get; set; }
    public required int? MaxSizeMb { get; set; }
    /// <summary>
    /// When null, the document is always included in the requested set.
    /// </summary>
    public Func<DocumentProcessResponse, bool>? DocumentSelector { get; set; }
}
