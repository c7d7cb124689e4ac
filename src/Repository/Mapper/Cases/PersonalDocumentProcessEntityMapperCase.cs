/*
 * Rebuilds a saved document process for display. It first builds the blank response from the
 * template, then merges in the documents saved on the entity, then overwrites the identity fields
 * and status with the stored values. The context must supply both the template and the caller.
 */
using Jalvavik.Api.Core.Exceptions;
using Jalvavik.Api.Core.Types;
using Jalvavik.Api.PersonalInfo.Abstract;
using Jalvavik.Api.PersonalInfo.Dto;
using Jalvavik.Api.PersonalInfo.Entity;
using Jalvavik.Api.PersonalInfo.Extensions;
using Jalvavik.Core.Mapper;

namespace Jalvavik.Api.PersonalInfo.Repository.Mapper.Cases;

internal sealed class PersonalDocumentProcessEntityMapperCase : IMapperFromCase<DocumentProcessResponse, PersonalDocumentProcessEntity>
{
    public DocumentProcessResponse MapFromModel(PersonalDocumentProcessEntity entity, object? context)
    {
        if (context is not DocumentProcessTemplateContext templateContext)
            throw new ApiInvalidOperationException("expected context to be of type DocumentProcessTemplateContext");

        var template = templateContext.Template;
        // The caller is passed as context, matching the identity type the template mapping case
        // requires, so this yields blank PendingSubmit documents that the saved data then fills.
        var response = TypeMapper.MapFromModel<DocumentProcessResponse, ApiPersonalInfoDocumentProcessTemplate>(template, templateContext.Caller);

        var documentsData = entity.Documents.GetDocumentsDataFromJson();
        var templateDocumentNumbers = template.Documents.Select(d => d.DocumentNumber).ToHashSet();

        // Saved data is merged only for document numbers still in the template, so data for
        // documents removed from the template is dropped. Template documents with no saved data
        // stay blank.
        foreach (var documentData in documentsData.Where(d => templateDocumentNumbers.Contains(d.DocumentNumber)).ToList())
        {
            var document = response.Documents.FirstOrDefault(d => d.DocumentNumber == documentData.DocumentNumber);
            if (document is null)
                continue;
            
            document.EnrichFrom(documentData);
        }

        // The stored ids and UpdatedAt replace the caller-derived values and the current time.
        // ProjectName is not overwritten, so it still comes from the caller.
        response.Id = entity.Id;
        response.ProjectId = entity.ProjectId;
        response.AccountId = entity.AccountId;
        response.WorkspaceId = entity.WorkspaceId;
        response.BlockedNote = entity.BlockedNote;
        response.LastModified = entity.UpdatedAt;
        // The stored status is applied last, after all documents have been enriched.
        response.SetStatus(entity.Status.AsTyped<ApiPersonalInfoDocumentProcessStatus>());

        return response;
    }
}
