/*
 * Builds a fresh document process response from a template, before anything has been submitted.
 * The context must carry the account id and the optional workspace id as a tuple. Each template
 * document becomes a response document with status PendingSubmit, translated titles and empty
 * field values. Id, BlockedNote and Metadata are left null. When the entity mapper case builds a
 * process, it calls this method first and then overwrites Id, BlockedNote, LastModified and the
 * stored status.
 */
using Jalvavik.Api.Core.Exceptions;
using Jalvavik.Api.Core.Types;
using Jalvavik.Core.Mapper;
using Jalvavik.Localization;

namespace Jalvavik.Api.PersonalInfo;

internal sealed class ApiPersonalInfoDocumentProcessMapperCase :
    IMapperFromCase<DocumentProcessResponse, ApiPersonalInfoDocumentProcessTemplate>
{
    public DocumentProcessResponse MapFromModel(ApiPersonalInfoDocumentProcessTemplate template, object? context)
    {
        if (context == null)
            throw new ApiInvalidOperationException("expected context to be of type (string, string?)");

        // A non-null context of any other type fails this cast with an InvalidCastException, not
        // with the exception above.
        var (account, workspace) = ((string, string?))context;

        // An empty template is rejected, so a built process always has at least one document.
        if (template.Documents.Count < 1)
            throw new ApiInvalidOperationException(
                "Document process template must have at least one document");

        return new DocumentProcessResponse
        {
            Id = null!,
            AccountId = account,
            WorkspaceId = workspace!,
            BlockedNote = null!,
            Metadata = null!,
            LastModified = DateTimeOffset.UtcNow,
            ProcessTitle = template.ProcessTitleKey.Translate(),
            ProcessDescription = template.ProcessDescriptionKey.Translate(),
            ProcessType = template.ProcessType,
            Documents = template.Documents.Select(documentTemplate =>
            {
                // Data-field documents need field definitions. File documents may have none, which
                // leaves Content.ContentFields null.
                if (documentTemplate.ContentType == ApiPersonalInfoDocumentContentType.DataFields
                    && documentTemplate.ContentFields == null)
                {
                    throw new ApiFatalException("Invalid document template structure");
                }

                return new DocumentResponse
                {
                    DocumentNumber = documentTemplate.DocumentNumber,
                    DocumentTitle = documentTemplate.DocumentTitleKey.Translate(),
                    DocumentDescription = documentTemplate.DocumentDescriptionKey.Translate(),
                    DocumentType = documentTemplate.DocumentType,
                    Status = ApiPersonalInfoDocumentStatus.PendingSubmit,
                    Content = new DocumentContentResponse
                    {
                        ContentType = documentTemplate.ContentType,
                        FileUrl = null!,
                        SecondaryFileUrl = null!,
                        AllowedFileExtensions = documentTemplate.AllowedFileExtensions,
                        MaxSizeMb = documentTemplate.MaxSizeMb,
                        ContentFields = documentTemplate.ContentFields?.Select(c =>
                            new DocumentContentFieldsResponse
                            {
                                ContentNumber = c.ContentNumber,
                                LabelKey = c.LabelKey.Translate(),
                                Type = c.Type,
                                OptionKeyValues = c.OptionKeyValues?.ToDictionary(x => x.LabelKey.Translate(),
                                    x => x.Value),
                                Value = string.Empty,
                                IsOptional = c.IsOptional
                            }).ToList()!,
                    },
                    Note = null!
                };
            }).ToList()!,
            Template = template
        };
    }
}
