/*
 * Templates that describe a document process as a tree: a process lists documents, each document
 * lists content fields, and each field carries options and validation rules. A
 * DocumentProcessResponse reads its template through RequestedDocuments, which picks the documents
 * that apply to that process's current state. The response then uses those documents for its
 * status, its next document and its summary.
 */
using Jalvavik.Api.PersonalInfo.Abstract;

namespace Jalvavik.Api.PersonalInfo.Dto;

public sealed class DocumentContentFieldOptionTemplate
{
    public required string LabelKey { get; set; }
    public required string DescriptionKey { get; set; }
    public required string SavedValue { get; set; }
}

public sealed class ValidationRulesTemplate
{
    public required bool IsRequired { get; set; }
    public required ValidationFormula ValidationFormula { get; set; }
    public required string ErrorMessageKey { get; set; }
    public required ApiPersonalInfoDocumentContentFieldsTransform Transform { get; set; }
}

public sealed class ApiPersonalInfoDocumentContentFieldsTemplate
{
    public required int ContentNumber { get; set; }
    public required string LabelKey { get; set; }
    public required ApiPersonalInfoDocumentContentFieldsType Type { get; set; }
    public required IList<DocumentContentFieldOptionTemplate> OptionsList { get; set; }
    public required ValidationRulesTemplate ValidationRules { get; set; }
}

public sealed class ApiPersonalInfoDocumentProcessTemplate
{
    public required string ProcessTitleKey { get; set; }
    public required string ProcessDescriptionKey { get; set; }
    public required ApiPersonalInfoDocumentProcessType ProcessType { get; set; }
    public required string Version { get; set; }
    public required IList<ApiPersonalInfoDocumentTemplate> Documents { get; set; }

    /// <summary>
    /// Template order is kept, and each template's DocumentNumber is then matched to a
    /// DocumentResponse by DocumentProcessResponse.
    /// </summary>
    internal IList<ApiPersonalInfoDocumentTemplate> RequestedDocuments(DocumentProcessResponse documentProcess)
    {
        // A document with no selector is always requested; otherwise the selector decides from the
        // live process, so the result can change as the process changes.
        return Documents.Where(d => d.DocumentSelector?.Invoke(documentProcess) ?? true).ToList();
    }
}

public sealed class ApiPersonalInfoDocumentTemplate
{
    public required int DocumentNumber { get; set; }
    public required string DocumentTitleKey { get; set; }
    public required string DocumentDescriptionKey { get; set; }
    public required ApiPersonalInfoDocumentType DocumentType { get; set; }
    public required ApiPersonalInfoDocumentContentType ContentType { get; set; }
    public required IList<ApiPersonalInfoDocumentContentFieldsTemplate> ContentFields { get; set; }
    public required string[] AllowedFileExtensions { get; set; }
    /// <summary>
    /// Callers must assign this even though null is allowed.
    /// </summary>
    public required int? MaxSizeMb { get; set; }
    /// <summary>
    /// Null means the document is included for every process; see RequestedDocuments.
    /// </summary>
    public Func<DocumentProcessResponse, bool>? DocumentSelector { get; set; }
    public Func<DocumentProcessResponse, int, Task>? ValidContentFieldsAsync { get; set; }
    /// <summary>
    /// Defaults to true, so a template that leaves it unset marks the document required.
    /// </summary>
    public bool IsRequired { get; set; } = true;
}
