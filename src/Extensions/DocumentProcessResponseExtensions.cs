/*
 * Moves the documents of a document process between the response objects and a JSON snapshot, and
 * uses that snapshot against the current template. GetDocumentsJsonData writes the snapshot and
 * stamps each document with the process Version. GetDocumentsDataFromJson reads it back.
 * EnrichFrom copies saved status, note and field values or file links onto a template document.
 * ApplyTemplateChangeRevert sets documents back to PendingSubmit when the saved shape no longer
 * matches the template.
 */
namespace Jalvavik.Api.PersonalInfo.Extensions;

using Jalvavik.Api.Core.Exceptions;
using Jalvavik.Api.Core.Types;
using Jalvavik.Api.PersonalInfo.Abstract;
using Jalvavik.Api.PersonalInfo.Dto;
using System.Text.Json;

public static class DocumentProcessResponseExtensions
{
    /// <summary>
    /// Throws InvalidOperationException from First when no document has the given number or that
    /// document has no field with the given number.
    /// </summary>
    public static string GetFieldValue(this DocumentProcessResponse process, int documentNumber, int fieldNumber)
    {
        return process.Documents.First(x => x.DocumentNumber == documentNumber).Content.ContentFields.First(cf => cf.ContentNumber == fieldNumber).Value;
    }

    internal static string GetDocumentsJsonData(this DocumentProcessResponse process)
    {
        // Each entry takes the process-wide Version, so a later comparison can spot a template
        // version change per document. Field-based documents store null file links and file-based
        // ones may store null fields.
        return JsonSerializer.Serialize(process.Documents.Select(d => new DocumentJsonData()
        {
            DocumentNumber = d.DocumentNumber,
            Status = d.Status.Value,
            Note = d.Note,
            Version = process.Version,
            StructureHash = d.StructureHash,
            Content = new DocumentContentJsonData()
            {
                ContentType = d.Content.ContentType.Value,
                FileUrl = d.Content.ContentFiles?.FileUrl,
                SecondaryFileUrl = d.Content.ContentFiles?.SecondaryFileUrl,
                ContentFields = d.Content.ContentFields?.Select(cf => new DocumentContentFieldsJsonData()
                {
                    ContentNumber = cf.ContentNumber,
                    Type = cf.Type.Value,
                    Value = cf.Value
                }).ToList()
            }
        }));
    }

    /// <summary>
    /// Branches on the template's content type, not on the saved one, and throws ApiFatalException
    /// when the template lacks the matching part. Fields are matched by a key built from content
    /// number and type on both sides. Template fields with no saved match keep their value, and
    /// saved fields absent from the template are dropped.
    /// </summary>
    internal static DocumentResponse EnrichFrom(this DocumentResponse processDocument, DocumentJsonData documentData)
    {
        processDocument.Status = documentData.Status.AsTyped<ApiPersonalInfoDocumentStatus>();
        processDocument.Note = documentData.Note;
        if (processDocument.Content.ContentType == ApiPersonalInfoDocumentContentType.DataFields)
        {
            // ToDictionary throws ArgumentException if the saved data repeats a number-and-type
            // pair. Missing saved fields give an empty dictionary, leaving every template value as
            // is.
            var contentFieldsDict = documentData.Content.ContentFields?.ToDictionary(
                cf => $"{cf.ContentNumber}-{cf.Type}", cf => cf.Value) ?? [];

            if (processDocument.Content.ContentFields == null)
            {
                throw new ApiFatalException("Invalid document template structure");
            }

            foreach (var field in processDocument.Content.ContentFields)
            {
                var fieldKey = $"{field.ContentNumber}-{field.Type}";
                if (contentFieldsDict.TryGetValue(fieldKey, out var value))
                {
                    field.Value = value;
                }
            }
        }
        else
        {
            if (processDocument.Content.ContentFiles == null)
            {
                throw new ApiFatalException("Invalid document template structure");
            }
            processDocument.Content.ContentFiles.FileUrl = documentData.Content.FileUrl;
            processDocument.Content.ContentFiles.SecondaryFileUrl = documentData.Content.SecondaryFileUrl;
        }

        return processDocument;
    }

    /// <summary>
    /// Throws ApiInvalidOperationException when the text is the JSON literal null. Malformed text
    /// makes the serializer throw JsonException instead.
    /// </summary>
    internal static IList<DocumentJsonData> GetDocumentsDataFromJson(this string jsonData)
    {
        return JsonSerializer.Deserialize<List<DocumentJsonData>>(jsonData)
            ?? throw new ApiInvalidOperationException("Unable to deserialize DocumentResponse");
    }

    internal static void ApplyTemplateChangeRevert(this DocumentProcessResponse process, IList<DocumentJsonData> documentsData)
    {
        // Saved entries must have distinct document numbers or ToDictionary throws. Template
        // documents with no saved entry keep their status.
        var documentsDataDict = documentsData.ToDictionary(d => d.DocumentNumber);
        foreach (var document in process.Documents)
        {
            if (documentsDataDict.TryGetValue(document.DocumentNumber, out var documentData)
                && HasDocumentTemplateChanged(process.Version, document, documentData))
            {
                document.Status = ApiPersonalInfoDocumentStatus.PendingSubmit;
            }
        }
    }

    /// <summary>
    /// When the saved entry has a version or hash, only those decide. For example, saved Version
    /// "2" against current "3" counts as changed, while an equal version and a null hash do not.
    /// Only when both are null does it compare content type and, for data fields, the field layout.
    /// </summary>
    private static bool HasDocumentTemplateChanged(string currentVersion, DocumentResponse document, DocumentJsonData documentData)
    {
        if (documentData.Version != null || documentData.StructureHash != null)
        {
            var versionChanged = documentData.Version != null && documentData.Version != currentVersion;
            var hashChanged = documentData.StructureHash != null && documentData.StructureHash != document.StructureHash;
            return versionChanged || hashChanged;
        }
        if (document.Content.ContentType != documentData.Content.ContentType)
        {
            return true;
        }
        if (document.Content.ContentType != ApiPersonalInfoDocumentContentType.DataFields)
        {
            return false;
        }
        // Sets ignore order, duplicates and values. Template pairs (1,A),(2,B) against saved
        // (2,B),(1,A) count as unchanged, but an added (3,C) on either side counts as changed.
        var documentFieldsMap = document.Content.ContentFields?.Select(cf => (cf.ContentNumber, cf.Type.Value)).ToHashSet() ?? [];
        var jsonFieldsMap = documentData.Content.ContentFields?.Select(cf => (cf.ContentNumber, cf.Type)).ToHashSet() ?? [];
        return !documentFieldsMap.SetEquals(jsonFieldsMap);
    }
}
