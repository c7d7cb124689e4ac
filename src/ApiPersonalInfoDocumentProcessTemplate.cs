/*
 * Describes a document process: its translated title and description keys, its type and its
 * ordered document templates.
 */
namespace Jalvavik.Api.PersonalInfo;

public sealed class ApiPersonalInfoDocumentProcessTemplate
{
    public required string ProcessTitleKey { get; set; }
    public required string ProcessDescriptionKey { get; set; }
    public required ApiPersonalInfoDocumentProcessType ProcessType { get; set; }
    public required IList<ApiPersonalInfoDocumentTemplate> Documents { get; set; }

    /// <summary>
    /// A document with no selector is always requested. Otherwise its selector decides, based on
    /// the current process.
    /// </summary>
    internal IList<ApiPersonalInfoDocumentTemplate> RequestedDocuments(
        DocumentProcessResponse documentProcess) =>
        Documents.Where(d => d.DocumentSelector?.Invoke(documentProcess) ?? true).ToList();
}
