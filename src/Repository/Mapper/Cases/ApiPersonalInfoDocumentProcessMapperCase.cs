/*
 * Builds a new, unfilled document process response from a process template and the caller's
 * identity. Project, account and workspace come from the caller. Titles, descriptions and labels
 * come from the template's keys, passed through Translate. Every document starts as PendingSubmit,
 * with empty field values, no file URLs and no note. Each document also gets a structure hash,
 * computed from its type and its field or file layout. The hash lets stored data be checked
 * against the template's current shape.
 */
using Jalvavik.Api.Core.Exceptions;
using Jalvavik.Api.Core.Types;
using Jalvavik.Api.PersonalInfo.Abstract;
using Jalvavik.Api.PersonalInfo.Dto;
using Jalvavik.Core.Extensions;
using Jalvavik.Core.Mapper;
using Jalvavik.Localization;
using System.Security.Cryptography;
using System.Text;

namespace Jalvavik.Api.PersonalInfo.Repository.Mapper.Cases;

internal sealed class ApiPersonalInfoDocumentProcessMapperCase : IMapperFromCase<DocumentProcessResponse, ApiPersonalInfoDocumentProcessTemplate>
{
    public DocumentProcessResponse MapFromModel(ApiPersonalInfoDocumentProcessTemplate template, object? context)
    {
        // The context must carry the caller identity, or the project and account fields could not
        // be filled, so any other context, including null, is rejected.
        if (context is not PersonalInfoCallerIdentity caller)
            throw new ApiInvalidOperationException("expected context to be of type PersonalInfoCallerIdentity");

        // A template with no documents is refused here rather than producing a response with an
        // empty Documents list.
        if (template.Documents.Count < 1)
            throw new ApiInvalidOperationException("Document process template must have at least one document");

        // Id, BlockedNote and Metadata stay null, and LastModified is the current time, because no
        // stored process exists yet for this response.
        return new DocumentProcessResponse
        {
            Id = null,
            ProjectId = caller.ProjectId,
            ProjectName = caller.ProjectName,
            AccountId = caller.AccountId,
            WorkspaceId = caller.ForWorkspaceId,
            BlockedNote = null,
            Metadata = null,
            LastModified = DateTimeOffset.UtcNow,
            ProcessTitle = template.ProcessTitleKey.Translate(),
            ProcessDescription = template.ProcessDescriptionKey.Translate(),
            ProcessType = template.ProcessType,
            Version = template.Version,
            Documents = template.Documents.Select(documentTemplate =>
            {
                // A DataFields document without ContentFields is treated as a broken template and
                // stops the whole mapping, rather than yielding a document with nothing to fill.
                if (documentTemplate.ContentType == ApiPersonalInfoDocumentContentType.DataFields &&
                    documentTemplate.ContentFields is null)
                {
                    throw new ApiFatalException("Invalid document template structure (expected ContentFields to be set for DataFields content type)");
                }

                // Only file documents get ContentFiles, while ContentFields follows the template:
                // it is null when the template has none. Each field's ErrorMessage is translated
                // only when its key passes IsValidStr, and is null otherwise.
                return new DocumentResponse
                {
                    DocumentNumber = documentTemplate.DocumentNumber,
                    DocumentTitle = documentTemplate.DocumentTitleKey.Translate(),
                    DocumentDescription = documentTemplate.DocumentDescriptionKey.Translate(),
                    DocumentType = documentTemplate.DocumentType,
                    IsRequired = documentTemplate.IsRequired,
                    Status = ApiPersonalInfoDocumentStatus.PendingSubmit,
                    StructureHash = ComputeStructureHash(documentTemplate),
                    Content = new DocumentContentResponse
                    {
                        ContentType = documentTemplate.ContentType,
                        ContentFiles = documentTemplate.ContentType == ApiPersonalInfoDocumentContentType.DataFields ? null : new DocumentContentFilesResponse
                        {
                            FileUrl = null,
                            SecondaryFileUrl = null,
                            AllowedFileExtensions = documentTemplate.AllowedFileExtensions,
                            MaxSizeMb = documentTemplate.MaxSizeMb
                        },
                        ContentFields = documentTemplate.ContentFields?.Select(c => new DocumentContentFieldsResponse
                        {
                            ContentNumber = c.ContentNumber,
                            Label = c.LabelKey.Translate(),
                            Type = c.Type,
                            OptionsList = c.OptionsList?.Select(o => new DocumentContentFieldOptionResponse
                            {
                                Label = o.LabelKey.Translate(),
                                Description = o.DescriptionKey.Translate(),
                                SavedValue = o.SavedValue
                            }).ToList(),
                            Value = string.Empty,
                            ValidationRules = new ValidationRulesResponse
                            {
                                IsRequired = c.ValidationRules.IsRequired,
                                ValidationFormula = c.ValidationRules.ValidationFormula,
                                ErrorMessage = c.ValidationRules.ErrorMessageKey.IsValidStr() ? c.ValidationRules.ErrorMessageKey.Translate() : null,
                                Transform = c.ValidationRules.Transform
                            },
                        }).ToList()
                    },
                    Note = null
                };
            }).ToList(),
            Template = template
        };
    }

    /// <summary>
    /// Returns an uppercase hex SHA-256 digest of 64 characters. Labels, descriptions, options,
    /// IsRequired and validation rules are not part of the input, so changing only those leaves the
    /// hash the same.
    /// </summary>
    internal static string ComputeStructureHash(ApiPersonalInfoDocumentTemplate documentTemplate)
    {
        // The ternary binds looser than +, so "|" and MaxSizeMb are appended only in the file
        // branch. Fields are sorted by ContentNumber and extensions are sorted ordinally, so
        // reordering either in the template keeps the hash. For example, fields 2 and 1 give
        // "DataFields|1:<type>,2:<type>", and extensions png, jpg with a 5 MB limit give
        // "File|jpg,png|5". Ordinal sorting is case-sensitive, so "PNG" sorts before "jpg" and
        // counts as a different extension from "png".
        var materialised = documentTemplate.ContentType == ApiPersonalInfoDocumentContentType.DataFields
            ? "DataFields|" + string.Join(",",
                (documentTemplate.ContentFields ?? [])
                    .OrderBy(f => f.ContentNumber)
                    .Select(f => $"{f.ContentNumber}:{f.Type.Value}"))
            : "File|" + string.Join(",", (documentTemplate.AllowedFileExtensions ?? [])
                    .OrderBy(e => e, StringComparer.Ordinal))
            + "|" + documentTemplate.MaxSizeMb;

        // Prefixing the document type gives the same layout under different document types
        // different hashes.
        var canonical = $"{documentTemplate.DocumentType.Value}|{materialised}";
        // The string is encoded as UTF-8 before hashing, so the digest depends on these exact
        // characters, separators included.
        var bytes = SHA256.HashData(Encoding.UTF8.GetBytes(canonical));
        return Convert.ToHexString(bytes);
    }
}
