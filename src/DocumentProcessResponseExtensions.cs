/*
 * Stores and restores the changeable part of process documents as JSON. GetDocumentsJsonData
 * writes each document's number, status, note, URLs and field values. GetDocumentsDataFromJson
 * reads that list back. EnrichFrom applies each stored entry onto a document rebuilt from the
 * template, so titles and labels always come from the template.
 */
using System.Text.Json;
using Jalvavik.Api.Core.Exceptions;
using Jalvavik.Api.Core.Types;

namespace Jalvavik.Api.PersonalInfo;

public static class DocumentProcessResponseExtensions
{
    /// <summary>
    /// Throws if the document number or the field number is not present.
    /// </summary>
    public static string GetFieldValue(this DocumentProcessResponse process, int documentNumber, int fieldNumber) =>
        process.Documents
            .First(x => x.DocumentNumber == documentNumber).Content.ContentFields
            .First(cf => cf.ContentNumber == fieldNumber).Value;

    internal static string GetDocumentsJsonData(this DocumentProcessResponse process) =>
        JsonSerializer.Serialize(process.Documents
            .Select(d => new DocumentJsonData
            {
                DocumentNumber = d.DocumentNumber,
                Status = d.Status,
                Note = d.Note,
                Content = new DocumentContentJsonData
                {
                    ContentType = d.Content.ContentType,
                    FileUrl = d.Content.FileUrl,
                    SecondaryFileUrl = d.Content.SecondaryFileUrl,
                    ContentFields = d.Content.ContentFields?
                        .Select(cf =>
                        new DocumentContentFieldsJsonData
                        {
                            ContentNumber = cf.ContentNumber,
                            Type = cf.Type,
                            Value = cf.Value
                        }).ToList()
                }
            }));

    internal static DocumentResponse EnrichFrom(this DocumentResponse processDocument,
        DocumentJsonData documentData)
    {
        // Status is converted from its stored form by AsTyped.
        processDocument.Status = documentData.Status.AsTyped<ApiPersonalInfoDocumentStatus>();
        processDocument.Note = documentData.Note;
        if (processDocument.Content.ContentType == ApiPersonalInfoDocumentContentType.DataFields)
        {
            // Stored values are keyed by field number and type, so a value is dropped when its
            // field's type has changed in the template. Duplicate keys make ToDictionary throw.
            var contentFields = documentData.Content.ContentFields?
                .ToDictionary(cf => $"{cf.ContentNumber}-{cf.Type}", cf => cf.Value) ?? [];

            if (processDocument.Content.ContentFields == null)
                throw new ApiFatalException("Invalid document template structure");

            // Template fields with no stored value keep their empty value.
            foreach (var field in processDocument.Content.ContentFields)
                if (contentFields.TryGetValue($"{field.ContentNumber}-{field.Type}", out var value))
                    field.Value = value;
        }
        else
        {
            // Non-field documents restore only their file URLs.
            processDocument.Content.FileUrl = documentData.Content.FileUrl;
            processDocument.Content.SecondaryFileUrl = documentData.Content.SecondaryFileUrl;
        }

        return processDocument;
    }

    internal static IList<DocumentJsonData> GetDocumentsDataFromJson(this string jsonData)
    {
        // JSON holding the literal null deserializes to null and raises the exception. Malformed
        // JSON throws from the serializer.
        return JsonSerializer.Deserialize<List<DocumentJsonData>>(jsonData) ??
               throw new ApiInvalidOperationException("Unable to deserialize DocumentResponse");
    }
}
